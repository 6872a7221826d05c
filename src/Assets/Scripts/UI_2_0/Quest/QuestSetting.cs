/*
 * Holds a quest's fixed template, parsed from server JSON. Each field is read only when its key is
 * present and otherwise keeps its default. QuestData finds these objects by id and reads the
 * group, target count, description, rewards, activity and system from them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Basic data will only be setup by server setting
/// </summary>
public class QuestSetting {
	
	/// <summary>
	/// MAX is not a real type; it serves as the type count in loops and as the "no tab" marker in
	/// MissionMainPage.
	/// </summary>
	public enum QuestType{Daily, Event,Achievement, MAX};
	private List<RewardData> m_RewardList;
	private int m_ID;
	private QuestType m_QuestType;
	private int m_GroupID;
	private string m_Description;
	private string m_ExpiryTimeString;
	private int m_NextQuestID;
	private int m_IconID;
	private int m_TotalCount;
	/// <summary>
	/// Activity and systemId have getters only, so the constructor is the only place that sets
	/// them.
	/// </summary>
	private int activity;
	private GameSystem systemId;

	public QuestSetting(SimpleJSON.JSONNode node){
		if(node != null)
		{
			if( node["id"] != null)
			{
				ID = node["id"].AsInt;
			}
			if (node ["reward_type"] != null) {
				// The quest type comes from the "reward_type" key.
				Type = (QuestType)node ["reward_type"].AsInt;
			}
			if (node ["next_quest_id"] != null) {
				NextQuestID = node ["next_quest_id"].AsInt;
			}
			if( node["group_id"] != null)
			{
				GroupID = node["group_id"].AsInt;
			}
			if( node["icon_id"] != null)
			{
				IconID = node["icon_id"].AsInt;
			}
			if(node["total_count"] != null){
				TotalCount = node["total_count"].AsInt;
			}
			if( node["expiry_time"] != null)
			{
				m_ExpiryTimeString = (string)node["expiry_time"];
			}
			if (node["description"] != null)
			{
				m_Description = (string)node["description"];
			}
			// RewardList stays null when "rewards" is absent and is empty for an empty array;
			// callers check for null.
			if(node["rewards"] != null){
				m_RewardList = new List<RewardData>();
				foreach (SimpleJSON.JSONNode rewardNode in node["rewards"].AsArray) {
					m_RewardList.Add(new RewardData(rewardNode));
				}
			}
			if(node["value"] != null){
				// Activity is read from the "value" key.
				activity = node["value"].AsInt;
			}
			if(node["system_id"] != null){
				systemId = (GameSystem)node["system_id"].AsInt;
			}
		}
	}

	#region setter/getter
	public int ID {
		get {
			return m_ID;
		}
		set {
			m_ID = value;
		}
	}

	public QuestType Type {
		get {
			return m_QuestType;
		}
		set {
			m_QuestType = value;
		}
	}

	public int NextQuestID {
		get {
			return m_NextQuestID;
		}
		set {
			m_NextQuestID = value;
		}
	}

	public int GroupID {
		get {
			return m_GroupID;
		}
		set {
			m_GroupID = value;
		}
	}

	public string ExpiryTimeString{
		get{
			return m_ExpiryTimeString;
		}
		set{
			m_ExpiryTimeString = value;
		}
	}

	public int IconID {
		get {
			return m_IconID;
		}
		set {
			m_IconID = value;
		}
	}

	public int TotalCount {
		get {
			return m_TotalCount;
		}
		set {
			m_TotalCount = value;
		}
	}

	public string Description {
		get {
			return m_Description;
		}
		set {
			m_Description = value;
		}
	}

	public List<RewardData> RewardList{
		get{
			return m_RewardList;
		}
	}

	public int Activity{
		get{
			return activity;
		}
	}

	public GameSystem SystemId {
		get {
			return systemId;
		}
	}
	#endregion

}
