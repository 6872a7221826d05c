using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Lazily created singleton holding guilds by id and the ids of guilds with a join request already
/// sent.
/// </summary>
public class GuildDataManager
{
	#region singleton
	//base singleton
	protected GuildDataManager() {
		
		_dataGuildList = new Dictionary<string, GuildData>();
		_dataGuildPendingList = new List<string>();
	}
	
	protected static GuildDataManager DataManager = null;
	private Dictionary<string, GuildData> _dataGuildList;
	private List<string> _dataGuildPendingList;
	
	/// <summary>
	/// Gets the manager.
	/// </summary>
	/// <value>The manager.</value>
	public static GuildDataManager Manager {
		get {
			if(DataManager == null) {
				DataManager = new GuildDataManager();
			}
			
			return DataManager;
		}
	}

	#endregion
	
	/// <summary>
	/// Gets the guild data.
	/// </summary>
	/// <returns>The guild data.</returns>
	/// <param name="GuildID">Guild I.</param>
	public GuildData GetGuildData(string GuildID)
	{
		GuildData DataGuild = null;
		if(_dataGuildList.ContainsKey(GuildID))
		{
			DataGuild = _dataGuildList[GuildID];
		}
		return DataGuild;
	}
	
	/// <summary>
	/// Imports the guild data.
	/// </summary>
	/// <returns>The guild data.</returns>
	/// <param name="nodeData">Node data.</param>
	public GuildData ImportGuildData(JSONNode nodeData)
	{
		GuildData DataGuild = null;

		//set guild object
		if(nodeData != null) {
			// An existing entry is updated in place, so holders of the GuildData object see the
			// new values.
			GuildData DataGuildTemp = GetGuildData(nodeData["guild_id"].Value);

			if(DataGuildTemp == null) {
				DataGuildTemp = new GuildData();
				AddGuild(nodeData["guild_id"].Value, DataGuildTemp);
			}
			DataGuildTemp.ImportData(nodeData);

			DataGuild = DataGuildTemp;
		}
		
		return DataGuild;
	}

	/// <summary>
	/// The first object stored for an id wins, and later ones are ignored.
	/// </summary>
	public void AddGuild(string GuildID, GuildData guild)
	{
		if(!_dataGuildList.ContainsKey(GuildID))
		{
			_dataGuildList.Add(GuildID, guild);
		}
	}
	
	/// <summary>
	/// Gets the guild member.
	/// </summary>
	/// <returns>The guild member.</returns>
	/// <param name="GuildID">Guild I.</param>
	/// <param name="MemberID">Member I.</param>
	public TeamateData GetGuildMember(string GuildID, string MemberID)
	{
		TeamateData member = null;
		GuildData DataGuild = GetGuildData(GuildID);
		if(DataGuild != null)
		{
			member = DataGuild.GetGuildMember(MemberID);
		}
		return member;
	}

	/// <summary>
	/// Clears the guild data.
	/// </summary>
	public void ClearGuildData()
	{
		// The pending list is kept and is cleared only by ClearPendingList.
		_dataGuildList.Clear();
	}

	/// <summary>
	/// Adds the pending guild.
	/// </summary>
	/// <param name="GuildID">Guild I.</param>
	public void AddPendingGuild(string GuildID) {
		// Ids are kept unique, so repeated requests add nothing.
		if(!IsPending(GuildID)) {
			this._dataGuildPendingList.Add(GuildID);
		}
	}

	/// <summary>
	/// Determines whether this instance is pending the specified GuildID.
	/// </summary>
	/// <returns><c>true</c> if this instance is pending the specified GuildID; otherwise, <c>false</c>.</returns>
	/// <param name="GuildID">Guild I.</param>
	public bool IsPending(string GuildID) {
		return this._dataGuildPendingList.Contains(GuildID);
	}

	/// <summary>
	/// Clears the pending list.
	/// </summary>
	public void ClearPendingList(){
		this._dataGuildPendingList.Clear();
	}

}
