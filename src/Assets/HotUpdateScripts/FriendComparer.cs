/*
 * Sorts friend list rows by an ordered list of criteria, where a later criterion only breaks ties
 * left by the earlier ones. Criteria about the row's leader pet are passed to
 * GameEngine_Pet.PetComparer. Player-level criteria (join time, PVP rank, guild and coop
 * contribution, level, login time) use the static helpers below, which read each row's
 * teamateData. The comparer only reads rows and never changes them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendComparer : IComparer<FriendSelectionBase>
{

	/// <summary>
	/// Criteria in priority order. Compare walks them front to back and returns the first non-zero
	/// result.
	/// </summary>
	private List<SummonedPetFilterPopup.SortingEnum> sorts;

	public FriendComparer(List<SummonedPetFilterPopup.SortingEnum> sortList)
	{
		// A null list becomes a new list holding only Property. A non-null empty list is the
		// caller's own list, so Property is added to that list.
		sorts = sortList ?? new List<SummonedPetFilterPopup.SortingEnum>();
		if (sorts.Count <= 0)
		{
			sorts.Add(SummonedPetFilterPopup.SortingEnum.Property);
		}
	}
	
	
	#region IComparer<FriendSelectionBase> implementation
	
	public int Compare(FriendSelectionBase x, FriendSelectionBase y)
	{
		int result = 0;
		// Example with sorts [Rank, JoinDate]: two rows at level 10 give 0 for Rank, so JoinDate
		// decides. If every criterion returns 0 the rows count as equal.
		foreach(SummonedPetFilterPopup.SortingEnum sort in sorts)
		{
			// Both rows' leader pet data is read on every pass, including for criteria that only
			// look at the row itself.
			GameEngine_Pet. PetSerializedData_v2 pIcon1 = x.teamateData.LeaderPetData;
			GameEngine_Pet. PetSerializedData_v2 pIcon2 = y.teamateData.LeaderPetData;
			
			switch(sort)
			{
			case SummonedPetFilterPopup.SortingEnum.CreateTime:
				result =  GameEngine_Pet.PetComparer.CompareCreateTime(pIcon1, pIcon2);
				break;
			case SummonedPetFilterPopup.SortingEnum.Property:
				result =  GameEngine_Pet.PetComparer.CompareProperty(pIcon1, pIcon2);
				break;
			case SummonedPetFilterPopup.SortingEnum.HP:
				result =  GameEngine_Pet.PetComparer.CompareHP(pIcon1, pIcon2);
				break;
			case SummonedPetFilterPopup.SortingEnum.ATK:
				result =  GameEngine_Pet.PetComparer.CompareATK(pIcon1, pIcon2);
				break;
			case SummonedPetFilterPopup.SortingEnum.RHP:
				result =  GameEngine_Pet.PetComparer.CompareRHP(pIcon1, pIcon2);
				break;
			case SummonedPetFilterPopup.SortingEnum.Star:
				result =  GameEngine_Pet.PetComparer.CompareStar(pIcon1, pIcon2);
				break;
			case SummonedPetFilterPopup.SortingEnum.Quality:
				result =  GameEngine_Pet.PetComparer.CompareQuality(pIcon1, pIcon2);
				break;
			case SummonedPetFilterPopup.SortingEnum.CharacterRanking:
				result =  GameEngine_Pet.PetComparer.CompareRare(pIcon1, pIcon2);
				break;
			case SummonedPetFilterPopup.SortingEnum.JoinDate:
				result =  ComparecreateTime(x , y);
				break;
			case SummonedPetFilterPopup.SortingEnum.PVPRank:
				result =  ComparePVPRank(x , y);
				break;
			case SummonedPetFilterPopup.SortingEnum.Distribution:
				result =  CompareDistribution(x , y);
				break;
			case SummonedPetFilterPopup.SortingEnum.Rank:
				result =  CompareRank(x , y);
				break;
			case SummonedPetFilterPopup.SortingEnum.BossRaid:
				result =  CompareBossRaid(x , y);
				break;
			case SummonedPetFilterPopup.SortingEnum.PetID:
				result =  GameEngine_Pet.PetComparer.CompareID(pIcon1, pIcon2);
				break;
			default:
				// Any criterion not matched above sorts by last login time, most recent first.
				result =  CompareLoginTime(x , y);
				break;
			}
			if (result != 0)
			{
				break;
			}
		}
		return result;

	}

	public static int CompareRank(FriendSelectionBase x , FriendSelectionBase y)
	{
		// Descending by level. For 30 against 20, CompareTo gives a positive value and the -1
		// makes it negative, so level 30 sorts first.
		return x.teamateData.Level.CompareTo(y.teamateData.Level) * -1;
	}

	public static int ComparecreateTime(FriendSelectionBase x , FriendSelectionBase y)
	{
		// Ascending, so the earliest createTime comes first.
		return x.teamateData.createTime.CompareTo(y.teamateData.createTime);
	}

	public static int CompareLoginTime(FriendSelectionBase x , FriendSelectionBase y)
	{
		return x.teamateData.LastLoginTime.CompareTo(y.teamateData.LastLoginTime) * -1;
	}

	public static int ComparePVPRank(FriendSelectionBase x , FriendSelectionBase y)
	{
		// A row without PvPInfo sorts before one that has it. Two rows without it are equal.
		// Otherwise ranks go in ascending order, so ranking 1 comes before ranking 2.
		PvPData xData = x.teamateData.PvPInfo;
		PvPData yData = y.teamateData.PvPInfo;
		if (xData == null && yData == null)
		{
			return 0;
		}
		if (xData == null && yData != null)
		{
			return -1;
		}
		if (xData != null && yData == null)
		{
			return 1;
		}
		return xData.PVPRanking.CompareTo(yData.PVPRanking);
	}

	public static int CompareDistribution(FriendSelectionBase x , FriendSelectionBase y)
	{
		//Bubble By GuildContribution
		return x.teamateData.GuildContribution.CompareTo (y.teamateData.GuildContribution) * -1;
	}

	/// <summary>
	/// Descending, so the largest coop contribution comes first. This is also a criterion in
	/// Compare.
	/// </summary>
	public static int CompareBossRaid(FriendSelectionBase x , FriendSelectionBase y)
	{
		//Bubble By CoopContribution
		return x.teamateData.CoopContribution.CompareTo (y.teamateData.CoopContribution) * -1;
	}
	#endregion
}
