/*
 * Models one level mission: its ID, the target level read from JSON as TotalCount, and its reward
 * settings, looked up by ID and cached. Progress is the player's current level, and the status
 * combines the player's collected bitmasks with that level.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using SimpleJSON;
using Cell = UIScrollModule.Cell;

public class LevelMissionData
{
	private int m_ID;
	private int m_TotalCount;
	
	private MissionStatus m_Status;
	
	public enum MissionStatus
	{
		Active    = 0,
		Completed = 1,
		Collected = 2,
	}
	
	private LevelRewardSetting m_Setting;
	
	private bool m_IsNewReward;
	
	public LevelMissionData()
	{
		
	}
	
	public LevelMissionData(int m_ID, int m_CurrentCount, MissionStatus m_Status, bool m_IsNewQuest)
	{
		this.ID = m_ID;
		this.Status = m_Status;
	}
	
	public LevelMissionData(JSONNode node)
	{		
		if (node != null) {
			if (node ["id"] != null) {
				ID = node ["id"].AsInt;
			}
			
			if (node ["level"] != null)
			{
				m_TotalCount = node ["level"].AsInt;
			}
		}
	}
	
	public int ID
	{
		get { return m_ID; }
		set { m_ID = value; }
	}
	
	public LevelRewardSetting SettingData 
	{
		get {
			// Only a setting that is found gets cached. A missing ID stays null and is looked up
			// again on the next read.
			if (m_Setting == null)
			{
				if (ServerSettingManager.SharedManager.dict_AllLevelRewardSettings.ContainsKey(ID))
				{
					m_Setting = ServerSettingManager.SharedManager.dict_AllLevelRewardSettings[ID];
				}
				else
				{
					m_Setting = null;
				}
			}
			
			return m_Setting;
		}
	}
	
	public int CurrentCount
	{
		get {
			return MainGameController.RunningGame.playerInfo.Level;
		}
	}
	
	public int TotalCount
	{
		get { return m_TotalCount; }
		set { 
			m_TotalCount = value;
		}
	}
	
	public MissionStatus Status
	{
		get {
			PlayerData data = MainGameController.RunningGame.playerInfo;

			uint status = data.allLevelMissionStatus1;

			// IDs up to 32 read the first mask and larger IDs read the second. The bit tested is
			// ID minus one, so ID 3 checks bit 2.
			if (ID > 32) {
				status = data.allLevelMissionStatus2;
			}

			if (((status >> (ID - 1)) & 1) == 1) {
				m_Status = MissionStatus.Collected;
			}

			// The getter writes back into m_Status, so a Collected status stays once seen. Active
			// becomes Completed when the player's level reaches the target, as with level 12
			// against a target of 10.
			if (m_Status == MissionStatus.Active && CurrentCount >= TotalCount)
			{
				m_Status = MissionStatus.Completed;
			}
			
			return m_Status;
		}
		set { m_Status = value; }
	}
	
	public string Description
	{
		get {
			return "玩家達到RANK " + TotalCount;
		}
	}
	
	public List<RewardData> RewardList
	{
		get { 
			if (SettingData == null) {
				return null;
			}
			
			return SettingData.RewardList; 
		}
	}
}
