/**
 * $t 技能描述
 * $s 技能狀態 (Buff)
 * $p 影響1~2種屬性
 * $r 影響1~2符石
 * $v 影響1~2數字數值
 * **/

using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using LitJson;

namespace GameEngine_Pet.Classes
{
    /// <summary>
    /// Builds a skill's display text and its SQL column values from a skill type plus up to
    /// thirteen optional parameters. The type's Description is a template: $t is filled by the
    /// affect type, and $m, $p, $r, $v, $a, $b and $s by the matching fields. How many times each
    /// placeholder appears decides how many values of that kind are required. stage records how far
    /// the filling has got, and Ready means every required value is present.
    /// </summary>
    public class SkillTypeDescription
    {
        public SkillType skillType;
        /// <summary>
        /// Replaces $t. importParameter stores it only when the type's template contains $t, and
        /// any placeholders in its own text are then counted as well.
        /// </summary>
        public SkillAffectType skill_t;
        public SkillAffectCharacteristic skill_m;
        /// <summary>
        /// In each numbered pair, the 1 field fills the first occurrence of the placeholder and the
        /// 2 field the second. The 2 field is accepted only when the template has at least two
        /// occurrences.
        /// </summary>
        public SkillAffectProperty skill_p1;
        public SkillAffectProperty skill_p2;
        public SkillAffectRune skill_r1;
        public SkillAffectRune skill_r2;
        /// <summary>
        /// A value whose number is zero counts as missing when checkStage decides readiness.
        /// </summary>
        public SkillValue skill_v1;
        public SkillValue skill_v2;
        public SkillAffectPlayerAction skill_a;
        public SkillAffectAbilityValue skill_b1;
        public SkillAffectAbilityValue skill_b2;
        public SkillAffectBuff skill_s1;
        public SkillAffectBuff skill_s2;
        /// <summary>
        /// Moves from Need_Skill_Type, to Need_Skill_t when the template has $t, then to
        /// Skill_t_Need_Other_Parameter or Need_Parameter_With_NO_Skill_t, and finally to Ready.
        /// checkStage recomputes it from the fields rather than advancing it step by step.
        /// </summary>
        protected SKILL_DESCRIPTION_STAGE stage;
        /// <summary>
        /// Shared result of WhatParameterNeeded. Each call clears and refills this same instance,
        /// so a dictionary returned earlier changes if the caller calls WhatParameterNeeded again.
        /// </summary>
        protected Dictionary<SKILL_PARAMETER_TYPE, int> dict_missing_parameters = new Dictionary<SKILL_PARAMETER_TYPE, int>();

        /// <summary>
        /// With no skill type, checkStage sets Need_Skill_Type and nulls every parameter field.
        /// </summary>
        public SkillTypeDescription()
        {
            checkStage();
        }

        /// <summary>
        /// Copies every parameter from the EffectProperty, then lets checkStage derive the stage; a
        /// null Type clears all the copied parameters. This constructor assigns no SqlColumnName.
        /// </summary>
        public SkillTypeDescription(EffectProperty properties)
        {
            PairupID = properties.PairUpId;
            skillType = properties.Type;
            skill_t = properties.AffectType;
            skill_m = properties.AffectCharacteristic;
            skill_p1 = properties.AffectProperty1;
            skill_p2 = properties.AffectProperty2;
            skill_r1 = properties.AffectRune1;
            skill_r2 = properties.AffectRune2;
            skill_v1 = properties.AffectValue1;
            skill_v2 = properties.AffectValue2;
            skill_a = properties.AffectPlayerAction;
            skill_b1 = properties.AffectAbilityValue1;
            skill_b2 = properties.AffectAbilityValue2;
            skill_s1 = properties.AffectBuff1;
            skill_s2 = properties.AffectBuff2;
            checkStage();
        }

        /// <summary>
        /// Recomputes the stage on every read, so it reflects fields that were changed directly
        /// through the public members.
        /// </summary>
        public SKILL_DESCRIPTION_STAGE Stage { get { checkStage(); return stage; } }
        public string PairupID { get; set; }
        /// <summary>
        /// Returns the template with every $t replaced by the affect type's text, or the bare
        /// template when there is no $t or no affect type. For example, "Deal $v damage to $t" with
        /// an affect type described as "all enemies" gives "Deal $v damage to all enemies".
        /// </summary>
        protected string DescriptionWithSkill_t
        {
            get
            {
                if (skillType == null) { return string.Empty; }
                if (skillType.Description.Contains("$t"))
                {
                    if (skill_t == null) { return skillType.Description; }
                    return skillType.Description.Replace("$t", skill_t.Description);
                }
                else
                {
                    return skillType.Description;
                }
            }
        }

        /// <summary>
        /// Derives stage from the fields. A missing skill type resets everything, and a $t template
        /// without an affect type stops at Need_Skill_t. Otherwise each placeholder kind counted by
        /// WhatParameterNeeded is checked against its fields, and the stage becomes Ready only when
        /// nothing is missing.
        /// </summary>
        private void checkStage()
        {
            if (skillType == null)
            {
                stage = SKILL_DESCRIPTION_STAGE.Need_Skill_Type;
                skill_t = null;
                skill_m = null;
                skill_p1 = null;
                skill_p2 = null;
                skill_r1 = null;
                skill_r2 = null;
                skill_v1 = null;
                skill_v2 = null;
                skill_a = null;
                skill_b1 = null;
                skill_b2 = null;
                skill_s1 = null;
                skill_s2 = null;
                return;
            }

            // A template without $t skips the affect type entirely, so skill_t plays no part in
            // readiness.
            if (skillType.Description.Contains("$t"))
            {
                if (skill_t == null) { stage = SKILL_DESCRIPTION_STAGE.Need_Skill_t; }
                else { stage = SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter; }
            }
            else
            {
                stage = SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t;
            }
            
            // The stage is set before WhatParameterNeeded is called because that method reads it
            // and returns nothing for Need_Skill_Type or Need_Skill_t.
            if (stage == SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter || stage == SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t)
            {
                Dictionary<SKILL_PARAMETER_TYPE, int> dict_parameters = WhatParameterNeeded();
                bool allHas = true;
                foreach(KeyValuePair<SKILL_PARAMETER_TYPE, int> keyVaule in dict_parameters)
                {
                    // The count is how many times the placeholder appears; for example, a template
                    // with two $p needs both skill_p1 and skill_p2.
                    int parameterCount = keyVaule.Value;
                    switch (keyVaule.Key)
                    {
                            case SKILL_PARAMETER_TYPE.Characteristic :
                            if (skill_m == null) { allHas = false; }
                            break;
                        case SKILL_PARAMETER_TYPE.Property :
                            if (parameterCount == 1 && skill_p1 == null) { allHas = false; }
                            else if (parameterCount == 2 && (skill_p1 == null || skill_p2 == null)) { allHas = false; }
                            break;
                        case SKILL_PARAMETER_TYPE.Rune :
                            if (parameterCount == 1 && skill_r1 == null) { allHas = false; }
                            else if (parameterCount == 2 && (skill_r1 == null || skill_r2 == null)) { allHas = false; }
                            break;
                        // Values are tested by their number, so a SkillValue of 0 blocks Ready
                        // just as a null one does.
                        case SKILL_PARAMETER_TYPE.Value :
                            if (parameterCount == 1){
                                if (skill_v1 == null) { allHas = false; }
                                else if ((float)skill_v1.Value == 0f) { allHas = false; }
                            }
                            else if (parameterCount == 2) {
                                if (skill_v1 == null) { allHas = false; }
                                else if ((float)skill_v1.Value == 0f) { allHas = false; }
                                if (skill_v2 == null) { allHas = false; }
                                else if ((float)skill_v2.Value == 0f) { allHas = false; }
                            }
                            break;
                        case SKILL_PARAMETER_TYPE.PlayerAction :
                            if (skill_a == null) { allHas = false; }
                            break;
                        case SKILL_PARAMETER_TYPE.AbilityValue :
                            if (parameterCount == 1) {
                                if (skill_b1 == null) { allHas = false; }
                            }
                            else if (parameterCount == 2) {
                                if (skill_b1 == null) { allHas = false; }
                                if (skill_b2 == null) { allHas = false; }
                            }
                            break;
                        case SKILL_PARAMETER_TYPE.Buff :
                            if (parameterCount == 1)
                            {
                                if (skill_s1 == null) { allHas = false; }
                            }
                            else if (parameterCount == 2)
                            {
                                if (skill_s1 == null) { allHas = false; }
                                if (skill_s2 == null) { allHas = false; }
                            }
                            break;
                            
                    }
                }
                // With no placeholders at all, the loop never runs and the description is
                // immediately Ready.
                if (allHas) { stage = SKILL_DESCRIPTION_STAGE.Ready; }
            }
        }

        /// <summary>
        /// Sets or clears one parameter chosen by parameterImportType, then recomputes the stage. A
        /// null parameter clears its field. A non-null one is cast to that field's type, throwing
        /// InvalidCastException on a mismatch, and is stored together with its SQL column name only
        /// when the current template asks for that slot. Apart from the affect type, which is
        /// nulled when the template has no $t, a slot that is not asked for leaves the field
        /// unchanged.
        /// </summary>
        public void importParameter(SKILL_PARAMETER_IMPORT parameterImportType, object parameter)
        {
            // The needs come from the stage as it was before this import. A parameter therefore
            // cannot be accepted until the skill type, and the affect type when the template has
            // $t, were set in earlier calls.
            Dictionary<SKILL_PARAMETER_TYPE, int> dict_parameters = WhatParameterNeeded();
            if (dict_parameters != null)
            {
                switch (parameterImportType)
                {
                    case SKILL_PARAMETER_IMPORT.Skill_Type :
                        if (parameter == null) { 
                            skillType = null;
                            stage = SKILL_DESCRIPTION_STAGE.Need_Skill_Type;
                        }
                        else{
                            // Setting a new type does not clear the other fields here; checkStage
                            // afterwards re-evaluates them against the new template.
                            skillType = (SkillType)parameter;
                            skillType.SqlColumnName = "skill_type_id";
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Affect_Type :
                        if (parameter == null) { 
                            skill_t = null; 
                        }
                        else { 
                            // The skill type must already be set, since its template is read here.
                            if (skillType.Description.Contains("$t")) { 
                                skill_t = (SkillAffectType)parameter;
                                skill_t.SqlColumnName = "affect_type_id";
                                stage = SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter;
                            }
                            else { skill_t = null; }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Characteristic :
                        if (parameter == null) { 
                            skill_m = null;
                        }
                        else { 
                            // Single-slot kinds such as the characteristic need a count above
                            // zero; numbered slots need a count of at least their slot number.
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Characteristic) && dict_parameters[SKILL_PARAMETER_TYPE.Characteristic] > 0)
                            {
                                skill_m = (SkillAffectCharacteristic)parameter;
                                skill_m.SqlColumnName = "affect_characteristic";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Property1 :
                        if (parameter == null) { 
                            skill_p1 = null;
                        }
                        else { 
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Property) && dict_parameters[SKILL_PARAMETER_TYPE.Property] >= 1)
                            {
                                skill_p1 = (SkillAffectProperty)parameter;
                                skill_p1.SqlColumnName = "affect_property1";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Property2 :
                        if (parameter == null) { 
                            skill_p2 = null;
                        }
                        else { 
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Property) && dict_parameters[SKILL_PARAMETER_TYPE.Property] >= 2)
                            {
                                skill_p2 = (SkillAffectProperty)parameter;
                                skill_p2.SqlColumnName = "affect_property2";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Rune1 :
                        if (parameter == null) { 
                            skill_r1 = null;
                        }
                        else { 
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Rune) && dict_parameters[SKILL_PARAMETER_TYPE.Rune] >= 1)
                            {
                                skill_r1 = (SkillAffectRune)parameter;
                                skill_r1.SqlColumnName = "affect_rune1";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Rune2 :
                        if (parameter == null) { 
                            skill_r2 = null;
                        }
                        else { 
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Rune) && dict_parameters[SKILL_PARAMETER_TYPE.Rune] >= 2)
                            {
                                skill_r2 = (SkillAffectRune)parameter;
                                skill_r2.SqlColumnName = "affect_rune2";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Value1 :
                        if (parameter == null) { 
                            skill_v1 = null;
                        }
                        else { 
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Value) && dict_parameters[SKILL_PARAMETER_TYPE.Value] >= 1)
                            {
                                skill_v1 = (SkillValue)parameter;
                                skill_v1.SqlColumnName = "affect_value_1";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Value2 :
                        if (parameter == null) { 
                            skill_v2 = null;
                        } 
                        else
                        {
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Value) && dict_parameters[SKILL_PARAMETER_TYPE.Value] >= 2)
                            {
                                skill_v2 = (SkillValue)parameter;
                                skill_v2.SqlColumnName = "affect_value_2";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.PlayerAction :
                        if (parameter == null) { 
                            skill_a = null;
                        } 
                        else
                        {
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.PlayerAction) && dict_parameters[SKILL_PARAMETER_TYPE.PlayerAction] > 0)
                            {
                                skill_a = (SkillAffectPlayerAction)parameter;
                                skill_a.SqlColumnName = "affect_player_action";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.AbilityValue1 :
                        if (parameter == null) { 
                            skill_b1 = null;
                        } 
                        else
                        {
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.AbilityValue) && dict_parameters[SKILL_PARAMETER_TYPE.AbilityValue] >= 1)
                            {
                                skill_b1 = (SkillAffectAbilityValue)parameter;
                                skill_b1.SqlColumnName = "affect_ability_value1";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.AbilityValue2 :
                        if (parameter == null) { 
                            skill_b2 = null;
                        } 
                        else
                        {
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.AbilityValue) && dict_parameters[SKILL_PARAMETER_TYPE.AbilityValue] >= 2)
                            {
                                skill_b2 = (SkillAffectAbilityValue)parameter;
                                skill_b2.SqlColumnName = "affect_ability_value2";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Buff1 :
                        if (parameter == null) { 
                            skill_s1 = null;
                        } 
                        else
                        {
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Buff) && dict_parameters[SKILL_PARAMETER_TYPE.Buff] >= 1)
                            {
                                skill_s1 = (SkillAffectBuff)parameter;
                                skill_s1.SqlColumnName = "affect_buffs1";
                            }
                        }
                        break;
                    case SKILL_PARAMETER_IMPORT.Buff2 :
                        if (parameter == null) { 
                            skill_s2 = null;
                        } 
                        else
                        {
                            if (dict_parameters.ContainsKey(SKILL_PARAMETER_TYPE.Buff) && dict_parameters[SKILL_PARAMETER_TYPE.Buff] >= 2)
                            {
                                skill_s2 = (SkillAffectBuff)parameter;
                                skill_s2.SqlColumnName = "affect_buffs2";
                            }
                        }
                        break;
                    default: break;
                }
            }
            // Runs after every import, including ones that changed nothing, so stage matches the
            // fields when this returns.
            checkStage();
            analyzeDescription();
        }

        protected void analyzeDescription()
        {
        }

        /// <summary>
        /// Records in dict_missing_parameters how many times the placeholder for parameType occurs
        /// in the $t-expanded template. It does nothing before the skill type and any required
        /// affect type are set. It relies on WhatParameterNeeded having cleared the dictionary
        /// first, since Add throws on a key that is already present.
        /// </summary>
        protected void checkParameterNeeded(SKILL_PARAMETER_TYPE parameType)
        {
            if (stage == SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t || 
                stage == SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter ||
                stage == SKILL_DESCRIPTION_STAGE.Ready)
            { 
                string parameterSplitString = string.Empty;
                switch (parameType)
                {
                    case SKILL_PARAMETER_TYPE.Characteristic :
                        parameterSplitString = "$m";
                        break;
                    case SKILL_PARAMETER_TYPE.Property :
                        parameterSplitString = "$p";
                        break;
                    case SKILL_PARAMETER_TYPE.Rune :
                        parameterSplitString = "$r";
                        break;
                    case SKILL_PARAMETER_TYPE.Value :
                        parameterSplitString = "$v";
                        break;
                    case SKILL_PARAMETER_TYPE.PlayerAction :
                        parameterSplitString = "$a";
                        break;
                    case SKILL_PARAMETER_TYPE.AbilityValue :
                        parameterSplitString = "$b";
                        break;
                    case SKILL_PARAMETER_TYPE.Buff :
                        parameterSplitString = "$s";
                        break;
                    default: return;
                }
                
                // The count comes from the expanded text, so placeholders inside the affect type's
                // own description are included.
                if (DescriptionWithSkill_t.Contains(parameterSplitString))
                {
                    int[] indexs = indexsOfString(parameterSplitString, DescriptionWithSkill_t);
                    int parameterCount = indexs.Length;
                    if (parameterCount > 0){ dict_missing_parameters.Add(parameType, parameterCount); }
                }
            }
        }

        /// <summary>
        /// Rebuilds and returns the placeholder counts for the current stage, keyed by kind. Kinds
        /// absent from the template are left out, and the result is empty while the template cannot
        /// yet be fully known. For example, "Heal $v and cleanse $s, $s" gives Value 1 and Buff 2.
        /// </summary>
        public Dictionary<SKILL_PARAMETER_TYPE, int> WhatParameterNeeded()
        {
            dict_missing_parameters.Clear();
            if (stage == SKILL_DESCRIPTION_STAGE.Need_Skill_Type || stage == SKILL_DESCRIPTION_STAGE.Need_Skill_t) { return dict_missing_parameters; }
            if ((stage == SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter || stage == SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t || stage == SKILL_DESCRIPTION_STAGE.Ready))
            {
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Value);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Property);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Rune);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Characteristic);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.PlayerAction);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.AbilityValue);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Buff);
            }
            return dict_missing_parameters;
        }

        /// <summary>
        /// Splits the target at each occurrence and returns one entry per occurrence, holding the
        /// length of the text segment before it; callers use only the count. "A$vBC$v" splits into
        /// "A", "BC" and "", giving {1, 2}.
        /// </summary>
        private int[] indexsOfString(string parameter, string targetString)
        {
            List<int> indexs = new List<int>();
            var substrings = targetString.Split(new string[]{parameter}, StringSplitOptions.None);
            for (int i = 0; i < substrings.Length - 1; i++)
            {
                indexs.Add(substrings[i].Length);
            }
            return indexs.ToArray();
        }
        
        /// <summary>
        /// Produces the display text. It is empty with no skill type and the raw template while an
        /// affect type is still needed. Otherwise it is the template with $t expanded and each
        /// other placeholder kind filled in turn. Placeholders whose values are missing stay in the
        /// text, so a partly filled description can still be shown.
        /// </summary>
        public override string ToString()
        {
            checkStage();
            if (stage == SKILL_DESCRIPTION_STAGE.Need_Skill_Type) { return string.Empty; }
            if (stage == SKILL_DESCRIPTION_STAGE.Need_Skill_t) { return skillType.Description; }
            if (stage == SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t || stage == SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter || stage == SKILL_DESCRIPTION_STAGE.Ready)
            {
                string currentDescription = DescriptionWithSkill_t;
                Dictionary<SKILL_PARAMETER_TYPE, int> dict_parameters = WhatParameterNeeded();
                // Each kind passes its fields in slot order, so the first occurrence gets the 1
                // field and the second occurrence gets the 2 field.
                currentDescription = getDescriptionByParameter(currentDescription, SKILL_PARAMETER_TYPE.Characteristic, dict_parameters, new SkillTypeParameter[]{skill_m}, "$m");
                currentDescription = getDescriptionByParameter(currentDescription, SKILL_PARAMETER_TYPE.Value, dict_parameters, new SkillTypeParameter[]{skill_v1, skill_v2}, "$v");
                currentDescription = getDescriptionByParameter(currentDescription, SKILL_PARAMETER_TYPE.Property, dict_parameters, new SkillTypeParameter[]{skill_p1, skill_p2}, "$p");
                currentDescription = getDescriptionByParameter(currentDescription, SKILL_PARAMETER_TYPE.Rune, dict_parameters, new SkillTypeParameter[]{skill_r1, skill_r2}, "$r");
                currentDescription = getDescriptionByParameter(currentDescription, SKILL_PARAMETER_TYPE.PlayerAction, dict_parameters, new SkillTypeParameter[]{skill_a}, "$a");
                currentDescription = getDescriptionByParameter(currentDescription, SKILL_PARAMETER_TYPE.AbilityValue, dict_parameters, new SkillTypeParameter[]{skill_b1, skill_b2}, "$b");
                currentDescription = getDescriptionByParameter(currentDescription, SKILL_PARAMETER_TYPE.Buff, dict_parameters, new SkillTypeParameter[]{skill_s1, skill_s2}, "$s");
                return currentDescription;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Fills the occurrences of one placeholder kind. When the count is 1, every occurrence is
        /// replaced by the first field's text. When it is 2 or more, the text is split at the
        /// placeholder and rebuilt with each slot's text in order, keeping the placeholder for a
        /// null slot. A count above the number of fields supplied, or a kind absent from the
        /// counts, leaves the text unchanged.
        /// </summary>
        private string getDescriptionByParameter(string currentDescription, SKILL_PARAMETER_TYPE parameType, Dictionary<SKILL_PARAMETER_TYPE, int> dict_parameters, SkillTypeParameter[] parameters, string splitPatame)
        {
            string retDescription = currentDescription;
            if (dict_parameters.ContainsKey(parameType))
            {
                if (dict_parameters[parameType] <= parameters.Length && dict_parameters[parameType] > 0)
                {
                    if (dict_parameters[parameType] == 1)
                    {
                        if (parameters[0] != null)
                        {
                            retDescription = retDescription.Replace(splitPatame, parameters[0].Description);
                        }
                    }
                    else if (dict_parameters[parameType] >= 2)
                    {
                        // Example with count 2: "A$vB$vC" splits into "A", "B" and "C"; with slot
                        // 1 text "10" and slot 2 null, the result is "A10B$vC".
                        var substrings = retDescription.Split(new string[]{splitPatame}, StringSplitOptions.None);
                        string tmpString = substrings[0];
                        for (int i = 0; i < dict_parameters[parameType]; i++)
                        {
                            tmpString += (((parameters[i] != null)? parameters[i].Description : splitPatame) + substrings[i + 1]);
                        }
                        retDescription = tmpString;
                    }
                }
            }
            return retDescription;
        }

        /// <summary>
        /// Returns the column-to-value map for saving only when the description is Ready, and null
        /// otherwise. Keys are each parameter's SqlColumnName, which importParameter assigns.
        /// Values are IDs, except for the value slots, which store the number itself.
        /// </summary>
        public Dictionary<string, string> exportSQLParameterDict()
        {
            if (Stage == SKILL_DESCRIPTION_STAGE.Ready)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                // PairupID is added only when it parses to a positive integer; a non-empty,
                // non-numeric string makes int.Parse throw.
                if (!string.IsNullOrEmpty(PairupID) && int.Parse(PairupID) > 0) parameters.Add("pair_up_id", PairupID);
                if (skillType != null) parameters.Add(skillType.SqlColumnName, skillType.ID.ToString());
                if (skill_t != null) parameters.Add(skill_t.SqlColumnName, skill_t.ID.ToString());
                if (skill_m != null) parameters.Add(skill_m.SqlColumnName, skill_m.ID.ToString());
                if (skill_p1 != null) parameters.Add(skill_p1.SqlColumnName, skill_p1.ID.ToString());
                if (skill_p2 != null) parameters.Add(skill_p2.SqlColumnName, skill_p2.ID.ToString());
                if (skill_r1 != null) parameters.Add(skill_r1.SqlColumnName, skill_r1.ID.ToString());
                if (skill_r2 != null) parameters.Add(skill_r2.SqlColumnName, skill_r2.ID.ToString());
                if (skill_v1 != null) parameters.Add(skill_v1.SqlColumnName, skill_v1.Value.ToString());
                if (skill_v2 != null) parameters.Add(skill_v2.SqlColumnName, skill_v2.Value.ToString());
                if (skill_a != null) parameters.Add(skill_a.SqlColumnName, skill_a.ID.ToString());
                if (skill_b1 != null) parameters.Add(skill_b1.SqlColumnName, skill_b1.ID.ToString());
                if (skill_b2 != null) parameters.Add(skill_b2.SqlColumnName, skill_b2.ID.ToString());
                if (skill_s1 != null) parameters.Add(skill_s1.SqlColumnName, skill_s1.ID.ToString());
                if (skill_s2 != null) parameters.Add(skill_s2.SqlColumnName, skill_s2.ID.ToString());
                return parameters;
            }
            else
            {
                return null;
            }
        }
    }
}
