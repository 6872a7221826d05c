/*
 * Holds one pet's runtime data, filled from a server JSON node by setupData. It reads ids,
 * cooldown, rewards, star, the four kinds of skills, level, experience and quality. It then copies
 * static stats from the server's base-info table and computes HP, attack and recovery from level,
 * quality, rarity and clan. The ServerSettingManager and ServerSetingDefaultValue tables must be
 * loaded before setupData runs, because it indexes them directly. PetDataCopier_v2 deep-copies
 * objects by serializing them to memory and reading them back.
 */
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Pet.Skill;
using SimpleJSON;
using System;
using GameEngine_Pet;

namespace GameEngine_Pet
{
[System.Serializable]
public class PetSerializedData_v2 : CharacterBaseInfo_v2
{
    public string SerialId;
    public string UserID;
    /// <summary>
    /// Alias for pet_id.
    /// </summary>
    public string common_id { get { return pet_id; } }

    public SecretInt FullHP = 1;
    public SecretInt CurrentHP = 1;
    public SecretInt RecoveryHP = 0;
    public SecretInt Attack = 0;
    public int currentLv = 1;
    public long EXP;
    public double MaxHP;
    public float MaxAttack;

    public SecretInt AttackCD = 1;
    public SecretInt AttackMaxCd = 1;
    public bool IsGodPet;
    public bool IsBoss;
    public bool canTransform = false;

    public List<RewardData> RewardList;

    //passive skill
    public SkillInfo_v2 SolidPassiveSkill;

    //stand by position index
    public int standPositionIndex = -1;

    //active skills
    public List<SkillInfo_v2> ActiveSkills = new List<SkillInfo_v2>();

    // additional skill
    public List<SkillInfo_v2> PassiveSkills = new List<SkillInfo_v2>();

    // pvp skill
    public List<SkillInfo_v2> PvpSkills = new List<SkillInfo_v2>();

    public PetStarData starData;

    public PetSerializedData_v2() : base(null)
    {
    }

    public PetSerializedData_v2(JSONNode petDataNode)
        : base(petDataNode)
    {
    }
    
    // max level
    public int maxLv
    {
        // The player level clamped to at least 10 and then to at most pet_level_limit. Level 5
        // gives 10, and level 80 with a limit of 60 gives 60. Because the upper clamp runs second,
        // a limit below 10 wins.
        get
        {
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            int maxPetLevel = playerInfo.Level;
            if (maxPetLevel <= 10)
            {
                maxPetLevel = 10;
            }
            if (maxPetLevel > ServerSettingManager.SharedManager.pet_level_limit)
            {
                maxPetLevel = ServerSettingManager.SharedManager.pet_level_limit;
            }
            return maxPetLevel;
        }
    }

    protected PetQualityData qualityData;
    public PetQualityData QualityData
    {
        get
        {
            return qualityData;
        }
        set
        {
            // Stores a clone, so the pet gets its own material list and later edits to the source
            // row do not reach it.
            qualityData = value.Clone();
        }
    }

	protected PlayerBattleTeam teamData = null;
	public virtual PlayerBattleTeam TeamData
	{
		get
		{
			return teamData;
		}
		set
		{
			// Keeps isTeamPet in step: it is true exactly while a team is assigned.
			teamData = value;
			isTeamPet = value != null;
		}
	}

	protected bool isTeamPet = false;
	public bool IsTeamPet
	{
		get{
			return isTeamPet;
		}
	}

    private int calFinalPetValueByLevel(int targetLevel, int levelLimit, float baseValue, float maxValue,
                                        float growth_parameter)
    {
        return (int) Math.Round(baseValue + (maxValue - baseValue)*Math.Pow(1f*(targetLevel - 1)/(levelLimit - 1),
                                                                            (double) growth_parameter));
    }

    public override void setupData(JSONNode petDataNode = null)
    {
        if (petDataNode != null)
        {
			// A JSON literal null arrives with Value "null", and the whole setup is then skipped.
			if(petDataNode.Value != "null")
			{
            if (petDataNode["pet_serial_id"] != null)
            {
                SerialId = petDataNode["pet_serial_id"].Value;
            }
            pet_id = petDataNode["pet_id"].Value;

			// Rarity, and later the base stats, are only taken when the pet id is in the base-info
			// table. Otherwise they keep their earlier values.
			if(ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey(pet_id))
			{
            	rarity = ServerSettingManager.SharedManager.dict_AllPetBaseInfo[pet_id].rarity;
			}
            UserID = petDataNode["user_id"].Value;

            IsBoss = petDataNode["is_boss"].AsBool;

            if(petDataNode["cd"] != null)
            {
                // The current cooldown starts equal to the maximum from the server.
                AttackMaxCd.Value = petDataNode["cd"].AsInt;
                AttackCD.Value = petDataNode["cd"].AsInt;
            }
            
            if (petDataNode["reward"] != null)
            {
                if (petDataNode["reward"].AsArray != null)
                {
                    RewardList = new List<RewardData>();
                    foreach (JSONNode node in petDataNode["reward"].AsArray)
                    {
                        RewardData tempData = new RewardData(node);
                        RewardList.Add(tempData);
                    }
                }
            }
            
            if (petDataNode["sort"] != null)
            {
                standPositionIndex = petDataNode["sort"].AsInt;
            }

            if (petDataNode["star_id"] != null && !petDataNode["star_id"].Value.Equals("null"))
            {
                int star_id = petDataNode["star_id"].AsInt;
                // Cloned so that edits do not touch the shared star table.
                starData = ServerSettingManager.SharedManager.PetStarDataDict[star_id].Clone();
            }

            // The star ID is handed to every skill built below, and it is 0 when there is no star.
            int skillUpIndex = 0;
            if (starData != null)
            {
                skillUpIndex = starData.ID;
            }
            
            // active skills
            if (petDataNode["active_skills"] != null && petDataNode["active_skills"].Value != "null" && petDataNode["active_skills"].Count > 0)
            {
                ActiveSkills.Clear();
                JSONArray skillDatas = (petDataNode["active_skills"].AsArray);
                for (int i = 0; i < skillDatas.Count; i++)
                {
                    SkillInfo_v2 skill = new SkillInfo_v2(skillDatas[i], skillUpIndex);
                    skill.PetSkillType = SkillType.Active;
                    ActiveSkills.Add(skill);
                }
            }
            
            if (petDataNode["pvp_active_skills"] != null && petDataNode["pvp_active_skills"].Count > 0)
            {
                PvpSkills.Clear();
                JSONArray skillDatas = petDataNode["pvp_active_skills"].AsArray;
                for (int i = 0; i < skillDatas.Count; i++)
                {
                    SkillInfo_v2 skill = new SkillInfo_v2(skillDatas[i], skillUpIndex);
                    skill.PetSkillType = SkillType.PVP;
                    PvpSkills.Add(skill);
                }
            }

            if (petDataNode["passive_skills"] != null && petDataNode["passive_skills"].Count > 0)
            {
                PassiveSkills.Clear();
                foreach (JSONNode node in petDataNode["passive_skills"].AsArray)
                    PassiveSkills.Add(new SkillInfo_v2(node, skillUpIndex) { PetSkillType = SkillType.Passive });
            }

            // Only the first element of solid_passive_skills is used.
            if (petDataNode["solid_passive_skills"] != null && petDataNode["solid_passive_skills"].Value != "null" &&
                petDataNode["solid_passive_skills"].AsArray[0] != null && petDataNode["solid_passive_skills"].AsArray[0].Value != "null")
            {
                SolidPassiveSkill = new SkillInfo_v2(petDataNode["solid_passive_skills"].AsArray[0], skillUpIndex);
                SolidPassiveSkill.PetSkillType = SkillType.Passive;
            }

            currentLv = petDataNode["level"].AsInt;
            EXP = petDataNode["exp"].AsLong;
            // A missing or "null" quality falls back to quality row 0.
            if (petDataNode["quality"] != null && !petDataNode["quality"].Value.Equals("null"))
            {
                int qualityId = petDataNode["quality"].AsInt;
                qualityData = ServerSetingDefaultValue.PetQualityDataMapping[qualityId].Clone();
            }
            else
            {
                qualityData = ServerSetingDefaultValue.PetQualityDataMapping[0].Clone();
            }

            if (petDataNode["star_spirit"] != null)
            {
                starSoul = petDataNode["star_spirit"].AsInt;
            }
			if(petDataNode["create_time"] != null)
				create_time = Convert.ToDateTime(petDataNode["create_time"].Value);
			if(petDataNode["last_update_time"] != null)
				last_update_time = Convert.ToDateTime(petDataNode["last_update_time"].Value);

            // Fallback id: pet_id followed by this object's hash code.
            if (SerialId == null)
            {
                // set an unique id manually temporaryly
                SerialId = pet_id + GetHashCode();
            }

            //import base value
			if(ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey(pet_id))
			{
            importBaseInfo(ServerSettingManager.SharedManager.dict_AllPetBaseInfo[pet_id]);
            }
            // Stats are computed locally only when both star and quality exist. Otherwise the
            // server's current_hp, current_atk and current_rhp are taken as they are.
            if (starData != null && QualityData != null)
            {
                // 200 is passed as the level limit for each stat curve.
                int base_atk_cal = CalcAbility(base_atk, max_atk, currentLv, ATK_growth, 200);
                int base_hp_cal = CalcAbility(base_hp, max_hp, currentLv, HP_growth, 200);
                int base_rhp_cal = CalcAbility(base_rhp, max_rhp, currentLv, RHP_growth, 200);
                // An AbilityAddition of 0.2 gives a multiplier of 1.2.
                float totalMultiper = 1f + QualityData.AbilityAddition;
                int extraValue = 0;
                int[] extraMapping = ServerSetingDefaultValue.PetQualityExtraValueMapping[this.rarity];
                // Sums the entries from index 0 up to the quality Id. For Id 2 and a mapping of
                // [0, 10, 20, 30], the result is 0 + 10 + 20 = 30.
                for (int i = 0; i < extraMapping.Length; i++)
                {
                    if (QualityData.Id >= i)
                        extraValue += extraMapping[i];
                }

                //extra value
                Vector3 valueProportion;
                // The first clan decides how the extra value is split. With no clan, the weights
                // are (1,1,1), an even three-way split.
                if(ClanList.Count > 0)
                {
               		valueProportion = ServerSetingDefaultValue.PetQualityExtraValueProportionMapping[(ClanList[0].ID)];
            	}else
				{
					valueProportion = Vector3.one;
				}

                // With weights (1,2,1) and an extra of 40, HP gets 10, attack 20 and recovery 10.
                // A base HP of 500 with a multiplier of 1.2 then gives floor(510 × 1.2) = 612.
                float portion_sum = valueProportion.x + valueProportion.y + valueProportion.z;

                //assign value
                CurrentHP.Value = Mathf.FloorToInt((base_hp_cal + extraValue * valueProportion.x / portion_sum) * totalMultiper);
                Attack.Value = Mathf.FloorToInt((base_atk_cal + extraValue * valueProportion.y / portion_sum) *totalMultiper);
                RecoveryHP.Value = Mathf.FloorToInt((base_rhp_cal + extraValue * valueProportion.z / portion_sum) * totalMultiper);
            }
            else
            {

                CurrentHP.Value = petDataNode["current_hp"] .AsInt;
                Attack.Value = petDataNode["current_atk"] .AsInt;
                RecoveryHP.Value = petDataNode["current_rhp"] .AsInt;
            }
            // FullHP is the larger of the HP just set and the server's full_hp, so it never falls
            // below CurrentHP.
            int temp_fullHP = CurrentHP;
            if (petDataNode["full_hp"] != null)
            {
                temp_fullHP = Mathf.Max(temp_fullHP, petDataNode["full_hp"].AsInt);
            }
            FullHP.Value = temp_fullHP;
		}
        }
    }

    /// <summary>
    /// Overwrites this pet's static fields with the shared base-info entry. It is skipped when that
    /// entry is null.
    /// </summary>
    private void importBaseInfo(CharacterBaseInfo_v2 baseInfo)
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

            // Needs qualityData to be non-null, which setupData guarantees before calling.
            qualityData.MaterialList = PetQualityMaterialGenerator.GeneratePetQualityMaterials(this);
        }
    }

    public string LvDisplayString
    {
        get { return currentLv.ToString(); }
    }

    /// <summary>
    /// get progreessing exped value
    /// </summary>
    /// <returns></returns>
    public int levelEXP
    {
        get
        {
            int nowLevelReqExp = 0;
            // Subtracts the curve ExpValue × ((level − 1) / 199)² from total EXP. With ExpValue
            // 10000 and level 100, that is 2474, so an EXP of 3000 gives 526. At level 1 the
            // result is EXP itself.
            nowLevelReqExp = (int) (EXP - (int) (this.ExpType.ExpValue*Mathf.Pow((1f*currentLv - 1f)/199f, 2)));
            return nowLevelReqExp;
        }
    }

    /// <summary>
    /// get progreessing exped needed
    /// </summary>
    /// <returns></returns>
    public int nextLevelEXPLimit
    {
        get
        {
            // Looks up the current level in the server's level table, so the level must be present
            // there.
            int _nextLevelReqExp = ServerSettingManager.SharedManager.dict_AllPetLevelExpinfo[currentLv].Next_Level_Exp_Needed;
            return _nextLevelReqExp;
        }
    }

    /// <summary>
    /// total exp to target level
    /// </summary>
    /// <returns></returns>
    public long calTotalExpToLevel(int targetLevel)
    {
        // Returns the table's accumulated experience for the target level, not the gap from the
        // current EXP. It returns 0 when the target is not above the current level.
        if(targetLevel > currentLv)
        {
        	long amount = ServerSettingManager.SharedManager.dict_AllPetLevelExpinfo[targetLevel].Accumulate_Exp;
        	return amount;
        }else{
        	return 0;
        }
    }
}

// 深複製用的便利class
public static class PetDataCopier_v2
{
    /// <summary>
    /// The generic parameter named PetSerializedData_v2 shadows the class, so this works for any
    /// type. That type, and everything it references, must be marked serializable. A null source
    /// returns the type's default value.
    /// </summary>
    public static PetSerializedData_v2 Clone<PetSerializedData_v2>(this PetSerializedData_v2 source)
    {
        if (!typeof (PetSerializedData_v2).IsSerializable)
        {
            throw new ArgumentException("The type must be serializable.", "source");
        }
        if (System.Object.ReferenceEquals(source, null))
        {
            return default(PetSerializedData_v2);
        }
        System.Runtime.Serialization.IFormatter Formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        System.IO.Stream Stream = new System.IO.MemoryStream();
        using (Stream)
        {
            Formatter.Serialize(Stream, source);
            // The stream is rewound so that deserialization reads from the start of the bytes just
            // written.
            Stream.Seek(0, System.IO.SeekOrigin.Begin);
            return (PetSerializedData_v2) Formatter.Deserialize(Stream);
        }
    }
}
}
