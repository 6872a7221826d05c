/*
 * Holds the player's daily activity score and a claimed-stage bitmask read from JSON; a null node
 * or a missing key leaves the field at 0.
 */
using SimpleJSON;

public class DailyQuestActivityData
{
    public int currentScore;
    public int claimedStage;

    public DailyQuestActivityData() { }

    public DailyQuestActivityData(JSONNode node)
    {
        if (node != null)
        {
            if (node["current_score"] != null)
            {
                currentScore = node["current_score"].AsInt;
            }
            if (node["claimed_stage"] != null)
            {
                claimedStage = node["claimed_stage"].AsInt;
            }
        }
    }
}
