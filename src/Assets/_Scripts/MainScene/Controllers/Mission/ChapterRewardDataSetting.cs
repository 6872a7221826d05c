using System.Collections.Generic;
using SimpleJSON;

// One crown reward of a chapter (chapter_crown_reward_settings): the n-th reward of the chapter and what it gives.
public class ChapterRewardDataSetting
{
	public int settingId, crownReward;
	public string chapterId;
	public List<RewardData> rewards = new List<RewardData>();

	public ChapterRewardDataSetting(string key, JSONNode node)
	{
		settingId = int.Parse(key);
		chapterId = node["chapter_id"].Value;
		crownReward = node["crown_reward"].AsInt;
		foreach (JSONNode reward in node["rewards"].AsArray) rewards.Add(new RewardData(reward));
	}
}
