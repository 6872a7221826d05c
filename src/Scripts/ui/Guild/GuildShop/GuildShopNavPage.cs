/*
 * Runs the guild shop page. It loads the shop list from the server once, turns each store item
 * into a ShopItemData and hands the list to the cell group. The response in _nodeData is kept as
 * the page state: filtering, purchases and each cell's post-purchase callback all rebuild from it
 * instead of fetching again. A purchase opens a multi-purchase dialog, posts the amount, then
 * raises current_count in _nodeData and rebuilds. The reset button charges gems at a price set by
 * how many resets were already made, and it replaces the list with the server response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GuildShopNavPage : GuildSubPage
{
    [SerializeField]
    protected UILabel m_GuildPoint;

    [SerializeField]
    protected UILabel m_LabelReset;

    [SerializeField]
    protected UILabel m_ResetTime;

    [SerializeField]
    protected UIButtonModule m_BtnRefresh;

    public GameObject sortFilterPrefab;

    public ShopCellGroup shopCellGroup;

    /// <summary>
    /// Backing value for GuildPoint. It is written only through the property so the label stays in
    /// step.
    /// </summary>
    private int _guildPoint;

    /// <summary>
    /// Number of shop resets already made, taken from store_reset_count. It picks the next reset
    /// price.
    /// </summary>
    private int _refreshCount;

    /// <summary>
    /// Number of entries in guild_reset_cost, which is also the highest price tier.
    /// </summary>
    private int _maxRefreshCount;

    /// <summary>
    /// Reset price per tier, keyed by each guild_reset_cost entry's id.
    /// </summary>
    private Dictionary<int, RewardData> m_RefreshCostData;

    /// <summary>
    /// Last shop response. Every rebuild reads from it, and purchases edit it in place.
    /// </summary>
    private JSONNode _nodeData;

    /// <summary>
    /// Raw JSON of the item being bought. It is set when the item's button is pressed and read
    /// later by the confirm and success callbacks.
    /// </summary>
    private JSONNode _itemNode;

    private ShopItemCell _currentCell;

    private ShopItemData _currentShopItemData;


    /// <summary>
    /// Default filter: all three categories are shown.
    /// </summary>
    protected List<ItemFilterPopup.FilterEnum> current_filterList = new List<ItemFilterPopup.FilterEnum>()
    {
        ItemFilterPopup.FilterEnum.Fragment,
        ItemFilterPopup.FilterEnum.Item,
        ItemFilterPopup.FilterEnum.Material
    };
    protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>();


    public override void pageSignature()
    {
        this.signature = PageSignature.GuildShopNavPage;
    }


    private int refreshCost
    {
        get
        {
            // Price of the next reset: tier count+1, capped at the last tier. With 3 tiers, count
            // 0 gives tier 1, count 2 gives tier 3, and count 5 still gives tier 3. The ids in
            // guild_reset_cost must cover 1 to the tier count, or the lookup throws.
            return m_RefreshCostData[(_refreshCount >= _maxRefreshCount) ? _maxRefreshCount : (_refreshCount + 1)].Value;
        }
    }

    private void UpdateGuildPoint()
    {
        // Goes through the property so that the label shows the player's current coin total.
        GuildPoint = MainGameController.RunningGame.playerInfo.GuildCoin;
    }

    private void UpdateCell(GameObject go, object data)
    {
        JSONNode node = (JSONNode)data;
        GuildShopElement cell = go.GetComponent<GuildShopElement>();
        // Each cell calls refreshStore after its own purchase, so the whole list is rebuilt with
        // the new coin total.
        cell.EndOfTranUpdate = refreshStore;
        cell.SetupEleData(node);
    }

    public void Awake()
    {
        base.Awake();

        this.title = Localization.Get("guild") + Localization.Get("shop");
    }
    protected void OpenSortFilterPopup(PopupPageContainer popup)
    {
        // Hands the popup the current choices and has it call back when it closes.
        ItemFilterPopup filterPopup = popup as ItemFilterPopup;
        filterPopup.importSortFilterData(
            current_filterList,
            current_sortList
            );
        filterPopup.OnSortingFilterColsed = setupPetListWithSortFilter;
    }

    protected void setupPetListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList)
    {
        // Rebuilds the list from the cached _nodeData without a server call.
        current_filterList = filterList;
        current_sortList = sortList;
        List<object> dataLists = new List<object>();

       
        foreach (JSONNode node in _nodeData["store_items"].AsArray)
        {
            RewardType rewardType = (RewardType)node["asset_type"].AsInt;
            bool show = false;
            // Asset types other than fragments and items keep show false, so they are hidden
            // whatever the filter.
            switch (rewardType)
            {
                case RewardType.PetFragment:
                case RewardType.GodFragment:
                    show = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
                    break;
                case RewardType.Item:
                    ItemData itemData = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[node["asset_id"]];
                    // An item whose setting is null is always shown.
                    if (itemData == null)
                    {
                        show = true;
                        break;
                    }
                    // system_start and god_level_up_item count as Material. Every other item type
                    // counts as Item.
                    if (itemData.Item_Type == ItemData.ItemType.system_start || itemData.Item_Type == ItemData.ItemType.god_level_up_item)
                    {
                        show = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
                    }
                    else
                    {
                        show = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
                    }
                    break;
            }
            if (show)
            {
                // A floating-price item costs its base plus cost_add for each purchase this month.
                // Base 100, cost_add 10 and monthly_count 3 give 130; with floating_cost 0 the
                // price stays 100.
                int guild_point_cost = node["guild_point_cost"].AsInt + (node["floating_cost"].AsInt > 0 ? node["cost_add"].AsInt * node["monthly_count"].AsInt : 0);
                int qty_limit = node["qty_limit"].AsInt;
                // Remaining stock is qty_limit minus current_count, so 5 and 2 give 3. Unlimited
                // items (qty_limit 0 or less) or a missing current_count give 0.
                int resetCount = qty_limit > 0 && node["current_count"] != null ? qty_limit - node["current_count"].AsInt : 0;
                RewardData rewardData = new RewardData(node);
                string rewardName = Converter.GetAssetName(rewardData.RewardType, rewardData.AssetId);
                dataLists.Add(
                    new ShopItemData(
                    node,
                    rewardData,
                    ShopItemData.ItemPayment.GuildPoint,
                    guild_point_cost,
                    resetCount,
                    qty_limit,
                    string.Empty,
                    rewardName,
                    string.Empty
                    )
                    );
            }
        }
        SetDataList(dataLists);
    }

    private void refreshStore()
    {
        // Writes the player's current coin into the cached response as a string, then rebuilds
        // from it.
        _nodeData["guild_point"] = MainGameController.RunningGame.playerInfo.GuildCoin + "";
        UpdateGuildPoint();
        SetupGuildShop(_nodeData);
    }

    private void getGuildStoreData()
    {
        // Only the first call goes to the server; later calls rebuild from the cache. The loader
        // is hidden by SetupGuildShop on success, or by the last callback passed to APICall.
        if (_nodeData == null)
        {
            Utility.showLoadingIndicator(false,0.5f);
            APIRequest.APICall(APIPath.GuildShopData, NetworkHandler.HTTP_METHOD_GET, null, SetupGuildShop, () => Utility.hideHalfLoadingIndicator());
        }
        else
        {
            SetupGuildShop(_nodeData);
        }
    }

    public void Start()
    {
        base.Start();

        m_LabelReset.text = Localization.Get("resetTime") + ":";

        // Puts a single sort/filter button in the title bar. Its click opens the popup through
        // OpenSortFilterPopup.
        NavBar.shardedNavBar.setupTitleBarMode(
            NavBar.TtileBarUIMode._1SortFilterButton,
            sortFilterPrefab,
            Localization.Get("Filter"),
            false
            );
        this.startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        NavBar.shardedNavBar.sortFilterButton.openSortFilter = OpenSortFilterPopup;

        this.startupUIMode = NavBar.NavBarMode._0Normal;
        UpdateResetTime();
        getGuildStoreData();

    }

    //屬性 --------------------------------------------------------------
    public int GuildPoint
    {
        get
        {
            return _guildPoint;
        }
        set
        {
            _guildPoint = value;
            this.m_GuildPoint.text = _guildPoint + "";
        }
    }

    public int RefreshCount
    {
        get
        {
            return _refreshCount;
        }
        set
        {
            _refreshCount = value;
        }
    }

    /// <summary>
    /// Setups the guild shop.
    /// </summary>
    /// <param name="node">Node.</param>
    public void SetupGuildShop(JSONNode node)
    {
        // Hides the loader first, because this is also the request's success callback. A null node
        // clears the cache, so the next getGuildStoreData call fetches again.
        Utility.hideHalfLoadingIndicator();
        _nodeData = node;
        if (_nodeData != null)
        {
            // The price table is rebuilt from scratch, and only the first reward in each
            // reset_cost is used. A duplicate id would make Add throw.
            m_RefreshCostData = new Dictionary<int, RewardData>();
            JSONArray resetCost = _nodeData["guild_reset_cost"].AsArray;
            _maxRefreshCount = resetCost.Count;
            foreach (JSONNode cost in resetCost)
            {
                m_RefreshCostData.Add(cost["id"].AsInt, new RewardData(cost["reset_cost"][0]));
            }
            UpdateGuildPoint();
            RefreshCount = _nodeData["store_reset_count"].AsInt; 
            // Same conversion as setupPetListWithSortFilter but without filtering, so a fresh load
            // or a reset shows every item even if a filter was chosen before.
            List<object> dataLists = new List<object>();
            foreach (JSONNode node2 in _nodeData["store_items"].AsArray)
            {
                int guild_point_cost = node2["guild_point_cost"].AsInt + (node2["floating_cost"].AsInt > 0 ? node2["cost_add"].AsInt * node2["monthly_count"].AsInt : 0);

                int qty_limit = node2["qty_limit"].AsInt;
                int resetCount = qty_limit > 0 && node2["current_count"]!=null ? qty_limit - node2["current_count"].AsInt : 0;
                RewardData rewardData = new RewardData(node2);
                string rewardName = Converter.GetAssetName(rewardData.RewardType, rewardData.AssetId);
                dataLists.Add(
                    new ShopItemData(
                    node2,
                    rewardData,
                    ShopItemData.ItemPayment.GuildPoint,
                    guild_point_cost,
                    resetCount,
                    qty_limit,
                    string.Empty,
                    rewardName,
                    string.Empty
                    )
                    );
            }
            SetDataList(dataLists);
        }
    }

    public void SetDataList(List<object> dataList)
    {
        shopCellGroup.Setup(dataList, OnBtnPurhcaseClicked);
    }

    public void UpdateResetTime()
    {
        // Counts down to the start of the next local day. This page sets it only in Start.
        m_ResetTime.text = Utility.UTCTimeLeftStringByDateTime(DateTime.Today.AddDays(1));

    }

    public void OnBtnRefreshClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Asks the player to confirm paying gems at the next reset price. OnConfirmBtnCallback
        // runs on confirm.
        Utility.ShowConfirmPurchaseDialog(Localization.Get("reset") + Localization.Get("shop"), Localization.Get("reset"), RewardType.Gem, refreshCost, OnConfirmBtnCallback, null);
    }
    private void OnConfirmBtnCallback()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.GuildShopReset, NetworkHandler.HTTP_METHOD_GET, null, delegate(JSONNode response)
        {
            // refreshCost is read before the response is applied, so it logs the price that was
            // shown.
            GA.GuildShopReset(refreshCost);
            this.OnSuccessReset(response);
        }, () => Utility.hideHalfLoadingIndicator());
    }
    private void OnSuccessReset(JSONNode node)
    {
        PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("reset"), 2f, "FFFFFFFF", 10002);
        this.SetupGuildShop(node);
    }

    private int MonthlyCost(int value, int cost)
    {
        // Returns cost times (1 + 2 + ... + value). Value 3 with cost 10 gives 30 + 20 + 10 = 60.
        // A value of 1 or less returns value times cost.
        if (value > 1)
        {
            return ((value) * cost) + MonthlyCost(value - 1, cost);
        }
        else
        {
            return (value) * cost;
        }
    }

    // 按鈕事件 -----------------------------------------------------------
    public void OnBtnPurhcaseClicked(ShopItemCell cell, ShopItemData data)
    {
        // Remembers the cell and item, because the confirm and success callbacks receive only an
        // amount or a response.
        _currentCell = cell;
        _currentShopItemData = data;
        _itemNode = data.oriDataObject as JSONNode;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        int qtyLimit = 0;
        // Remaining stock counts only for limited items. 0 tells the dialog the item is unlimited.
        if (_itemNode["qty_limit"].AsInt > 0)
        {
            qtyLimit = _itemNode["qty_limit"].AsInt - _itemNode["current_count"].AsInt;
        }

        int floatingCost = 0;
        int monthlyCount = 0;

        if (_itemNode["floating_cost"].AsInt > 0)
        {
            floatingCost = _itemNode["cost_add"].AsInt;
            monthlyCount = _itemNode["monthly_count"].AsInt;

        }

        // Opens the dialog for unlimited items or when stock remains. A sold-out item shows the
        // no_item alert instead.
        if (_itemNode["qty_limit"].AsInt <= 0 || qtyLimit > 0)
        {
            Utility.ShowMultiPurchaseDialog(RewardType.GuildCoin, _itemNode["guild_point_cost"].AsInt, data.rewardData, qtyLimit, OnConfirmPurchaseClicked, floatingCost ,monthlyCount);
        }
        else
        {
            PopupAlert.ShowAlertMessage(Localization.Get("no_item"), 2f, "eb3b1e", 10002, false);
        }

    }

    /// <summary>
    /// Callback when on confirm purchase clicked.
    /// </summary>
    /// <param name="amount">Amount.</param>
    void OnConfirmPurchaseClicked(int amount)
    {

        // cost is the base price only and goes to analytics alone.
        int id = _itemNode["gift_id"].AsInt;
        int cost = _itemNode["guild_point_cost"].AsInt;
        Hashtable paramData = new Hashtable();
        paramData.Add("gift_id", id);
        paramData.Add("amount", amount);
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.GuildPurchaseGift, NetworkHandler.HTTP_METHOD_POST, paramData, delegate(JSONNode response)
        {
            GA.GuildShopBuy(id,cost, amount);
            SuccessPurchase(response);
        });

    }


    void SuccessPurchase(JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);

        // Finds the bought item in the cached list by gift_id and adds the server-reported amount
        // to its current_count if it is limited. It then rebuilds the page, and only the first
        // match is changed.
        int size = _nodeData["store_items"].AsArray.Count;

        for (int i =0 ; i< size; i++ )
        {
               if(_nodeData["store_items"][i]["gift_id"] == _itemNode["gift_id"])
               {
                   if(_nodeData["store_items"][i]["qty_limit"].AsInt > 0)
                   {
                       _nodeData["store_items"][i]["current_count"] = (_nodeData["store_items"][i]["current_count"].AsInt + node["amount"].AsInt) + "";
                   }
                   refreshStore();
                   break;
               }
           
        }

        PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("exchange"), 2f, "FFFFFFFF", 10002, false);
      
    }
}
