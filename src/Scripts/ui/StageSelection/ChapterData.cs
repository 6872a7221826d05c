using System.Collections.Generic;
using SimpleJSON;

// A chapter as chapter/{id}/stage sends it: its title, its stages and the crowns each crown reward needs.
public class ChapterData
{
	public string title;
	public List<StageObject> StageList = new List<StageObject>();
	public List<int> rewardRequests = new List<int>();

	public ChapterData(JSONNode node)
	{
		title = node["title"].Value;
		foreach (JSONNode stage in node["stage_list"].AsArray) StageList.Add(new StageObject(stage));
		foreach (JSONNode crowns in node["reward_requests"].AsArray) rewardRequests.Add(crowns.AsInt);
	}
}
