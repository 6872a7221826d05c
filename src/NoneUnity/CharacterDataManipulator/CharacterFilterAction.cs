/*
 * Implements one pet-list filter: the constructor fixes a mode and an optional value, and
 * checkFilter returns false to drop a pet and true to keep it. Only MaxLevel, nonMaxLevel,
 * AssignedPet and TeamUp test anything; every other mode keeps every pet.
 */
using UnityEngine;
using System;

public class CharacterFilterAction
{
    public enum FilterMode
    {
		MaxLevel,
		nonMaxLevel ,
		AssignedPet ,
		TeamUp      ,
		PetLocked	,
		PropertyLock,
		RarityLock	,
		ClanLock  	,
		God_main	,
		God_R1		,
		God_R2
    }

    protected FilterMode mode;
    protected object filterValue;

    public CharacterFilterAction(FilterMode mode, object filterValue = null)
    {
        this.mode = mode;
        this.filterValue = filterValue;

        // AssignedPet compares against a serial id, so a value that is not a string is discarded
        // to null and logged.
        if (mode == FilterMode.AssignedPet && !(filterValue is string))
        {
            this.filterValue = null;
            Utility.Trace("Input is not a string in AssignedPet mode");
        }
    }

    ///<summary>
    /// Return True if a pet should be add to the list after this filter
    /// </summary>
    public virtual bool checkFilter(GameEngine_Pet.PetSerializedData_v2 petdata, PlayerBattleTeam currentTeamData = null)
    {
        switch (mode)
        {
            // MaxLevel drops pets already at their max level, while nonMaxLevel below drops pets
            // still under it.
            case FilterMode.MaxLevel:
                if (petdata.maxLv == petdata.currentLv)
                {
                    return false;
                }
                break;
            case FilterMode.nonMaxLevel:
                if (petdata.currentLv < petdata.maxLv)
                {
                    return false;
                }
                break;
            case FilterMode.AssignedPet:
                string petSerialId = filterValue as string;
                if (petSerialId.Equals(petdata.SerialId))
                {
                    return false;
                }
                break;
            case FilterMode.TeamUp:
                // A pet is dropped only when both team objects exist and are equal; a missing team
                // on either side keeps it.
                if (currentTeamData != null && petdata.TeamData != null && petdata.TeamData.Equals(currentTeamData))
                {
                    return false;
                }
                break;
        }
        return true;
    }

    public override string ToString()
    {
        return string.Format("[CharacterFilterAction] mode:" + mode.ToString() + ", Filter Value:" + (filterValue == null ? "Null" : filterValue.ToString()));
    }
}
