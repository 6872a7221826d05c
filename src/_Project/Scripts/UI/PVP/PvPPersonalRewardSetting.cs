/*
 * Builds a personal PvP reward entry from a JSON node, copying id, name, description and group
 * only when each key exists, so missing keys leave default values.
 */
using SimpleJSON;
using System.Collections.Generic;

public class PvPPersonalRewardSetting 
{ 
    public int        id;
    public string     name;
    public string     description;
    public string     pvpGroup;
    public List<RewardData> rewards;

    public PvPPersonalRewardSetting(JSONNode node)
    {
        if (node != null) {
            if (node["id"] != null)
            {
                this.id = node["id"].AsInt;
            }
            if (node["name"] != null)
            {
                this.name = node["name"].Value;
            }
            if (node["description"] != null)
            {
                this.description = node["description"].Value;
            }
            if (node ["pvp_group"] != null)
            {
                this.pvpGroup = node ["pvp_group"].Value;
            }

            // Created for any non-null node, even one without a reward key; a null node leaves it
            // null. The exploits reward goes first, then each entry of others in array order.
            this.rewards = new List<RewardData>();
            if (node ["reward"] != null) {
                if (node ["reward"] ["exploits"] != null) {
                    this.rewards.Add (new RewardData(node ["reward"] ["exploits"]));
                }
                if (node ["reward"] ["others"] != null) {
                    foreach (JSONNode nd in node["reward"]["others"].AsArray)
                    {
                        this.rewards.Add (new RewardData(nd));
                    }
                }
            }
        }
    }
}
