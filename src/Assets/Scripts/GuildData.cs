/*
 * Holds one guild's fields and its members, keyed by user id, and fills them from server JSON.
 * ImportData is a partial update: each field changes only when its key is present, so repeated
 * imports into the same instance merge. The member list is rebuilt only when guild_member_list is
 * present; each member is registered through PlayerDataManager and linked back to this guild.
 * MemberCount comes from the server and is adjusted by AddMember and RemoveMember, apart from
 * MemberList's own count.
 */
using UnityEngine;

using System.Collections.Generic;
using SimpleJSON;

public class GuildData
{
	public string GuildId;			//工會id
	public string GuildName;		//工會名稱
	public string GuildBulletin;	//公會公告
	public string GuildDesc;		//公會描述
	public string GuildIconId;
	public int GuildRank;			//公會等級
	public int GuildRating;			//公會評級
	public int MemberLimit;			//公會最大人數
	public int MemberCount;			//公會現有人數
	public int ManPower;			//公會總戰力
	public string PresidentName = string.Empty;		//公會會長名稱
	public Dictionary<string, TeamateData> MemberList = new Dictionary<string, TeamateData>();//公會成員
	public Dictionary<string, TeamateData> ApplyList = new Dictionary<string, TeamateData>();//申請人清單
	public int NewApplyCount;		//未審核人數  (獨立成員)
	public int GuildExp;
	public int NumberOfCoLeader;	//副會長數
	
	public GuildData() { }
	
	public GuildData(JSONNode dataNode)
	{
		ImportData(dataNode);
	}
	
	/// <summary>
	/// Imports the data.
	/// </summary>
	/// <param name="dataNode">Data node.</param>
	public void ImportData(JSONNode dataNode)
	{
		if(dataNode != null)
		{
			if(dataNode["guild_id"] != null) {
				GuildId = dataNode["guild_id"].Value;
			}
			if(dataNode["guild_name"] != null) {
				GuildName = dataNode["guild_name"].Value;
			}

			if(dataNode["guild_rank"] != null) {
				GuildRank = dataNode["guild_rank"].AsInt;
			}

			if(dataNode["guild_bulletin"] != null) {
				GuildBulletin = dataNode["guild_bulletin"].Value;
			}

			if(dataNode["guild_description"] != null) {
				GuildDesc = dataNode["guild_description"].Value;
			}

			if(dataNode["icon_id"] != null) {
				GuildIconId = dataNode["icon_id"].Value;
			}

			if(dataNode["guild_appraisal"] != null) {
				GuildRating = dataNode["guild_appraisal"].AsInt;
			}

			if(dataNode["member_limit"] != null) {
				MemberLimit = dataNode["member_limit"].AsInt;
			}

			if(dataNode["member_amount"] != null) {
				MemberCount = dataNode["member_amount"].AsInt;
			}

			if(dataNode["manpower"] != null) {
				ManPower = dataNode["manpower"].AsInt;
			}

			if(dataNode["guild_president_name"] != null) {
				PresidentName = dataNode["guild_president_name"].Value;	//不確定是否有這筆資料
			}

			if(dataNode["guild_exp"] != null) {
				GuildExp = dataNode["guild_exp"].AsInt;
			}

			// Replaces the list and recounts co-leaders; each user id must appear once, since
			// Dictionary.Add throws on a duplicate key.
			if(dataNode["guild_member_list"] != null) {//獨立的玩家資料，假如要顯示列表取出時要自行處理
				MemberList.Clear();
				NumberOfCoLeader = 0;
				foreach(JSONNode member in dataNode["guild_member_list"].AsArray) {
					TeamateData tData = PlayerDataManager.Manager.AddPlayer(member);
					tData.guildData = this;
					if(tData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader) {
						NumberOfCoLeader++;
					}
					this.MemberList.Add(tData.UserID, tData);
				}
			}
		}
		else
		{
			//no data
		}
	}
	
	//Get Member from guild
	public TeamateData GetGuildMember(string UserID)
	{
		// Returns null for an id that is not in MemberList.
		TeamateData obj = null;
		if(MemberList.ContainsKey(UserID))
		{
			obj = MemberList[UserID];
		}
		return obj;
	}

	//Add member to guild
	public bool AddMember(string UserID, TeamateData tData)
	{
		// A duplicate id returns false and changes nothing; a new member always enters as a plain
		// member, and MemberCount goes up by one.
		if(!MemberList.ContainsKey(UserID))
		{
			MemberList.Add(UserID, tData);
			tData.DataGuildMember.Position = GuildMemberData.GuildPos.Member;
			tData.guildData = this;
			MemberCount++;
			return true;
		}
		return false;
	}

	//Remove member from guild
	public bool RemoveMember(string UserID)
	{
		// MemberCount drops by one only when the id was present.
		if(MemberList.ContainsKey(UserID))
		{
			MemberList.Remove(UserID);
			MemberCount--;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Resets the guild.
	/// </summary>
	public void ResetGuild()
	{
		GuildId = string.Empty;
		GuildName = string.Empty;
		GuildBulletin = string.Empty;
		GuildDesc = string.Empty;
		GuildIconId = string.Empty;
		GuildRank = 0;
		GuildRating = 0;
		MemberLimit = 0;
		MemberCount = 0;
		ManPower = 0;
		PresidentName = string.Empty;
		// Assigns a new dictionary rather than calling Clear, so code still holding the old
		// MemberList keeps its entries.
		MemberList = new Dictionary<string, TeamateData>();
		NewApplyCount = 0;
		GuildExp = 0;
	}
}
