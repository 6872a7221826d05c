/*
 * SkillInfo builds a skill from JSON: id, name, cooldown, a list of EffectProperty, and an
 * optional condition with condition and round limits. Each property also yields a
 * SkillTypeDescription. That list keeps one entry per PairupID and is sorted by skill-type
 * priority. Description is rebuilt from the list after every add or remove, joining the entries
 * with "同時". EffectProperty turns each JSON field into a typed parameter and leaves a field unset
 * when its value is the string "null".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

// strong type, all property deduce from a skillTypeParameter

namespace GameEngine_Pet.Classes
{
    public class SkillInfo
    {
        public SkillInfo(JSONNode dataNode)
        {
            ID = dataNode["skill_id"].AsInt;
            Name = dataNode["skill_name"].Value;
            CDTurns.Value = dataNode["cd"].AsInt;
            foreach (var item in dataNode["property"] .AsArray)
            {
                EffectProperty property = new EffectProperty(item);
                // For skill types "16" and "22", the JSON characteristic is replaced with
                // characteristic 5.
                if(property.Type != null && (property.Type.ID == "16" || property.Type.ID == "22"))
                {
                    property.AffectCharacteristic = new SkillAffectCharacteristic(5);
                }
                // The description is registered before the property is stored. A duplicate
                // PairupID is dropped from the description list, but its property is still kept.
                addSkillTypeDescription(new SkillTypeDescription(property));
                Properties.Add(property);
            }
            if (dataNode["condition_limit"] != null)
                ConditionLimit.Value = dataNode["condition_limit"].AsInt;
            if (dataNode["round_limit"] != null)
                RoundLimit.Value = dataNode["round_limit"].AsInt;
            // A condition is only built when the node has children.
            if (dataNode["condition"].Count > 0)
            {
                ConditionProperty = new EffectProperty(dataNode["condition"]);
                ConditionDescription = new SkillTypeDescription(ConditionProperty).ToString();
            }
        }

        /// <summary>
        /// Placeholder skill with a single empty property of type "999". No description entry is
        /// added, so Description stays empty.
        /// </summary>
        public SkillInfo(int ID, string skillName = null)
        {
            this.ID = ID;
            this.Name = skillName;
            Properties.Add(new EffectProperty());
            Properties[0].Type = new SkillType("999");
            this.Description = string.Empty;
        }

        private List<SkillTypeDescription> _skillTypeDescriptionList = new List<SkillTypeDescription>();

        public int ID
        {
            get;
            protected set;
        }

        public string Name
        {
            get;
            protected set;
        }

        public List<SkillTypeDescription> SkillTypeDescriptionList
        {
            get { return _skillTypeDescriptionList; }
        }

        /// <summary>
        /// The first description with a given PairupID wins, and later ones return early without
        /// touching Description. After an add, the field points to a new sorted list, so references
        /// taken earlier keep the old list. OrderBy is stable, so equal priorities stay in
        /// insertion order.
        /// </summary>
        public void addSkillTypeDescription(SkillTypeDescription inputSkillTypeDescription)
        {
            for (int i = 0; i < SkillTypeDescriptionList.Count; i++)
            {
                // already in
                if (SkillTypeDescriptionList[i].PairupID == inputSkillTypeDescription.PairupID)
                    return;
            }
            // add in
            SkillTypeDescriptionList.Add(inputSkillTypeDescription);
            _skillTypeDescriptionList = SkillTypeDescriptionList.OrderBy(x => x.skillType.Priority).ToList();

            Description = getCurrentDescription();
        }

        /// <summary>
        /// Description is rebuilt even when nothing was removed.
        /// </summary>
        public void removeSkillTypeDescription(SkillTypeDescription inputSkillTypeDescription)
        {
            if (SkillTypeDescriptionList.Contains(inputSkillTypeDescription))
            {
                SkillTypeDescriptionList.Remove(inputSkillTypeDescription);
            }

            Description = getCurrentDescription();
        }

        public string Description { get; protected set; }

        /// <summary>
        /// Set from the JSON cd, and 0 for placeholder skills.
        /// </summary>
        public SecretInt CDTurns = 0;

        public List<EffectProperty> Properties = new List<EffectProperty>();

        public SecretInt ConditionLimit = 0;
        public SecretInt RoundLimit = 0;


        public string ConditionDescription = string.Empty;

        public EffectProperty ConditionProperty;

        /// <summary>
        /// Besides returning the text, it assigns Description itself. Entries A and B produce
        /// "A同時B", and an empty list gives an empty string.
        /// </summary>
        private string getCurrentDescription()
        {
            Description = string.Empty;
            for (int i = 0; i < SkillTypeDescriptionList.Count; i++)
            {
                string andString = (i == 0) ? string.Empty : "同時";
                Description += andString + SkillTypeDescriptionList[i];
            }
            return Description;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class EffectProperty
    {
        public EffectProperty()
        {
        }

        public EffectProperty(JSONNode dataNode)
        {
            // Copied as it stands, with no check for "null".
            PairUpId = dataNode["pair_up_id"].Value;
            if (dataNode["skill_type_id"].Value != "null")
                Type = new SkillType(dataNode["skill_type_id"].Value);
            if (dataNode["affect_type_id"].Value != "null")
                AffectType = new SkillAffectType(dataNode["affect_type_id"].Value);
            // Unlike the other fields, the two values keep their SkillValue(0) defaults when the
            // JSON holds "null".
            if (dataNode["affect_value_1"].Value != "null")
                AffectValue1 = new SkillValue(dataNode["affect_value_1"].AsFloat);
            if (dataNode["affect_value_2"].Value != "null")
                AffectValue2 = new SkillValue(dataNode["affect_value_2"].AsFloat);
            if (dataNode["affect_property1"].Value != "null")
                AffectProperty1 = new SkillAffectProperty(dataNode["affect_property1"].Value);
            if (dataNode["affect_property2"].Value != "null")
                AffectProperty2 = new SkillAffectProperty(dataNode["affect_property2"].Value);
            if (dataNode["affect_rune1"].Value != "null")
                AffectRune1 = new SkillAffectRune(dataNode["affect_rune1"].Value);
            if (dataNode["affect_rune2"].Value != "null")
                AffectRune2 = new SkillAffectRune(dataNode["affect_rune2"].Value);
            if (dataNode["affect_characteristic"].Value != "null")
                AffectCharacteristic = new SkillAffectCharacteristic(dataNode["affect_characteristic"].AsInt);
            if (dataNode["affect_player_action"].Value != "null")
                AffectPlayerAction = new SkillAffectPlayerAction(dataNode["affect_player_action"].AsInt);
            if(dataNode["affect_ability_value1"].Value != "null")
                AffectAbilityValue1 = new SkillAffectAbilityValue(dataNode["affect_ability_value1"].AsInt);
            if(dataNode["affect_ability_value2"].Value != "null")
                AffectAbilityValue2 = new SkillAffectAbilityValue(dataNode["affect_ability_value2"].AsInt);
			if (dataNode["affect_buffs1"].Value != "null")
                AffectBuff1 = new SkillAffectBuff(dataNode["affect_buffs1"].AsInt);
            if (dataNode["affect_buffs2"].Value != "null")
                AffectBuff2 = new SkillAffectBuff(dataNode["affect_buffs2"].AsInt);
        }

        public string PairUpId;

        /* 技能类型 List */
        public SkillType Type;

        /* 影响种类 */
        public SkillAffectType AffectType;

        /* 影响使用者 */
        public SkillAffectProperty AffectProperty1;

        /* 影响对象 */
        public SkillAffectProperty AffectProperty2;

        /* 影响使用者 */
        public SkillAffectRune AffectRune1;

        /* 影响使用者 */
        public SkillAffectRune AffectRune2;

        /* 影响使用者 */
        public SkillAffectCharacteristic AffectCharacteristic;

        /* 影响敌方玩家动作 */
        public SkillAffectPlayerAction AffectPlayerAction;

        /* 数值1 */
        public SkillValue AffectValue1 = new SkillValue(0f);

        /* 数值2 */
        public SkillValue AffectValue2 = new SkillValue(0f);

		/* 能力值1 */
        public SkillAffectAbilityValue AffectAbilityValue1;

		/* 能力值2 */
        public SkillAffectAbilityValue AffectAbilityValue2;
   
		/* 状态效果1 */
        public SkillAffectBuff AffectBuff1;

        /* 状态效果2 */
        public SkillAffectBuff AffectBuff2;
    }
}
