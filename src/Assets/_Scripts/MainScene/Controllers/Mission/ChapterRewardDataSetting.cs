using System.Collections.Generic;
using SimpleJSON;

// One crown-reward box of a chapter, from reward settings' chapter_crown_reward_settings.
public class ChapterRewardDataSetting
{
	public int settingId;
	public string chapterId;
	public int crownReward;
	public List<RewardData> rewards = new List<RewardData>();

	public ChapterRewardDataSetting(string key, JSONNode node)
	{
		settingId = node["id"] != null ? node["id"].AsInt : int.Parse(key);
		chapterId = node["chapter_id"].Value;
		crownReward = node["crown_reward"].AsInt;
		foreach (JSONNode reward in node["rewards"].AsArray)
			rewards.Add(new RewardData(reward));
	}
}
