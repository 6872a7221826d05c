/// <summary>
/// Mall package object
/// </summary>

using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
public class MallPackageSetting
{
    public int id;
    public string name;
    public float price;
    public int levelRequirement;
    public int unlockedBy;
    public int oriCost;
    public int extraValue;
    public int progressionLevel;
    public string bannerPath;
    public string bgPath;
    public List<RewardData> rewards;
    public long startTime;
    public long endTime;
    public RewardType costType;
    /// <summary>
    /// The raw JSON is kept so PackageDetailPopup can hand its reward_list to the reward result
    /// popup.
    /// </summary>
    public JSONNode node;

    public MallPackageSetting(JSONNode node)
    {
        this.node = node;
        id = node["id"].AsInt;
        name = node["name"].Value;
        price = node["price"].AsFloat;
        levelRequirement = node["level_requirement"].AsInt;
        unlockedBy = node["unlocked_by"].AsInt;
        oriCost = node["ori_cost"].AsInt;
        extraValue = node["extra_value"].AsInt;
        bannerPath = node["banner_path"].Value;
        bgPath = node["bg_path"].Value;
        rewards = new List<RewardData>();
        // Each reward_list entry becomes one RewardData, in array order.
        foreach (JSONNode rewardNode in node["reward_list"].AsArray)
        {
            rewards.Add(new RewardData(rewardNode));
        }
        // Read from the progression_requirement key.
        progressionLevel = node["progression_requirement"].AsInt;
        startTime = node["start_time"].AsLong;
        // These times are compared with Utility.CurrentUnixTime, and PackageBanner treats an
        // endTime of 0 as no deadline and hides its countdown.
        endTime = node["end_time"].AsLong;
        // PackageDetailPopup shows RewardType.Gem as a gem price and every other value as a
        // real-money price.
        costType = (RewardType)node["asset_type"].AsInt;
    }
}
