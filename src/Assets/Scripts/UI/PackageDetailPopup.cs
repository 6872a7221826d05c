/*
 * Detail popup for one package. SetData shows the background, the optional extra-value and
 * original-cost badges, one icon per reward and the price, and builds a PayPack payable for
 * packages not priced in gems. Buying pays through PayKit, reloads the user's package record,
 * closes this popup and attaches PurchasePackageAfter as its close delegate. That step shows the
 * claimed rewards, and closing the result popup runs the caller's success callback.
 */
using UnityEngine;
using System;

public class PackageDetailPopup : PopupPageContainer
{
    public UIScrollView rewardScrollView;
    public UIGrid rewardGrid;
    public UILabel oriCostLabel;
    public UILabel extraValueLabel;
    public UILabel realMoneyPriceLabel;
    public UILabel priceLabel;
    public UILabel timeLeftLabel;
    public ImageLoader imageloader;

    System.Action _onPurchaseSuccess;
    MallPackageSetting _package;

    public Payable payItem;
    public GameObject claimRewardResultPrefab;

    public void SetData(MallPackageSetting package, System.Action onPurchaseSuccess)
    {
        _package = package;
        _onPurchaseSuccess = onPurchaseSuccess;

        if(_package.bgPath != null && _package.bgPath != string.Empty && _package.bgPath != "null")
        {
            imageloader.LoadImage(_package.bgPath, 0, 0);
        }

        // A value of 0 or less hides the badge's parent object.
        if (_package.extraValue > 0)
        {
            extraValueLabel.transform.parent.gameObject.SetActive(true);
            extraValueLabel.text = "x" + _package.extraValue;
        }
        else
        {
            extraValueLabel.transform.parent.gameObject.SetActive(false);
        }

        if (_package.oriCost > 0)
        {
            oriCostLabel.transform.parent.gameObject.SetActive(true);
            oriCostLabel.text = Localization.Get("oriCost").Replace("@num", _package.oriCost.ToString());
        }
        else
        {
            oriCostLabel.transform.parent.gameObject.SetActive(false);
        }

        for (int i = 0; i < package.rewards.Count; i++)
        {
            // Each icon is a new instance of the shared reward icon prefab, named by its index and
            // given render order 400.
            RewardIconController rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
            rewardIcon.SetupRewardData(package.rewards[i]);
            rewardIcon.transform.parent = rewardGrid.transform;
            rewardIcon.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            rewardIcon.name = "RewardIcon_" + i;
            Utility.AddRenderOrder(rewardIcon.gameObject, 400, true);
        }

        if (_package.costType == RewardType.Gem)
        {
            priceLabel.gameObject.SetActive(true);
            realMoneyPriceLabel.gameObject.SetActive(false);
            // "#0" rounds to a whole number, so 99.6 shows as 100.
            priceLabel.text = _package.price.ToString("#0");
        }
        else
        {
            priceLabel.gameObject.SetActive(false);
            realMoneyPriceLabel.gameObject.SetActive(true);
            // Two decimals with the currency prefix, so 4.5 shows as 4.50.
            realMoneyPriceLabel.text = Converter.GetCurrency() + package.price.ToString("#0.00");
            // PurchasePackage acts only when payItem is non-null, and SetData assigns it only on
            // this branch.
            payItem = new PayPack() { id = package.id, name = package.name, price = package.price };
        }

        rewardGrid.Reposition();
        rewardGrid.transform.localPosition = new Vector3(rewardGrid.transform.localPosition.x, rewardGrid.transform.localPosition.y, -300);
        rewardScrollView.horizontalScrollBar.value = 0;
    }

    protected override void Update()
    {
        base.Update();
        UpdateTimeLeftLabel();
    }

    public void UpdateTimeLeftLabel()
    {
        if (_package != null)
        {
            // Runs every frame from Update and writes nothing before SetData; the time is wrapped
            // in NGUI colour tags.
            timeLeftLabel.text = Localization.Get("purchasTimeLeft").Replace("@time", "[EC2E0E]" + Utility.TimeString(_package.endTime, Utility.CurrentUnixTime(false, true), false) + "[-]");
        }
    }

    public void PurchasePackage()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        if (payItem != null)
        {
            PayKit.PayForIt(payItem, (response) =>
            {
                // The popup closes only after the package record has been fetched again.
                MainGameController.GetUserPackageRecord(() =>
                {
                    this.OnClose();
                    this.onCloseDelegate = PurchasePackageAfter;
                });
            }, null, false);
        }
    }

    public void PurchasePackageAfter()
    {
        GameObject go = CommonMethod.ShowPopUpPage(claimRewardResultPrefab, MainSceneController.Instance == null);
        MailClaimAllPopup page = go.GetComponent<MailClaimAllPopup>();
        page.InitPage();
        // The listed rewards come from the reward_list in the package's raw JSON.
        page.SetAllMailRewards(_package.node, "reward_list");

        page.onCloseDelegate = CloseResultAfter;
    }

    public void CloseResultAfter()
    {
        if (_onPurchaseSuccess != null)
        {
            _onPurchaseSuccess();
        }
    }
}
