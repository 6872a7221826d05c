/*
 * Holds one player quest's live server state: its id, count, status, expiry and setting id.
 * Setting SettingID looks up the shared QuestSetting, and Description, GroupID and RewardList read
 * from that setting, falling back to empty, 0 or null when none is found. The JSON constructor
 * fills only the keys present, and ModifyQuestData applies later updates only to the matching
 * group.
 */
using System;
using System.Collections.Generic;

public class QuestData {
	/// <summary>
	/// Server status integers are cast straight to this enum, so 0 is Active, 1 Completed and 2
	/// Collected.
	/// </summary>
	public enum QuestStatus{ Active, Completed, Collected };

	private int m_ID;
	private string m_ExpiryTimeString;
	private int m_CurrentCount;
	private int m_SettingID;
	private QuestStatus m_Status;

	//Constant data
	private QuestSetting m_Setting = null;

	private bool m_IsNewQuest;

	public QuestData(){}

	public QuestData (SimpleJSON.JSONNode node)
	{
		if(node != null)
		{
			if( node["id"] != null)
			{
				ID = node["id"].AsInt;
			}
			if (node ["reward_id"] != null) {
				SettingID = node ["reward_id"].AsInt;
			}
			if (node ["expiry_time"] != null) {
				ExpiryTime = (string)node ["expiry_time"];
			}
			if (node["count"] != null)
			{
				CurrentCount = node["count"].AsInt;
			}
			if (node["status"] != null)
			{
				Status = (QuestStatus)node["status"].AsInt;
			}
		}
	}

	public void ModifyQuestData(SimpleJSON.JSONNode node){
		// An update applies only when the node's group_id equals GroupID. GroupID is 0 when no
		// setting is resolved, so a node with group_id 0 would match such a quest.
		if (node != null && node ["group_id"] != null && node["group_id"].AsInt == GroupID) {
			if (node ["count"] != null) {
				CurrentCount = node ["count"].AsInt;
			}
			if (node ["status"] != null) {
				Status = (QuestStatus)node ["status"].AsInt;
			}
			if (node ["reward_id"] != null) {
				// Example: with SettingID 12, a reward_id of 13 sets IsNewQuest and switches to
				// setting 13. A reward_id of 12 clears the flag.
				IsNewQuest = (SettingID != node ["reward_id"].AsInt);
				if (IsNewQuest) {
					SettingID = node ["reward_id"].AsInt;
				}
			}
		}
	}

	#region Getter/Setter

	public int ID {
		get {
			return m_ID;
		}
		set {
			m_ID = value;
		}
	}

	public int SettingID {
		get {
			return m_SettingID;
		}
		set {
			m_SettingID = value;
			// An id that is not in dict_AllQuestSettings leaves SettingData null, so the derived
			// properties below return their defaults.
			if(ServerSettingManager.SharedManager.dict_AllQuestSettings.ContainsKey(m_SettingID))
			{
				m_Setting = ServerSettingManager.SharedManager.dict_AllQuestSettings[m_SettingID];
			}else{
				m_Setting = null;
			}
		}
	}

	public QuestSetting SettingData{
		get{
			return m_Setting;
		}
	}

	public int CurrentCount {
		get {
			return m_CurrentCount;
		}
		set {
			m_CurrentCount = value;
		}
	}

	public QuestStatus Status {
		get {
			return m_Status;
		}
		set {
			m_Status = value;
		}
	}

	public string ExpiryTime{
		get{
			return m_ExpiryTimeString;
		}
		set{
			m_ExpiryTimeString = value;
		}
	}

	public bool IsNewQuest{
		get{
			return m_IsNewQuest;
		}
		set{
			m_IsNewQuest = value;
		}
	}

	#endregion

	#region Constant Getter/Setter

	public string Description {
		get {
			// "$n" becomes the target count; "Win $n battles" with TotalCount 5 reads "Win 5
			// battles".
			return SettingData != null ? SettingData.Description.Replace("$n", SettingData.TotalCount.ToString()) : string.Empty;
		}
	}

	public int GroupID {
		get {
			return SettingData != null ? SettingData.GroupID : default(int);
		}
	}

	public List<RewardData> RewardList {
		get {
			return SettingData != null ? SettingData.RewardList : default(List<RewardData>);
		}
	}
			
	#endregion
}
