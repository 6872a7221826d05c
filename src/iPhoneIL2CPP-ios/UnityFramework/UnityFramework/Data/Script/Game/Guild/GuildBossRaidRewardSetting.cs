/*
 * Holds one guild boss raid reward setting read from a JSON node: an id and one RewardData for
 * each element of the node's "reward" array. A null node or the parameterless constructor leaves
 * RewardList null.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class GuildBossRaidRewardSetting
{
    public int id;
    List<RewardData> m_RewardList;

    public GuildBossRaidRewardSetting() {
    }

    public GuildBossRaidRewardSetting(JSONNode node)
    {
        if (node != null)
        {
            if (node["id"] != null)
            { 
                id = node["id"].AsInt;
            }

            m_RewardList = new List<RewardData>();
            if (node["reward"] != null)
            {
                foreach (JSONNode _node in node["reward"].AsArray)
                {
                    m_RewardList.Add(new RewardData(_node));
                }
            }
        }
    }

    public List<RewardData> RewardList
    {
        get { return m_RewardList; }
    }
}
