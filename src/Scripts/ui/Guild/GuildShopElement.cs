/*
 * Shows one row of the guild shop list, built from a store item's JSON. SetupEleData fills the
 * icon, name, description, price and remaining stock. It greys out the button when the item is
 * sold out or the player lacks coins. A press checks coins, opens the multi-purchase dialog and
 * posts the chosen amount. On success the row updates its JSON, takes the spent coins off the
 * player and calls EndOfTranUpdate so the owning page can rebuild.
 */
using System;
using UnityEngine;
using System.Collections;

public class GuildShopElement : ListEleBase
{
    public delegate void GuildShopEndofTranDelegate();
    /// <summary>
    /// Set by the shop page and called after each successful purchase.
    /// </summary>
    public GuildShopElement.GuildShopEndofTranDelegate EndOfTranUpdate;
    [SerializeField]
    protected RewardIconController m_ItemIcon;
    [SerializeField]
    protected UILabel m_LabItemName;
    [SerializeField]
    protected PurchaseButtonModule m_BtnPurchase;
    [SerializeField]
    protected UILabel m_LabelDescription;
    [SerializeField]
    protected UILabel m_LabRemain;

    /// <summary>
    /// Store item JSON shown by this row. SuccessPurchase edits it in place before redrawing.
    /// </summary>
    private SimpleJSON.JSONNode _nodeData;

    private int MonthlyCost(int value, int cost)
    {
        // Returns cost times (1 + 2 + ... + value). Value 3 with cost 10 gives 10 + 20 + 30 = 60.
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

    void SuccessPurchase(SimpleJSON.JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);

        if (_nodeData["qty_limit"].AsInt > 0)
        {
            _nodeData["current_count"] = (_nodeData["current_count"].AsInt + node["amount"].AsInt) + "";
        }

       // Base price times amount. The floating part is added below.
       int cost = (_nodeData["guild_point_cost"].AsInt * node["amount"].AsInt) ;

        // Buying n units at monthly_count c adds step times (c + ... + c+n-1). With c = 2, n = 3
        // and step 10, that is 150 - 30 - 30 = 90, which is 10 × (2 + 3 + 4). The new count then
        // comes from the response.
        if(node["monthly_count"] != null)
        {
           int step = _nodeData["floating_cost"].AsInt > 0 ? _nodeData["cost_add"].AsInt : 0;
           int count = _nodeData["monthly_count"].AsInt;
           cost += MonthlyCost(count + node["amount"].AsInt, step) - MonthlyCost(count, step) - step * node["amount"].AsInt;
           _nodeData["monthly_count"] = node["monthly_count"]; 
       }

       // Coins are taken off locally and not read back from the server.
       MainGameController.RunningGame.playerInfo.GuildCoin -=cost ;

        UpdateCellData();

        if (EndOfTranUpdate != null)
        {
            EndOfTranUpdate();
        }

        PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("exchange"), 2f, "FFFFFFFF", 10002);
    }

    private void UpdateCellData()
    {
        Utility.hideHalfLoadingIndicator();
        this.SetupEleData(_nodeData);
    }

    // Unity functions ------------------------
	void Awake()
    {
	
	}

	void Start()
    {
	
	}

    /// <summary>
    /// Setups the ele data of expandable element.
    /// </summary>
    public void SetupEleData(SimpleJSON.JSONNode node)
    {
        this.m_LabItemName.text = string.Empty;
        _nodeData = node;
        if (_nodeData != null)
        {
            RewardData Data = new RewardData(node);
            if (this.m_ItemIcon == null)
            {
                // With no icon assigned, one is created from the prefab at a fixed offset and
                // scale and given a render order. Later calls reuse it.
                this.m_ItemIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
                this.m_ItemIcon.transform.parent = this.transform;
                this.m_ItemIcon.transform.localPosition = new Vector3(-234, 0f, 0f);
                this.m_ItemIcon.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
                Utility.AddRenderOrder(m_ItemIcon.gameObject , 13, true);
            }
            this.m_ItemIcon.SetupRewardData(Data);
            this.m_LabelDescription.text = ((Data.Setting == null) ? string.Empty : ((ItemData)Data.Setting).Description);
            this.m_LabItemName.text = Converter.GetAssetName(Data.RewardType, Data.AssetId);

            this.m_BtnPurchase.AssetType = RewardType.GuildCoin;
            // Same price as the shop page: base plus cost_add times monthly_count when the price
            // floats.
            this.m_BtnPurchase.Value = _nodeData["guild_point_cost"].AsInt + (_nodeData["floating_cost"].AsInt > 0 ? _nodeData["cost_add"].AsInt * _nodeData["monthly_count"].AsInt : 0);
            this.m_BtnPurchase.LabelString = Localization.Get("exchange");

            int qtyLimit = _nodeData["qty_limit"].AsInt;
            int currentCount = _nodeData["current_count"] != null ? _nodeData["current_count"].AsInt : 0;
            m_LabRemain.gameObject.SetActive(qtyLimit > 0);
            // Shows remaining/limit, so a limit of 5 with 2 bought shows 3/5. It is hidden for
            // unlimited items.
            this.m_LabRemain.text = qtyLimit > 0 ?  (qtyLimit - currentCount) +"/"+ qtyLimit : string.Empty;

           
            // The button stays enabled only when the item is unlimited or not sold out and the
            // player has enough of the asset. Otherwise it is greyed and set to disabled.
            if (qtyLimit <= 0 ||   ( qtyLimit > 0 && qtyLimit > currentCount) )
            {
               if(m_BtnPurchase.HasEnoughAsset())
                {
                    m_BtnPurchase.Btn.onWhenPress[0].GetComponent<UISprite>().color = Color.white;
                    m_BtnPurchase.Btn.pressed = m_BtnPurchase.Btn.hover = m_BtnPurchase.Btn.defaultColor = Color.white;
                    m_BtnPurchase.Btn.SetState(UIButtonColor.State.Normal, false);
                }
                else
                {
                    m_BtnPurchase.Btn.onWhenPress[0].GetComponent<UISprite>().color = Color.black;
                    m_BtnPurchase.Btn.pressed = m_BtnPurchase.Btn.hover = m_BtnPurchase.Btn.defaultColor = new Color(0.5f, 0.5f, 0.5f, 1f);
                    m_BtnPurchase.Btn.SetState(UIButtonColor.State.Disabled, true);
                }
                
            }
            else
            {
                m_BtnPurchase.Btn.onWhenPress[0].GetComponent<UISprite>().color = Color.black;
                m_BtnPurchase.Btn.pressed = m_BtnPurchase.Btn.hover = m_BtnPurchase.Btn.defaultColor = new Color(0.5f, 0.5f, 0.5f, 1f);
                m_BtnPurchase.Btn.SetState(UIButtonColor.State.Disabled, true);
            }
        }
    }

    public void OnBtnPurhcaseClicked(PurchaseButtonModule sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Stops before the dialog when coins are short.
        if (!sender.HasEnoughAsset())
        {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("guildCoinNotEnough"), string.Empty, null, NGUIText.Alignment.Center);
            return;
        }

        int qtyLimit = 0;
        if (_nodeData["qty_limit"].AsInt > 0)
        {
            qtyLimit = _nodeData["qty_limit"].AsInt - _nodeData["current_count"].AsInt;
        }

        int floatingCost = 0;
        int monthlyCount = 0;

        if (_nodeData["floating_cost"].AsInt > 0)
        {
            floatingCost = _nodeData["cost_add"].AsInt;
            monthlyCount = _nodeData["monthly_count"].AsInt;

        }

        // The dialog gets the base price, the floating step, the monthly count and the remaining
        // stock. A stock of 0 means unlimited.
        Utility.ShowMultiPurchaseDialog(RewardType.GuildCoin, _nodeData["guild_point_cost"].AsInt, this.m_ItemIcon.MyRewardData, qtyLimit, new MultiPurchasePopup.OnConfirmPurchaseDelegate(OnConfirmPurchaseClicked), floatingCost ,monthlyCount);
    }

    /// <summary>
    /// Callback when on confirm purchase clicked.
    /// </summary>
    /// <param name="amount">Amount.</param>
    void OnConfirmPurchaseClicked(int amount)
    {

        int id = _nodeData["gift_id"].AsInt;
        Hashtable paramData = new Hashtable();
        paramData.Add("gift_id", id);
        paramData.Add("amount", amount);
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.GuildPurchaseGift, NetworkHandler.HTTP_METHOD_POST, paramData, delegate(SimpleJSON.JSONNode response)
        {
          // Analytics cost is the base price times amount, without the floating extra.
          int cost =  _nodeData["guild_point_cost"].AsInt * amount;
          GA.GuildShopBuy(id,amount, cost);
          SuccessPurchase(response);
        }, () => {UpdateCellData ();
        });

    }
}
