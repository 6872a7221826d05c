/*
 * Reads one battle mission from server JSON; the reward is built only when the node has one,
 * otherwise RewardData stays null.
 */
using SimpleJSON;

namespace GameEngine_Battle
{
	public class BattleMission
	{
		public string SerialId;
		public string MissionId;
		public RewardData RewardData;

		public BattleMission(JSONNode node)
		{
			SerialId = node["serial_id"].Value;
			MissionId = node["mission_id"].Value;
			if (node["reward"] != null) RewardData = new RewardData(node["reward"]);
		}
	}
}
