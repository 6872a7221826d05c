/*
 * Lists every level mission from the server settings in a pooled scroll view, with collected
 * missions sorted last. Start builds a four-cell pool and fills it, and each cell is bound to a
 * LevelMissionData and given ClaimLevelRewardCallback. After a claim, the response's bitmasks are
 * copied into the player data, the list is rebuilt so order and statuses show the claim, and a
 * success alert appears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LitJson;
using SimpleJSON;

using Cell = UIScrollModule.Cell;

public class LevelRewardPage : PageControllerBase {
	
	public delegate void OnQuestDataUpdateDelegate();
	public OnQuestDataUpdateDelegate OnQuestDataUpdate;
	public ImageFromFile bgLoader;
	public ImageFromFile topLoader;
	public GameObject overleyPanel;
	
	private UIScrollModule _scrollModule;

	private List<object> m_LevelMissionDataList = new List<object>();

	public override void pageSignature() {
		signature = PageSignature.LevelRewardPage;
	}

	/// <summary>
	/// Collected missions sort after the rest, and within each group lower target levels come
	/// first. An active level-10 mission comes before a collected level-5 one, and two active
	/// missions with equal targets compare equal.
	/// </summary>
	int SortQuestData(object a, object b)
	{		
		LevelMissionData aData = (LevelMissionData)a;
		LevelMissionData bData = (LevelMissionData)b;
		
		if (aData.Status == LevelMissionData.MissionStatus.Collected && bData.Status != LevelMissionData.MissionStatus.Collected)
		{
			return 1;
		}
		
		if (aData.Status != LevelMissionData.MissionStatus.Collected && bData.Status == LevelMissionData.MissionStatus.Collected)
		{
			return -1;
		}
		
		if (aData.TotalCount < bData.TotalCount)
		{
			return -1;
		}
		else if (aData.TotalCount > bData.TotalCount)
		{
			return 1;
		}
		
		if (bData.TotalCount < aData.TotalCount)
		{
			return 1;
		}
		else if (bData.TotalCount > aData.TotalCount)
		{
			return -1;
		}
		
		return 0;
	}
	
	void UpdateQuestCellFunction(GameObject go, object data)
	{
		LevelRewardElement element = go.GetComponent<LevelRewardElement>();

		element.SetupQuestCell((LevelMissionData)data);
		element.ClaimLevelRewardCallback = ClaimLevelRewardCallback;
	}

	private void SetupRewardData() {
		_scrollModule.SetDataList (getRewardData ());
	}

	private List<object> getRewardData()
	{
		// A fresh list is built from the settings dictionary on each call, so the scroll module
		// gets a new list reference on every refresh.
		m_LevelMissionDataList = new List<object>();
		foreach (LevelMissionData questData in ServerSettingManager.SharedManager.dict_AllLevelMissionData.Values.ToList())
		{
			m_LevelMissionDataList.Add(questData);
		}
		
		m_LevelMissionDataList.Sort(SortQuestData);

		return m_LevelMissionDataList;
	}
	
	// @override
	public override void Start()
	{
		base.Start ();

		title = "升級獎勵";

		_scrollModule = this.GetComponent<UIScrollModule>();
		_scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
		StartCoroutine(_scrollModule.initPool(4, UpdateQuestCellFunction));

		SetupRewardData();
	}
	
	public override IEnumerator willAppear() {
		bgLoader.LoadTex ();
		topLoader.LoadTex ();
		
		return base.willAppear ();
	}
	
	public override void didDisappear() {
		base.didDisappear ();
		
		bgLoader.Unload ();
		topLoader.Unload ();
	}

	/// <summary>
	/// Hides the indicator shown by LevelRewardElement.ClaimReward, then updates the statuses
	/// before rebuilding the list.
	/// </summary>
	void ClaimLevelRewardCallback(JSONNode responseNode){

		Utility.hideHalfLoadingIndicator();

		RefreshQuestDataCallback(responseNode);
		SetupRewardData();
		PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("collect"), 2.0f, "FFFFFFFF");
	}

	void RefreshQuestDataCallback(JSONNode responseNode){
		PlayerData data = MainGameController.RunningGame.playerInfo;

		// Each key is optional, and only keys present in the response change the player's masks.
		// The value is parsed as an unsigned bitmask, and LevelMissionData.Status reads bit ID
		// minus one from it.
		if (responseNode ["reward_data_1"] != null) {
			data.allLevelMissionStatus1 = uint.Parse (responseNode ["reward_data_1"].Value);
		}			

		if (responseNode ["reward_data_2"] != null) {
			data.allLevelMissionStatus2 = uint.Parse (responseNode ["reward_data_2"].Value);
		}
	}

	public delegate void UpdateNotifiationDelegate();
	public UpdateNotifiationDelegate UpdateNotification;

	void OnDisable(){
		UpdateNotification ();
	}
}
