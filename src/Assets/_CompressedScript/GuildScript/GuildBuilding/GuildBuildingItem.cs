/*
 * Holds one guild building's settings and its live state. The constructor parses the settings from
 * JSON, UpdateMeta refreshes the live level, EXP and donated amount, and Description formats the
 * bonus text.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildBuildingItem
{
	public static readonly string GUILD_BUILDING_LOBBY_ID = "1";
	public string ID =string.Empty;
	public string Name=string.Empty;
	public List<ItemData> MaterialList=new List<ItemData>();
	public SecretFloat Addition=0;
	public int Level;
	public int MaxLevel;
	public long EXP;
	public long MaxEXP;
	public int ticket;
	public int maxTicket;
	private string _mainDescription=string.Empty;
	private float _additionPerLv=0;
	private long _totalEXP;
	public GuildBuildingItem(SimpleJSON.JSONNode dataNode)
    {
        ID = dataNode["id"].Value;
        Name = dataNode["name"].Value;
        MaxEXP = dataNode["total_exp"].AsLong;
		MaxLevel= dataNode["building_lv_limit"].AsInt;
		maxTicket = dataNode["total_tickets"].AsInt;
		_mainDescription = dataNode["description"].Value;
        _additionPerLv = dataNode["addition_per_lv"].AsFloat;

		// Each item_meta value must be a key of dict_AllItemBaseInfo, or the lookup throws.
		foreach(SimpleJSON.JSONNode node in dataNode["item_meta"].AsArray)
			MaterialList.Add(ServerSettingManager.SharedManager.dict_AllItemBaseInfo[node.Value].Clone());
    }
		
	public void UpdateMeta(SimpleJSON.JSONNode metaNode)
    {
        Level = metaNode["lv"].AsInt;
        EXP = metaNode["exp"].AsLong;
		if(metaNode["ticket"]!=null)
			ticket=metaNode["ticket"].AsInt;
    }
	
	/// <summary>
	/// A negative level means the stored Level, and a higher level gets the preview tint. The
	/// lobby's bonus is capped at ten steps and printed unformatted; other buildings show a
	/// percentage, so 1.5 per level at level 3 gives + 3.00%.
	/// </summary>
	public string Description(int level=-1)
    {
        if (level < 0)
            level = Level;

		string levelSignature="[FFFCDCFF]";
        if(level > Level)
			levelSignature="[AEFF00FF]";
		if (ID == "1") {
			return "[FFCC00FF]" + _mainDescription + levelSignature + " + " + _additionPerLv * Mathf.Min (10, (level - 1)) + "[-][-]";
		} else {
			return "[FFCC00FF]" + _mainDescription + levelSignature + " + " + (_additionPerLv * (level - 1)).ToString ("#0.00") + "%[-][-]";
		}
	}
}
