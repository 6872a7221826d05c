/*
 * Maps mission keys "1" through "15" to serialized per-mission flags so that IsComplete can answer
 * for a key. The field initializers set the defaults, which the Inspector can override. Keys
 * outside that set fall back to the base class and report false.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionNormal : MissionMarker
{
    // [Status + UnityEditor]
    [Header("- 是否完成了任務條件? -")]
    public bool mission1 = true;
    public bool mission2 = true;
    public bool mission3 = false;
    public bool mission4 = true;
    public bool mission5 = true;
    public bool mission6 = true;
    public bool mission7 = false;
    public bool mission8 = false;
    public bool mission9 = false;
    public bool mission10 = false;
    public bool mission11 = false;
    public bool mission12 = false;
    public bool mission13 = false;
    public bool mission14 = false;
    public bool mission15 = false;

    [Header("- 任務判定素材 -")]
    public bool hasUsePetSkill = false;
    public bool hasUseGodSkill = false;
    public bool hasContinue = false;
    public int countPetRed = 0;
    public int countPetBlue = 0;
    public int countPetGreen = 0;
    public int countPetYellow = 0;
    public int countPetDark = 0;
    
    static Dictionary<string, int> podsId;

    // [Method]
    public override bool IsComplete(string key)
    {
        // Matching uses the exact string, so a key such as "01" or " 1" is not recognised and
        // falls through to the base result of false.
        switch (key)
        {
            case "1": return mission1;
            case "2": return mission2;
            case "3": return mission3;
            case "4": return mission4;
            case "5": return mission5;
            case "6": return mission6;
            case "7": return mission7;
            case "8": return mission8;
            case "9": return mission9;
            case "10": return mission10;
            case "11": return mission11;
            case "12": return mission12;
            case "13": return mission13;
            case "14": return mission14;
            case "15": return mission15;
        }

        return base.IsComplete(key);
    }
}
