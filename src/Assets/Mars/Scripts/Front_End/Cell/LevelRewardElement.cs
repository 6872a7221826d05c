/*
 * Displays one level-reward row in a scroll list: a description, progress toward the target level,
 * the reward icons and a claim button whose visibility depends on the mission status. The page
 * calls SetupQuestCell with a LevelMissionData, which rebuilds the row in UpdateCellData. Claiming
 * posts to the server, then marks the row collected locally and rebuilds it again. The server
 * response reaches the page through ClaimLevelRewardCallback.
 */
using UnityEngine;
using System.Collections;

using Cell = UIScrollModule.Cell;

using SimpleJSON;

public class LevelRewardElement : MonoBehaviour {

	[SerializeField]
	protected UILabel m_Description;
	
	[SerializeField]
	protected UIButtonModule m_BtnModule;

	[SerializeField]
	protected UIProgressBar m_ProgressBar;
	
	[SerializeField]
	protected UILabel m_ProgressLabel;

	[SerializeField]
	protected UISprite m_NewRewardIcon;

	[SerializeField]
	protected UISprite m_ClaimedIcon;

	[SerializeField]
	protected UISprite m_Mask;
	
	public UIGrid rewardGrid;
	public UIDragScrollView dragScrollViewArea;
	
	private bool m_IsNewReward;
	
	private bool m_Completed;
	
	private LevelMissionData m_LevelRewardData;

	public System.Action<JSONNode> ClaimLevelRewardCallback;

	void UpdateCellData()
	{	
		// Old icons are cleared first, so rebuilding a pooled cell does not stack icons left over
		// from an earlier mission.
		rewardGrid.RemoveAllChild();
		
		//reward area
		if (m_LevelRewardData != null)
		{
			m_Description.text = m_LevelRewardData.Description;
			
			int total = m_LevelRewardData.TotalCount;
			
			IsComplete = (m_LevelRewardData.Status == LevelMissionData.MissionStatus.Completed);
			
			AdjustProgress(m_LevelRewardData.CurrentCount, total);
			
			for (var i = 0; i < m_LevelRewardData.RewardList.Count; i++)
			{
				GameObject obj = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
				RewardIconController item = obj.GetComponent<RewardIconController>();
				
				item.SetupRewardData(m_LevelRewardData.RewardList[i]);
				
				item.transform.parent = rewardGrid.transform;
				item.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
				item.name = "RewardIcon_" + i;
			}
			
			BoxCollider masked = dragScrollViewArea.GetComponent<BoxCollider>();
			// The drag area's collider is enabled only when more than four rewards are shown. Five
			// icons make the row draggable; four do not.
			masked.enabled = m_LevelRewardData.RewardList.Count > 4;
			
			rewardGrid.Reposition();
			
			// Status is recomputed from the player's bitmasks on each read, so these toggles match
			// it at rebuild time. Collected shows the claimed icon and mask, Completed shows the
			// claim button, and Active shows the progress bar.
			m_ClaimedIcon.gameObject.SetActive(m_LevelRewardData.Status == LevelMissionData.MissionStatus.Collected);

			m_BtnModule.gameObject.SetActive(m_LevelRewardData.Status == LevelMissionData.MissionStatus.Completed);
			m_ProgressBar.gameObject.SetActive(m_LevelRewardData.Status == LevelMissionData.MissionStatus.Active);
			m_Mask.gameObject.SetActive(m_LevelRewardData.Status == LevelMissionData.MissionStatus.Collected);
		}
		else
		{
			m_Description.text = string.Empty;
			IsComplete = false;
			IsNewReward = false;
			
			BoxCollider masked = dragScrollViewArea.GetComponent<BoxCollider>();
			masked.enabled = false;
			
			AdjustProgress(0, 333);
		}
	}

	void Awake()
	{
		
	}

	void Start () 
	{
		m_BtnModule.LabelString = Localization.Get("collect") + Localization.Get("reward");
	}
	
	public void AdjustProgress(int current, int total)
	{
		// Multiplying by 1.0f forces float division, so current 3 and total 10 give 0.3 rather
		// than integer 0.
		m_ProgressBar.value = 1.0f * current / total;
		m_ProgressLabel.text = current + "/" + total;
	}

	public bool IsNewReward 
	{
		get { return m_IsNewReward; }
		set 
		{
			m_IsNewReward = value;
			m_NewRewardIcon.gameObject.SetActive(m_IsNewReward);
		}
	}

	public bool IsComplete
	{
		get { return m_Completed; }
		set 
		{ 
			m_Completed = value;
			
			m_BtnModule.Btn.isEnabled = m_Completed;
			// Both the enabled flag and the visual state are set, so the button looks and acts
			// disabled until the mission is complete.
			m_BtnModule.Btn.SetState(m_Completed ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
		}
	}
	
	public void SetupQuestCell(LevelMissionData lvRewardData)
	{
		m_LevelRewardData = lvRewardData;
		UpdateCellData();
	}
	
	public void OnClaimRewardClick()
	{
		// The row is marked collected and redrawn right after the request is sent, without waiting
		// for the server response.
		ClaimReward();

		m_LevelRewardData.Status = LevelMissionData.MissionStatus.Collected;
		UpdateCellData();
	}

	public void ClaimReward() {
		Utility.showLoadingIndicator (false, 0.5f);

		Hashtable ht = new Hashtable ();
		
		ht.Add("id", m_LevelRewardData.ID);
		
		// The success delegate logs the analytics event and forwards the response to
		// ClaimLevelRewardCallback, which the page assigns when it binds the cell.
		APIRequest.APICall(APIPath.ClaimLevelReward, NetworkHandler.HTTP_METHOD_POST, ht, delegate( JSONNode response ) {
			
			// GA
			GA.RankUpGiftGet(m_LevelRewardData);

			if (ClaimLevelRewardCallback != null){
				ClaimLevelRewardCallback(response);
			}
		}, Utility.hideHalfLoadingIndicator);
		
	}
}
