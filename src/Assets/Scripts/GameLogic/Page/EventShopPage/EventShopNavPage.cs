/*
 * Builds the event shop list for one stage from the server's item settings and the user's purchase
 * record, hands it to a ShopCellGroup, and runs purchases. SetupEventShop has to run first,
 * because it sets _stageID, which both the point lookup and the filtered rebuild read. A cell
 * click stores the chosen cell data and setting in fields and opens a multi-purchase dialog; its
 * confirm posts a purchase request. The success handler reloads the user's shop data from the
 * response and then updates the point label and that one cell's remaining count. The sort/filter
 * popup returns its choices through a callback that rebuilds the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class EventShopNavPage : MonoBehaviour
{
    [SerializeField]
    protected UILabel m_EventPoint;
    public UI2DSprite eventPointIcon;

    [SerializeField]
	protected UIButtonModule m_BtnRefresh;
    
    public GameObject sortFilterPrefab;
    public ShopCellGroup shopCellGroup;

    /// <summary>
    /// Point balance behind EventPoint; it is written only through that setter, so the label always
    /// shows this value.
    /// </summary>
    private int _eventPoint;
    private string _stageID;

    /// <summary>
    /// These three fields are set on each cell click and read later by OnConfirmPurchaseClicked and
    /// SuccessPurchase, so a purchase always acts on the last cell clicked.
    /// </summary>
    private ShopItemCell _currentCell;
    private ShopItemData _currentShopItemData;
    private EventShopItemSetting _currentItemSetting;

    /// <summary>
    /// All three filter categories start enabled, so the first filtered rebuild keeps every item
    /// type.
    /// </summary>
    protected List<ItemFilterPopup.FilterEnum> current_filterList = new List <ItemFilterPopup.FilterEnum>(){
        ItemFilterPopup.FilterEnum.Fragment,
        ItemFilterPopup.FilterEnum.Item,
        ItemFilterPopup.FilterEnum.Material
        };
        
    protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>();

    private void UpdateEventPoint()
    {
        // A stage with no entry in the user's point map shows 0 points.
        EventPoint = MainGameController.RunningGame.userEventShopData.eventPoints.ContainsKey(_stageID) ? 
            MainGameController.RunningGame.userEventShopData.eventPoints[_stageID] : 0;
    }

    public void OpenSortFilterPopup(PopupPageContainer popup)
    {
        ItemFilterPopup itemFilterPopup = popup as ItemFilterPopup;
        // The popup opens with the lists from the last filter choice, or the defaults above.
        itemFilterPopup.importSortFilterData(current_filterList, current_sortList);
        // Closing the popup calls setupPetListWithSortFilter with the chosen lists, and that call
        // rebuilds the list.
        itemFilterPopup.OnSortingFilterColsed = new ItemFilterPopup.OnClosedDelegate(setupPetListWithSortFilter);
    }
        
    protected void setupPetListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList)
    {
        // The chosen lists are kept so that the next OpenSortFilterPopup starts from them.
        current_filterList = filterList;
        current_sortList = sortList;

        List<object> dataList = new List<object>();
        UserEventShopData userData = MainGameController.RunningGame.userEventShopData;
        foreach (EventShopItemSetting itemData in ServerSettingManager.SharedManager.dict_EventShopContentSetting[_stageID])
        {
            RewardType rewardType = itemData.item.RewardType;
            bool isInDisplay = false;
            // Fragments show only under Fragment. Normal and god_level_up_item items count as
            // Material, and any other item type counts as Item. Every other reward type is always
            // shown.
            switch (rewardType)
            {
                case RewardType.PetFragment:
                case RewardType.GodFragment:
                    isInDisplay = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
                    break;
                case RewardType.Item:
                    ItemData itemTypeData = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[itemData.item.AssetId];
                    // An item with no base info is shown whatever the filter is.
                    if (itemTypeData == null)
                    {
                        isInDisplay = true;
                        break;
                    }

                    if (itemTypeData.Item_Type == ItemData.ItemType.normal || itemTypeData.Item_Type == ItemData.ItemType.god_level_up_item)
                    {
                        isInDisplay = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
                    }
                    else
                    {
                        isInDisplay = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
                    }
                    break;
                default:
                    isInDisplay = true;
                    break;
            }

            if (isInDisplay)
            {
                // Remaining count: with a limit of 5 and 2 recorded purchases this is 3, and a
                // limit of 0 or less passes through unchanged. Unlike SetupEventShop, this path
                // passes an empty asset name.
                int actualCanPurchaseCount = itemData.limit > 0 ? (itemData.limit - (userData.purchaseRecord.ContainsKey(itemData.settingId) ? userData.purchaseRecord[itemData.settingId] : 0)) : itemData.limit;
                dataList.Add(new ShopItemData(itemData, itemData.item, ShopItemData.ItemPayment.EventPoint, (float)itemData.cost, actualCanPurchaseCount,
                                              itemData.limit, itemData.eventId, string.Empty, string.Empty));
            }
        }

        SetDataList(dataList);
    }

    #region MonoBehaviour Methods

    public int EventPoint
    {
        get { return _eventPoint; }
        set
        {
            _eventPoint = value;
            // Appending string.Empty turns the number into label text, for example 120 becomes
            // "120".
            m_EventPoint.text = _eventPoint + string.Empty;
        }
    }

    public void Start()
	{
	}

    #endregion

	public void SetupEventShop(string stageID)
	{
        Utility.hideHalfLoadingIndicator();
        _stageID = stageID;
        // The point icon is chosen from the stage id.
        eventPointIcon.sprite2D = Converter.GetEventPointIcon(stageID);

        UpdateEventPoint();

        List<object> dataList = new List<object>();
        UserEventShopData userData = MainGameController.RunningGame.userEventShopData;
        foreach (EventShopItemSetting itemData in ServerSettingManager.SharedManager.dict_EventShopContentSetting[stageID])
        {
            // Same remaining-count rule as the filtered rebuild: a limit of 3 with 3 purchases
            // gives 0.
            int actualCanPurchaseCount = itemData.limit > 0 ? (itemData.limit - (userData.purchaseRecord.ContainsKey(itemData.settingId) ? userData.purchaseRecord[itemData.settingId] : 0)) : itemData.limit;
            string assetName = Converter.GetAssetName(itemData.item.RewardType, itemData.item.AssetId);
            dataList.Add(new ShopItemData(itemData, itemData.item, ShopItemData.ItemPayment.EventPoint, (float)itemData.cost, actualCanPurchaseCount,
                                          itemData.limit, itemData.eventId, assetName, string.Empty));
        }

        SetDataList(dataList);
    }

    public void SetDataList(List<object> dataList)
    {
        // The group calls OnBtnPurhcaseClicked with the tapped cell and its data.
        shopCellGroup.Setup(dataList, OnBtnPurhcaseClicked);
    }

    public void OnBtnPurhcaseClicked(ShopItemCell cell, ShopItemData data)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        _currentCell = cell;
        _currentShopItemData = data;
        
        // The cast holds because both list builders store the EventShopItemSetting as the item's
        // original data.
        _currentItemSetting = (EventShopItemSetting)data.oriDataObject;
        UserEventShopData userData = MainGameController.RunningGame.userEventShopData;
        int limit = data.limit;
        // A limit of 0 means no cap, so canPurchase is 0 and the dialog still opens. With a limit
        // of 5 and 5 purchases canPurchase is 0 and the no_item alert shows. A negative limit also
        // falls through to the alert.
        int canPurchase = limit == 0 ? 0 : limit - (userData.purchaseRecord.ContainsKey(_currentItemSetting.settingId) ? userData.purchaseRecord[_currentItemSetting.settingId] : 0);
        if (limit == 0 ||
            limit > 0 && canPurchase > 0)
        {
            string eventData = _currentItemSetting.eventId;
            int havePoints = EventPoint;
            int singlePrice = _currentItemSetting.cost;
            RewardData product = _currentItemSetting.item;
            // The dialog calls OnConfirmPurchaseClicked with the amount the player picks.
            Utility.ShowMultiPurchaseDialog(eventData, havePoints, singlePrice, product, canPurchase, OnConfirmPurchaseClicked);
        }
        else
        {
            PopupAlert.ShowAlertMessage(Localization.Get("no_item"), 2, "eb3b1e", ErrorLevel.ShowIgnoreWhilePage, false);
        }
    }

    private void OnConfirmPurchaseClicked(int amount)
    {
        int settingID = _currentItemSetting.settingId;
        Hashtable data = new Hashtable();
        // The request body holds the setting id of the last clicked item and the amount from the
        // dialog.
        data.Add("setting_id", settingID);
        data.Add("amount", amount);
        Utility.showLoadingIndicator();
        APIRequest.APICall(APIPath.PurchaseItem, NetworkHandler.HTTP_METHOD_POST, data,
            (response) =>
        {
            SuccessPurchase(response);
        },
        null);
    }

    private void SuccessPurchase(JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);
        // The shop data has to be refreshed from the response first, because the point and
        // remaining-count updates below read it.
        MainGameController.GetUserEventShopDataCallback(node);
        UserEventShopData userData = MainGameController.RunningGame.userEventShopData;

        UpdateEventPoint();
        // Only the clicked item's data changes in place, and RefreshDisplay redraws the cells from
        // it; the list is not rebuilt.
        _currentShopItemData.currentAmount = _currentItemSetting.limit > 0 ? (_currentItemSetting.limit - (userData.purchaseRecord.ContainsKey(_currentItemSetting.settingId) ? userData.purchaseRecord[_currentItemSetting.settingId] : 0)) : _currentItemSetting.limit;
        shopCellGroup.RefreshDisplay();
        PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("exchange"), 2, "FFFFFFFF", ErrorLevel.ShowIgnoreWhilePage, false);
    }
}
