using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

// The player's daily, event and achievement quests and the daily activity points: fetched from the server into
// PlayerData, claimed, and whether any waits to be claimed.
public class ManagerQuest
{
	public static ManagerQuest Instance { get { return MainGameController.RunningGame.QuestManager; } }

	public Action UpdateNotification;
	public Action UpdateActivity;
	public Action<int> OnClaimRewardSuccss;

	public void RefreshQuestData()
	{
		APIRequest.APICall(APIPath.DailyQuestData, NetworkHandler.HTTP_METHOD_GET, null, daily => {
			APIRequest.APICall(APIPath.AchievementData, NetworkHandler.HTTP_METHOD_GET, null, achievement => {
				PlayerData player = MainGameController.RunningGame.playerInfo;
				player.DailyQuestList.Clear();
				player.EventQuestList.Clear();
				player.AchievementList.Clear();
				foreach (JSONNode node in daily["user_reward_list"].AsArray) Add(new QuestData(node));
				foreach (JSONNode node in achievement["user_reward_list"].AsArray) Add(new QuestData(node));
				UpdateDailyQuestActivity(UpdateNotification);
			});
		});
	}

	public void UpdateDailyQuestActivity(Action done)
	{
		APIRequest.APICall(APIPath.GetDailyQuestActivityReward, NetworkHandler.HTTP_METHOD_GET, null, node => {
			MainGameController.RunningGame.dailyQuestActivityData = new DailyQuestActivityData(node["user_daily_activity"]);
			if (UpdateActivity != null) UpdateActivity();
			if (done != null) done();
		});
	}

	public void ClaimQuest(QuestData quest)
	{
		Hashtable param = new Hashtable();
		param["id"] = quest.ID;
		APIRequest.APICall(APIPath.ClaimQuestReward, NetworkHandler.HTTP_METHOD_POST, param, node => {
			if (OnClaimRewardSuccss != null) OnClaimRewardSuccss(quest.SettingData != null ? quest.SettingData.Activity : 0);
			RefreshQuestData();
		});
	}

	Dictionary<int, QuestData> List(QuestSetting.QuestType type)
	{
		PlayerData player = MainGameController.RunningGame.playerInfo;
		return type == QuestSetting.QuestType.Achievement ? player.AchievementList : type == QuestSetting.QuestType.Event ? player.EventQuestList : player.DailyQuestList;
	}

	void Add(QuestData quest)
	{
		List(quest.SettingData != null ? quest.SettingData.Type : QuestSetting.QuestType.Daily)[quest.ID] = quest;
	}

	public List<QuestData> GetQuestData(QuestSetting.QuestType type)
	{
		return new List<QuestData>(List(type).Values);
	}

	public bool HasTypeNotification(QuestSetting.QuestType type)
	{
		foreach (QuestData quest in List(type).Values)
			if (quest.Status == QuestData.QuestStatus.Completed) return true;
		return false;
	}

	public bool HasNotification()
	{
		for (QuestSetting.QuestType type = 0; type < QuestSetting.QuestType.MAX; type++)
			if (HasTypeNotification(type)) return true;
		return false;
	}
}
