/*
 * Describes one daily activity reward stage read from JSON: its id, the score it needs and its
 * rewards.
 */
using System.Collections.Generic;

using SimpleJSON;

public class DailyQuestActivitySetting
{ 
    public int id;
    public int targetScore;
    public List<RewardData> rewards;

    public DailyQuestActivitySetting() { }

    public DailyQuestActivitySetting(JSONNode node)
    {
        if (node != null)
        {
            if (node["id"] != null)
            {
                id = node["id"].AsInt;
            }
            if (node["target_score"] != null)
            {
                targetScore = node["target_score"].AsInt;
            }
            if (node["rewardList"] != null)
            {
                // The list is created only when rewardList is present, so rewards stays null
                // otherwise, and code that counts it relies on that key being sent.
                rewards = new List<RewardData>();

                foreach (JSONNode rewardNode in node["rewardList"].AsArray)
                {
                    rewards.Add(new RewardData(rewardNode));
                }
            }
        }
    }
}
