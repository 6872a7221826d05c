/*
 * Story-style link-match battle mode that picks chapter music and creates the normal mission
 * tracker from system config. It shows pause, auto, pass and drop UI only outside guides and coop
 * battles. StartBattle reads the player's cleared missions for this chapter and battle to decide
 * whether every mission is already done, and counts party colors for the color missions. On the
 * gold and item stages it also sets a round limit, and running past that limit loses only if
 * enemies survive.
 */
using System.Collections;
public class BattleMode_Normal : BattleMode_LinkGame
{
    public MissionNormal missionMarker;
    public SecretInt coinDropped = 0;
    public override bool HasEaster { get { return true; } }

    public override string BGM
    {
        get
        {
            // Checks run in order: two battle ids get their own tracks, battle 1111 keeps the base
            // music, and any other chapter 5 battle uses the shared chapter track. Without a
            // battle, the base music plays.
            if (battle != null)
            {
                if (battle.ChapterId == "5" && battle.StageId == "1046" && battle.BattleId == "1112")
                {
                    return "Megami Noto Battle_3.mp3";
                }
                else if (battle.ChapterId == "5" && battle.StageId == "1047" && battle.BattleId == "1113")
                {
                    return "Megami Noto Battle_4.mp3";
                }
                else if (battle.ChapterId == "5" && battle.StageId == "1046" && battle.BattleId == "1111")
                {
                    return base.BGM;
                }
                else if (battle.ChapterId == "5")
                {
                    return "Megami Noto Battle_10.mp3";
                }
            }
            return base.BGM;
        }
    }
    #region Basic
    public override IEnumerator StartSystem()
    {
        yield return StartCoroutine(base.StartSystem());
        missionMarker = gameObject.AddComponent<MissionNormal>();
        // Each key under battle_mission_setting becomes a mission need; without that setting, none
        // are added.
        if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"] != null)
        {
            foreach (var pair in Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"].AsObject)
            {
                missionMarker.AddNeed(pair.Key);
            }
        }
        ui.battleWave.ui.gameObject.SetActive(true);
        ui.battleWave.wave.text = string.Empty;
        // Guide and coop battles keep these controls and drop displays hidden.
        if (!core.isGuide && !core.IsCoopBattle)
        {
            ui.btnPause.gameObject.SetActive(true);
            EventDelegate.Set(ui.btnPause.onClick, core.OnPauseTapped);
            ui.btnAuto.gameObject.SetActive(EnableAutoBattle);
            ui.btnPass.gameObject.SetActive(EnablePassRound);
            ui.dropChest.widget.gameObject.SetActive(true);
            ui.dropCoins.widget.gameObject.SetActive(true);
        }
    }

    public override IEnumerator StartBattle()
    {
        PlayerData me = MainGameController.RunningGame.playerInfo;
        yield return StartCoroutine(base.StartBattle());

        SimpleJSON.JSONArray miss = null;
        // Finds the array of cleared mission ids stored under this chapter id and battle id; miss
        // stays null when either key is absent.
        foreach (var pair in me.MetaNode["battle_mission"].JSONDict)
        {
            if (pair.Key == battle.ChapterId)
            {
                foreach (var bat_pair in pair.Value.JSONDict)
                {
                    if (bat_pair.Key == battle.BattleId)
                    {
                        miss = bat_pair.Value.AsArray;
                    }
                }
            }
        }

        int missionCount = 0;
        int missionDone = 0;
        // Counts at most the first three missions, and a mission counts as done when its SerialId
        // is in the cleared list. With no missions both counts are 0, so allMissionDone becomes
        // true.
        for (int i = 0; i < 3; i++)
        {
            if (i < battle.Meta.Missions.Count)
            {
                GameEngine_Battle.BattleMission mis = battle.Meta.Missions[i];
                missionCount++;
                if (miss != null)
                {
                    foreach (var node in miss.AsArray)
                    {
                        if (node.Value == mis.SerialId)
                        {
                            missionDone++;
                            break;
                        }
                    }
                }
            }
            else
            {
                break;
            }
        }
        core.allMissionDone = (missionDone >= missionCount);

        foreach (var player in core._playerPets)
        {
            BlockType type = player.GetProperty();
            // Counts player pets by color property; other block types are not counted.
            switch (type)
            {
                case BlockType.COLOR_RED: missionMarker.countPetRed++; break;
                case BlockType.COLOR_BLUE: missionMarker.countPetBlue++; break;
                case BlockType.COLOR_GREEN: missionMarker.countPetGreen++; break;
                case BlockType.COLOR_YELLOW: missionMarker.countPetYellow++; break;
                case BlockType.COLOR_DARK: missionMarker.countPetDark++; break;
            }
        }
        // Missions 10 to 14 start satisfied when the party has no blue, red, green, yellow or dark
        // pet, respectively.
        missionMarker.mission10 = missionMarker.countPetBlue <= 0;
        missionMarker.mission11 = missionMarker.countPetRed <= 0;
        missionMarker.mission12 = missionMarker.countPetGreen <= 0;
        missionMarker.mission13 = missionMarker.countPetYellow <= 0;
        missionMarker.mission14 = missionMarker.countPetDark <= 0;

        // Only the gold stage (1003) and the item stage (34) take a round limit from the battle
        // meta.
        if (IsStageGold() || IsStageItem())
        {
            roundLimit.Value = battle.Meta.roundLimit;
            if (ui.roundLimit != null)
            {
                ui.roundLimit.widget.gameObject.SetActive(true);
                ui.roundLimit.limit = (int)roundLimit;
                ui.roundLimit.SetRound(1);
            }
        }
    }

    public bool IsStageGold()
    {
        return battle.StageId == "1003";
    }

    public bool IsStageItem()
    {
        return battle.StageId == "34";
    }

    public override bool IsOverRoundLimit()
    {
        // A limit of 0 or less means no limit. With a limit of 10, round 11 is the first one over
        // it.
        return ((int)roundLimit > 0) && ((int)roundTotal > (int)roundLimit);
    }

    public override bool LostIfOverRoundLimit()
    {
        if (IsStageGold() || IsStageItem())
        {
            // On these stages, running past the limit loses only while an enemy is still alive.
            return core.isAllEnemyDead() ? false : true;
        }
        return base.LostIfOverRoundLimit();
    }
    #endregion Basic
}
