/*
 * Shows a chapter's crown progress as a bar and a count label, plus reward boxes whose states come
 * from crown thresholds and a claimed-reward bitmask. SetRewardBoxData must run before any box is
 * clicked, because it stores the chapter ID that OnRewardBoxClicked uses to look up reward
 * settings. Clicking a box opens a ChapterRewardPopup, and when that popup reports a claim,
 * OnRewardClaimed marks the matching box as opened.
 */
using System.Collections.Generic;
using SimpleJSON;
using System.Linq;
using UnityEngine;

public class ChapterCrownProgress : MonoBehaviour 
{
    [SerializeField]
    protected UIProgressBar m_ProgressBar;
    [SerializeField]
    protected UILabel m_Title;
    [SerializeField]
    protected UILabel m_CurrentCrownPoint;
    public List<RewardBoxModule> m_BoxList;
    [SerializeField]
    protected GameObject m_PopupPref;

    [SerializeField]
    protected HUDText m_FloatingText;

    private int _currentCrown;
    private JSONNode _rewardData;
    private int MAX_Chapter_REWARD_STAGE = 4;
    private bool isFirstSetup = true;

	public UIPanel reardPanel;
    

    public JSONNode rewardData{
        get{ return _rewardData;}
    }

    /// <summary>
    /// Received wins over available: (true, true) gives Opened, (true, false) gives Reached, and
    /// neither flag gives Closed.
    /// </summary>
    private RewardBoxModule.RewardBoxState getState(bool available, bool received)
    {
        RewardBoxModule.RewardBoxState state = RewardBoxModule.RewardBoxState.Closed;
        if (received)
        {
            state = RewardBoxModule.RewardBoxState.Opened;
        }
        else if(available)
        {
            state = RewardBoxModule.RewardBoxState.Reached;
        }
        
        return state;
    }

    void Awake () 
    {
		
    } 
	
	/// <summary>
	/// Sets the reward panel and every non-null box's particle renderer to the same sorting order,
	/// 3.
	/// </summary>
	public void DidAppear()
	{
		reardPanel.sortingOrder = 3;
		for (int i = 0; i < m_BoxList.Count; i++) {
			if (m_BoxList[i] != null) {
				m_BoxList[i].m_Particle.GetComponent<ParticleSystemRenderer> ().sortingOrder = 3;
			}
		}
	}

	/// <summary>
	/// The setter also refreshes the bar and the label, so totalCrownAmount and pointBarTotatlValue
	/// must already be set before a value is assigned. SetRewardBoxData sets both first.
	/// </summary>
	public int CurrentCrown {
		get { return _currentCrown; }
		set {
			_currentCrown = value;
			SetProgressBar (_currentCrown);
			m_CurrentCrownPoint.text = "[B0FB05]" + _currentCrown + "[-]/" + totalCrownAmount;
		}
	}

	public void SetProgressBar (int value) {
		// The bar fills relative to the last reward threshold: 12 crowns with a last threshold of
		// 30 gives 0.4. Multiplying by 1.0f forces float division; integer division would give 0.
		m_ProgressBar.value = 1.0f * value / pointBarTotatlValue;
	}

	int totalCrownAmount;
	int pointBarTotatlValue;
	string chapterID;
	//取得chapter 獎勵資料
	public void SetRewardBoxData (ChapterData chapter, string chapterID, int crownCount,int totalCrownAmount)
	{
		this.chapterID = chapterID;
		this.totalCrownAmount = totalCrownAmount;

		// The last entry of rewardRequests is the value that fills the bar.
		pointBarTotatlValue = chapter.rewardRequests[chapter.rewardRequests.Count-1];
		// This must come after pointBarTotatlValue is set, because the setter divides by it.
		CurrentCrown = crownCount;
		MAX_Chapter_REWARD_STAGE = 3;
		// With no reward settings for this chapter, the whole widget is hidden.
		if (MAX_Chapter_REWARD_STAGE > 0 && ServerSettingManager.SharedManager.dict_AllChapterRewardSetting.ContainsKey (chapterID)) {
			gameObject.SetActive (true);
			for (int i = 0; i < MAX_Chapter_REWARD_STAGE; i++) {
				// Settings for a chapter are keyed from 1, so box i shows stage i + 1.
				ChapterRewardDataSetting _reward = ServerSettingManager.SharedManager.dict_AllChapterRewardSetting[chapterID][i + 1];
				m_BoxList [i].ID = _reward.settingId;

				m_BoxList[i].LabelString = chapter.rewardRequests[i].ToString();
				m_BoxList[i].onRewardBoxDelegateClicked = OnRewardBoxClicked;
				// The box counts as claimed when bit (ID - 1) of claimChapterRewardStatus is set.
				// For example, a status of 5 (binary 101) marks IDs 1 and 3 as claimed. The box
				// counts as available once the crowns reach threshold i.
				m_BoxList[i].BoxState = getState(CurrentCrown >= chapter.rewardRequests[i],
					((MainGameController.RunningGame.claimChapterRewardStatus >> (m_BoxList[i].ID - 1)) & 1) == 1);

				m_BoxList[i].isLast = (i+1)==MAX_Chapter_REWARD_STAGE;
			}
		} else {
			gameObject.SetActive (false);
		}

		isFirstSetup = false;
	}

    /// <summary>
    /// Opens the reward popup for the clicked box.
    /// </summary>
    /// <param name="boxID">Box ID.</param>
    void OnRewardBoxClicked(int boxID)
    {
		//先找控制大盒子狀態的component
		RewardBoxModule resultModule = null;
		foreach(RewardBoxModule module in m_BoxList)
		{
			if(module.ID == boxID)
			{
				resultModule = module;
				break;
			}
		}

		// Finds the setting whose ID matches the clicked box and opens the popup with the current
		// crowns and whether the box is already opened. The popup's claim callback is routed to
		// OnRewardClaimed.
		foreach(ChapterRewardDataSetting reward in System.Linq.Enumerable.ToList(ServerSettingManager.SharedManager.dict_AllChapterRewardSetting[chapterID].Values))
		{
			//比對退下來的ID 是否是相同的
			if(reward.settingId == boxID)
			{
				GameObject rewardPage = CommonMethod.ShowPopUpPage(m_PopupPref, false);

				rewardPage.GetComponent<ChapterRewardPopup>().OnGuildDonateRewardClaimed = OnRewardClaimed;
				rewardPage.GetComponent<ChapterRewardPopup>().SetupPageDetail(reward, CurrentCrown, resultModule.BoxState == RewardBoxModule.RewardBoxState.Opened);
				break;
			}
		}
    }

    /// <summary>
    /// Only the first box with the matching ID is switched to Opened. No other box changes.
    /// </summary>
    void OnRewardClaimed(int settingID)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getOnce);
		foreach(RewardBoxModule reward in m_BoxList)
		{
			if(reward.ID == settingID)
			{
				reward.BoxState = getState(false, true);
				break;
			}
		}
    }
}
