/*
 * Displays one ShopItemData in a shop cell: name, icon, a price in cash or points, a purchase
 * limit, and masks for sold-out or unaffordable items. Clicks are forwarded to onClickCallBack.
 * ShopItemData is a plain record built either from generic fields or from a MallItemSetting for a
 * cash gem pack. Cell clicks go through DelayOnCellClick, which uses the global Utility.IS_CLICKED
 * flag so that only one delayed cell click runs at a time; OnDisable releases that flag if this
 * cell holds it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopItemCell : MonoBehaviour
{
    public delegate void OnClickCallBack(ShopItemCell cell, ShopItemData data);

    public UIWidget widget;
    public UILabel itemNameLabel;
    public UILabel extraDescritionLabel;
    public RewardIconController rewardIcon;
    public UISprite gemIcon;
    public UILabel priceLabel;
    public UILabel pointLabel;
    public UILabel amountLabel;
    public AssetIconModule m_AssetIcon;
    public UI2DSprite pointIcon;
    public UISprite blackMask;
    public UISprite soldOutSprite;
    public OnClickCallBack onClickCallBack;

    private ShopItemData _itemData;
    /// <summary>
    /// True only while this cell's delayed click holds the global click flag.
    /// </summary>
    private bool _ownsClick;

    /// <summary>
    /// Clears the global flag only when this cell set it, so disabling the cell mid-wait doesn't
    /// leave the flag set and doesn't release another cell's pending click.
    /// </summary>
    void OnDisable()
    {
        if (_ownsClick)
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }

    [SerializeField]
    public Payable payItem;

    public void SetData(ShopItemData itemData)
    {
        _itemData = itemData;
        itemNameLabel.text = _itemData.name;

        if (_itemData.oriDataObject is MallItemSetting)
        {
            MallItemSetting mallItem = (MallItemSetting)_itemData.oriDataObject;
            gemIcon.gameObject.SetActive(true);
            // Icon tier by gem count, with inclusive upper bounds: 30 gives Diamond, 60 gives
            // Diamond_1, 300 gives Diamond_2, and 1500 gives Diamond_Box_2.
            if (mallItem.gems <= 30)
                gemIcon.spriteName = "Diamond";
            else if (mallItem.gems <= 90)
                gemIcon.spriteName = "Diamond_1";
            else if (mallItem.gems <= 300)
                gemIcon.spriteName = "Diamond_2";
            else if (mallItem.gems <= 890)
                gemIcon.spriteName = "Diamond_Bag";
            else if (mallItem.gems <= 1490)
                gemIcon.spriteName = "Diamond_Box_1";
            else
                gemIcon.spriteName = "Diamond_Box_2";
        }
        else
        {
            gemIcon.gameObject.SetActive(false);
            // The reward icon is created once and reused on later calls, drawn 3 depth steps above
            // the cell widget. Its click goes to OnCellClick2, which calls back at once without
            // the delay or the global flag.
            if (rewardIcon == null)
            {
                rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
                rewardIcon.transform.parent = transform;
                rewardIcon.transform.localScale = Vector3.one;
                rewardIcon.transform.localPosition = new Vector3(0, 10, 0);
                rewardIcon.setDepth(widget.depth + 3);
                rewardIcon._iconClicked = OnCellClick2;
            }
            else
            {
                rewardIcon.gameObject.SetActive(true);
            }
            rewardIcon.SetupRewardData(itemData.rewardData);
        }

        // The extra description shows when it is non-empty. The amount label shows only when there
        // is a limit and no extra description.
        extraDescritionLabel.gameObject.SetActive(_itemData.extraDescription != string.Empty);
        extraDescritionLabel.text = _itemData.extraDescription;

        amountLabel.gameObject.SetActive(_itemData.limit > 0 && _itemData.extraDescription == string.Empty);
        // When nothing is left, the current count gets its own color tag. For example, "0/5" has
        // the 0 colored separately from the "/5".
        if (itemData.limit > 0)
        {
            if (itemData.currentAmount > 0)
                amountLabel.text = "[4E3D33]" + itemData.currentAmount + "/" + itemData.limit + "[-]";
            else
                amountLabel.text = "[AF090F]" + itemData.currentAmount + "[-][4E3D33]/" + itemData.limit + "[-]";
        }

        // Cash items show the price label and all other payments show the point label. The asset
        // icon appears only for guild and PvP points; the event point icon is enabled later in the
        // switch.
        priceLabel.gameObject.SetActive(_itemData.itemPayment == ShopItemData.ItemPayment.Cash);
        pointLabel.gameObject.SetActive(_itemData.itemPayment != ShopItemData.ItemPayment.Cash);
        m_AssetIcon.gameObject.SetActive(_itemData.itemPayment == ShopItemData.ItemPayment.GuildPoint || _itemData.itemPayment == ShopItemData.ItemPayment.PvPPoint);
        pointIcon.gameObject.SetActive(false);

        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        // Sold out means a limit exists and none remain. The switch below can also turn the mask
        // on when the player can't afford the item.
        bool soldOut = _itemData.limit > 0 && _itemData.currentAmount == 0;
        blackMask.gameObject.SetActive(soldOut);
        soldOutSprite.gameObject.SetActive(soldOut);

        switch (_itemData.itemPayment)
        {
            case ShopItemData.ItemPayment.Cash:
                // "#0.00" always gives two decimals: 4.5 becomes "4.50" and 0.99 stays "0.99".
                priceLabel.text = Converter.GetCurrency() + _itemData.price.ToString("#0.00");
                break;
            case ShopItemData.ItemPayment.GuildPoint:
            case ShopItemData.ItemPayment.PvPPoint:
            case ShopItemData.ItemPayment.EventPoint:
                if (_itemData.itemPayment == ShopItemData.ItemPayment.GuildPoint)
                {
                    m_AssetIcon.SetAsset(RewardType.GuildCoin, string.Empty);
                    if (playerInfo.GuildCoin < itemData.price)
                        blackMask.gameObject.SetActive(true);
                }
                else if (_itemData.itemPayment == ShopItemData.ItemPayment.PvPPoint)
                {
                    m_AssetIcon.SetAsset(RewardType.Honor, string.Empty);
                    if (playerInfo.HonorCrystalAmout < itemData.price)
                        blackMask.gameObject.SetActive(true);
                }
                else if (_itemData.itemPayment == ShopItemData.ItemPayment.EventPoint)
                {
                    pointIcon.gameObject.SetActive(true);
                    pointIcon.sprite2D = Converter.GetEventPointIcon(_itemData.assetID);
                    // A missing event point entry counts as 0, so any positive price turns the
                    // mask on.
                    int eventPoint = MainGameController.RunningGame.userEventShopData.eventPoints.ContainsKey(_itemData.assetID)
                        ? MainGameController.RunningGame.userEventShopData.eventPoints[_itemData.assetID]
                        : 0;
                    if (eventPoint < itemData.price)
                        blackMask.gameObject.SetActive(true);
                }
                // The "0" format prints a whole number, so 150 shows as "150".
                pointLabel.text = _itemData.price.ToString("0");
                break;
            default:
                break;
        }

        // A PayGems purchase object is built only for cash items that come from a MallItemSetting.
        if (_itemData.itemPayment == ShopItemData.ItemPayment.Cash && _itemData.oriDataObject is MallItemSetting)
        {
            MallItemSetting mallSetting = _itemData.oriDataObject as MallItemSetting;
            payItem = new PayGems()
            {
                id = mallSetting.id,
                price = mallSetting.price,
                gems = mallSetting.gems,
                name = _itemData.name,
                desc = _itemData.extraDescription
            };
        }
    }

    public void OnCellClick2(RewardIconController icon)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (onClickCallBack != null)
            onClickCallBack(this, _itemData);
    }

    public void OnCellClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        StartCoroutine(DelayOnCellClick());
    }

    /// <summary>
    /// If any cell already holds the global flag, this click is dropped. Otherwise the callback
    /// runs after 0.2 seconds, and the finally block clears the flag even if the callback throws.
    /// </summary>
    IEnumerator DelayOnCellClick()
    {
        if (Utility.IS_CLICKED)
            yield break;
        Utility.IS_CLICKED = true;
        _ownsClick = true;
        yield return new WaitForSeconds(0.2f);
        try
        {
            if (onClickCallBack != null)
                onClickCallBack(this, _itemData);
        }
        finally
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }
}

public class ShopItemData
{
    /// <summary>
    /// The type of the item payment.
    /// </summary>
    public enum ItemPayment{Cash, GuildPoint,PvPPoint,EventPoint}


    public ItemPayment itemPayment;
    public RewardData rewardData;
    public float price;
    public int currentAmount;
    public int limit;
	public string assetID;

    public string name;
    public string extraDescription;

    /// <summary>
    /// The origin data object stores the original data the item was built from.
    /// </summary>
    public object oriDataObject;



	/// <summary>
	/// By default there is no limit (0) and all strings are empty, so SetData hides the amount
	/// label and the extra description.
	/// </summary>
	public ShopItemData (
        object oriDataObject,
        RewardData rewardData,
        ItemPayment itemPayment,
        float price,
        int currentAmount = 0,
        int limit = 0,
		string assetID = "",
        string name = "",
        string extraDescription = ""
    )
    {
        this.oriDataObject = oriDataObject;
        this.rewardData = rewardData;
        this.itemPayment = itemPayment;
        this.price = price;
        this.currentAmount = currentAmount;
        this.limit = limit;
		this.assetID = assetID;

        this.name = name;
        this.extraDescription = extraDescription;
    }

    public ShopItemData (MallItemSetting mailItemSetting) {
        this.oriDataObject = mailItemSetting;
        this.itemPayment = ItemPayment.Cash;
        this.price = mailItemSetting.price;
		this.name = Localization.Get ("gemCountName").Replace ("@num",mailItemSetting.gems.ToString());
        int purchase_gem_count = 0;
        // A missing purchase_gem_count counts as 0.
        if (MainGameController.RunningGame.playerInfo.MetaNode["purchase_gem_count"] != null) {
            purchase_gem_count = MainGameController.RunningGame.playerInfo.MetaNode["purchase_gem_count"].AsInt;
        }
        // The first-buy text, with the gem count on a new line, appears only while the player has
        // no recorded gem purchase. Otherwise the description is empty and SetData hides its
        // label.
        this.extraDescription = (purchase_gem_count > 0) ? string.Empty : Localization.Get("firstBuyGemCount").Replace("@num", "\n" + mailItemSetting.gems.ToString());
    }
}
