/*
 * Holds, for one reward asset (type and id), the list of places it can be obtained, parsed from a
 * JSON object. Each key in that object is a GameSystem name, and the BATTLE key holds an array of
 * battle records. systemIDList holds each system at most once, in the order its key was first met.
 * redirectedBattleList keeps every battle record, including duplicates. EmptyData builds an
 * instance with both lists empty and no parsing.
 */
using System.Collections.Generic;

using GameStruct;
using SimpleJSON;

public class RedirectData {

    public RewardType assetTypeKey;
    public string assetID;

    public List<GameSystem> systemIDList = new List<GameSystem>();
    public List<RedirectBattleInfo> redirectedBattleList = new List<RedirectBattleInfo>();

    public RedirectData(RewardType assetType, string id, JSONNode node)
    {
        assetTypeKey = assetType;
        assetID = id;
        analyzeRedirectBody(node);
    }

    protected RedirectData(RewardType assetType, string assetID)
    {
        assetTypeKey = assetType;
        this.assetID = assetID;
    }

    public static RedirectData EmptyData(RewardType assetType, string assetID)
    {
        return new RedirectData(assetType, assetID);

    } 

    /// <summary>
    /// A null node leaves both lists empty.
    /// </summary>
    protected void analyzeRedirectBody(JSONNode node)
    {
        if (node != null)
        {
            foreach (KeyValuePair<string, JSONNode> pair in node.JSONDict)
            {
                // Enum.Parse is case-sensitive and throws ArgumentException for a key that is not
                // a GameSystem name, which aborts the whole parse. A valid name with no case below
                // is ignored.
                GameSystem system = (GameSystem)System.Enum.Parse(typeof(GameSystem), pair.Key);
                switch (system)
                {
                    case GameSystem.BATTLE:
                        //Line of Code : If value is JSONArray
                        foreach (JSONNode node2 in pair.Value.AsArray)
                        {
                            RedirectBattleInfo info = new RedirectBattleInfo(node2);
                            redirectedBattleList.Add(info);
                            // BATTLE is added only inside the loop, so an empty battle array adds
                            // no BATTLE entry to systemIDList.
                            if (!systemIDList.Contains(system))
                            {
                                systemIDList.Add(system);
                            }
                        }
                        break;
                    case GameSystem.GUILD:
                        if (!systemIDList.Contains(system))
                        {
                            systemIDList.Add(system);
                        }
                        break;
                    case GameSystem.PvP:
                        if (!systemIDList.Contains(system))
                        {
                            systemIDList.Add(system);
                        }
                        break;
                    case GameSystem.Summon:
                        if (!systemIDList.Contains(system))
                        {
                            systemIDList.Add(system);
                        }
                        break;
                }

            }
        }
    }
}

/// <summary>
/// Copies the string fields of one battle record from the JSON node. RedirectCell compares
/// chapter_id against "998" and pre_battle_id against "-1".
/// </summary>
public class RedirectBattleInfo
{
    public string chapter_id;
    public string chapter_name;
    public string stage_id;
    public string battle_id;
    public string pre_battle_id;
    public string battle_name;
    public string battle_number;
    public string battle_type;

    public RedirectBattleInfo(JSONNode node)
    {
        chapter_id = node["chapter_id"].Value;
        chapter_name = node["chapter_name"].Value;
        stage_id = node["stage_id"].Value;
        battle_id = node["battle_id"].Value;
        pre_battle_id = node["pre_battle_id"].Value;
        battle_name = node["battle_name"].Value;
        battle_number = node["battle_number"].Value;
        battle_type = node["battle_type"].Value;
    }
}
