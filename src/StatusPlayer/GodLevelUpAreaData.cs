/*
 * Stores one level band of a god pet, read from a JSON row, and works out the stat gains that
 * belong to that band. The constructor fills the band's fields, and GodData then fetches the pet's
 * growth data from the running game's player god list by godId. GetAreaATK, GetAreaHP and
 * GetAreaRHP turn that growth data into a per-stat band total. The caculateAreaRemain methods take
 * a band total, subtract the shares that the band's area type assigns to each point already
 * reached, and return what is left.
 */
using System;
using LitJson;
using GameEngine_Pet;
using GameStruct;

using UnityEngine;
/// <summary>
/// 神明等級區間設定
/// </summary>
public class GodLevelUpAreaData
{
	#region ==========數值==========
	//	神明ID
	protected string godId;
	//	區間
	protected int area;
	//	起始等級
	protected int fromLevel;
	//	結束等級
	protected int toLevel;
	protected string areaBattleID;
	protected string area_type_id;
	#endregion

	#region ==========初始化==========
	/// <summary>
	/// 區間设定
	/// </summary>
	/// <param name="dataNode">Data.</param>
	public GodLevelUpAreaData(SimpleJSON.JSONNode dataNode)
	{
		// Each field is set only when its key is present with a non-empty value, so a missing key
		// leaves the default (null for strings, 0 for ints).
		if (dataNode != null)
		{
			if ((dataNode["pet_god_id"] != null) && !string.IsNullOrEmpty(dataNode["pet_god_id"].Value))
			{
				godId = dataNode["pet_god_id"].Value;
			}
			if((dataNode["area"] != null) && !string.IsNullOrEmpty(dataNode["area"].Value))
			{
				area = dataNode["area"].AsInt;
			}
			if((dataNode["from_level"] != null) && !string.IsNullOrEmpty(dataNode["from_level"].Value))
			{
				fromLevel = dataNode["from_level"].AsInt;
			}
			if((dataNode["to_level"] != null) && !string.IsNullOrEmpty(dataNode["to_level"].Value))
			{
				toLevel = dataNode["to_level"].AsInt;
			}
			if((dataNode["area_type_id"] != null) && !string.IsNullOrEmpty(dataNode["area_type_id"].Value))
			{
				area_type_id = dataNode["area_type_id"].Value;
			}
			if((dataNode["pet_god_battle_id"] != null) && !string.IsNullOrEmpty(dataNode["pet_god_battle_id"].Value))
			{
				areaBattleID = dataNode["pet_god_battle_id"].Value;
			}
		}
	}
	#endregion

	public string God_ID
	{
		get{ return godId; }
	}
	public GodSerializedData GodData
	{
		// Reads the player's god list each time it is called, keyed by this band's godId.
		get { return MainGameController.RunningGame.playerInfo.GodPetList[godId]; }
	}
	public int Area
	{
		get { return area; }
	}
	public int FromLevel
	{
		get { return fromLevel; }
	}
	public int ToLevel
	{
		get { return toLevel; }
	}
	public string AreaBattleID
	{
		get { return areaBattleID; }
	}

	public GodLevelUpAreaTypeSetting GetAreaType()
	{
		// The area type is looked up on every call from the shared generator, using area_type_id.
		return GodLevelAreaDataGenerator.SharedGenerator.getAreaTypeSettingByTypeID (area_type_id);
	}

	public int GetAreaATK(GodSerializedData data=null)
	{
		if (data == null)
		{
			data = GodData;
		}
		// The band total is the ability at ToLevel + 1 minus the ability at FromLevel. For
		// example, with FromLevel 10 and ToLevel 19 it is the ability at level 20 minus the
		// ability at level 10.
		return CharacterBaseInfo_v2.CalcAbility (data.base_atk, data.max_atk, ToLevel + 1, data.ATK_growth, 200)
			- CharacterBaseInfo_v2.CalcAbility (data.base_atk, data.max_atk, FromLevel, data.ATK_growth, 200);
	}

	/// <summary>
	/// Works like GetAreaATK, but with the HP base, max and growth values.
	/// </summary>
	public int GetAreaHP(GodSerializedData data=null)
	{
		if (data == null)
		{
			data = GodData;
		}
		return CharacterBaseInfo_v2.CalcAbility (data.base_hp, data.max_hp, ToLevel + 1, data.HP_growth, 200)
			- CharacterBaseInfo_v2.CalcAbility (data.base_hp, data.max_hp, FromLevel, data.HP_growth, 200);
	}

	/// <summary>
	/// Works like GetAreaATK, but with the RHP base, max and growth values.
	/// </summary>
	public int GetAreaRHP(GodSerializedData data=null)
	{
		if (data == null)
		{
			data = GodData;
		}

		return CharacterBaseInfo_v2.CalcAbility (data.base_rhp, data.max_rhp, ToLevel + 1, data.RHP_growth, 200)
			- CharacterBaseInfo_v2.CalcAbility (data.base_rhp, data.max_rhp, FromLevel, data.RHP_growth, 200);
	}
	public int caculateAreaRemainATK(int level)
	{
		// Returns 0 at or below the band start, so no shares are spent before the band begins.
		if (level <= FromLevel)
		{
			return 0;
		}
		GodLevelUpAreaTypeSetting areaType = GetAreaType ();
		int areaATK = GetAreaATK ();
		int use = 0;

		// Point IDs are offsets within the band, as strings "1", "2" and so on up to level -
		// FromLevel. A point with no ratio, or a ratio that is not positive, adds nothing.
		for (int i = 1; i <= (level - FromLevel); i++)
		{
			GodLevelUpAreaPointRatio ratio = areaType.getPointRatio (i.ToString ());
			if (ratio != null)
			{
				if (ratio.AtkRatio.CompareTo(0f) > 0)
				{
					// Each share is rounded on its own. For example, with areaATK 100, level
					// FromLevel + 2 and ratios 0.3 and 0.25, use is 30 + 25 = 55 and the method
					// returns 45.
					use = use + Mathf.RoundToInt (areaATK * ratio.AtkRatio);
				}
			}
		}

		return areaATK - use;
	}

	/// <summary>
	/// Same walk as caculateAreaRemainATK, using GetAreaHP and each point's HpRatio.
	/// </summary>
	public int caculateAreaRemainHP(int level)
	{
		if (level <= FromLevel)
		{
			return 0;
		}
		GodLevelUpAreaTypeSetting areaType = GetAreaType ();
		int areaHP = GetAreaHP ();
		int use = 0;

		for (int i = 1; i <= (level - FromLevel); i++)
		{
			GodLevelUpAreaPointRatio ratio = areaType.getPointRatio (i.ToString ());
			if (ratio != null)
			{
				if (ratio.HpRatio.CompareTo(0f) > 0)
				{
					use = use + Mathf.RoundToInt (areaHP * ratio.HpRatio);
				}
			}
		}

		return areaHP - use;
	}

	/// <summary>
	/// Same walk as caculateAreaRemainATK, using GetAreaRHP and each point's RhpRatio.
	/// </summary>
	public int caculateAreaRemainRHP(int level)
	{
		if (level <= FromLevel)
		{
			return 0;
		}
		GodLevelUpAreaTypeSetting areaType = GetAreaType ();
		int areaRHP = GetAreaRHP ();
		int use = 0;

		for (int i = 1; i <= (level - FromLevel); i++)
		{
			GodLevelUpAreaPointRatio ratio = areaType.getPointRatio (i.ToString ());
			if (ratio != null)
			{
				if (ratio.RhpRatio.CompareTo(0f) > 0)
				{
					use = use + Mathf.RoundToInt (areaRHP * ratio.RhpRatio);
				}
			}
		}

		return areaRHP - use;
	}
}
