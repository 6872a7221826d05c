/*
 * Lazily created singleton filled from a single server request. The first SharedSetting access
 * creates the instance and sends a POST request. The response's item_source is parsed
 * asynchronously, so lookups return null or nothing until it arrives. Analysis routes each matched
 * top-level section into the dictionary for its reward type. Fragment entries are also scanned for
 * battle locations, which are indexed by battle id in Battle or BattleMission for GetBattleReward.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Singleton
/// Holds where pet fragments, god fragments and items can be obtained.
/// </summary>
public class RedirectSetting
{
    private static RedirectSetting sharedSetting = null;
    public static RedirectSetting SharedSetting
    {
        get
        {
            if (sharedSetting == null)
            {
                sharedSetting = new RedirectSetting();
                // Later accesses return this same instance whether or not the request succeeds.
                sharedSetting.getRedirectedData();
            }
            return sharedSetting;
        }
    }

    public JSONNode _tempData;

    protected Dictionary<RewardType, Dictionary<string, RedirectData>> RedirectDataDict;

    public Dictionary<string, RedirectData> PetFragment = new Dictionary<string, RedirectData>();
    public Dictionary<string, RedirectData> GodFragment = new Dictionary<string, RedirectData>();
    public Dictionary<string, RedirectData> Item = new Dictionary<string, RedirectData>();

    public Dictionary<string, BattleReward> Battle = new Dictionary<string, BattleReward>();
    public Dictionary<string, BattleReward> BattleMission = new Dictionary<string, BattleReward>();

    protected void getRedirectedData()
    {
        Hashtable param = new Hashtable();
        param.Add("sver", 0);

        APIRequest request = new APIRequest(APIPath.GetRederictData, NetworkHandler.HTTP_METHOD_POST, param);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
        {
            Analysis(responseJSONNode["item_source"]);
        },
        delegate(WWW www, APIError apiError)
        {
            Utility.Trace("Update chat room fail!!!!!");
            Utility.hideHalfLoadingIndicator();
        });
    }

    /// <summary>
    /// Returns null for an unknown key and for any type other than the three types handled below.
    /// </summary>
    public RedirectData getRedirectDataBy(RewardType type, string key)
    {
        switch (type)
        {
            case RewardType.PetFragment:
                if (!PetFragment.ContainsKey(key)) { return null; }
                return PetFragment[key];
            case RewardType.GodFragment:
                if (!GodFragment.ContainsKey(key)) { return null; }
                return GodFragment[key];
            case RewardType.Item:
                if (!Item.ContainsKey(key)) { return null; }
                return Item[key];
        }

        return null;
    }

    public void Analysis(JSONNode node)
    {
        // Only the section keys matched below are read; any other section is ignored.
        foreach (string key in node.Keys)
        {
            switch (key)
            {
                case "3":
                    Analysis(RewardType.PetFragment, PetFragment, node[key]);
                    break;
                case "8":
                    Analysis(RewardType.GodFragment, GodFragment, node[key]);
                    break;
                case "5":
                    Analysis(RewardType.Item, Item, node[key]);
                    break;
            }
        }
    }

    public void Analysis(RewardType type, Dictionary<string, RedirectData> dict, JSONNode node)
    {
        foreach (string key in node.Keys)
        {
            if (!string.IsNullOrEmpty(key) && node != null)
            {
                JSONNode data = node[key];
                // A repeated key overwrites the earlier entry.
                dict[key] = new RedirectData(type, key, data);

                if (type == RewardType.PetFragment || type == RewardType.GodFragment)
                {
                    FindBattleReward(type, key, data);
                }
            }
        }
    }

    public void FindBattleReward(RewardType type, string id, JSONNode node)
    {
        foreach (string key in node.Keys)
        {
            try
            {
                // Keys that are not GameSystem names make Enum.Parse throw, and the catch below
                // skips that key.
                GameSystem sys = (GameSystem)System.Enum.Parse(typeof(GameSystem), key);

                if (sys == GameSystem.BATTLE || sys == GameSystem.ClockTower)
                {
                    foreach (JSONNode info in node[key].AsArray)
                    {
                        string chapter = info["chapter_id"].Value;
                        string stage = info["stage_id"].Value;
                        string battle = info["battle_id"].Value;

                        BattleReward data = new BattleReward() { type = type, key = id, chapter = chapter, stage = stage, battle = battle };
                        switch (sys)
                        {
                            case GameSystem.BATTLE:
                                // Keyed by battle id, so a later fragment found in the same battle
                                // replaces the earlier record.
                                Battle[battle] = data;
                                break;
                            case GameSystem.ClockTower:
                                BattleMission[battle] = data;
                                break;
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Lazy iterator that yields, for each id, the Battle record and then the BattleMission record.
    /// An id "101" present in both yields two results, and an unknown id yields none.
    /// </summary>
    public IEnumerable<BattleReward> GetBattleReward(params string[] battles)
    {
        foreach (string id in battles)
        {
            if (Battle.ContainsKey(id))
            {
                yield return Battle[id];
            }
            if (BattleMission.ContainsKey(id))
            {
                yield return BattleMission[id];
            }
        }
    }

    public enum RedirectType
    {
        Battle = 0,
        Summon = 1,
    }
}

[System.Serializable]
public class BattleReward
{
    public string key;
    public string chapter;
    public string stage;
    public string battle;
    public RewardType type = RewardType.PetFragment;
}
