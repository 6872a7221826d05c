/*
 * Popup for spending materials on a guild building's experience, and for opening the level-up page
 * once that experience reaches the next level. SetupData must run first: it builds one material
 * cell per material entry into need_materialList, which levelupResponse later indexes in the same
 * order. Each cell reports quantity changes to onItemQTYChanged, which records them in
 * _selectedItems. btn_confirmClicked either opens the level-up page or sends the selected items.
 * Both routes end in levelupResponse, which refreshes the building data, the cells and the button,
 * then plays an effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using SimpleJSON;

public class GuildBuildingUpgradePage : PopupPageContainer {

	#region delegate functions
	public delegate void ClosePetQualityPageDelegate(GuildBuildingItem newData);
	public ClosePetQualityPageDelegate onQualityUp;
	#endregion

	#region unity connection
	[SerializeField] private UILabel lb_Title;
	[SerializeField] private UIScrollView _scrollView;
	[SerializeField] private UIButton btn_qualityUp;
	[SerializeField] private UIGrid _listGrid;
	[SerializeField] private UILabel lb_qualityBtn;
	[SerializeField] private UILabel lb_close;

	[SerializeField] private GameObject _listCellPrefab;
	[SerializeField] private GuildBuildingCell _buildingCell;

	public GameObject levelUpPopupPrefab;

	[SerializeField] protected List<GuildBuildingMaterialCell> need_materialList = new List<GuildBuildingMaterialCell>();
	#endregion

	#region private field
	protected GuildBuildingItem _buildingData;
	/// <summary>
	/// Maps an item id to the quantity chosen across cells; an entry set to zero is removed.
	/// </summary>
	private Dictionary<string, int> _selectedItems = new Dictionary<string, int>();
	#endregion



	private void Awake() {
		base.Awake();

		lb_qualityBtn.text = Localization.Get("upgrade");
		lb_close.text = Localization.Get("close");
		lb_Title.text = Localization.Get("guildBuildingUpgrade");
		btn_qualityUp.isEnabled = false;
	}
	// Use this for initialization
	void Start () {
		base.Start();

		_scrollView.ResetPosition();
	}

	void Update() {

	}

	#region logic control
	/// <summary>
	/// Runs as a coroutine so long material lists spread across frames. It yields after the cells
	/// at indexes 5, 10, 15 and so on, and repositions the grid after each cell so a partial list
	/// is already laid out.
	/// </summary>
	public IEnumerator SetupData(GuildBuildingItem buildingData) {
		_buildingData = buildingData;
		_buildingCell.ImportData(buildingData);

		bool canQualityUp = true;

		//create item list
		PlayerData player = MainGameController.RunningGame.playerInfo;

		Utility.showLoadingIndicator(false, 0.1f);
		for(int i= 0; i < buildingData.MaterialList.Count; i++) {
			GameObject go = GameObject.Instantiate(_listCellPrefab) as GameObject;
			go.transform.parent = _listGrid.gameObject.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;

			GuildBuildingMaterialCell cell = go.GetComponent<GuildBuildingMaterialCell>();

			ItemData requestItem = buildingData.MaterialList[i];

			int playerQTY = 0;
			if(player.itemDict.ContainsKey(requestItem.Item_id)) {
				playerQTY = player.itemDict[requestItem.Item_id].ItemQTY;

				// The shown quantity is what the player owns, minus this entry's required amount
				// once for each earlier entry with the same id. For example, owning 10 of an item
				// listed at indexes 0 and 2 with 3 required each, the second cell shows 7.
				for(int j= 0; j < i; j++) {
					ItemData checkedRequestItem = buildingData.MaterialList[j];

					if(checkedRequestItem.Item_id.Equals(requestItem.Item_id)) {
						playerQTY -= requestItem.ItemQTY;
					}
				}
			}

			cell.setupItem(requestItem, playerQTY, false);
			need_materialList.Add(cell);
			cell.OnItemQTYChanged = onItemQTYChanged;

			_listGrid.enabled = true;
			_listGrid.Reposition();
			if(i % 5 == 0 && i > 0) {
				yield return new WaitForEndOfFrame();
			}
		}

		_listGrid.enabled = true;
		_listGrid.Reposition();
		UpdateButton();
		Utility.hideHalfLoadingIndicator();
	}

	public void UpdateButton()
	{
		// Enabled only when the stored experience exactly equals the next level's base, with the
		// label "upgrade"; otherwise the button is disabled and reads "donate" until a selection
		// re-enables it.
		bool qualityUp = (_buildingCell.GuildBuildingData.EXP == _buildingCell.NextLevelBaseExp());
		btn_qualityUp.isEnabled = qualityUp;
		lb_qualityBtn.text = qualityUp ? Localization.Get("upgrade"): Localization.Get("donate");
	}

	/// <summary>
	/// The level check calls calculateTotalAddedExp before the new quantity is stored, so it sees
	/// the selection as it stood. Once that total meets the next level, an increase is undone with
	/// ReduceItem and not recorded, while decreases still go through.
	/// </summary>
	void onItemQTYChanged(GuildBuildingMaterialCell cell, int qty, bool skipExpChangeChecking=false, bool fromResponse=false)
	{
		bool qualityUp = (_buildingCell.GuildBuildingData.EXP + calculateTotalAddedExp() >= _buildingCell.NextLevelBaseExp());

		if(qualityUp) {
			if(!this._selectedItems.ContainsKey(cell.ItemData.Item_id) || this._selectedItems[cell.ItemData.Item_id] < qty) {
				cell.ReduceItem(true);
				return;
			}
		}

		this._selectedItems[cell.ItemData.Item_id] = qty;
		if(this._selectedItems[cell.ItemData.Item_id] == 0) {
			this._selectedItems.Remove(cell.ItemData.Item_id);
		}

		if(!skipExpChangeChecking) {
			if(!_buildingCell.AddExpPreview(fromResponse ? 0 : calculateTotalAddedExp())) {
				cell.ReduceItem(true);
			} else {
			}

		}
	}

	/// <summary>
	/// Each selected item is worth the integer in the last three characters of its id, times 5,
	/// times the chosen quantity. For example, an id ending in 012 chosen twice gives 12 × 5 × 2 =
	/// 120. A non-numeric ending counts as 0, and every key needs at least three characters for
	/// Substring.
	/// </summary>
	private long calculateTotalAddedExp() {
		int value = 0;
		long totalValue = 0;
		foreach(KeyValuePair<string, int> pair in _selectedItems) {
			int.TryParse(pair.Key.Substring(pair.Key.Length - 3, 3), out value);
			totalValue += value * 5 * pair.Value;
		}

		bool qualityUp = (_buildingCell.GuildBuildingData.EXP >= _buildingCell.NextLevelBaseExp());
		// As a side effect, the confirm button is enabled when experience already suffices or any
		// experience is pending.
		btn_qualityUp.isEnabled = qualityUp || (!qualityUp && totalValue > 0);

		return totalValue;
	}

	public void btn_confirmClicked() {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

		// At or past the threshold the button levels up instead of donating, and the level-up
		// page's callback feeds its response into levelupResponse.
		if(_buildingCell.GuildBuildingData.EXP >= _buildingCell.NextLevelBaseExp()) {
			GameObject go = CommonMethod.ShowPopUpPage(levelUpPopupPrefab, false);
			if(go.GetComponent<GuildBuildingLevelUpPage>() != null) {
				go.GetComponent<GuildBuildingLevelUpPage>().Setup(_buildingData);
				go.GetComponent<GuildBuildingLevelUpPage>().onQualityUp = delegate(JSONNode responseObject) {
					StartCoroutine(levelupResponse(responseObject));
				};
			}

			return;
		}

		//check upgrade
		JSONNode param = JSON.Parse("{}");
		param.Add("building_id", new JSONData(_buildingData.ID));

		JSONNode items = JSON.Parse("[]");
		foreach(KeyValuePair<string, int> pair in _selectedItems) {
			JSONNode itemJson = JSON.Parse("{}");
			itemJson.Add("item_id", new JSONData(pair.Key));
			itemJson.Add("value", new JSONData(pair.Value));

			items.Add(itemJson);
		}
		param.Add("items", items);

		Hashtable table = new Hashtable();
		table.Add("data", param);

		Utility.showLoadingIndicator(isFullLoading: false, showIconDelay: 0f);
		APIRequest request = new APIRequest(APIPath.GuildBuildingUpdate, NetworkHandler.HTTP_METHOD_POST, table);
		APIRequester.OnAPISuccessResponse successCB = delegate(SimpleJSON.JSONNode responseObject) {

			GA.GuildBuildUp(_buildingData.ID, _selectedItems);
			
			StartCoroutine(levelupResponse(responseObject));
			
		};
		
		// Closes every popup, this page included, and asks the navigation page to reload its
		// detail when that page exists.
		APIRequester.OnAPIFailedResponse failed = delegate(UnityEngine.WWW www, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
			MainGameController.RunningGame.pageManager.removeAllPopupPage();

			if(GuildBuildingNavPage.instance != null) {
				GuildBuildingNavPage.instance.getDetail();
			}
		};
		
		APIRequester.Instance.SendAPIRequestWithResponse(request, successCB, failed, 15f, 30);
		
	}

	/// <summary>
	/// Each meta_value key that names a known building updates that building's settings, and
	/// unknown keys are skipped. This page's cell is then reimported from its own building's entry.
	/// </summary>
	protected IEnumerator levelupResponse(SimpleJSON.JSONNode responseObject) {
		int beforeLv = _buildingCell.GuildBuildingData.Level;


		foreach(string mainLevelKey in responseObject["meta_value"].Keys) {
			if(ServerSettingManager.SharedManager.dict_GuildBuildingsInfo.ContainsKey(mainLevelKey)) {
				ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[mainLevelKey].UpdateMeta(responseObject["meta_value"][mainLevelKey]);
			}
		}

		_buildingCell.ImportData(ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[_buildingData.ID]);

		Stopwatch watch = new Stopwatch();
		//create item list
		PlayerData player = MainGameController.RunningGame.playerInfo;
		// The stopwatch runs across cells and is zeroed only after yielding, so the loop yields a
		// frame once 10 ms of refresh work has built up.
		for(int i= 0; i < _buildingData.MaterialList.Count; i++) {
			watch.Start();
			GuildBuildingMaterialCell cell = need_materialList[i];

			ItemData requestItem = _buildingData.MaterialList[i];

			int playerQTY = 0;
			if(player.itemDict.ContainsKey(requestItem.Item_id)) {
				playerQTY = player.itemDict[requestItem.Item_id].ItemQTY;
			}

			cell.setupItem(requestItem, playerQTY, true);
			
			if (watch.ElapsedMilliseconds >= 10) {
				yield return new WaitForEndOfFrame();
				watch.Reset();
			}
		}

		_buildingCell.ResetCurrentEXP();
		if(onQualityUp!=null)
			onQualityUp(_buildingData);

		//animation
		GameObject _animationObj = null;
		string aniName = string.Empty;

		int afterLv = _buildingCell.GuildBuildingData.Level;
		if(afterLv > beforeLv) {
			_animationObj = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp_Burst"));	
			aniName = "Play";
			SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
		} else {
			_animationObj = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
			aniName = "play";
			SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingEXP);
		}

		UpdateButton();
		
		_animationObj.transform.parent = _buildingCell.IconSprite.gameObject.transform;
		_animationObj.transform.localScale = Vector3.one;
		_animationObj.transform.localPosition = Vector3.zero;
		Utility.ResetRenderOrder(_animationObj, 211, true);
		
		SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();
		// The effect is destroyed after 4 seconds only when it has a SkeletonAnimation child.
		if(skeAnim != null) {
			skeAnim.state.SetAnimation(0, aniName, false);
			GameObject.Destroy(_animationObj, 4);
		}
		
		Utility.hideHalfLoadingIndicator();
	}


	#endregion
}
