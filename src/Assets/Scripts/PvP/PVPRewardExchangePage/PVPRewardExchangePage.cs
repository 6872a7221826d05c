/*
 * Runs the PvP honor-crystal exchange shop: Start shows the player's rank icon and honor amount
 * and requests the store list, and the response is kept in _node. Each load drops expired items,
 * sorts by the sort field and turns every entry into a ShopItemData that ShopCellGroup renders,
 * with OnBtnExchangeClicked as the buy handler. A click stores the chosen cell, item and raw JSON,
 * checks rank, quantity and expiry, then opens a quantity dialog whose confirmation posts the
 * purchase. On success the matching store entry's count and the player's honor are updated locally
 * and the list is rebuilt from _node.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class PVPRewardExchangePage : MonoBehaviour
{
	/// <summary>
	/// Number of FixUpdate calls between refreshes of the reset-time label.
	/// </summary>
	private const int UPDATE_FRAME = 600;

	/// <summary>
	/// Expiry value that marks an item as never expiring; it passes both the list filter and the
	/// expiry check.
	/// </summary>
	public const int HARD_CODED_NO_EXPIRY_TIME = 2000000000;

	public PagesManager NavigationPageController;

	[SerializeField]
	protected RankIconModule m_ModRankIcon;
	[SerializeField]
	protected UILabel	m_LabHonorPoint;
	[SerializeField]
	protected UILabel	m_LabCurrentGroup;
	[SerializeField]
	protected UILabel	m_LabResetTitle;
	[SerializeField]
	protected UILabel	m_LabResetTime;

	[SerializeField]
	protected GameObject _listCellPrefab;

	public ShopCellGroup shopCellGroup;

	/// <summary>
	/// Last store list response; SuccessPurchase edits its entries in place, and filtering rebuilds
	/// the list from it.
	/// </summary>
	private JSONNode _node;
	bool isResetPosition = false;
	int _currentFrame = 0;
	ShopItemCell _currentCell;
	ShopItemData _currentShopItemData;
	/// <summary>
	/// Raw JSON of the item clicked last; the confirm and success handlers read gift_id and
	/// exploits_cost from it.
	/// </summary>
	private JSONNode _nodeData;

	/// <summary>
	/// Categories currently shown; all three start enabled, and the filter popup replaces this
	/// list.
	/// </summary>
	protected List<ItemFilterPopup.FilterEnum> current_filterList 	= new List<ItemFilterPopup.FilterEnum>()
	{
		ItemFilterPopup.FilterEnum.Fragment,
		ItemFilterPopup.FilterEnum.Item,
		ItemFilterPopup.FilterEnum.Material,
	};
	protected List<ItemFilterPopup.SortingEnum> current_sortList 	=  new List<ItemFilterPopup.SortingEnum>()
	{
	};

	#region Response Handler

	/// <summary>
	/// Builds the list first, then hides the indicator.
	/// </summary>
	private void onGetPVPStpreListCallback(JSONNode responseJSONNode)
	{
		onExchangeListLoaded(responseJSONNode);
		Utility.hideHalfLoadingIndicator();
	}

	#endregion

	#region UI Update Methods

	private void UpdateHonor()
	{
		m_LabHonorPoint.text = MainGameController.RunningGame.playerInfo.HonorCrystalAmout.ToString();
	}

	// Update the Cell of Exchange List
	private void ExchangeCellUpdate(GameObject go, object data)
	{
		// Registers RefreshDisplayData so that a purchase made inside the cell also refreshes the
		// honor label.
		JSONNode item = (JSONNode)data;
		PvPRewardExchangeElement ele = go.GetComponent<PvPRewardExchangeElement>();
		ele.ExechangeClicked = RefreshDisplayData;
		ele.SetupEleData(item);
	}
	
	void onExchangeListLoaded(JSONNode itemListNode)
	{
		List<JSONNode> exchangeList = new List<JSONNode>();

		// Cached so that filtering and purchase updates can rebuild the list without a new
		// request.
		_node = itemListNode;

		foreach (var item in itemListNode["store_items"].AsArray)
		{
			int expiryTime = item["expiry_time"].AsInt;  //檢查兌換時間
			// Example: expiry_time 2000000000 is kept at any time; any other value is kept only
			// while it is later than the current Unix time.
			if (expiryTime == HARD_CODED_NO_EXPIRY_TIME || expiryTime > Utility.CurrentUnixTime())
			{
				exchangeList.Add(item);
			}
		}

		exchangeList.Sort(SortReward);

		List<object> tempData = new List<object>();

		foreach (var item in exchangeList)
		{
            
			int cost = item["exploits_cost"].AsInt;
			int qtyLimit = item["qty_limit"].AsInt;
			// Example: qty_limit 5 with current_count 2 gives 3; a qty_limit of 0 or less, or a
			// missing current_count, gives 0.
			int remainQty =  (qtyLimit > 0 && item["current_count"] != null) ? qtyLimit - item["current_count"].AsInt : 0;
			
			RewardData rewardData = new RewardData(item);
			
			string mItemName 		= Converter.GetAssetName(rewardData.RewardType,rewardData.AssetId);

            tempData.Add(new ShopItemData(item, rewardData, ShopItemData.ItemPayment.PvPPoint, cost, remainQty, qtyLimit, string.Empty, mItemName, string.Empty));
		}

        SetDataList(tempData);   
	}

    public void SetDataList(List<object> dataList)
	{
		shopCellGroup.Setup(dataList, OnBtnExchangeClicked);
	}

	// Sort the data in Exchnage Page
	int SortReward(object a, object b)
	{
		// Orders ascending by the sort field; equal values return 0, and List.Sort is not stable,
		// so tied items may change order between loads.
		JSONNode node0 = (JSONNode)a;
		JSONNode node1 = (JSONNode)b;

		PvPData.ERank rank0 = (PvPData.ERank)node0["store_id"].AsInt;
		PvPData.ERank rank1 = (PvPData.ERank)node1["store_id"].AsInt;
		PvPData.ERank myrank = Converter.EloScoreToRank(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore);

		int sort0 = node0["sort"].AsInt;
		int sort1 = node1["sort"].AsInt;

		if (sort0 > sort1)
			return 1;
		else if (sort0 < sort1)
			return -1;

		return 0;
	}

	/// <summary>
	/// Hands the current filter and sort lists to the popup and registers
	/// setupPetListWithSortFilter to receive the choice when it closes; popup must be an
	/// ItemFilterPopup.
	/// </summary>
	public void OpenSortFilterPopup(PopupPageContainer popup)
	{
		ItemFilterPopup item = popup as ItemFilterPopup;

		item.importSortFilterData(this.current_filterList,this.current_sortList);
		item.OnSortingFilterColsed = setupPetListWithSortFilter;
	}

	/// <summary>
	/// Rebuilds the shop from the cached _node, keeping only entries whose type matches an enabled
	/// category, then applies the same sort and ShopItemData mapping as onExchangeListLoaded.
	/// </summary>
	protected void setupPetListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList)
	{
		current_filterList = filterList;
		current_sortList = sortList;

		List<JSONNode> exchangeList = new List<JSONNode>();

		List<object> tempData = new List<object>();

		foreach (var item in _node["store_items"].AsArray)
		{
			RewardType rewardType =  (RewardType)item["asset_type"].AsInt;
			bool isMatch = false;
			
			// Only pet fragments, god fragments and items can match; every other asset type leaves
			// isMatch false and is dropped.
			switch(rewardType)
			{
			case RewardType.PetFragment:
			case RewardType.GodFragment:
				isMatch = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
				break;
			case RewardType.Item:
				// Items are split by their base info: material and god_level_up_item go under
				// Material, and all other item types go under Item.
				var getItemData = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[item["asset_id"]];
				if(getItemData == null)
				{
					//資料庫找不到這筆資料,先加到item裡,以免遊戲crash
					isMatch = true;
				}
				else if(getItemData.Item_Type == ItemData.ItemType.material || getItemData.Item_Type == ItemData.ItemType.god_level_up_item)
				{
					isMatch = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);					
				}
				else
				{
					isMatch = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
				}
				break;
			}

			if(isMatch)
				exchangeList.Add(item);
		}

		exchangeList.Sort(SortReward);

		foreach (var item in exchangeList)
		{
			int cost = item["exploits_cost"].AsInt;
			int qtyLimit = item["qty_limit"].AsInt;
			int remainQty =  (qtyLimit > 0 && item["current_count"] != null) ? qtyLimit - item["current_count"].AsInt : 0;

			RewardData rewardData = new RewardData(item);

			string mItemName 		= Converter.GetAssetName(rewardData.RewardType,rewardData.AssetId);

            tempData.Add(new ShopItemData(item, rewardData, ShopItemData.ItemPayment.PvPPoint, cost, remainQty, qtyLimit, string.Empty, mItemName, string.Empty));
		}

        SetDataList(tempData);   
	}


	void onListEleClicked(ListEleBase sender)
	{
	}

	// Update the Info in Exchage Panel
	private void UpdatePlayerInfo()
	{
		// The rank icon shows the rank derived from the player's ELO score, and
		// CheckItemPurchasable compares against this icon.
		m_ModRankIcon.Rank = Converter.EloScoreToRank(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore);
		UpdateHonor();
	}


	#endregion

	#region Life Cycle

	void Start()
	{
		//HardCoded Texts
		m_LabHonorPoint.text = Localization.Get("honorCrystal");
		m_LabCurrentGroup.text = Localization.Get("group");
		m_LabResetTitle.text = Localization.Get("resetTime");

		// Counts down to the start of the next day as given by DateTime.Today.
		m_LabResetTime.text = Utility.UTCTimeLeftStringByDateTime(System.DateTime.Today.AddDays(1));

		UpdatePlayerInfo();
		GetExchangeList();
	}

	void Update()
	{
		
	}

	// 每 UPDATE_FRAME frame 跑一次
	void FixUpdate()
	{
		// Each call advances the counter; on the 600th call it resets to 0 and the reset-time text
		// is recomputed.
		_currentFrame++;
		if(_currentFrame >= UPDATE_FRAME)
		{
			_currentFrame = 0;
			m_LabResetTime.text = Utility.UTCTimeLeftStringByDateTime(System.DateTime.Today.AddDays(1));
		}
	}

	#endregion

	#region Call API & API callbacks

	public void GetExchangeList()
	{
		Utility.showLoadingIndicator();
		APIRequest.APICall(APIPath.PVP_store_list,
		                      NetworkHandler.HTTP_METHOD_GET, // POST or GET
		                      null, //Hashtable
		                      onGetPVPStpreListCallback,
		                      Utility.hideHalfLoadingIndicator);
	}

	/// <summary>
	/// Only the honor label is refreshed; the list itself is rebuilt elsewhere.
	/// </summary>
	public void RefreshDisplayData()
	{
		UpdateHonor();
	}

	/// <summary>
	/// Handles the purchase response: finds the store entry with the same gift_id as _nodeData,
	/// adds the bought amount to its count when it has a limit, subtracts the cost from the local
	/// honor amount and rebuilds the list from _node.
	/// </summary>
	private void SuccessPurchase(JSONNode node)
	{
		Utility.hideHalfLoadingIndicator();
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);
		
		int arraySize = _node["store_items"].AsArray.Count;
		for (int i = 0; i < arraySize; i++)
		{
			if (_node["store_items"][i]["gift_id"] == _nodeData["gift_id"])
			{
				if (_node["store_items"][i]["qty_limit"].AsInt > 0)
				{
					// Stored back as a string; example: count 2 plus amount 3 becomes "5".
					_node["store_items"][i]["current_count"] =_node["store_items"][i]["current_count"].AsInt+node["amount"].AsInt+"";
				}
				// Example: exploits_cost 30 and amount 3 deduct 90 honor.
				int cost = _nodeData["exploits_cost"].AsInt * node["amount"].AsInt;
				MainGameController.RunningGame.playerInfo.HonorCrystalAmout -= cost;
				RefreshDisplayData();
				// Rebuilding runs the list through the expiry filter and sort again, so the cells
				// show the new remaining counts.
				onExchangeListLoaded(_node);
				break;
			}
		}
		
		// Shown even when no entry matched.
		PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("exchange"), 2.0f);
	}

    #endregion

    /// <summary>
    /// Keeps the clicked cell, its data and its raw JSON in fields before checking, because the
    /// confirm and success handlers run later and read them.
    /// </summary>
    public void OnBtnExchangeClicked(ShopItemCell cell, ShopItemData data)
    {
		_currentCell = cell;
		_currentShopItemData = data;
		_nodeData = data.oriDataObject as JSONNode;

		PvPExchangeError errorCode = CheckItemPurchasable();
		if (errorCode == PvPExchangeError.PEE_None)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			int exchangeMax = 0;
			// exchangeMax stays 0 for items without a positive limit; example: limit 5 and count 3
			// allow up to 2.
			if (_nodeData["qty_limit"].AsInt > 0) {
				exchangeMax = _nodeData["qty_limit"].AsInt - _nodeData["current_count"].AsInt;
			}
			if (_nodeData["qty_limit"].AsInt <= 0 || exchangeMax > 0) {
				Utility.ShowMultiPurchaseDialog(RewardType.Honor, _nodeData["exploits_cost"].AsInt,
				                                _currentShopItemData.rewardData, exchangeMax,
				                                OnConfirmPurchaseClicked, 0, 0);
			}
			else {
				PopupAlert.ShowAlertMessage(Localization.Get("no_item"), 2.0f, "eb3b1e");
			}
		}
		else
		{
			ShowErrorMsg(errorCode);
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
		}
    }
    
    /// <summary>
    /// id and price are copied into locals, so the success callback reports the values of the item
    /// that was clicked when the request was sent.
    /// </summary>
    void OnConfirmPurchaseClicked(int amount)
    {
		int id = _nodeData["gift_id"].AsInt;
		int price = _nodeData["exploits_cost"].AsInt;
		
		Hashtable parameters = new Hashtable();
		parameters.Add("gift_id", id);
		parameters.Add("amount", amount);
		Utility.showLoadingIndicator();
		
		APIRequest.APICall(APIPath.PVP_purchase_gift, NetworkHandler.HTTP_METHOD_POST, parameters, (json)=>{GA.ExchangePVP(id, price, amount);SuccessPurchase(json);}, null);
	}

	/// <summary>
	/// Maps an error code to a localized notice; PEE_None, PEE_MAX and any other unlisted code show
	/// nothing.
	/// </summary>
	private void ShowErrorMsg(PvPExchangeError ErrorCode)
    {
		string msg = string.Empty;

        switch (ErrorCode)
        {
			case PvPExchangeError.PEE_Rank:
				msg = Localization.Get("peeRank");
				break;

			case PvPExchangeError.PEE_Quantity:
				msg = Localization.Get("peeQuantity");
				break;

			case PvPExchangeError.PEE_Expired:
				msg = Localization.Get("peeExpired");
				break;
		}

		if(msg != string.Empty)
		{
			Utility.ShowAlertMessageBox(Localization.Get("notice"), msg, string.Empty, null, NGUIText.Alignment.Center);
		}
    }
      

	/// <summary>
	/// Checks in order: missing item data, rank, purchase limit, expiry; the first check that fails
	/// decides the code.
	/// </summary>
	private PvPExchangeError CheckItemPurchasable()
	{
		if (this._nodeData == null)
			return PvPExchangeError.PEE_MAX;


		// Fails when the rank icon's value is greater than the rank derived from the player's ELO
		// score.
		if (this.m_ModRankIcon.Rank > Converter.EloScoreToRank(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore))
		{
			return PvPExchangeError.PEE_Rank;
		}

		int qty = this._nodeData["qty_limit"].AsInt;
		// A limit of 0 or less counts as no limit, so only positive limits are checked.
		if (qty > 0 && this._nodeData["current_count"].AsInt >= qty)
		{
			return PvPExchangeError.PEE_Quantity;
		}

		int expiryTime = this._nodeData["expiry_time"].AsInt;
		if (expiryTime != HARD_CODED_NO_EXPIRY_TIME && expiryTime < Utility.CurrentUnixTime())
		{
			return PvPExchangeError.PEE_Expired;
		}

		return PvPExchangeError.PEE_None;
	}
}
