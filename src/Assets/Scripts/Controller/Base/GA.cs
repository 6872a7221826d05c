/*
 * Each public call builds a text entry, the call's name with its arguments joined by commas in
 * parentheses, appends it to Events and writes it to the Unity log. GotStone also records the
 * current API value, and Summon joins its result array with "|" before passing it on.
 */
using System.Collections.Generic;
using UnityEngine;

// The game's analytics calls, recorded and logged (the analytics service itself is outside).
public static class GA
{
	public static string API;
	/// <summary>
	/// Entries are only ever appended here; nothing in this class clears the list.
	/// </summary>
	public static readonly List<string> Events = new List<string>();

	static void Record(string name, params object[] args)
	{
		// Each argument becomes text through its ToString: Record("PVPTab", 2) yields "PVPTab(2)",
		// and a call with no arguments yields "BattleWin()".
		string e = name + "(" + string.Join(",", args) + ")";
		Events.Add(e);
		Debug.Log("GA " + e);
	}

	public static void View(string page) { Record("View", page); }
	public static void SetName(string name) { Record("SetName", name); }
	/// <summary>
	/// API is whatever was last assigned to the static field, null until something sets it.
	/// </summary>
	public static void GotStone(int stone) { Record("GotStone", stone, API); }
	public static void PurchaseAP(int price) { Record("PurchaseAP", price); }
	public static void RefillPVP(int count) { Record("RefillPVP", count); }
	public static void PVPTab(int tab) { Record("PVPTab", tab); }
	public static void ClockTab(object type) { Record("ClockTab", type); }
	public static void MissionTabView(object tab) { Record("MissionTabView", tab); }
	public static void RankUpGiftGet(object data) { Record("RankUpGiftGet", data); }
	public static void BattleStart(object battle) { Record("BattleStart", battle); }
	public static void BattleWin() { Record("BattleWin"); }
	public static void BattleEaster(object mode, int cost) { Record("BattleEaster", mode, cost); }
	public static void ClockBattle(object battle) { Record("ClockBattle", battle); }
	public static void GuildBossBattle(object battle) { Record("GuildBossBattle", battle); }
	public static void PVPBattle(object battle) { Record("PVPBattle", battle); }
	public static void CoopEnterRoom(bool owner, object battle) { Record("CoopEnterRoom", owner, battle); }
	/// <summary>
	/// An empty result array records an empty last field, as in "Summon(5,0,)"; a null array makes
	/// string.Join throw.
	/// </summary>
	public static void Summon(int gem, int ticket, string[] result) { Record("Summon", gem, ticket, string.Join("|", result)); }
	public static void ExchangePVP(int id, int price, int amount) { Record("ExchangePVP", id, price, amount); }
	public static void GuildShopBuy(int id, int a, int b) { Record("GuildShopBuy", id, a, b); }
	public static void GuildShopReset(int cost) { Record("GuildShopReset", cost); }
	public static void GuildAltarDevote(int type, int gold, int gem) { Record("GuildAltarDevote", type, gold, gem); }
	/// <summary>
	/// Only the number of items is recorded: a dictionary with two entries gives
	/// "GuildBuildUp(name,2)".
	/// </summary>
	public static void GuildBuildUp(string building, Dictionary<string, int> items) { Record("GuildBuildUp", building, items.Count); }
	public static void DownloadStart(int version) { Record("DownloadStart", version); }
	public static void DownloadEnd(int files, float seconds) { Record("DownloadEnd", files, seconds); }
}
