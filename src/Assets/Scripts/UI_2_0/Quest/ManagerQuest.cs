using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

// The player's daily, time-limited and achievement quests: loads them (reward/*), claims them, keeps the daily
// activity score, and tells the lobby (UpdateNotification) and the quest page (UpdateActivity, OnClaimRewardSuccss).
public class ManagerQuest
{
	public delegate void ClaimRewardSuccessDelegate(int addPoint);

	public static ManagerQuest Instance { get { return MainGameController.RunningGame.QuestManager; } }

	public Action UpdateNotification;
	public Action UpdateActivity;
	public ClaimRewardSuccessDelegate OnClaimRewardSuccss;

	private Dictionary<int, QuestData> questList(QuestSetting.QuestType type)
	{
		PlayerData player = MainGameController.RunningGame.playerInfo;
		return type == QuestSetting.QuestType.Daily ? player.DailyQuestList : type == QuestSetting.QuestType.Event ? player.EventQuestList : player.AchievementList;
	}

	public List<QuestData> GetQuestData(QuestSetting.QuestType type)
	{
		return new List<QuestData>(questList(type).Values);
	}

	public bool HasTypeNotification(QuestSetting.QuestType type)
	{
		foreach (QuestData quest in questList(type).Values)
		{
			if (quest.Status == QuestData.QuestStatus.Completed) return true;
		}
		return false;
	}

	public bool HasNotification()
	{
		for (int i = 0; i < (int)QuestSetting.QuestType.MAX; i++)
		{
			if (HasTypeNotification((QuestSetting.QuestType)i)) return true;
		}
		return false;
	}

	// Daily and time-limited quests come by one path, achievements by the other; each quest's setting tells its list.
	public void RefreshQuestData()
	{
		APIRequest.APICall(APIPath.DailyQuestData, NetworkHandler.HTTP_METHOD_GET, null, daily =>
		{
			questList(QuestSetting.QuestType.Daily).Clear();
			questList(QuestSetting.QuestType.Event).Clear();
			importQuests(daily, QuestSetting.QuestType.Daily);
			APIRequest.APICall(APIPath.AchievementData, NetworkHandler.HTTP_METHOD_GET, null, achievement =>
			{
				questList(QuestSetting.QuestType.Achievement).Clear();
				importQuests(achievement, QuestSetting.QuestType.Achievement);
				UpdateDailyQuestActivity(notify);
			}, notify);
		}, notify);
	}

	private void importQuests(JSONNode response, QuestSetting.QuestType type)
	{
		foreach (JSONNode node in response["quest_list"].AsArray)
		{
			QuestData quest = new QuestData(node);
			questList(quest.SettingData != null ? quest.SettingData.Type : type)[quest.ID] = quest;
		}
	}

	// The server answers with the quest's group as it now stands (the next quest of the group, or the same one collected).
	public void ClaimQuest(QuestData quest)
	{
		int addPoint = quest.SettingData != null ? quest.SettingData.Activity : 0;
		Hashtable param = new Hashtable();
		param.Add("id", quest.ID);
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequest.APICall(APIPath.ClaimQuestReward, NetworkHandler.HTTP_METHOD_POST, param, response =>
		{
			Utility.hideHalfLoadingIndicator();
			quest.ModifyQuestData(response["quest"]);
			if (OnClaimRewardSuccss != null) OnClaimRewardSuccss(addPoint);
			UpdateDailyQuestActivity(notify);
		}, Utility.hideHalfLoadingIndicator);
	}

	public void UpdateDailyQuestActivity(Action callback)
	{
		APIRequest.APICall(APIPath.GetDailyQuestActivityReward, NetworkHandler.HTTP_METHOD_GET, null, response =>
		{
			MainGameController.RunningGame.dailyQuestActivityData = new DailyQuestActivityData(response["daily_activity"]);
			if (UpdateActivity != null) UpdateActivity();
			callback();
		}, callback);
	}

	private void notify()
	{
		if (UpdateNotification != null) UpdateNotification();
	}
}
