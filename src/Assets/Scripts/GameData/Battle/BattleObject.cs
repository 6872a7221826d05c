/*
 * Holds one battle as parsed from server JSON: identity, chapter and stage, the battle type string
 * with the flags and StageType derived from it, end time, and a Meta part with costs, keys,
 * rewards, missions and waves. Co-op fields (host, members, pets, god, kizuna) are read from the
 * same node. The parameterless and id-only constructors leave the rest at defaults, the id-only
 * one marking a guide battle.
 */
using System;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;

namespace GameEngine_Battle
{
	public class BattleObject
	{
		/// <summary>
		/// Settings from the node's meta object; fields the constructor does not read keep their
		/// defaults.
		/// </summary>
		public class BattleMeta
		{
			public int ApCost, Difficulty, DailyEntering, KeyAmount, maxCoinReward, roundLimit;
			public ClockTowerKeyType KeyType;
			public string KeyID = string.Empty, iconPath = string.Empty;
			public bool NeedUnlock, IsReplay;
			public Dictionary<string, RewardData> RewardsPool = new Dictionary<string, RewardData>();
			public List<BattleMission> Missions = new List<BattleMission>();
			public List<BattleWave> Waves = new List<BattleWave>();
			public string BattleLogId = string.Empty, BattleCoopId = string.Empty, BattleBgId = string.Empty;
			public PlayerData OpponentData, OpponentReplay;
			public PlayerBattleTeam Replay_MyTeam;
			public JSONNode Replay_PVPActionScript, pvpKizunaPlayer, pvpKizunaEnemy;
		}

		public BattleMeta Meta = new BattleMeta();
		public JSONNode JsonData;
		public string BattleId = string.Empty, BattleName = string.Empty, BattleNumber = string.Empty;
		public string ChapterId = string.Empty, ChapterName = string.Empty, StageId = string.Empty, ssType = "story";
		public string OpponentUserId = string.Empty;
		public StageType SType;
		public int BattleCount, WaveCount;
		public DateTime EndTime = DateTime.MaxValue;
		public JSONArray BotList;
		public List<BattleWave> Waves = new List<BattleWave>();
		public bool IsPVPBattle, IsCoopBattle, IsGuildBoss, IsGuide, IsExplore, IsSharedToFd, IsSharedToGuild, isStarted;
		public JSONNode preStoryNode, preBossStory, postStoryNode, postBattleStory;
		public string coopHostId = string.Empty;
		public List<string> coopMembers = new List<string>();
		public List<bool> coopBot = new List<bool>();
		public List<PetSerializedData_v2> coopPets = new List<PetSerializedData_v2>();
		public GodSerializedData coopGod;
		public Dictionary<string, string> coopNames = new Dictionary<string, string>();
		public Dictionary<string, JSONNode> coopKizuna = new Dictionary<string, JSONNode>();

		/// <summary>
		/// True only when none of the PvP, co-op, guild-boss or guide flags is set; IsExplore does
		/// not count.
		/// </summary>
		public bool IsNormalBattle { get { return !IsPVPBattle && !IsCoopBattle && !IsGuildBoss && !IsGuide; } }

		public BattleObject() { }

		// the guide map's scripted battle, known by its id alone
		public BattleObject(string battleId) { BattleId = battleId; IsGuide = true; }

		public BattleObject(JSONNode node)
		{
			JsonData = node;
			// Accepts both a bare battle node and a wrapper holding it under "battle"; the wrapper
			// is unwrapped only when it has no battle_id of its own, while JsonData keeps the node
			// as passed.
			if (node["battle"] != null && node["battle_id"] == null) node = node["battle"];
			BattleId = node["battle_id"].Value;
			BattleName = node["battle_name"].Value;
			BattleNumber = node["battle_number"].Value;
			ChapterId = node["chapter_id"].Value;
			ChapterName = node["chapter_name"].Value;
			StageId = node["stage_id"].Value;
			OpponentUserId = node["opponent_user_id"].Value;
			if (node["battle_type"] != null) ssType = node["battle_type"].Value;
			// Types not listed, "pvp" included, map to Story, and a missing battle_type keeps
			// "story"; e.g. "guild_coop" gives GuildCoop and IsGuildBoss true.
			SType = ssType == "event" ? StageType.Event : ssType == "coop" ? StageType.Coop : ssType == "guild_coop" ? StageType.GuildCoop
				: ssType == "normal" ? StageType.Normal : ssType == "elite" ? StageType.Elite : ssType == "evo" ? StageType.Evo : StageType.Story;
			IsCoopBattle = ssType == "coop";
			IsGuildBoss = ssType == "guild_coop";
			IsPVPBattle = ssType == "pvp";
			BattleCount = node["battle_count"].AsInt;
			WaveCount = node["wave_count"].AsInt;
			DateTime end;
			// EndTime stays DateTime.MaxValue when the field is missing or does not parse.
			if (node["end_time"] != null && DateTime.TryParse(node["end_time"].Value, out end)) EndTime = end;
			if (node["bot_list"] != null) BotList = node["bot_list"].AsArray;
			JSONNode meta = node["meta"];
			if (meta != null)
			{
				Meta.ApCost = meta["ap_require"].AsInt;
				Meta.Difficulty = meta["difficulty"].AsInt;
				Meta.DailyEntering = meta["daily_entering"].AsInt;
				Meta.NeedUnlock = meta["need_unlock"].AsBool;
				Meta.KeyType = (ClockTowerKeyType)meta["key_type"].AsInt;
				Meta.KeyID = meta["key_id"].Value;
				Meta.KeyAmount = meta["key_amount"].AsInt;
				Meta.iconPath = meta["icon_path"].Value;
				foreach (var pair in meta["rewards"].JSONDict) Meta.RewardsPool[pair.Key] = new RewardData(pair.Value);
				foreach (JSONNode m in meta["battle_mission"].AsArray) Meta.Missions.Add(new BattleMission(m));
				foreach (JSONNode w in meta["waves"].AsArray) Meta.Waves.Add(new BattleWave(w));
				// A wave_count of 0 or absent falls back to the number of waves listed in meta,
				// e.g. three wave nodes give WaveCount 3.
				if (WaveCount == 0) WaveCount = Meta.Waves.Count;
			}
			coopHostId = node["host_id"].Value;
			// coopMembers and coopBot stay aligned by index, while names are keyed by user id, so
			// a repeated id keeps the later nickname.
			foreach (JSONNode m in node["members"].AsArray) { coopMembers.Add(m["user_id"].Value); coopBot.Add(m["is_bot"].AsBool); coopNames[m["user_id"].Value] = m["nickname"].Value; }
			foreach (JSONNode p in node["pets"].AsArray) coopPets.Add(new PetSerializedData_v2(p));
			if (node["pet_god"] != null) coopGod = new GodSerializedData(node["pet_god"]);
			foreach (var pair in node["kizuna"].JSONDict) coopKizuna[pair.Key] = pair.Value;
		}
	}
}
