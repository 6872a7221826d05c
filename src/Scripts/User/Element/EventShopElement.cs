/*
 * One row of the event point exchange shop. SetupEleData fills the row from an
 * EventShopItemSetting and the player's purchase record, creating the reward icon from a prefab if
 * none is assigned. It greys out the purchase button when the item's limit is used up or when the
 * eventPoint field does not exceed the cost field. The purchase button opens a multi-purchase
 * dialog for the remaining amount, and confirming it posts a purchase request. On success the
 * shared shop data is updated, the row is rebuilt from the same setting and EndOfTranUpdate is
 * raised. UpdateCellData is also passed to the request as its other callback.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;


public class EventShopElement : ListEleBase
{
    public GuildShopEndofTranDelegate EndOfTranUpdate;
    
    [SerializeField]
    protected RewardIconController m_ItemIcon;         // 項目icon
    [SerializeField]
    protected UILabel m_LabItemName;        // 項目顯示用label
    public UIButton purchaseBtn;           // 兌換按鈕
    public UILabel costLabel;              // 兌換按鈕上面的價碼label, ex: 1000
    [SerializeField]
    protected UILabel m_LabelDescription;   // 商品介紹
    [SerializeField]
    protected UILabel m_LabRemain;          // 剩餘數量

    public UI2DSprite eventPointIcon;

    EventShopItemSetting itemSetting;
    int cost;           // 成本


    /// <summary>
    /// Sums value*cost for every count from value down to 1: value 3 and cost 10 give 30 + 20 + 10
    /// = 60.
    /// </summary>
    private int MonthlyCost(int value, int cost)
    {
        if (value > 1)
            return value * cost + MonthlyCost(value - 1, cost);
        else
            return value * cost;
    }
    
    /// <summary>
    /// The button state and the click check compare this field with the cost field, while the price
    /// label and the dialog use itemSetting.cost.
    /// </summary>
    int eventPoint = 1000;

    // 兌換成功
    private void SuccessPurchase(JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);
        // Updates the shared userEventShopData from the response before the row is rebuilt, so the
        // remaining count read below comes from the new purchase record.
        MainGameController.GetUserEventShopDataCallback(node);

        //更新商品的說明
        UpdateCellData();

        if (EndOfTranUpdate != null)
            EndOfTranUpdate();

        PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("exchange"), 2.0f, "FFFFFFFF", 10002);
    }
   
    private void UpdateCellData()
    {
        // Also passed to the purchase request as its second callback, so it hides the loading
        // indicator itself before rebuilding the row.
        Utility.hideHalfLoadingIndicator();
        SetupEleData(itemSetting);
    }

    void Awake()
    {
    }
    
    void Start()
    {
 
    }
    
    // Setup cell data
    public void SetupEleData(EventShopItemSetting itemSetting)
    {
        m_LabItemName.text = string.Empty;
        UserEventShopData evtShopData = MainGameController.RunningGame.userEventShopData;
        
        this.itemSetting = itemSetting;

        // 如果沒icon則抓icon
        if(eventPointIcon.sprite2D == null)
        {
            eventPointIcon.sprite2D = Converter.GetEventPointIcon(itemSetting.eventId);
        }
        
        if (itemSetting != null)
        {
            var reward = itemSetting.item;
            
            // if haven't instatiate reward icon prefab yet.
            if (m_ItemIcon == null)
            {
                // The icon is created only once per row; later calls reuse it and just refresh its
                // reward data.
                GameObject go = GameObject.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
                m_ItemIcon = go.GetComponent<RewardIconController>();
                m_ItemIcon.transform.parent = this.transform;
                m_ItemIcon.transform.localPosition = new Vector3(-234f, 0f, 0f);
                m_ItemIcon.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
            }
            
            m_ItemIcon.SetupRewardData(reward);
            m_ItemIcon.setDepth(20);
            m_LabelDescription.text = reward.Setting != null ? ((ItemData)reward.Setting).Description : string.Empty;
            
            m_LabItemName.text = Converter.GetAssetName(reward.RewardType, reward.AssetId);

            costLabel.text = itemSetting.cost.ToString();

            // 商品限量
            int totalLimit = itemSetting.limit;
            // A setting id with no purchase record counts as zero bought.
            int bought = evtShopData.purchaseRecord.ContainsKey(itemSetting.settingId) ? evtShopData.purchaseRecord[itemSetting.settingId] : 0;
            // 商品還有剩餘數量 or 沒上限 數量
            string remainTimes = totalLimit > 0 ? string.Format("{0}/{1}", totalLimit - bought, totalLimit) + "" : "";
            m_LabRemain.text = remainTimes;
            
            // Purchasable when unlimited or not yet sold out; a sold-out row falls to the disabled
            // branch below.
            if (totalLimit <= 0 || (totalLimit > 0 && totalLimit > bought))
            {
                if (eventPoint > cost)
                {
                    // The first press target's sprite is white when enabled and black in both
                    // disabled branches.
                    purchaseBtn.onWhenPress[0].GetComponent<UISprite>().color = Color.white;

                    Color c;
                    purchaseBtn.pressed = purchaseBtn.hover = c = Color.white;
                    purchaseBtn.defaultColor = c = c;
                    
                    purchaseBtn.SetState(UIButtonColor.State.Normal, false);
                }
                else
                {
                    purchaseBtn.onWhenPress[0].GetComponent<UISprite>().color = Color.black;
                    purchaseBtn.pressed = purchaseBtn.hover = purchaseBtn.defaultColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
                    purchaseBtn.SetState(UIButtonColor.State.Disabled, true);
                }
            }
            else
            {
                purchaseBtn.onWhenPress[0].GetComponent<UISprite>().color = Color.black;
                purchaseBtn.pressed = purchaseBtn.hover = purchaseBtn.defaultColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
                purchaseBtn.SetState(UIButtonColor.State.Disabled, true);
            }
        }
    }
    
    
    public void OnBtnPurhcaseClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (cost > eventPoint)
        {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("eventPointNotEnough"), string.Empty);
            return;
        }

        UserEventShopData evtShopData = MainGameController.RunningGame.userEventShopData;

        int totalLimit = itemSetting.limit;
        
        
        // Remaining count: a limit of 5 with 2 bought leaves 3 and opens the dialog; exactly 1
        // left, or an unlimited item (limit 0 minus bought), opens nothing.
        int bought = evtShopData.purchaseRecord.ContainsKey(itemSetting.settingId) ? evtShopData.purchaseRecord[itemSetting.settingId] : 0;
        totalLimit -= bought;
        
        if (totalLimit > 1)
        {
            // The dialog reports the chosen amount back through OnConfirmPurchaseClicked.
            Utility.ShowMultiPurchaseDialog(itemSetting.eventId, eventPoint, itemSetting.cost, m_ItemIcon.MyRewardData, 
                    totalLimit, OnConfirmPurchaseClicked);
        }
    }
    
    /// <summary>
    /// 進入兌換頁後，執行的方法
    /// </summary>
    private void OnConfirmPurchaseClicked(int amount)
    {
        // API call
        int settingId = itemSetting.settingId;
        // Request body carries the setting id and the amount chosen in the dialog.
        Hashtable packet = new Hashtable();
        packet.Add("setting_id", settingId);
        packet.Add("amount", amount);
        
        Utility.showLoadingIndicator(false, 0.5f);

        APIRequest.APICall(APIPath.PurchaseItem, NetworkHandler.HTTP_METHOD_POST, packet,
                           (response)=>{
                SuccessPurchase(response);
            },
                           UpdateCellData);
    }

    public delegate void GuildShopEndofTranDelegate();
}

public class EventShopItemSetting
{
    public int settingId;
    public string eventId;
    // Limit of count
    public int limit;
    // Event point count
    public int cost;
    //reward
    public RewardData item;
    
    public EventShopItemSetting(JSONNode nodeData)
    {
        if (nodeData != null)
        {
            settingId = nodeData["setting_id"].AsInt;
            eventId = nodeData["event_id"].Value;
            limit = nodeData["limit"].AsInt;
            cost = nodeData["cost"].AsInt;
            
            //reward
            item = new RewardData((RewardType)nodeData["asset_type"].AsInt,
                                  nodeData["asset_id"].Value,
                                  nodeData["value"].AsInt);
        }
    }
}
