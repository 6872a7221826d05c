/*
 * Fills a limit-break result popup that shows a pet or a god before (left) and after (right) the
 * break, with two skill comparison rows below. One setUpTargetPetInfo overload takes pet
 * serialized data and the other takes god base info. Each creates its icon prefabs under
 * contentPanel only the first time, so a reused popup updates the icons it already has. Both
 * overloads give the two SkillLevelUpContainers a shared tap action that opens a SkillDetailPopup
 * for the new data. OnClick_Show and OnClick_Hide toggle the object, and hiding waits 0.15 s
 * before deactivating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetLimitBreakResultPopup : PopupPageContainer {

    public UIPanel contentPanel;

    public PetIconController_v2 oldTargetPet;
    public PetIconController_v2 targetPet;
    
    public GodIcon oldTargetGod;
    public GodIcon targetGod;

    public SkillLevelUpContainer activeSkillContainer;
    public SkillLevelUpContainer pvpSkillContainer;
    

    /// <summary>
    /// The level given to the containers is petdata.starData.ID + 1. For example, ID 2 gives level
    /// 3, which the container shows as 2 → 3. Index 0 of ActiveSkills and PvpSkills is read on both
    /// pets, so each list needs at least one entry.
    /// </summary>
    public void setUpTargetPetInfo(GameEngine_Pet.PetSerializedData_v2 oldPetdata, GameEngine_Pet.PetSerializedData_v2 petdata) {
        TitleLabel.text = Localization.Get("limitBreak");
        //設定左邊的寵物圖片
        if(oldTargetPet == null) {
            // Reparenting keeps world position and scale by default, so the local position (left
            // side, x = -150) and unit scale are set after the parent.
            GameObject petIconPrefab = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Common/PetIconPrefab")) as GameObject;
            oldTargetPet = petIconPrefab.GetComponent<PetIconController_v2>();
            oldTargetPet.transform.parent = contentPanel.transform;
            oldTargetPet.transform.localPosition = new Vector3(-150,190,0);
            oldTargetPet.transform.localScale = Vector3.one;
        }
        
        oldTargetPet.setupIcon(oldPetdata, PetIconController_v2.Mode.PetDetailIcon, false, true);
        // Pet icons use depth 400; god icons below use 300.
        oldTargetPet.setDepth(400);

        //設定右邊的寵物圖片
        if (targetPet == null) {
            // Same creation as the left icon, mirrored to x = 150.
            GameObject petIconPrefab = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Common/PetIconPrefab")) as GameObject;
            targetPet = petIconPrefab.GetComponent<PetIconController_v2>();
            targetPet.transform.parent = contentPanel.transform;
            targetPet.transform.localPosition = new Vector3(150, 190, 0);
            targetPet.transform.localScale = Vector3.one;
        }
        
        targetPet.setupIcon(petdata, PetIconController_v2.Mode.PetDetailIcon, false, true);
        targetPet.setDepth(400);

        //設定兩邊的技能
        activeSkillContainer.SetPetData(petdata.starData.ID+1,oldPetdata.ActiveSkills[0], petdata.ActiveSkills[0], Localization.Get("normalActiveSkill"));
        // Both rows receive the same star-based level. The second row compares PvP skills.
        pvpSkillContainer.SetPetData(petdata.starData.ID+1, oldPetdata.PvpSkills[0], petdata.PvpSkills[0], Localization.Get("pvpSkill"));

        //秀出技能點選後的界面
        System.Action lambda = () => {
            // The closure captures petdata. Each tap loads and shows a new SkillDetailPopup for
            // the post-break pet.
            GameObject prefab = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject, false);
            prefab.GetComponent<SkillDetailPopupPage>().SetPetData(petdata);
        };
        // Assignment replaces any earlier action, so repeated setup never stacks handlers.
        activeSkillContainer.showAkillAllLevel = pvpSkillContainer.showAkillAllLevel = lambda;
    }

    /// <summary>
    /// The god variant. The star count is set explicitly only on the old icon, as old starData.Id +
    /// 1.
    /// </summary>
    public void setUpTargetPetInfo(GameEngine_Pet.GodBaseInfo oldGodData, GameEngine_Pet.GodBaseInfo godData) {
        TitleLabel.text = Localization.Get("limitBreak");
        //设定左边的神明图片
        if (oldTargetGod == null) {
            // Created once under contentPanel, like the pet icons; left side at x = -150.
            GameObject godIconPrefab = Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Common/GodIconPrefab")) as GameObject;
            oldTargetGod = godIconPrefab.GetComponent<GodIcon>();
            oldTargetGod.transform.parent = contentPanel.transform;
            oldTargetGod.transform.localPosition = new Vector3(-150, 190, 0);
            oldTargetGod.transform.localScale = UnityEngine.Vector3.one;
        }
        oldTargetGod.SetGodIcon(oldGodData, false, 1, false);
        oldTargetGod.SetDepth(300);
        oldTargetGod.SetStar(oldGodData.SerialGodData.starData.Id + 1);

        //设定右边的神明图片
        if (targetGod == null) {
            GameObject godIconPrefab = Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Common/GodIconPrefab")) as GameObject;
            targetGod = godIconPrefab.GetComponent<GodIcon>();
            targetGod.transform.parent = contentPanel.transform;
            targetGod.transform.localPosition = new Vector3(150, 190, 0);
            targetGod.transform.localScale = UnityEngine.Vector3.one;
        }

        // The new god's icon is set without a SetStar call.
        targetGod.SetGodIcon(godData, false, 1, false);
        targetGod.SetDepth(300);


        //设定两边的技能
        activeSkillContainer.SetGodData(godData.SerialGodData, oldGodData.SerialGodData.ActiveSkills[0], godData.SerialGodData.ActiveSkills[0], Localization.Get("activeSkill"));
        // For gods, the second row shows the SolidPassiveSkills value rather than a PvP skill.
        pvpSkillContainer.SetGodData(godData.SerialGodData, oldGodData.SerialGodData.SolidPassiveSkills, godData.SerialGodData.SolidPassiveSkills, Localization.Get("passiveSkill"));

        //秀出技能点选后的界面
        System.Action lambda = () => {
            GameObject prefab = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject, false);
            // The detail popup gets the god's serialized data, captured by the closure.
            prefab.GetComponent<SkillDetailPopupPage>().SetGodData(godData.SerialGodData);
        };
        activeSkillContainer.showAkillAllLevel = pvpSkillContainer.showAkillAllLevel = lambda;
    }


    #region Show & Hide
    /// <summary>
    /// 秀出-使用預設的方式秀出
    /// </summary>
    public void OnClick_Show() {

        gameObject.SetActive(true);
        // The object is activated before ResetRenderOrder is applied with 100.
        Utility.ResetRenderOrder(gameObject, 100);

        StartCoroutine(PopupOpen());
    }

    /// <summary>
    /// 秀出
    /// </summary>
    public IEnumerator PopupOpen() {
        // Only waits 0.15 s; nothing runs after the wait.
        yield return new WaitForSeconds(0.15f);
    }

    /// <summary>
    /// 移除-使用預設的方式移除
    /// </summary>
    public void OnClick_Hide() {

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);

        StartCoroutine(PopupClose());
    }

    /// <summary>
    /// 移除
    /// </summary>
    public IEnumerator PopupClose() {

        // The object stays visible for 0.15 s after the cancel sound before it is deactivated.
        yield return new WaitForSeconds(0.15f);
        gameObject.SetActive(false);
    }

    #endregion

}
