/*
 * A buff skill parameter whose details are read by id from the running game's skill settings under
 * skill_affect_buffs: status effect, description, limit, face type and icon id. When the settings
 * or the entry are missing, the fields keep their defaults: buff as status, null description and
 * icon, limit 0 and face type 1. Enum.Parse ignores case but throws for a status name other than
 * buff, debuff or passive. Cloned re-reads the settings for the same id instead of copying fields,
 * and ToString tags buff as [增益] and both debuff and passive as [減益].
 */
using System;
using LitJson;
using GameEngine_Pet.Classes;

namespace GameEngine_Pet.Skill
{
    public class SkillAffectBuff_v2 : SkillTypeParameter_v2
    {
        private int id;
        private string description;
        private StatusEffect statusEffect;
        private int limit;
        protected string iconID;
        private int faceType = 1;

        public SkillAffectBuff_v2(int id)
        {
            this.id = id;
            if (MainGameController.RunningGame.SkillSetting != null &&
                MainGameController.RunningGame.SkillSetting["skill_affect_buffs"][id.ToString()] != null)
            {
                statusEffect = (StatusEffect)Enum.Parse(typeof(StatusEffect), MainGameController.RunningGame.SkillSetting["skill_affect_buffs"][id.ToString()]["status_effect"].Value, true);
                description = MainGameController.RunningGame.SkillSetting["skill_affect_buffs"][id.ToString()]["description"].Value;
                limit = MainGameController.RunningGame.SkillSetting["skill_affect_buffs"][id.ToString()]["limited"].AsInt;
                faceType = MainGameController.RunningGame.SkillSetting["skill_affect_buffs"][id.ToString()]["face_type"].AsInt;
                iconID = MainGameController.RunningGame.SkillSetting["skill_affect_buffs"][id.ToString()]["s_icon_id"].Value;
            }
        }

        public int ID { get { return id; } }
        public override string Description { get { return description; } }
        public StatusEffect Status { get { return statusEffect; } }
        public int Limit { get { return limit; } }
        public int FaceType { get { return faceType; } }
        public string IconId { get { return iconID; } }

        public SkillAffectBuff_v2 Cloned()
        {
            SkillAffectBuff_v2 buff = new SkillAffectBuff_v2(id);
            return buff;
        }
        
        public override string ToString()
        {
            return string.Empty + ID + ". " + Description + ((statusEffect == StatusEffect.buff)? " [增益]" : " [減益]");
        }

        public enum StatusEffect {buff, debuff, passive};
    }
}
