/*
 * Shows one skill's level-up comparison: title, name, previous and current level, description and
 * icon. Below that it shows either a pet cooldown panel or a god rune-cost panel. SetData fills
 * the shared labels. SetPetData and SetGodData call it, switch which panel is active, and give the
 * description area a different size for passive skills. A tap forwarded through ShowSkillAllLevel
 * runs whatever action the owner stored in showAkillAllLevel.
 */
using System;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;
using SimpleJSON;
using UnityEngine;

public class SkillLevelUpContainer : MonoBehaviour {

    public UILabel titleLabel;
    public UILabel nameLabel;
    public UILabel beforeLevelLabel;
    public UILabel currentLevelLabel;
    public UIWidget descArea;
    public UILabel descriptionLabel;

    public GameObject petCd;
    public UILabel cdLast;
    public UILabel cdNext;

    public GameObject godCd;
    public UILabel needR;
    public UILabel needB;
    public UILabel needG;
    public UILabel needY;

    public UITexture skillIcon;

    public Action showAkillAllLevel; //点选时，秀出所有技能等级 

    /// <summary>
    /// The previous level is shown as currentLv - 1, so 3 displays as "2" and "3". A new icon
    /// texture is created from the skill's IconId on each call.
    /// </summary>
    public void SetData(int currentLv, GameEngine_Pet.Skill.SkillInfo_v2 skill, string title) {
        titleLabel.text = title;
        nameLabel.text = skill.Name;
        beforeLevelLabel.text = (currentLv - 1).ToString();
        currentLevelLabel.text = currentLv.ToString();
        descriptionLabel.text = skill.Description;
        skillIcon.mainTexture = AssetsManager.CreateSkillIconTextureWithIconId(skill.IconId);

    }

    public void SetPetData(int currentLv,GameEngine_Pet.Skill.SkillInfo_v2 oldSkill, GameEngine_Pet.Skill.SkillInfo_v2 skill, string title) {
        SetData(currentLv, skill, title);

        if (petCd != null) petCd.SetActive(true);
        if (godCd != null) godCd.SetActive(false);

        // Shows the old cooldown max and the new one.
        cdLast.text = oldSkill.cdMax.ToString();
        cdNext.text = skill.cdMax.ToString();
        // The new value is hidden when the two are equal, so 5 and 5 shows only "5", while 5 and 4
        // shows both.
        cdNext.gameObject.SetActive(!(oldSkill.cdMax.Value == skill.cdMax.Value));

        // Passive skills have no cooldown to show, so the description area is moved to (37, -43)
        // and enlarged to 430×100.
        if (skill.PetSkillType == Skill.SkillType.Passive) {
            descArea.transform.localPosition = new Vector3(37,-43,0);
            descArea.width = 430;
            descArea.height = 100;
        }
        
    }

    public void SetGodData(GodSerializedData godData, GameEngine_Pet.Skill.SkillInfo_v2 oldSkill, GameEngine_Pet.Skill.SkillInfo_v2 skill, string title) {
        // Level is derived from star data, so Id 0 gives level 1 and a displayed previous level of
        // 0.
        int currentLv = godData.starData.Id + 1;
        SetData(currentLv, skill, title);

        if (petCd != null) petCd.SetActive(false); 
        // Only active skills show rune costs.
        if (godCd != null) godCd.SetActive(skill.PetSkillType == Skill.SkillType.Active); //只有主动技能才要显示需求 

        // activeInHierarchy also requires every parent to be active. If this container is hidden,
        // the rune labels are left unchanged.
        if(godCd != null && godCd.activeInHierarchy) {
            JSONNode node = MainGameController.RunningGame.SkillSetting["skill_base_info"];
            GodBaseInfo baseInfo = null;
            // A god id missing from the settings leaves baseInfo null, and both branches below are
            // skipped.
            if (ServerSettingManager.SharedManager.dict_AllGodBaseInfo.ContainsKey(godData.pet_id)) {
                baseInfo = ServerSettingManager.SharedManager.dict_AllGodBaseInfo[godData.pet_id];
            }

            var greenColor = new Color32(30, 255, 0, 255);      //绿
            var whiteColor = new Color32(255, 252, 220, 255);   //白
            // Costs for the current level exist. The previous level's costs serve as the baseline,
            // or 0 when that level has no entry.
            if (baseInfo != null && baseInfo.skillConsum.ContainsKey(currentLv)) {
                GodBaseInfo.SkillConsum lastConsum =  baseInfo.skillConsum.ContainsKey(currentLv - 1) ? baseInfo.skillConsum[currentLv-1]: null ;

                int lastR = lastConsum != null ? lastConsum.runeR.Value : 0;
                int lastB = lastConsum != null ? lastConsum.runeB.Value : 0;
                int lastG = lastConsum != null ? lastConsum.runeG.Value : 0;
                int lastY = lastConsum != null ? lastConsum.runeY.Value : 0;

                GodBaseInfo.SkillConsum consum = baseInfo.skillConsum[currentLv];
                needR.text = consum.runeR.ToString();
                needB.text = consum.runeB.ToString();
                needG.text = consum.runeG.ToString();
                needY.text = consum.runeY.ToString();

                // Int32.CompareTo yields -1, 0 or 1. A rise in cost shows red, a drop shows green
                // and no change shows white. For example, last R 10 and new R 15 gives -1, so red.
                Func<int, int, Color> isGreen = (int x, int y) => {
                   switch (x.CompareTo(y)) {
                       case -1:
                           return Color.red;
                       case 1:
                           return greenColor;
                       default:
                           return whiteColor;
                   }
               };
               

                needR.color = isGreen(lastR, consum.runeR.Value);
                needB.color = isGreen(lastB, consum.runeB.Value);
                needG.color = isGreen(lastG, consum.runeG.Value);
                needY.color = isGreen(lastY, consum.runeY.Value);
            } else if (baseInfo != null && baseInfo.PropertyList.Count > 0) { //不没有升级需求，显示默认属性
                int type = baseInfo.PropertyList[0].ID;
                needR.text = (type==1) ? "100": "0";
                needB.text = (type == 2) ? "100" : "0";
                needG.text = (type == 3) ? "100" : "0";
                needY.text = (type == 4) ? "100" : "0";
                needR.color = needB.color = needG.color = needY.color = whiteColor;
            }
        }

        // The god passive layout is taller than the pet one: 430×122 at (37, -32).
        if (skill.PetSkillType == Skill.SkillType.Passive) {
            descArea.transform.localPosition = new Vector3(37, -32, 0);
            descArea.width = 430;
            descArea.height = 122;
        }

    }

    //秀出技能详细说明
    public void ShowSkillAllLevel() {
        // Does nothing when no action has been assigned.
        if (showAkillAllLevel != null) {
            showAkillAllLevel();
        }
        
    }
}
