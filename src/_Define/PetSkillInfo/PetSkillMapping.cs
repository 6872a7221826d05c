/*
 * Builds lookup tables from the running game's SkillSetting. Each property reads one section,
 * parses its keys as int ids and keeps a description or a small dictionary per id. Every property
 * access rebuilds the table, and a missing setting gives an empty one.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

// the names and descriptions of skill parameters, read from the server's skill settings
public static class PetSkillMapping
{
	public class Table<V> : Dictionary<int, V>
	{
		Func<V> missing;
		public Table(Func<V> missing) { this.missing = missing; }
		/// <summary>
		/// Because new hides Dictionary's indexer, the fallback applies only through a Table-typed
		/// reference: an unknown id returns missing(). Through a Dictionary reference, an unknown
		/// id still throws KeyNotFoundException.
		/// </summary>
		public new V this[int id] { get { V v; return TryGetValue(id, out v) ? v : missing(); } }
	}

	static Table<V> Read<V>(string key, Func<JSONNode, V> read, Func<V> missing)
	{
		var table = new Table<V>(missing);
		JSONNode setting = MainGameController.RunningGame.SkillSetting;
		if (setting != null)
			foreach (var pair in setting[key].JSONDict) table.Add(int.Parse(pair.Key), read(pair.Value));
		return table;
	}

	static Table<string> Descriptions(string key) { return Read(key, n => n["description"].Value, () => string.Empty); }

	public static Table<string> SkillAffectAbilityValue { get { return Descriptions("skill_affect_ability_value"); } }
	public static Table<string> SkillAffectCharacteristicMapping { get { return Descriptions("skill_affect_characteristic"); } }
	public static Table<string> SkillAffectPlayerActionMapping { get { return Descriptions("skill_affect_player_action"); } }
	public static Table<string> SkillAffectPropertyMapping { get { return Descriptions("skill_affect_property"); } }
	public static Table<string> SkillAffectRuneMapping { get { return Descriptions("skill_affect_rune"); } }
	public static Table<string> SkillAffectTypeMapping { get { return Descriptions("skill_affect_type"); } }

	public static Table<Dictionary<string, object>> SkillAffectBuffMapping
	{
		get
		{
			return Read("skill_affect_buff",
				n => new Dictionary<string, object> { { "description", n["description"].Value }, { "buff_type", n["buff_type"].AsInt } },
				() => new Dictionary<string, object> { { "description", string.Empty }, { "buff_type", 0 } });
		}
	}

	public static Table<Dictionary<string, string>> SkillTypeMapping
	{
		get
		{
			Func<JSONNode, Dictionary<string, string>> read = n => new Dictionary<string, string> {
				{ "priority", n["priority"] == null ? "0" : n["priority"].Value }, { "name", n["name"].Value }, { "description", n["description"].Value }, { "icon", n["icon"].Value } };
			// A missing priority becomes "0" and the other fields read as empty text. An unknown
			// id gets read applied to an empty object, so it has the same four keys.
			return Read("skill_type", read, () => read(JSON.Parse("{}")));
		}
	}
}
