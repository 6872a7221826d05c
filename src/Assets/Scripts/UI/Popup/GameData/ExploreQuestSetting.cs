/*
 * Holds one explore quest's settings parsed from a SimpleJSON node. The constructor copies each
 * field only when its key is present, so absent keys leave defaults. The two reward pools map a
 * RewardData, built from each array entry's asset_type, asset_id and value, to that entry's
 * integer under the "sccore" key. The enum is read as an integer and cast.
 */
using System.Collections.Generic;
using SimpleJSON;

public class ExploreQuestSetting
{
    /// <summary>
    /// Parsed by casting the JSON integer, so 0 is Clan, 1 Property, 2 Quality, 3 MatchRarity and 4
    /// TotalRarity.
    /// </summary>
    public enum CriteriaType { Clan, Property, Quality, MatchRarity, TotalRarity };
    public string id;
    public string title;
    public string description;
    public int levelRequirement;
    public int duration;
    public int petSize;
    public int petGodSize;
    public int difficulties;
    public string battle_id;

    public CriteriaType criteriaType;
    public int requirement;
    public int ratePerCorrect;
    public int ratePerMiss;

    //reward
    public string normalPoolID;
    public string bigSuccessPoolID;
    public Dictionary<RewardData, int> normalPool;
    public Dictionary<RewardData, int> bigSuccessPool;

    public ExploreQuestSetting(JSONNode node)
    {
        // With a null node no field is set, leaving null strings, zero ints, Clan and null pools.
        if (node != null)
        {
            if (node["id"] != null)
            {
                this.id = node["id"].Value;
            }
            if (node["title"] != null)
            {
                this.title = node["title"].Value;
            }
            if (node["description"] != null)
            {
                this.description = node["description"].Value;
            }
            if (node["levelRequirement"] != null)
            {
                this.levelRequirement = node["levelRequirement"].AsInt;
            }
            if (node["duration"] != null)
            {
                this.duration = node["duration"].AsInt;
            }
            if (node["petSize"] != null)
            {
                this.petSize = node["petSize"].AsInt;
            }
            if (node["petGodSize"] != null)
            {
                this.petGodSize = node["petGodSize"].AsInt;
            }
            if (node["difficulties"] != null)
            {
                this.difficulties = node["difficulties"].AsInt;
            }
            if (node["battle_id"] != null)
            {
                this.battle_id = node["battle_id"].Value;
            }
            if (node["criteriaType"] != null)
            {
                // Converted through AsInt before the cast, so the JSON must hold the enum's
                // numeric value, not its name.
                this.criteriaType = (CriteriaType)node["criteriaType"].AsInt;
            }
            if (node["requirement"] != null)
            {
                this.requirement = node["requirement"].AsInt;
            }
            if (node["ratePerCorrect"] != null)
            {
                this.ratePerCorrect = node["ratePerCorrect"].AsInt;
            }
            if (node["ratePerMiss"] != null)
            {
                this.ratePerMiss = node["ratePerMiss"].AsInt;
            }
            if (node["normalPoolID"] != null)
            {
                this.normalPoolID = node["normalPoolID"].Value;
            }
            if (node["bigSuccessPoolID"] != null)
            {
                this.bigSuccessPoolID = node["bigSuccessPoolID"].Value;
            }
            if (node["normalPool"] != null)
            {
                // Created only when the key exists, so a quest without this key keeps a null pool
                // rather than an empty one.
                this.normalPool = new Dictionary<RewardData, int>();

                foreach (JSONNode rewardDataNode in node["normalPool"].AsArray)
                {
                    // Each array entry becomes one key: a RewardData from asset_type, asset_id and
                    // value, mapped to the integer under the key spelled sccore. Add throws if an
                    // equal key is already present.
                    this.normalPool.Add(new RewardData((RewardType)rewardDataNode["asset_type"].AsInt, rewardDataNode["asset_id"].Value, rewardDataNode["value"].AsInt),
                        rewardDataNode["sccore"].AsInt);
                }
            }
            if (node["bigSuccessPool"] != null)
            {
                this.bigSuccessPool = new Dictionary<RewardData, int>();

                foreach (JSONNode rewardDataNode in node["bigSuccessPool"].AsArray)
                {
                    // Built the same way as the normal pool, from the bigSuccessPool array.
                    this.bigSuccessPool.Add(new RewardData((RewardType)rewardDataNode["asset_type"].AsInt, rewardDataNode["asset_id"].Value, rewardDataNode["value"].AsInt),
                        rewardDataNode["sccore"].AsInt);
                }
            }
        }
    }
}
