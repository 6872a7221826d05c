/*
 * Builds a player-owned god from a server JSON record. setupData takes the god ID, copies static
 * stats from the shared god base info table, loads level, star data and skills, and then sets
 * attack, HP and recovery for the current level from a per-level table. The constructor reaches
 * this override through the base constructor's virtual setupData call, and GodBaseInfo.setupData
 * is never called, so base stats come only from the shared table and not from this record's own
 * keys. CalcAbilityTable walks the level areas from the shared level-area generator, and maxLv
 * from the star data bounds its length.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using GameEngine_Pet.Skill;

namespace GameEngine_Pet {
	public class GodSerializedData : GodBaseInfo {
        public string UserID;
        /// <summary>
        /// The stat fields start at 1 and keep that value when the current level falls outside the
        /// computed table.
        /// </summary>
        public SecretInt FullHP = 1;
        public SecretInt CurrentHP = 1;
        public SecretInt RecoveryHP = 1;
        public SecretInt Attack = 1;
        public SecretInt currentLv = 1;
        public GodStarData starData;
        public double MaxHP;
        public List<SkillInfo_v2> ActiveSkills = new List<SkillInfo_v2>();
        public SkillInfo_v2 SolidPassiveSkills;
        public List<SkillInfo_v2> ResonanceSkills = new List<SkillInfo_v2>();
        /// <summary>
        /// Both properties query the shared generator on every read; nothing is cached.
        /// </summary>
        public GodLevelUpAreaData AreaData { get { return GodLevelAreaDataGenerator.SharedGenerator.getAreaDataByGodData(this); } }
        public GodLevelUpMaterialTypeSetting LevelUpMaterialTypeSetting { get { return GodLevelAreaDataGenerator.SharedGenerator.getGodLevelUpMaterialTypeSettingByGodData(this); } }
		/// <summary>
		/// Level cap from the star data, or 20 when no star_id was loaded; it also bounds the loop
		/// in CalcAbilityTable.
		/// </summary>
		public int maxLv { get { return (starData != null) ? starData.LevelLimited.Value : 20; } }

        /// <summary>
        /// Field initializers run before the base constructor, so the skill lists already exist
        /// when the base constructor's virtual setupData call reaches the override below.
        /// </summary>
        public GodSerializedData(JSONNode dataNode) : base(dataNode)
        {
        }

        public override void setupData(JSONNode petDataNode = null)
        {
            // The god ID must be set first because it keys both the base info lookup and the
            // level-area data.
            if (petDataNode["pet_god_id"] != null)
            {
                this.pet_id = petDataNode["pet_god_id"].Value;
            }
            
            GodBaseInfo baseInfo = null;
            // Without a matching entry, name, growth, base stats and lists keep their defaults, so
            // CalcAbilityTable starts from zero bases.
            if (ServerSettingManager.SharedManager.dict_AllGodBaseInfo.ContainsKey(pet_id))
            {
                baseInfo = ServerSettingManager.SharedManager.dict_AllGodBaseInfo[pet_id];
                importBaseInfo(baseInfo);
            }
            if (petDataNode["user_id"] != null)
            {
                this.UserID = petDataNode["user_id"].Value;
            }
            if (petDataNode["level"] != null)
            {
                this.currentLv.Value = petDataNode["level"].AsInt;
            }
            if (petDataNode["star_id"] != null && !petDataNode["star_id"].Value.Equals("null"))
            {
                int startDataID = petDataNode["star_id"].AsInt;
                // The star data is a clone of the mapping entry for star_id.
                this.starData = ServerSetingDefaultValue.GodStarDataMapping[startDataID].Clone() as GodStarData;
            }
            if (petDataNode["star_spirit"] != null)
            {
                this.starSoul = petDataNode["star_spirit"].AsInt;
            }

            // 0 is used when no star is loaded; the value keys the rune cost lookup and is passed
            // to each SkillInfo_v2.
            int startDataID2 = 0;
            if (this.starData != null)
            {
                startDataID2 = this.starData.Id;
            }
            JSONNode skillSetting = MainGameController.RunningGame.SkillSetting;
            // When the running game has a skill setting, each skill is built from its
            // skill_base_info entry by ID; otherwise it is built from the JSON item itself.
            JSONNode allConfigSkillBaseInfo = (skillSetting != null)? skillSetting["skill_base_info"] : null;

            if (petDataNode["active_skills"] != null && petDataNode ["active_skills"].Value != "null" && petDataNode ["active_skills"].Count > 0)
            {
                
                foreach (JSONNode item in petDataNode ["active_skills"].AsArray)
                {
                    string skillID = item["id"].Value;
                    SkillInfo_v2 skillInfo = null;
                    if (allConfigSkillBaseInfo != null)
                    {
                        skillInfo = new SkillInfo_v2(allConfigSkillBaseInfo[skillID], startDataID2);
                    }
                    else
                    {
                        skillInfo = new SkillInfo_v2(item, startDataID2);
                    }
                    //找神裝寶石資訊
                    if (baseInfo != null && baseInfo.skillConsum != null && baseInfo.skillConsum.ContainsKey(startDataID2))
                    {
                        // The rune costs for this star become the GCD array: slot 0 is 0 and slots
                        // 1 to 4 hold the R, B, G and Y amounts.
                        GodBaseInfo.SkillConsum skillRune = baseInfo.skillConsum[startDataID2];
                        SecretInt[] runeConsum = new SecretInt[5];
                        runeConsum[0] = 0;
                        runeConsum[1] = skillRune.runeR;
                        runeConsum[2] = skillRune.runeB;
                        runeConsum[3] = skillRune.runeG;
                        runeConsum[4] = skillRune.runeY;
                        skillInfo.GCD = runeConsum;
                    }

                    // 客製化修正：直接抄襲角色物件的屬性
                    if (skillInfo.GCD == null && this.PropertyList.Count > 0)
                    {
                        // Fallback when no rune cost applied: five zeros with 100 at the first
                        // property's ID. For example, property ID 2 gives {0,0,100,0,0}, and an ID
                        // outside 0 to 4 leaves all zeros.
                        int index = this.PropertyList[0].ID;
                        skillInfo.GCD = new SecretInt[5] { 0, 0, 0, 0, 0 };
                        if (index >= 0 && index < 5)
                        {
                            skillInfo.GCD[index].Value = 100;
                        }
                    }

                    // If the config entry gave no properties, they are loaded from the JSON item
                    // instead.
                    if (skillInfo.Properties.Count <= 0)
                    {
                        skillInfo.LoadProperty(item);
                    }

                    // Skills that still have no properties are dropped.
                    if (skillInfo.Properties.Count > 0)
                    {
                        skillInfo.PetSkillType = SkillType.Active;
                        this.ActiveSkills.Add(skillInfo);
                    }
                }
            }

            if (petDataNode["solid_passive_skills"] != null && petDataNode["solid_passive_skills"].Value != "null")
            {
                
                // Each entry that has properties replaces the previous one, so the last qualifying
                // entry becomes the solid passive skill.
                foreach (JSONNode item in petDataNode["solid_passive_skills"].AsArray)
                {
                    string skillID = item["id"].Value;
                    SkillInfo_v2 skillInfo = null;
                    if (allConfigSkillBaseInfo != null)
                    {
                        skillInfo = new SkillInfo_v2(allConfigSkillBaseInfo[skillID], startDataID2);
                    }
                    else
                    {
                        skillInfo = new SkillInfo_v2(item, startDataID2);
                    }

                    if (skillInfo.Properties.Count <= 0)
                    {
                        skillInfo.LoadProperty(item);
                    }

                    if (skillInfo.Properties.Count > 0)
                    {
                        this.SolidPassiveSkills = skillInfo;
                        this.SolidPassiveSkills.PetSkillType = SkillType.Passive;
                    }
                }
            }

            if (petDataNode["create_time"] != null)
            {
                this.create_time = Convert.ToDateTime(petDataNode["create_time"].Value);
            }
            // The all-zero timestamp string is skipped, which leaves last_update_time at its
            // default.
            if (petDataNode["last_update_time"] != null && petDataNode["last_update_time"].Value != "0000-00-00 00:00:00")
            {
                this.last_update_time = Convert.ToDateTime(petDataNode["last_update_time"].Value);
            }

            List<int> atk;
            List<int> hp;
            List<int> rhp;

            this.CalcAbilityTable(out atk, out hp, out rhp);

            // Level n reads index n-1, so level 12 with a 20-entry table reads index 11. Levels
            // beyond the table, which can be shorter than maxLv, leave the stats at their initial
            // values.
            if (currentLv > 0 && this.currentLv.Value <= atk.Count) {
				this.Attack.Value = atk [this.currentLv - 1];
				SecretInt tempFullHp = this.FullHP;
				int tempNowHp = hp [this.currentLv - 1];
				this.CurrentHP.Value = tempNowHp;
				tempFullHp.Value = tempNowHp;
                this.RecoveryHP.Value = rhp[this.currentLv - 1];
			}
        }

        /// <summary>
        /// Builds cumulative per-level tables. For each level up to maxLv it adds the area's stat
        /// amounts times that level's point ratios to running totals that start at the base stats,
        /// and records the floor of each total. With no area data all three lists stay empty.
        /// </summary>
        public void CalcAbilityTable(out List<int> atk, out List<int> hp, out List<int> rhp) {
            atk = new List<int>();
            hp = new List<int>();
            rhp = new List<int>();

            float ABase = base_atk; 
            float HpBase = base_hp;
            float RHPBase = base_rhp;
            List<GodLevelUpAreaData> areaDataList = GodLevelAreaDataGenerator.SharedGenerator.getAreaData(pet_id);
            if (areaDataList != null && areaDataList.Count > 0)
            {
                int areaIdx = 0;

                int cacheAreaIndex = -1;
                int cacheAreaATK = 0;
                int cacheAreaHP = 0;
                int cacheAreaRHP = 0;

                for (int i = 0; i < this.maxLv; i++)
                {
                    // Every 10 levels share one area: i from 0 to 9 is area 0, and i from 10 to 19
                    // is area 1.
                    areaIdx = i / 10;
                    if (areaIdx < areaDataList.Count)
                    {
                        // An area's amounts are fetched once and reused for all of its levels.
                        if (areaIdx != cacheAreaIndex)
                        {
                            cacheAreaATK = areaDataList[areaIdx].GetAreaATK(this);
                            cacheAreaHP = areaDataList[areaIdx].GetAreaHP(this);
                            cacheAreaRHP = areaDataList[areaIdx].GetAreaRHP(this);
                            cacheAreaIndex = areaIdx;
                        }

                        // The point ratio key is the level's last digit: level 7 uses "7", level
                        // 10 uses "0" and level 11 uses "1". A missing ratio adds nothing, but the
                        // level still gets an entry.
                        GodLevelUpAreaPointRatio t_pointRatio = areaDataList[areaIdx].GetAreaType().getPointRatio(((i + 1) % 10).ToString());
                        if (t_pointRatio != null) {
                            ABase += (cacheAreaATK) * t_pointRatio.AtkRatio;
                            HpBase += (cacheAreaHP) * t_pointRatio.HpRatio;
                            RHPBase += (cacheAreaRHP) * t_pointRatio.RhpRatio;
                        }
                    }
                    else
                    {
                        // Running out of areas ends the table early, so it can hold fewer than
                        // maxLv entries.
                        break;
                    }

                    atk.Add(Mathf.FloorToInt(ABase));
                    hp.Add(Mathf.FloorToInt(HpBase));
                    rhp.Add(Mathf.FloorToInt(RHPBase));
                }
            }
        }
        
        /// <summary>
        /// Copies the static fields from the shared base info. ClanList and PropertyList are
        /// assigned by reference, so this god and the shared entry hold the same list objects.
        /// </summary>
        private void importBaseInfo(GodBaseInfo baseInfo)
        {
            if (baseInfo != null)
            {
                this.Name = baseInfo.Name;
                this.ClanList = baseInfo.ClanList;
                this.PropertyList = baseInfo.PropertyList;
                this.ExpType = baseInfo.ExpType;
                this.HP_growth = baseInfo.HP_growth;
                this.ATK_growth = baseInfo.ATK_growth;
                this.RHP_growth = baseInfo.RHP_growth;
                this.base_hp = baseInfo.base_hp;
                this.base_atk = baseInfo.base_atk;
                this.base_rhp = baseInfo.base_rhp;
                this.max_hp = baseInfo.max_hp;
                this.max_atk = baseInfo.max_atk;
                this.max_rhp = baseInfo.max_rhp;
                this.qualityType = baseInfo.qualityType;
                this.evolve_itemID1 = baseInfo.evolve_itemID1;
                this.evolve_itemID2 = baseInfo.evolve_itemID2;
                this.clan_set = baseInfo.clan_set;
                this.defaultStar = baseInfo.defaultStar;
                this.rarity = baseInfo.rarity;
            }
            // levelMaterialType is read through GodBasicData, which returns the instance only when
            // its exact type is GodBaseInfo or GodSerializedData.
            if (baseInfo.GodBasicData != null) {
                this.levelMaterialType = baseInfo.GodBasicData.levelMaterialType;
            }
        }

	}
}
