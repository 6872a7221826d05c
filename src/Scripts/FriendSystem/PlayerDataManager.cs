using System.Collections.Generic;
using SimpleJSON;

// One TeamateData per user id, updated from each list the server sends (friends, guild, helpers).
public class PlayerDataManager
{
	static PlayerDataManager manager;
	public static PlayerDataManager Manager { get { return manager ?? (manager = new PlayerDataManager()); } }

	public Dictionary<string, TeamateData> dataPlayerList = new Dictionary<string, TeamateData>();

	public TeamateData AddPlayer(JSONNode node)
	{
		TeamateData data;
		if (dataPlayerList.TryGetValue(node["user_id"].Value, out data)) data.SetUserProfile(node);
		else dataPlayerList[node["user_id"].Value] = data = new TeamateData(node);
		return data;
	}
}
