/*
 * Fills one skill page for a god or a pet at a given star index, which counts from 1 and is passed
 * to skill data as index-1 to pick a level slot. Each overload builds its portrait icon on the
 * first call and reuses it after that, then shows the stars and hands skill data to the two
 * SkillElement children. The skill table comes from MainGameController.RunningGame.SkillSetting
 * under the skill_base_info key, and each skill in it is looked up by its ID turned into a string.
 */
using UnityEngine;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;

public class SkillDetail : MonoBehaviour {
    public int index;
    public SkillElement skillElement1;
    public SkillElement skillElement2;
    private GodIcon _godIcon;
    private PetIconController_v2 _petIcon;

    public UILabel needR;
    public UILabel needB;
    public UILabel needG;
    public UILabel needY;

    public void SetSkillData(GodSerializedData godData, int index)
    {
        this.index = index;

        // The icon is created only once for this component, so turning pages repeatedly doesn't
        // stack extra copies under it.
        if (_godIcon == null)
        {
            _godIcon = (Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab")) as GameObject).GetComponent<GodIcon>();
            _godIcon.transform.parent = this.transform;
            _godIcon.transform.localPosition = new Vector3(0, 270, 0);
            _godIcon.transform.localScale = Vector3.one;

            Utility.AddRenderOrder(_godIcon.gameObject, 240, true);
        }

        _godIcon.SetGodIcon(godData, true, 1, false);
        _godIcon.SetStar(index);

        skillElement1.gameObject.SetActive(godData.ActiveSkills.Count > 0);

        var skillInfos = MainGameController.RunningGame.SkillSetting[SkillSettings.skill_base_info.ToString()];
        GodBaseInfo gbInfo = null;
        if (ServerSettingManager.SharedManager.dict_AllGodBaseInfo.ContainsKey(godData.pet_id)) {
            gbInfo = ServerSettingManager.SharedManager.dict_AllGodBaseInfo[godData.pet_id];
        }

        // Costs come from the god's skillConsum entry for this star index when there is one.
        // Otherwise the first property ID sets one label to 100 and the others to 0: 1 sets needR,
        // 2 needB, 3 needG, 4 needY. For example, ID 3 gives 0, 0, 100, 0. When pet_id has no base
        // info, the four labels keep whatever text they already had.
        if( gbInfo != null && gbInfo.skillConsum.ContainsKey(index)) {
            var consum = gbInfo.skillConsum[index];
            needR.text = consum.runeR.ToString();
            needB.text = consum.runeB.ToString();
            needG.text = consum.runeG.ToString();
            needY.text = consum.runeY.ToString();
        } else if (gbInfo != null && gbInfo.PropertyList.Count > 0) {
            var property = gbInfo.PropertyList[0].ID;

            needR.text = (property == 1) ? "100" : "0";
            needB.text = (property == 2) ? "100" : "0";
            needG.text = (property == 3) ? "100" : "0";
            needY.text = (property == 4) ? "100" : "0";
        }

        if (godData.ActiveSkills.Count > 0)
        {
            // 第一主動技
            int skillID = godData.ActiveSkills[0].SkillID;
            // index-1 turns the 1-based star index into the 0-based level slot; isSkillConsum true
            // makes the element show the requirement caption instead of a cooldown.
            var skillInfo = new Skill.SkillInfo_v2(skillInfos[skillID.ToString()], index-1);
            skillElement1.SetupSkillElement(skillInfo, null, true);
        }

        // The second element depends on whether a solid passive skill object exists, not on a
        // count.
        skillElement2.gameObject.SetActive(godData.SolidPassiveSkills != null);
        if (godData.SolidPassiveSkills != null)
        {
            // 第一被動技
            var skillInfo = new Skill.SkillInfo_v2(skillInfos[godData.SolidPassiveSkills.SkillID.ToString()], index - 1);
            // Forcing the type to Passive makes SetupSkillElement hide the cooldown caption for
            // this element.
            skillInfo.PetSkillType = Skill.SkillType.Passive;
            skillElement2.SetupSkillElement(skillInfo, null);
        }
    }

    public void SetSkillData(PetSerializedData_v2 petData, int index)
    {
        this.index = index;
        
        if (_petIcon == null)
        {
            _petIcon = (Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab")) as GameObject).GetComponent<PetIconController_v2>();
            _petIcon.transform.parent = this.transform;
            _petIcon.transform.localPosition = new Vector3(0, 270, 0);
            _petIcon.transform.localScale = Vector3.one;

            Utility.AddRenderOrder(_petIcon.gameObject, 240, true);
        }

        _petIcon.setupIcon(petData, PetIconController_v2.Mode.PetDetailIcon, false, true);
        _petIcon.createStar(index);

        var skillInfos = MainGameController.RunningGame.SkillSetting[SkillSettings.skill_base_info.ToString()];
        skillElement1.gameObject.SetActive(petData.ActiveSkills.Count > 0);
        if (petData.ActiveSkills.Count > 0)
        {
            var sid = petData.ActiveSkills[0].SkillID.ToString();
            var skillInfo_serv = skillInfos[sid];
            // cd holds one cooldown per level slot, read here at lsi and at lsi-1.
            var cds = skillInfo_serv["cd"].AsArray;

            // 第一主動技
            var lsi = index - 1;
            var skillInfo = new Skill.SkillInfo_v2(skillInfo_serv, lsi);
            var ncd = cds[lsi].AsInt;
            // lcd is the previous slot's cooldown, or the same value at slot 0, and a lower
            // cooldown than before turns the label green. With cd [10, 8, 8], index 2 gives lsi 1,
            // ncd 8 and lcd 10, so the label is green; at index 1 both values are 10, so it isn't.
            var lcd = (lsi > 0) ? cds[lsi - 1].AsInt : ncd;
            skillElement1.SetupSkillElement(skillInfo, Localization.Get("normalActiveSkill"), false, (ncd < lcd));
        }

        skillElement2.gameObject.SetActive(petData.PvpSkills.Count > 0);
        if (petData.PvpSkills.Count > 0)
        {
            var sid = petData.PvpSkills[0].SkillID.ToString();
            var skillInfo_serv = skillInfos[sid];
            var cds = skillInfo_serv["cd"].AsArray;

            // 第一PVP技
            var lsi = index - 1;
            var skillInfo = new Skill.SkillInfo_v2(skillInfo_serv, lsi);
            var ncd = cds[lsi].AsInt;
            var lcd = (lsi > 0) ? cds[lsi - 1].AsInt : ncd;
            // The PVP skill uses the same cooldown comparison as the active skill, with the
            // pvpSkill text as its title.
            skillElement2.SetupSkillElement(skillInfo, Localization.Get("pvpSkill"), false, (ncd < lcd));
        }
    }
}
