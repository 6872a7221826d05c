/*
 * Purchase-quantity popup. SetupPageData fills it for either a player currency or an event-point
 * balance, and the add and minus buttons change the amount. RefreshSum then recomputes the total,
 * colours it, and enables confirm only when the total is affordable. Confirm hands the chosen
 * amount to OnConfirmPurchase and closes through the PopupPageContainer animation, while cancel
 * only closes. Both restore the product Value captured at setup. Prices are flat (cost × amount)
 * unless an extra cost is given, in which case each further purchase this month costs more.
 */
using System;
using UnityEngine;
using Assets.Script;

public class MultiPurchasePopup : PopupPageContainer
{
    /// <summary>
    /// Receives TotalPurchaseAmount, the number of units chosen.
    /// </summary>
    public delegate void OnConfirmPurchaseDelegate(int totalAmount);

    public OnConfirmPurchaseDelegate OnConfirmPurchase;

    [SerializeField] protected UIButton m_BtnConfirm;
    [SerializeField] protected UIButton m_BtnCancel;
    [SerializeField] protected UILabel m_LabelConfirm;
    [SerializeField] protected UILabel m_LabelCancel;
    [SerializeField] protected UIButton m_BtnAdd;
    [SerializeField] protected UIButton m_BtnMinus;
    [SerializeField] protected RewardIconController m_RewardIcon;
    [SerializeField] protected UILabel m_LabelConsume;
    [SerializeField] protected UILabel m_LabelMessage;
    [SerializeField] protected UILabel m_LabelItemName;
    [SerializeField] protected UILabel m_LabelPrice;
    [SerializeField] protected AssetIconModule m_AssetIcon;
    [SerializeField] protected AssetIconModule m_currencyAssetIcon;

    public UI2DSprite pointIcon;
    public UI2DSprite currencyPointIcon;
    public UILabel currencyLabel;
    public UILabel descriptionLabel;
    public UILabel playerItemAmountLabel;
    public UILabel purchaseAmountLabel;

    /// <summary>
    /// Units chosen. It starts at 1, never drops below 1, and is not reset by SetupPageData.
    /// </summary>
    private int _amount = 1;
    /// <summary>
    /// 0 means there is no upper bound.
    /// </summary>
    private int _limit;
    private int _cost;
    private RewardType _costType;
    private RewardData _productData;
    /// <summary>
    /// Product Value captured at setup; both confirm and cancel write it back.
    /// </summary>
    private int _oriValue;
    /// <summary>
    /// -1 marks currency mode; any other value is the event-point balance that is checked instead
    /// of the player's assets.
    /// </summary>
    private int _currentPoint = -1;


    /// <summary>
    /// Purchases already made this month; used only when _extraCost is not 0.
    /// </summary>
    private int _monthlyCount;
    private int _extraCost;
    /// <summary>
    /// value:本月要買第幾次
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private int MonthlyCost(int value)
    {
        // Returns extraCost·value + extraCost·(value−1) + … + extraCost·1, which equals
        // extraCost·value·(value+1)/2. Example: extraCost 10 and value 3 give 30 + 20 + 10 = 60. A
        // value of 1 or less returns value·extraCost, so 0 returns 0.
        if (value > 1)
        {
            return value * this._extraCost + MonthlyCost(value - 1);
        }
        else
        {
            return value * this._extraCost;
        }
    }

    #region Implementation of MonoBehaviour
    protected void Awake()
    {
        // The base Awake hides the content, replaces the background and shrinks the board.
        base.Awake();
    }
    #endregion
    private void RefreshSum()
    {
        int totalCost = this._cost * _amount;
        if (this._extraCost != 0)
        {
            // Price of the next _amount purchases: the cumulative cost after them minus the
            // cumulative cost so far. Example: extraCost 10, monthlyCount 2 and amount 3 give
            // MonthlyCost(5) 150 − MonthlyCost(2) 30 = 120, that is 30 + 40 + 50.
            totalCost = MonthlyCost(this._monthlyCount + _amount) - MonthlyCost(this._monthlyCount);
        }
        // In currency mode the player's assets are checked. In point mode the && short-circuits,
        // so only the point balance is compared. An affordable total shows white with confirm
        // enabled; otherwise it shows light red with confirm disabled.
        if (this._currentPoint == -1 && (MainGameController.RunningGame.playerInfo.HasEnoughAsset(this._costType, string.Empty, totalCost)) ||
            this._currentPoint >= totalCost)
        {
            m_LabelPrice.text = Converter.ColorString(totalCost.ToString(), EColor.WHITE);
            m_BtnConfirm.SetState(UIButtonColor.State.Normal,true);
            m_BtnConfirm.isEnabled = true;
        }
        else
        {
            m_LabelPrice.text = Converter.ColorString(totalCost.ToString(), EColor.LIGHT_RED);
            m_BtnConfirm.SetState(UIButtonColor.State.Disabled, true);
            m_BtnConfirm.isEnabled = false;
        }

        // Add is disabled only when a limit exists and has been reached. Minus is never disabled
        // here, because OnBtnMinusClicked clamps at 1.
        if(this._limit != 0 && _amount == this._limit)
        {
            m_BtnAdd.SetState(UIButtonColor.State.Disabled, true);
            m_BtnAdd.isEnabled = false;
        }
        else
        {
            m_BtnAdd.SetState(UIButtonColor.State.Normal, true);
            m_BtnAdd.isEnabled = true;
        }

        // Shows "3/5" when there is a limit and plain "3" when there is none.
        purchaseAmountLabel.text = this._limit > 0 ? _amount + "/" + this._limit : _amount.ToString();
        
        //保持禮物盒辨識在最上層
        Utility.AddRenderOrder(m_RewardIcon.gameObject, 300, true);
    }

    protected void Start()
    {
        // The base Start begins the opening animation, and the labels are then filled with
        // localized text.
        base.Start();
        TitleLabel.text = Localization.Get("confirm") + Localization.Get("purchase");
        m_LabelMessage.text = Localization.Get("choosePurchaseAmount");
        m_LabelCancel.text = Localization.Get("cancel");
    }

    public void UpdateCurrencyLabel(RewardType costType)
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;
        // Only Coin, Gem, Honor and GuildCoin are handled; for any other cost type the label keeps
        // its previous text.
        switch(costType)
        {
            case RewardType.Coin:
                currencyLabel.text = player.CoinsAmount.ToString();
                break;

            case RewardType.Gem:
                currencyLabel.text = player.GemsAmount.ToString();
                break;

            case RewardType.Honor:
                currencyLabel.text = player.HonorCrystalAmout.ToString();
                break;

            case RewardType.GuildCoin:
                currencyLabel.text = player.GuildCoin.ToString();
                break;
        }
    }

    /// <summary>
    /// Currency overload: shows the asset icons and checks affordability against the player's
    /// holdings of CostType.
    /// </summary>
    public void SetupPageData(RewardType CostType, int BaseCost, RewardData Product, int Limit = 0, int extraCost = 0, int monthlyCount = 0)
    {
        _costType = CostType;
        _cost = BaseCost;
        _productData = Product;
        _limit = Limit;
        _oriValue = _productData.Value;
        this._extraCost = extraCost;
        this._monthlyCount = monthlyCount;

        m_AssetIcon.gameObject.SetActive(true);
        m_currencyAssetIcon.gameObject.SetActive(true);
        pointIcon.gameObject.SetActive(false);
        currencyPointIcon.gameObject.SetActive(false);
        // #1 Set Icon & Name
        m_LabelItemName.text = Converter.GetAssetName(_productData.RewardType, _productData.AssetId);
        m_AssetIcon.AssetType = _costType;
        m_currencyAssetIcon.AssetType = _costType;
        UpdateCurrencyLabel(CostType);

        // Clears any balance left over from a point-mode setup, so RefreshSum checks the player's
        // assets.
        _currentPoint = -1;

        // Shows how many of the product the player already owns, or 0 when it is not in itemDict.
        playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(Product.AssetId) ?
            MainGameController.RunningGame.playerInfo.itemDict[Product.AssetId].ItemQTY.ToString() : "0";

        // #2 Set Description
        descriptionLabel.text = GetDescription(Product);

        m_RewardIcon.SetupRewardData(_productData);


        RefreshSum();
    }

    /// <summary>
    /// Event-point overload. The balance is passed in and shown, the icons come from
    /// GetEventPointIcon, and _costType is not set because RefreshSum does not consult it while
    /// _currentPoint is not -1. A currentPoint of -1 would be treated as currency mode.
    /// </summary>
    public void SetupPageData(string pointID,int currentPoint, int BaseCost, RewardData Product, int Limit = 0, int extraCost = 0, int monthlyCount = 0)
    {
        _currentPoint = currentPoint;
       
        _cost = BaseCost;
        _productData = Product;
        _limit = Limit;
        _oriValue = _productData.Value;
        this._extraCost = extraCost;
        this._monthlyCount = monthlyCount;

        m_LabelItemName.text = Converter.GetAssetName(_productData.RewardType, _productData.AssetId);
        m_AssetIcon.gameObject.SetActive(false);
        m_currencyAssetIcon.gameObject.SetActive(false);
        pointIcon.gameObject.SetActive(true);
        currencyPointIcon.gameObject.SetActive(true);
        pointIcon.sprite2D = Converter.GetEventPointIcon(pointID);
        currencyPointIcon.sprite2D = this.pointIcon.sprite2D;
        currencyLabel.text = this._currentPoint.ToString();

        playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(Product.AssetId) ?
          MainGameController.RunningGame.playerInfo.itemDict[Product.AssetId].ItemQTY.ToString() : "0";

        // #2 Set Description
        descriptionLabel.text = GetDescription(Product);

        m_RewardIcon.SetupRewardData(_productData);


        RefreshSum();
    }

    public string GetDescription(RewardData rewardData)
    {
        // Only the description is returned. Pet rewards and reward types not listed below return
        // an empty string.
        string title = string.Empty;
        string description = string.Empty;
        int count = -1;
        switch (rewardData.RewardType)
        {
            case RewardType.Coin:
            case RewardType.Gem:
            case RewardType.AP:
            case RewardType.BP:
            case RewardType.SuccinctStone:
            case RewardType.Honor:
            case RewardType.OblationPoint:
            case RewardType.GuildExp:
            case RewardType.GuildCoin:
                // Plain currencies and points use localization keys built from the enum name plus
                // "_description".
                title = Localization.Get(rewardData.RewardType + "_title");
                description = Localization.Get(rewardData.RewardType + "_description");
                break;
            case RewardType.PetFragment:
            case RewardType.Pet:
                
                GameEngine_Pet.CharacterBaseInfo_v2 petInfo = RewardData.FindPetDataByRewardData(rewardData);
                if (rewardData.RewardType == RewardType.Pet)
                {
                    title = petInfo.Name;
                    description = string.Empty;
                }
                else {
                    title = string.Format(Localization.Get(rewardData.RewardType + "_title"), petInfo.Name);
                    description = Localization.Get(rewardData.RewardType + "_description");
                }
                break;
            case RewardType.GodPet:
                GameEngine_Pet.GodBaseInfo godInfo = RewardData.FindGodDataByRewardData(rewardData);
                title = string.Format(godInfo.Name + "");
                description = Localization.Get(rewardData.RewardType + "_description");
                break;
            case RewardType.GodFragment:
                GameEngine_Pet.GodBaseInfo godInfo2 = RewardData.FindGodDataByRewardData(rewardData);
                title = string.Format(Localization.Get(rewardData.RewardType + "_title"), godInfo2.Name);
                description = Localization.Get(rewardData.RewardType + "_description");
                break;
            case RewardType.AccExp:
                title = Localization.Get(rewardData.RewardType + "_title");
                // The AccExp text is formatted with the player's current and next level base exp.
                description = string.Format(Localization.Get(rewardData.RewardType + "_description"),
                    MainGameController.RunningGame.playerInfo.CurrentLevelBaseExp,
                    MainGameController.RunningGame.playerInfo.NextLevelBaseExp);		
                break;
            case RewardType.Item:
                ItemData data = RewardData.FindItemDataByRewardData(rewardData);
                title = data.ItemName;
                // Turns literal backslash-n sequences in item text into real line breaks.
                description = data.Description.Replace("\\n", "\n");
                break;
        }
        

        return description;
    }

    public int TotalPurchaseAmount
    {
		get { return _amount; }
    }

    public void OnBtnAddClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);

        // Without a limit the amount grows by one per click; with a limit it stops there.
        _amount = _limit == 0? _amount + 1 : Mathf.Min(_limit, _amount + 1);
        RefreshSum();
    }

    public void OnBtnMinusClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);

        _amount = Mathf.Max(1, _amount - 1);
        RefreshSum();
    }

    public void OnBtnConfirmClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

        if (_productData != null)
        {
            // Undoes any change made to the shared RewardData's Value while the popup was open.
            _productData.Value = _oriValue;
        }
        // The callback runs before OnClose starts the closing animation; with no subscriber the
        // popup simply closes.
        if (OnConfirmPurchase != null)
        {
            OnConfirmPurchase(TotalPurchaseAmount);
        }

        OnClose();
    }

    public void OnBtnCancelClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);

        // Cancel restores the same captured Value but reports no amount.
        if (_productData != null)
        {
            _productData.Value = _oriValue;
        }
        OnClose();
    }
}
