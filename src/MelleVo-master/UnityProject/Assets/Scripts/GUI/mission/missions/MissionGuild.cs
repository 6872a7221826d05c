/*
 * Tracks guild raid mission progress. Reload copies counters from the running game's guild raid
 * mission dictionary, keyed "1" to "5". CheckComplete then turns those counters into the five
 * completion flags, so Reload must run first for the flags to reflect fresh data.
 */
using UnityEngine;

public class MissionGuild : MissionMarker
{
    // [Status + UnityEditor]
    [Header("- 是否完成了任務條件? -")]
    public bool mission1;
    public bool mission2;
    public bool mission3;
    public bool mission4;
    public bool mission5;

    [Header("- 任務判定素材 -")]
    public int battleCount;
    public int highCombo;
    public long totalDamage;
    public int petCast;
    public int godCast;

    // [Method]
    public void Reload()
    {
        var mission = MainGameController.RunningGame.userGuildRaidMissionDict;

        // A missing key keeps the previous value, and negative counts are clamped to zero.
        if (mission.ContainsKey("1"))
            battleCount = Mathf.Max(0, mission["1"]);

        if (mission.ContainsKey("2"))
            highCombo = Mathf.Max(0, mission["2"]);

        if (mission.ContainsKey("3"))
            petCast = Mathf.Max(0, mission["3"]);

        if (mission.ContainsKey("4"))
            totalDamage = Mathf.Max(0, mission["4"]);

        if (mission.ContainsKey("5"))
            godCast = Mathf.Max(0, mission["5"]);
    }

    public void CheckComplete()
    {
        mission1 = battleCount >= 3;
        mission2 = highCombo >= 3;
        mission3 = petCast > 0;
        mission4 = totalDamage >= 1500000;
        mission5 = godCast >= 5;
    }
}
