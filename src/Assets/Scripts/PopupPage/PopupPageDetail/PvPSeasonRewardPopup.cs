/*
 * Shows a two-tab popup of PvP rewards: a season tab filled from a server request and a daily tab
 * filled from server settings already held locally and keyed by rank. Start localizes the labels,
 * prepares the scroll pool, sends the season request, builds the daily page at once and then opens
 * the season tab. The response handler adds the player's own reward icons under one grid and
 * passes one DataSeasonReward per rank group to the scroll module, which fills its cells through
 * OnCellUpdate. Both pages clone the same reward icon prefab with the same scale and depth.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class PvPSeasonRewardPopup : PopupPageContainer 
{
	/// <summary>
	/// Page roots switched by the two tab handlers, so that after either handler runs exactly one
	/// of them is active.
	/// </summary>
	public GameObject seasonRewardPage;
	public GameObject personalRewardPage;	
	public UIButton tapSeason;
	public UIButton tapPersonal;

	[Header("- Season Reward -")]
	[SerializeField]
	protected UILabel		m_CurrentRanking;
	[SerializeField]
	protected UIGrid		m_MyRewardGrid;
	[SerializeField]
	protected RewardIconController m_RewardBoxPref;
	[SerializeField]
	protected UILabel		m_CloseLabel;
	[SerializeField]
	protected UILabel		m_SeasonEndLabel;

	private UIScrollModule 	_scrollModule;
	
	[Header("- Daily Reward -")]
	public UISprite 		m_PersonalRanking;
	public UIGrid			m_MyPersonalRewardGrid;
	/// <summary>
	/// Grids for the rank table, paired by position with S, A, B, C, D in
	/// SetPersonalRewardPageDetail.
	/// </summary>
	public List<UIGrid> 	m_PersonalRewardGrids;

	/// <summary>
	/// Called by the scroll module for each visible cell; data is one of the DataSeasonReward items
	/// handed over in SetSeasonRewardPageDetail.
	/// </summary>
	private void OnCellUpdate (GameObject go, object data) {
		PvPSeasonRewardEle ele = go.GetComponent<PvPSeasonRewardEle>();
		ele.SetupCellData((DataSeasonReward)data);
	}

	protected void Awake() {
		base.Awake();
	}

	protected void Start()
	{
		base.Start();
		TitleLabel.text = Localization.Get("pvpRewardPreview");
		m_SeasonEndLabel.text = Localization.Get("seasonRewardLabel");
		// Stays empty until the season response fills it.
		m_CurrentRanking.text = string.Empty;
		m_CloseLabel.text = Localization.Get("close");

		// Fetched before the request goes out, because the response handler passes its rank group
		// list to this module.
		_scrollModule = this.GetComponent<UIScrollModule>();

		//-- get reward data ---
		StartCoroutine(_scrollModule.initPool(4, OnCellUpdate, 1, 2));
		GetSeasonRewardData();
		
		SetPersonalRewardPageDetail();
		OnClick_TabSeason();
	}

	public void GetSeasonRewardData()
	{
		Utility.showLoadingIndicator();		
		APIRequest.APICall(APIPath.PVP_SeasonReward, NetworkHandler.HTTP_METHOD_GET, null, SetSeasonRewardPageDetail, Utility.hideHalfLoadingIndicator);
	}

	/// <summary>
	/// Handles the season reward response; a null node skips all building and only hides the
	/// loading indicator.
	/// </summary>
	public void SetSeasonRewardPageDetail(JSONNode node)
	{
		if (node != null) {
			// The ranking text wraps the whole localized string in one color; the format argument
			// closes that color before the player's ranking and reopens it after, so only the
			// ranking itself gets the second color.
			if (node["user"] != null) {
				//-- Set rewards ---
				m_CurrentRanking.text = string.Format("[623204]" + Localization.Get ("currentRankingLabel") + "[-]",
				                                      "[-]" + Converter.ColorString (node ["user"] ["user_ranking"], "A20706") + "[623204]");
					
				foreach (JSONNode reward in node["user"]["reward"].AsArray) {
					RewardIconController rewardBox = Object.Instantiate (m_RewardBoxPref) as RewardIconController;
					rewardBox.SetupRewardData(new RewardData(reward));
					rewardBox.transform.parent = m_MyRewardGrid.transform;
					rewardBox.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
					rewardBox.setDepth(60);
				}
				// Called after all icons are parented, so the grid arranges them in one pass.
				m_MyRewardGrid.Reposition();
			}				
			if (node["pvp_quarter_reward_settings"] != null) {
				List<object> list = new List<object>();
				// Group indexes start at 1, so the first settings entry becomes group 1 and the
				// second becomes group 2.
				int index = 1;
				foreach (JSONNode groupinfo in node["pvp_quarter_reward_settings"].AsArray) {
					object data = new DataSeasonReward(groupinfo, index++);
					list.Add(data);
				}
				_scrollModule.SetDataList(list);
			}
		}
		Utility.hideHalfLoadingIndicator();
	}

	public void SetPersonalRewardPageDetail()
	{
		PlayerData player = MainGameController.RunningGame.playerInfo;
		// NONE and any unlisted rank fall back to the D sprite, but the reward lookup below still
		// uses rank.ToString() as its key.
		PvPData.ERank rank = Converter.EloScoreToRank(player.PvPInfo.ELOScore);
		switch (rank) {
			case PvPData.ERank.S:
				m_PersonalRanking.spriteName = "PVPIcon_Back_S";
				break;

			case PvPData.ERank.A:
				m_PersonalRanking.spriteName = "PVPIcon_Back_A";
				break;

			case PvPData.ERank.B:
				m_PersonalRanking.spriteName = "PVPIcon_Back_B";
				break;

			case PvPData.ERank.C:
				m_PersonalRanking.spriteName = "PVPIcon_Back_C";
				break;

			case PvPData.ERank.NONE:
			case PvPData.ERank.D:
			default:
				m_PersonalRanking.spriteName = "PVPIcon_Back_D";
				break;
		}

		foreach (RewardData rewardData in ServerSettingManager.SharedManager.dict_PVPRewardPersonalRewardSetting[rank.ToString()].rewards) {
			RewardIconController rewardBox = Object.Instantiate (m_RewardBoxPref) as RewardIconController;
			rewardBox.SetupRewardData(rewardData);
			rewardBox.transform.parent = m_MyPersonalRewardGrid.transform;
			rewardBox.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
			rewardBox.setDepth(60);
		}
		m_MyPersonalRewardGrid.Reposition();

		// The grid list must hold at most five grids in S-to-D order, since index i reads this
		// fixed array.
		string[] ranking = new string[] {"S", "A", "B", "C", "D"};
		for (int i=0; i<m_PersonalRewardGrids.Count; i++) {
			UIGrid grid = m_PersonalRewardGrids[i];
			string rank_key = ranking[i];
			foreach (RewardData rewardData in ServerSettingManager.SharedManager.dict_PVPRewardPersonalRewardSetting[rank_key].rewards) {
				RewardIconController rewardBox = Object.Instantiate (m_RewardBoxPref) as RewardIconController;
				rewardBox.SetupRewardData(rewardData);
				rewardBox.transform.parent = grid.transform;
				rewardBox.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
				rewardBox.setDepth(60);
			}
			grid.Reposition();	
		}
	}

	/// <summary>
	/// Default tab, also selected at the end of Start.
	/// </summary>
	public void OnClick_TabSeason()
	{
		tapSeason.normalSprite = "Tap_2_Left_On";
		tapPersonal.normalSprite = "Tap_2_Right_Off";
		seasonRewardPage.gameObject.SetActive(true);
		personalRewardPage.gameObject.SetActive(false);
	}

	public void OnClick_TabPersonal()
	{
		tapSeason.normalSprite = "Tap_2_Left_Off";
		tapPersonal.normalSprite = "Tap_2_Right_On";
		personalRewardPage.gameObject.SetActive(true);
		seasonRewardPage.gameObject.SetActive(false);
	}
}
