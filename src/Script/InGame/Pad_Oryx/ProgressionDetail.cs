/*
 * Fills one progression level page with progress bars, a list of bonus lines and an optional
 * package offer with a buy button. The bars compare the player's counts with that level's
 * requirements. SetData reads requirements from dict_ProgressionRankSetting and bonuses from
 * dict_ProgressionSetting, both keyed by the level, so the level must be present in both. The
 * player counts come from the JSON node the caller passes in. PurchasePackage then buys the
 * package that SetData found and stored in targetPackage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 進程系統，顯示細項
/// </summary>
public class ProgressionDetail : MonoBehaviour {
    public int index;
    public UISprite progressionIcon; // VIP_Icon_2
    public UISprite progressionName; // VIP_Icon_2B

    [Header("- Condition Group -")]
    public UIWidget conditionGroup;
    public UISprite rankBar;
    public UISprite petBar;
    public UISprite godBar;
    public UISprite limitBreakBar;
    public UISprite qualityUpBar;
    public UILabel rankLabel;
    public UILabel petLabel;
    public UILabel godLabel;
    public UILabel limitBreakLabel;
    public UILabel qualityUpLabel;

    [Header("- Power Group -")]
    public UIWidget powerGroup;
    public List<UILabel> powerLabelList;

    [Header("- Package Group -")]
    public UIWidget packageGroup;
    public UIScrollView packageScrollView;
    public UIGrid packageContentGrid;
    public UIButton buyButton;
    public UISprite costIcon;
    public UILabel costLabel;
    public UILabel realMoneyCostLabel;
    public UILabel oriCostLabel;
    public UILabel discountLabel;
    public UILabel packageNameLabel;

    /// <summary>
    /// SetData sets this to the first package tied to this level, or to null; PurchasePackage reads
    /// it.
    /// </summary>
    public MallPackageSetting targetPackage;

    public void SetData(SimpleJSON.JSONNode node, int index)
    {
        this.index = index;

        var playerData = MainGameController.RunningGame.playerInfo;

        var rankSetting = ServerSettingManager.SharedManager.dict_ProgressionRankSetting[index];
        var progressionSetting = ServerSettingManager.SharedManager.dict_ProgressionSetting[index];
        
        // 設定數字
        progressionIcon.spriteName = "VIP_Icon_" + index;
        progressionName.spriteName = "VIP_Icon_" + index + "B";
        // Level 1 always shows full bars. Other levels show the player value over the requirement:
        // player level 15 against rank 30 fills half the bar and reads 15/30.
        rankBar.fillAmount = index == 1 ? 1 : playerData.Level / (float)rankSetting.rank;
        rankLabel.text = playerData.Level + "/" + rankSetting.rank;

        // Each count is read by key from the node, and the same fill rule applies to pets, gods,
        // star-ups and evolutions.
        int total_pets = node["total_pets"].AsInt;
        petBar.fillAmount = index == 1 ? 1 : total_pets / (float)rankSetting.totalPets;
        petLabel.text = total_pets + "/" + rankSetting.totalPets;

        int total_pet_gods = node["total_pet_gods"].AsInt;
        godBar.fillAmount = index == 1 ? 1 : total_pet_gods / (float)rankSetting.totalGods;
        godLabel.text = total_pet_gods + "/" + rankSetting.totalGods;

        int total_star_ups = node["total_star_ups"].AsInt;
        limitBreakBar.fillAmount = index == 1 ? 1 : total_star_ups / (float)rankSetting.totalStarUp;
        limitBreakLabel.text = total_star_ups + "/" + rankSetting.totalStarUp;

        int total_evolutions = node["total_evolutions"].AsInt;
        qualityUpBar.fillAmount = index == 1 ? 1 : total_evolutions / (float)rankSetting.totalEvolution;
        qualityUpLabel.text = total_evolutions + "/" + rankSetting.totalEvolution;

        // 設定威能描述
        var labelIndex = 0;
        // All bonus lines are hidden first. Each bonus with a positive value, and then a found
        // package, takes the next free label, so the shown lines stay packed with no gaps. For
        // example, with only stageCoinKey and a package, labels 0 and 1 are used.
        foreach (var lb in powerLabelList) {
            lb.transform.parent.gameObject.SetActive(false);
        }

        UILabel powerLabel = null;
        if (progressionSetting.exploreTime > 0) {
            powerLabel = powerLabelList[labelIndex];
            // The @num token in the localized text is replaced with the setting's value.
            powerLabel.text = Localization.Get("exploreTimeReduce").Replace("@num", progressionSetting.exploreTime.ToString());
            powerLabel.transform.parent.gameObject.SetActive(true);
            labelIndex++;
        }

        if (progressionSetting.stageCoinKey > 0) {
            powerLabel = powerLabelList[labelIndex];
            powerLabel.text = Localization.Get("getCoinKey").Replace("@num", progressionSetting.stageCoinKey.ToString());
            powerLabel.transform.parent.gameObject.SetActive(true);
            labelIndex++;
        }

        if (progressionSetting.stageItemKey > 0) {
            powerLabel = powerLabelList[labelIndex];
            powerLabel.text = Localization.Get("getItemKey").Replace("@num", progressionSetting.stageItemKey.ToString());
            powerLabel.transform.parent.gameObject.SetActive(true);
            labelIndex++;
        }


        // 尋找促銷方案
        targetPackage = null;
        // The first package whose progressionLevel matches is taken, in the dictionary's
        // enumeration order.
        foreach ( MallPackageSetting pack in ServerSettingManager.SharedManager.dict_MallPackageSetting.Values){
            if (index == pack.progressionLevel)
            {
                targetPackage = pack;
                break;
            }
        }

        if (targetPackage != null)
        {
            // 如果有找到，設定可解鎖特惠方案
            powerLabel = powerLabelList[labelIndex];
            powerLabel.text = Localization.Get("canBuyPackage").Replace("@name", targetPackage.name);
            powerLabel.transform.parent.gameObject.SetActive(true);
            labelIndex++;
        }

        packageGroup.gameObject.SetActive(targetPackage != null);
        if (targetPackage != null)
        {
            // 如果有找到，設定特惠方案
            packageNameLabel.text = targetPackage.name;

            // Old reward icons are removed before new ones are added, so reloading a page doesn't
            // pile them up.
            packageContentGrid.RemoveAllChild();

            for (int i = 0; i < targetPackage.rewards.Count; i++)
            {
                RewardData reward = targetPackage.rewards[i];
                var rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
                rewardIcon.SetupRewardData(reward);
                rewardIcon.transform.parent = packageContentGrid.transform;
                rewardIcon.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                rewardIcon.name = "RewardIcon_" + i;
                rewardIcon.setDepth(200);
            }

            packageContentGrid.Reposition();
            // The scroll position returns to the start each time the page is filled.
            packageScrollView.horizontalScrollBar.value = 0.0f;

            // Purchase records are bits packed 32 to an int: ids 1 to 32 use element 0, and ids 33
            // to 64 use element 1. For id 35, the element is 34/32 = 1 and the shift is 35-32-1 =
            // 2, so bit 2 of element 1 is checked. A set bit disables the button.
            int itemRecordIdex = ((targetPackage.id-1) / 32 );
            buyButton.isEnabled = !(((MainGameController.RunningGame.packageRecord[itemRecordIdex]
                >> ((targetPackage.id - itemRecordIdex * 32) - 1)) & 1) == 1);
            buyButton.SetState(buyButton.isEnabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
            // The size is written after SetState, which keeps the button sprite at 180 by 50.
            buyButton.GetComponent<UISprite>().width = 180;
            buyButton.GetComponent<UISprite>().height = 50;

            oriCostLabel.text = Localization.Get("oriCost").Replace("@num", targetPackage.oriCost.ToString());
            discountLabel.text = "x" + targetPackage.extraValue;

            // Gem prices show as whole numbers; other cost types show the currency prefix and two
            // decimals.
            if (targetPackage.costType == RewardType.Gem)
            {
                costLabel.gameObject.SetActive(true);
                realMoneyCostLabel.gameObject.SetActive(false);
                costLabel.text = targetPackage.price.ToString("#0");
            }
            else
            {
                costLabel.gameObject.SetActive(false);
                realMoneyCostLabel.gameObject.SetActive(true);
                realMoneyCostLabel.text = Converter.GetCurrency() + targetPackage.price.ToString("#0.00");
            }
        }
    }

    public void ShowInfoPopup()
    {
        Utility.ShowAlertMessageBox(Localization.Get("progressionSystem"), Localization.Get("progressionInstruction"), string.Empty, null, NGUIText.Alignment.Left);
    }

    /// <summary>
    /// 購買方案
    /// </summary>
    public void PurchasePackage()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        Hashtable query = new Hashtable();

        query.Add("id", targetPackage.id);
        // The request posts the package id along with an empty transaction_id.
        query.Add("transaction_id", string.Empty);

        APIRequest request = new APIRequest(APIPath.PurchasePackage, NetworkHandler.HTTP_METHOD_POST, query);

        Utility.showLoadingIndicator(false, 0.5f);

        // On success the package record is refreshed from the response, a notice appears and the
        // button is disabled. On error only the loading indicator is hidden, and the button keeps
        // its state.
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode responseJSONNode) {
            Utility.hideHalfLoadingIndicator();

            MainGameController.GetUserPackageRecordCallBack(responseJSONNode);
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("purchaseSuccess"), String.Empty, null, NGUIText.Alignment.Center);
            buyButton.isEnabled = false;
            buyButton.SetState(UIButtonColor.State.Disabled, true);
        }, delegate (WWW www, APIError apiError) {
            Utility.hideHalfLoadingIndicator();
        }, 15f, 30);
    }
}
