/*
 * Shows the result of a quality upgrade. setupPetData receives the already upgraded pet together
 * with its attack, HP and recovery captured before the upgrade. It fills a before/after pair of
 * icons, quality labels and stat labels. The before quality is the current quality id minus one,
 * and each new stat is shown with its gain. OnClick_Show and OnClick_Hide only toggle the object
 * after a short wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GameStruct;
using GameEngine_Pet;
using MiniJSON;

public class PetQualityUpSuccessPage : PopupPageContainer
{
    [SerializeField] private UISprite btn_qualityUp;
    [SerializeField] private UISprite btn_close;

    [SerializeField] private UILabel lb_qualityBtn;
    [SerializeField] private UILabel lb_close;

    protected PetSerializedData_v2 petData;

    public PetIconController_v2 beforePetIcon;
    public PetIconController_v2 currentPetIcon;

    public UILabel lb_BeforeQuality;
    public UILabel lb_CurrentQuality;
    public UILabel beforeAttackLabel;
    public UILabel beforeHpLabel;
    public UILabel beforeRecoverLabel;
    public UILabel attackLabel;
    public UILabel hpLabel;
    public UILabel recoverLabel;

    public void setupPetData(PetSerializedData_v2 petData, int beforeAtk, int beforeHp, int beforeRecover)
    {        
        TitleLabel.text =Localization.Get("qualityUpSuccess");
        // Each icon is created from the prefab only when unassigned, placed at x -150 (before) or
        // x 150 (after).
        if (beforePetIcon == null)
        {
            beforePetIcon = (Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab")) as GameObject).GetComponent<PetIconController_v2>();
            beforePetIcon.transform.parent = lb_BeforeQuality.transform.parent;
            beforePetIcon.transform.localPosition = new Vector3(-150, 180, 0);
            beforePetIcon.transform.localScale = Vector3.one;
        }
        if (currentPetIcon == null)
        {
            currentPetIcon = (Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab")) as GameObject).GetComponent<PetIconController_v2>();
            currentPetIcon.transform.parent = lb_CurrentQuality.transform.parent;
            currentPetIcon.transform.localPosition = new Vector3(150, 180, 0);
            currentPetIcon.transform.localScale = Vector3.one;
	     }

        if (beforePetIcon != null)
        {
            beforePetIcon.setupIcon(petData, PetIconController_v2.Mode.PetDetailIcon, false, true);
            // The border name comes from the quality id; for example, quality 3 gives
            // CharacterIcon_Border_Lv3.
            beforePetIcon.bound.spriteName = "CharacterIcon_Border_Lv" + petData.QualityData.Id;
        }
        if (currentPetIcon != null)
        {
            currentPetIcon.setupIcon(petData, PetIconController_v2.Mode.PetDetailIcon, false, true);
        }

		// Assumes the upgrade raised quality by exactly one; for example, current quality 3 labels
		// the before side with quality2.
		lb_BeforeQuality.text = Localization.Get("quality" + (petData.QualityData.Id - 1));
		lb_BeforeQuality.gradientTop = Converter.getQualityStringColor(petData.QualityData.Id - 1)[0];
		lb_BeforeQuality.gradientBottom  = Converter.getQualityStringColor(petData.QualityData.Id - 1)[1];

		lb_CurrentQuality.text = Localization.Get("quality" + petData.QualityData.Id);
		lb_CurrentQuality.gradientTop = Converter.getQualityStringColor(petData.QualityData.Id)[0];
		lb_CurrentQuality.gradientBottom  = Converter.getQualityStringColor(petData.QualityData.Id)[1];


        beforeAttackLabel.text = beforeAtk.ToString();
        beforeHpLabel.text = beforeHp.ToString();
        beforeRecoverLabel.text = beforeRecover.ToString();
        // {0} is the new value and {1} the gain; for example, attack 120 with beforeAtk 100
        // renders 120 followed by (+20).
        string addStr = "[F3D140]{0}[-][B0FF00](+{1})[-]";

        attackLabel.text = string.Format(addStr, petData.Attack.Value, (petData.Attack.Value - beforeAtk));
        hpLabel.text = string.Format(addStr, petData.FullHP.Value, (petData.FullHP.Value - beforeHp));
        recoverLabel.text = string.Format(addStr, petData.RecoveryHP.Value, (petData.RecoveryHP.Value - beforeRecover));
    }


    #region Button Control

    /// <summary>
    /// Render order 150 sits above the 100 that PetQualityPage.OnClick_Show uses.
    /// </summary>
    public void OnClick_Show()
    {
        this.gameObject.SetActive(true);
        Utility.ResetRenderOrder(this.gameObject, 150, true);
        StartCoroutine(PopupOpen());
    }

    public IEnumerator PopupOpen()
    {
        yield return new WaitForSeconds(0.15f);
    }

    public void OnClick_Hide()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        StartCoroutine(PopupClose());
    }

    /// <summary>
    /// No tween plays; the object is simply hidden after 0.15 seconds.
    /// </summary>
    public IEnumerator PopupClose()
    {
        yield return new WaitForSeconds(0.15f);
        this.gameObject.SetActive(false);
    }

    #endregion
}
