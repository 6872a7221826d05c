/*
 * Builds pet list filters from single-rule actions. Each GodFilterAction checks one rule against a
 * pet record and returns false to exclude the pet. GodListFilter runs its actions in insertion
 * order and keeps a pet only if every action returns true, stopping at the first rejection.
 */
using UnityEngine;
using System.Collections.Generic;

public class GodFilterAction {
    public enum FilterMode {
        MaxLevel,
        nonMaxLevel,
        AssignedPet,
        TeamUp,
        PetLocked,
        PropertyLock,
        RarityLock,
        ClanLock,
        God_main, // 主角
        God_R1,
        God_R2
    }

    protected FilterMode mode;
    protected object filterValue;

    public GodFilterAction(FilterMode mode, object filterValue = null) {
        this.mode = mode;
        this.filterValue = filterValue;
        
        // AssignedPet compares against a serial id string; any other value is replaced with null,
        // and after that this mode excludes nothing.
        if (mode == FilterMode.AssignedPet && !(filterValue is string)) {
            this.filterValue = null;
            Utility.Trace("Input is not a string in AssignedPet mode");
        }
    }

    /// <summary>
    /// Only MaxLevel, nonMaxLevel, AssignedPet and TeamUp have rules; every other mode returns
    /// true. MaxLevel rejects pets at their cap and nonMaxLevel rejects pets below it. TeamUp
    /// rejects pets whose TeamData equals currentTeamData and passes every pet when no team is
    /// given.
    /// </summary>
    public virtual bool checkFilter(GameEngine_Pet.PetSerializedData_v2 petdata, PlayerBattleTeam currentTeamData = null) {
        switch(mode) {
            case FilterMode.MaxLevel:
                if (petdata.maxLv == petdata.currentLv)
                    return false;
                break;
            case FilterMode.nonMaxLevel:
                if (petdata.currentLv < petdata.maxLv)
                    return false;
                break;
            case FilterMode.AssignedPet:
                string serialID = filterValue as string;
                if (serialID != null && serialID.Equals(petdata.SerialId))
                    return false;
                break;
            case FilterMode.TeamUp:
                if (currentTeamData != null && petdata.TeamData != null && petdata.TeamData.Equals(currentTeamData))
                    return false;
                break;
        }

        return true;
    }

    public override string ToString() {
        return string.Format("[CharacterFilterAction] mode:" + mode.ToString() + ", Filter Value:" + ((filterValue == null)?"Null":filterValue.ToString()));
    }
}


public class GodListFilter {
    // MARK: - Private Property
    protected List<GodFilterAction> filterActionList;

    // MARK: - Constructor
    public GodListFilter() {
        filterActionList = new List<GodFilterAction>();
    }

    // MARK: - Public Method
    public virtual bool checkFilteringByPetData(GameEngine_Pet.PetSerializedData_v2 petData, PlayerBattleTeam teamData = null) {
        // An empty action list accepts every pet.
        foreach(var action in filterActionList) {
            if (!action.checkFilter(petData, teamData)) {
                return false;
            }
        }
        return true;
    }

    public void addFilterAction(GodFilterAction action) {
        filterActionList.Add(action);
    }

    public override string ToString() {
        return string.Format("[GodListFilter]: ");
    }
}
