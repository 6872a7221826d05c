/*
 * Drives the pet quality upgrade popup. setupPetData fills the labels, icon and material cells for
 * the pet's current quality, and greys the upgrade button when something is short.
 * btn_confirmClicked repeats the material, level and coin checks and posts the upgrade request. On
 * success it deducts materials locally, reloads the pet from the response and animates through
 * qualityUp. It then notifies onQualityUp and the parent page and shows the success popup.
 * tutorialCheck layers tutorial guidance over the upgrade button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GameStruct;
using GameEngine_Pet;
using MiniJSON;

public class PetQualityPage : PopupPageContainer
{
    public delegate void ClosePetQualityPageDelegate(PetSerializedData_v2 newPetData, bool hadUpdate);
    /// <summary>
    /// Invoked after a successful upgrade with the updated pet and true.
    /// </summary>
    public ClosePetQualityPageDelegate onQualityUp;

    /// <summary>
    /// Set in Awake to the page that woke most recently.
    /// </summary>
    public static PetQualityPage instance = null;
    /// <summary>
    /// Refreshed with setupPetData(true) after each successful upgrade.
    /// </summary>
    public PetDetailPage_v2 parent;

    public TweenAlpha popAlpha;
    public TweenScale popScale;

    [SerializeField]
    private UILabel lb_Title;


    /// <summary>
    /// Fixed set of slots; slots past the pet's material list are hidden.
    /// </summary>
    [SerializeField] protected List<PetQualityMaterialCell> need_materialList;

    [SerializeField] private UISprite btn_qualityUp;
    [SerializeField] private UISprite btn_close;

    [SerializeField] private UILabel lb_qualityBtn;
    [SerializeField] private UILabel lb_close;

    /// <summary>
    /// Set by setupPetData; tutorialCheck and btn_confirmClicked read it, so setupPetData must run
    /// first.
    /// </summary>
    protected PetSerializedData_v2 petData;

    [SerializeField]
    private PetIconController_v2 petIcon;
    [SerializeField]
    private UIWidget qualityUpBG;
    [SerializeField]
    private UIWidget materialBlocker;
	public UISprite arrowSpprite;
	public UILabel lb_CurrentQuality;
	public UILabel lb_AfterQuality;
    public UILabel lb_cost;
    public UILabel lb_petLevel;
    public GameObject successPopupPrefab;

    private static APIRequester.OnAPIFailedResponse blc;

    public PetSerializedData_v2 PetData
    {
        get
        {
            return petData;
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Runs two independent checks. While the quality-up tutorial step is unfinished, it repeats
    /// the material and coin checks against SerialPetData. Only when both pass does it show guide
    /// 902.2 and then a forced finger on the upgrade button. Separately, when the current tutorial
    /// step is the quality-up step, it shows guide 5.06.1 followed by the same finger.
    /// </summary>
    public void tutorialCheck()
    {
        if (TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PetQualityUp).AsBool() == false)
        {
            // check if meterial is enough
            bool isMaterialEnough = true;
            PlayerData player = MainGameController.RunningGame.playerInfo;
            if (petData.SerialPetData != null && petData.SerialPetData.QualityData.Id < ServerSettingManager.SharedManager.pet_quality_limit)
            {
                for (int i = 0; i < petData.SerialPetData.QualityData.MaterialList.Count; ++i)
                {
                    var item = petData.SerialPetData.QualityData.MaterialList[i];
                    int qty = 0;
                    if (player.itemDict.ContainsKey(item.Item_id))
                    {
                        qty = player.itemDict[item.Item_id].ItemQTY;
                        // Earlier slots that use the same item have already claimed part of the
                        // stock, so their amounts are subtracted. For example, 10 owned with two
                        // slots needing 6 each leaves 4 for the second slot, which then fails.
                        for (int j = 0; j < i; ++j)
                        {
                            var usedItem = petData.SerialPetData.QualityData.MaterialList[j];
                            if (usedItem.Item_id.Equals(item.Item_id))
                            {
                                qty -= usedItem.ItemQTY;
                            }
                        }
                    }
                    if (qty < item.ItemQTY)
                    {
                        isMaterialEnough = false;
                    }
                }
                // Index 0 of a quality requirement row is the coin cost; index 1 is the minimum
                // pet level.
                if (ServerSetingDefaultValue.QualityRequirement[petData.SerialPetData.QualityData.Id][0] > MainGameController.RunningGame.playerInfo.CoinsAmount)
                {
                    isMaterialEnough = false;
                
                }
                if (isMaterialEnough)
                {
                    PagesManager pages = MainGameController.RunningGame.pageManager;
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["902.2"], GuideDialogPosition.Bottom, () =>
                    {
                        GuideDialog.DismissGuideText();
                        pages.TutorialControl.ShowFingerOnTarget(btn_qualityUp.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
                            new EventDelegate.Callback(() =>
                            {
                                pages.TutorialControl.Hide();
                            }), false);
                    });
                }
            }

        }

        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.PetQualityUp)
        {
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["5.06.1"], GuideDialogPosition.Bottom, () =>
            {
                GuideDialog.DismissGuideText();

				PagesManager pages = MainGameController.RunningGame.pageManager;

                pages.TutorialControl.ShowFingerOnTarget(btn_qualityUp.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
                    new EventDelegate.Callback(() =>
                    {
                        pages.TutorialControl.Hide();
                    }), false);
            });
        }

    }


    /// <summary>
    /// Stores the pet and rebuilds the panel for its current quality. At or above pet_quality_limit
    /// it returns right after storing, so the display keeps what it showed before.
    /// </summary>
    public void setupPetData(PetSerializedData_v2 petData)
    {
        this.petData = petData;
        if (petData.QualityData.Id >= ServerSettingManager.SharedManager.pet_quality_limit)
        {
            return;
        }
        if (petData.IsGodPet)
        {
            lb_Title.text = string.Empty;
        }
        else
        {
            lb_Title.text = "星靈進階";
        }
		// The icon is created from the common prefab only when none is assigned, and it is sorted
		// seven orders above this panel.
		if (petIcon == null)
		{
			petIcon = (Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab")) as GameObject).GetComponent<PetIconController_v2>();
			petIcon.transform.parent = lb_CurrentQuality.transform.parent;
			petIcon.transform.localPosition = new Vector3(0, 335, 0);
			petIcon.transform.localScale = Vector3.one;
			Utility.AddRenderOrder(petIcon.gameObject, this.GetComponent<UIPanel>().sortingOrder + 7, true);
		}

		petIcon.setupIcon(petData, PetIconController_v2.Mode.PetDetailIcon, false, true);
        petIcon.lb_level.gameObject.SetActive(true);
        // This view hides the stars and the property badge and forces the level label on.
        foreach (var a in petIcon.starList)
        {
            a.gameObject.SetActive(false);
        }
		petIcon.property.gameObject.SetActive(false);
		lb_CurrentQuality.text = Localization.Get("quality" + petData.QualityData.Id);
		lb_CurrentQuality.gradientTop = Converter.getQualityStringColor(petData.QualityData.Id)[0] ;
        lb_CurrentQuality.gradientBottom = Converter.getQualityStringColor(petData.QualityData.Id)[1];
		if (petData.QualityData.Id >= ServerSettingManager.SharedManager.pet_quality_limit)
        {           
			arrowSpprite.gameObject.SetActive(false);
			lb_AfterQuality.gameObject.SetActive(false);
			lb_CurrentQuality.transform.localPosition = new Vector3 (0, lb_CurrentQuality.transform.localPosition.y, lb_CurrentQuality.transform.localPosition.z);
        }
		else
		{     
			// The next quality is Id + 1; for example, quality 2 shows the quality3 localization
			// key and colours.
			lb_AfterQuality.text = Localization.Get("quality" + (petData.QualityData.Id + 1));
			lb_AfterQuality.gradientTop = Converter.getQualityStringColor(petData.QualityData.Id + 1)[0];
            lb_AfterQuality.gradientBottom = Converter.getQualityStringColor(petData.QualityData.Id + 1)[1];
		}

        // Starts true and is cleared by any short cell. Here it only tints the button;
        // btn_confirmClicked checks again on its own.
        bool isMaterialEnough = true;
        PlayerData player = MainGameController.RunningGame.playerInfo;
        lb_cost.text = ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][0].ToString();
        // Coloured by whether currentLv reaches requirement index 1. For example, a pet at level
        // 30 against a requirement of 40 gets the second tag.
        lb_petLevel.text = (petData.currentLv >= ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][1] ? "[4DBF31]" : "[EB1310]") + "Lv." + ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][1] + "[-]";
        for (int i = 0; i < need_materialList.Count; ++i)
        {
            var cell = need_materialList[i];
            ItemData item = null;
            cell.gameObject.SetActive(true);
            // Cells past the material list are hidden; for example, 4 cells with 3 materials hide
            // the last cell.
            if (i < petData.QualityData.MaterialList.Count)
            {
                item = petData.QualityData.MaterialList[i];
                int qty = 0;
                if (player.itemDict.ContainsKey(item.Item_id))
                {
                    qty = player.itemDict[item.Item_id].ItemQTY;
                    // Same running deduction as in tutorialCheck, so repeated items share one
                    // stock.
                    for (int j = 0; j < i; ++j)
                    {
                        var usedItem = petData.QualityData.MaterialList[j];
                        if (usedItem.Item_id.Equals(item.Item_id))
                        {
                            qty -= usedItem.ItemQTY;
                        }
                    }
                }
                // setupItem stores the counts, and the isEnough read below paints the cell and
                // reports any shortage.
                cell.setupItem(item, petData.pet_id, qty);
                if (cell.isEnough == false)
                {
                    isMaterialEnough = false;
                }
            }
            else
            {
                cell.gameObject.SetActive(false);
            }
        }

        if (petData.QualityData.Id >= ServerSettingManager.SharedManager.pet_quality_limit)
        {
            isMaterialEnough = false;
            materialBlocker.gameObject.SetActive(true);
        }
        else
        {
            materialBlocker.gameObject.SetActive(false);
        }

        btn_qualityUp.color = isMaterialEnough ? Color.white : Color.gray;

        // A plain quality-up restore is ended here. A redirect restore instead clicks the icon of
        // the cell whose item id matches the stored item_data.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp)
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
        else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup)
        {
            if (MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("item_data"))
            {
                ItemData itemData = MainGameController.RunningGame.RestorePageAction.Info["item_data"] as ItemData;
                for (int i = 0; i < need_materialList.Count; ++i)
                {
                    var cell = need_materialList[i];
                    if (cell.MyItemData.Item_id.Equals(itemData.Item_id))
                    {
                        cell.itemController.iconClicked();
                    }
                }
            }
        }
    }


    #region Button Control

    /// <summary>
    /// The greyed button still takes clicks, so every condition is checked again here: any short
    /// cell, then pet level, then coins. Only the first failing level or coin check raises an
    /// alert.
    /// </summary>
    public void btn_confirmClicked()
    {
        bool isMaterialEnough = true;
        foreach (var cell in need_materialList)
        {
            if (cell.isEnough == false)
            {
                isMaterialEnough = false;
                break;
            }
        }
        if (petData.currentLv < ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][1])
        {
            isMaterialEnough = false;
            PopupAlert.ShowAlertMessage(Localization.Get("levelNotEnough"));
        }
        else if (MainGameController.RunningGame.playerInfo.CoinsAmount < ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][0])
        {
            isMaterialEnough = false;
            PopupAlert.ShowAlertMessage(Localization.Get("coinNotEnough"));
        }
        if (isMaterialEnough)
        {
            if (petData != null)
            {
                if (petData.QualityData.Id < ServerSettingManager.SharedManager.pet_quality_limit)
                {
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
                    PlayerData player = MainGameController.RunningGame.playerInfo;

                    // Captured before the request so that the success popup can show the gains.
                    var beforeAtk = (int)petData.Attack;
                    var beforeHp = (int)petData.CurrentHP;
                    var beforeRecover = (int)petData.RecoveryHP;

                    Hashtable post = new Hashtable();
                    post.Add("target_pet", petData.SerialId);
                    APIRequest request = new APIRequest(APIPath.PetQualityUp, NetworkHandler.HTTP_METHOD_POST, post);
                    Utility.showLoadingIndicator(false,0.5f);
                    // Runs when the response arrives. Each material is deducted from the local
                    // inventory only when the stock covers it, so no count goes negative.
                    APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
                    {
                        Utility.hideHalfLoadingIndicator();

                        SoundManger.PlaySound(SoundManger.SoundEffectType.func_pet_qualityUp);
                        PetSerializedData_v2 questData = petData;
                        foreach (var data in questData.QualityData.MaterialList)
                        {
                            if (player.itemDict.ContainsKey(data.Item_id) && player.itemDict[data.Item_id].ItemQTY - data.ItemQTY >= 0)
                            {
                                player.itemDict[data.Item_id].ItemQTY -= data.ItemQTY;
                            }
                        }

                        // The pet is reloaded and the panel rebuilt only when evolution_pet is in
                        // the response; otherwise the pet data stays as it was.
                        if (responseJSONNode["evolution_pet"] != null)
                        {
                            petData.setupData(responseJSONNode["evolution_pet"]);
                            setupPetData(petData);
                            // Specify Prompt
                            MainGameController.RunningGame.petInspector.checkSpecifyPrompt(petData.pet_id);
                        }

                        // The animation calls setupPetData again at the peak of the icon pulse.
                        StartCoroutine(qualityUp(petData));
                        if (this.onQualityUp != null)
                        {
                            this.onQualityUp(petData, true);
                        }
                        GameObject popup = CommonMethod.ShowPopUpPage(successPopupPrefab, false);
                        PetQualityUpSuccessPage qualityUpSuccessPage = popup.GetComponent<PetQualityUpSuccessPage>();
                        qualityUpSuccessPage.setupPetData(petData, beforeAtk, beforeHp, beforeRecover);
                        // When the success popup closes, the first completed upgrade marks the
                        // tutorial step done and shows guide 902.3. A pet that has reached the
                        // quality limit also closes this page.
                        qualityUpSuccessPage.onCloseDelegate = delegate()
                        {
                            if (TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PetQualityUp).AsBool() == false)
                            {
                                Utility.showLoadingIndicator(false, 0.5f);
                                TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PetQualityUp, true.ToString(), delegate(bool success)
                                {
                                    Utility.hideHalfLoadingIndicator();
                                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["902.3"], GuideDialogPosition.Bottom, () =>
                                    {
                                        GuideDialog.DismissGuideText();
                                    });
                                });
                            }
                            if (petData.QualityData.Id >= ServerSettingManager.SharedManager.pet_quality_limit)
                            {
                                
                                this.OnClose();
                            }

                        };
                        PlayerData.UploadPvpDefKizuna();
                        parent.setupPetData(true);
                    }, delegate(WWW www, APIError apiError)
                    {
                        Utility.Trace("[Star Up fail]!!!!!");
                        Utility.hideHalfLoadingIndicator();                    
                    });
                }
                else
                {
                    // cannot be upgrade
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                }
            }
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
        }
    }

    /// <summary>
    /// Fades the background in and spawns the level-up animation on the icon; a found skeleton is
    /// played and the object is destroyed after 4 seconds. It then pulses the icon through 1.3, 0.8
    /// and 1, refreshing the panel at the largest size, and fades the background out. The waits add
    /// up to 0.15 + 0.15 + 0.1 + 0.1 = 0.5 seconds.
    /// </summary>
    protected IEnumerator qualityUp(PetSerializedData_v2 petData)
    {
        CommonMethod.faldInOut(qualityUpBG.gameObject, 1.0f, 0.2f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
        yield return new WaitForSeconds(0.15f);
        GameObject _animationObj = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
		_animationObj.transform.parent = petIcon.transform.parent;
		_animationObj.transform.localScale = new Vector3(2, 2, 1);
        _animationObj.transform.localPosition = petIcon.transform.localPosition;
        Utility.ResetRenderOrder(_animationObj, 400, true);
        SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();

        if (skeAnim != null)
        {
            skeAnim.state.SetAnimation(0, "play", false);
            Destroy(_animationObj, 4.0f);
        }
        CommonMethod.scaleTo(petIcon.gameObject, new Vector3(1.3f, 1.3f, 1), 0.15f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
        yield return new WaitForSeconds(0.15f);
        setupPetData(petData);
        CommonMethod.scaleTo(petIcon.gameObject, new Vector3(0.8f, 0.8f, 1), 0.1f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
        yield return new WaitForSeconds(0.1f);
        CommonMethod.scaleTo(petIcon.gameObject, Vector3.one, 0.05f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
        yield return new WaitForSeconds(0.1f);
        CommonMethod.faldInOut(qualityUpBG.gameObject, 0.0f, 0.2f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
    }

    /// <summary>
    /// Uses render order 100 and plays the open tweens forward.
    /// </summary>
    public void OnClick_Show()
    {
        this.gameObject.SetActive(true);
        Utility.ResetRenderOrder(this.gameObject, 100, true);
        StartCoroutine(PopupOpen());
    }

    public IEnumerator PopupOpen()
    {
        popScale.PlayForward();
        popAlpha.PlayForward();
        yield return new WaitForSeconds(0.15f);
    }
    public void OnClick_Hide()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        StartCoroutine(PopupClose());
    }

    /// <summary>
    /// Deactivation waits 0.15 seconds so the reversed tweens can play first.
    /// </summary>
    public IEnumerator PopupClose()
    {
        popScale.PlayReverse();
        popAlpha.PlayReverse();
        yield return new WaitForSeconds(0.15f);
        this.gameObject.SetActive(false);
    }

    public void ShowInstruction()
    {
        Utility.ShowAlertMessageBox(Localization.Get("qualityUp"), Localization.Get("qualityUpInstruction"));
    }
    #endregion
}
