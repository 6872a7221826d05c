/*
 * Builds a skill from a SimpleJSON node, setting id, name, a level-clamped cooldown and
 * description, limits, icon and a list of properties. Each property holds a pair-up id plus
 * condition and affect entries. Per-level values may be a single node or an array indexed by
 * level, and the last element is reused past its end. Property entries whose parsed Type is null
 * are dropped.
 */
using System.Collections.Generic;
using LitJson;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
    public class SkillInfo_v2
    {
        /// <summary>
        /// These defaults of 99 remain when the JSON has no cd entry.
        /// </summary>
        public SecretInt cd = (SecretInt) 99;
        public SecretInt cdMax = (SecretInt) 99;
        public SecretInt ConditionLimit = (SecretInt) 0;
        public string Description;

        public SecretInt[] GCD;
        public string IconId = string.Empty;

        public int lv = 1;
        public string Name;
        public SecretInt RoundLimit = (SecretInt) 0;
        public int SkillID;
        private SkillType _skillType;

        public SkillInfo_v2(JSONNode json) : this(json, 0)
        {
        }

        public SkillInfo_v2(JSONNode json, int lv)
        {
            this.SkillID = (json["id"].AsInt);
            this.Name = (json["skill_name"].Value);
            int level_limit = json["level_limit"].AsInt;
            // Clamps the zero-based level to at most level_limit-1 and stores it one-based. A
            // level of 7 with level_limit 5 is indexed as 4 and saved as 5.
            if (lv < 0) lv = 0;
            if (lv > level_limit - 1) lv = level_limit - 1;
            this.lv = lv + 1;

            if (null != json["cd"])
            {
                JSONArray cds = json["cd"].AsArray;
                JSONNode cd = null;
                // AsArray gives null for a non-array node. The object cast makes this a plain
                // reference check, bypassing any == overload on the JSON types.
                if (null == (object) cds)
                    cd = json["cd"];
                else
                    cd = (lv < cds.Count ? cds[lv] : cds[cds.Count - 1]);

                this.cdMax.Value = cd.AsInt;
                this.cd.Value = this.cdMax.Value;
            }

            // final_description takes precedence; plain description is read only when it is
            // absent.
            if (null != json["final_description"])
            {
                JSONArray datas = json["final_description"].AsArray;
                JSONNode data = null;
                if (null == (object) datas)
                    data = json["final_description"];
                else
                    data = (lv < datas.Count ? datas[lv] : datas[datas.Count - 1]);
                this.Description = (data.Value);
            }
            else if (null != json["description"])
            {
                this.Description = (json["description"].Value);
            }

            LoadProperty(json);
            if (null != json["condition_limit"])
            {
                this.ConditionLimit = ((SecretInt) json["condition_limit"].AsInt);
            }
            if (null != json["round_limit"])
            {
                this.RoundLimit = ((SecretInt) json["round_limit"].AsInt);
            }

            if (null != json["icon_id"])
            {
                this.IconId = (json["icon_id"].Value);
            }
        }

        /// <summary>
        /// Starts with one default property and an empty description instead of reading JSON.
        /// </summary>
        public SkillInfo_v2(int ID, string skillName = "")
        {
            this.SkillID = ID;
            this.Name = skillName;
            this.Properties.Add(new SkillProperty_v2());
            this.Description = string.Empty;
        }

        public SkillType PetSkillType
        {
            get { return this._skillType; }
            set { this._skillType = value; }
        }

        /// <summary>
        /// The field initializer runs before any constructor body, so both constructors can add to
        /// this list.
        /// </summary>
        public List<SkillProperty_v2> Properties = new List<SkillProperty_v2>();

        public void LoadProperty(JSONNode json)
        {
            if (null != json["property"])
            {
                foreach (JSONNode node in json["property"].GetNodes())
                {
                    SkillProperty_v2 property = new SkillProperty_v2(node);
                    this.Properties.Add(property);
                }
            }
        }
    }

    // 技能属性
    public class SkillProperty_v2
    {
        public string PairUpId;
        public List<EffectProperty_v2> Conditions = new List<EffectProperty_v2>();

        public List<EffectProperty_v2> Affects = new List<EffectProperty_v2>();

        public SkillProperty_v2()
        {
        }

        /// <summary>
        /// Reads pair_up_id, then conditions and affects, keeping only the entries whose Type is
        /// set.
        /// </summary>
        public SkillProperty_v2(JSONNode dataNode)
        {
            this.PairUpId = dataNode["pair_up_id"].Value;

            foreach (JSONNode node in dataNode["conditions"].GetNodes())
            {
                EffectProperty_v2 ep = new EffectProperty_v2(node);
                if (null != ep.Type)
                {
                    this.Conditions.Add(ep);
                }
            }

            foreach (JSONNode node in dataNode["affects"].GetNodes())
            {
                EffectProperty_v2 ep = new EffectProperty_v2(node);
                if (null != ep.Type)
                {
                    this.Affects.Add(ep);
                }
            }
        }
    }
}
