/*
 * A shared instance, created on first access, holds the server's limits, regeneration timings,
 * guild boss hours and lookup tables keyed by id, string or rarity. Every field is public and is
 * written from outside. Beyond creating the instance, the class has no logic of its own, so
 * readers see whatever has been filled in so far.
 */
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;

// In-memory tables of the server's setting blocks, filled by APIRequester and MainGameController.
public class ServerSettingManager
{
	static ServerSettingManager sharedManager;
	/// <summary>
	/// The instance is created on the first read and then kept; the same object is returned every
	/// time after that.
	/// </summary>
	public static ServerSettingManager SharedManager { get { return sharedManager ?? (sharedManager = new ServerSettingManager()); } }

	/// <summary>
	/// Nothing in this class reads or sets this flag.
	/// </summary>
	public bool Inited;
	public int APRegenTime, APRegenUnit, BPRegenTime, BPRegenUnit, battleMission;
	public int pet_quality_limit, pet_star_limit, pet_level_limit, god_star_limit;
	public int Pet_Global_ATK__limit, Pet_Global_HP__limit, Pet_Global_RHP__limit;
	public int pvp_challenge_cooldown, pvp_refresh_cap, pvp_refresh_gem_cost, pvp_refresh_opponent_limit;
	/// <summary>
	/// These start as empty strings rather than null, so string calls on them work before any value
	/// arrives.
	/// </summary>
	public string guild_boss_start_hour = string.Empty, guild_boss_end_hour = string.Empty;
	public JSONNode guildRaidNode;

	/// <summary>
	/// The tables from here on start empty, not null, so lookups and loops over them are valid
	/// before they are filled.
	/// </summary>
	public Dictionary<string, CharacterBaseInfo_v2> dict_AllPetBaseInfo = new Dictionary<string, CharacterBaseInfo_v2>();
	public Dictionary<string, GodBaseInfo> dict_AllGodBaseInfo = new Dictionary<string, GodBaseInfo>();
	public Dictionary<string, ItemData> dict_AllItemBaseInfo = new Dictionary<string, ItemData>();
	public Dictionary<int, PetLevelExpData> dict_AllPetLevelExpinfo = new Dictionary<int, PetLevelExpData>();
	/// <summary>
	/// Keyed first by rarity, then by an int inside each rarity.
	/// </summary>
	public Dictionary<GameEngine_Pet.Rarity, Dictionary<int, PetRaritySetting>> dict_AllPetRaritySettings = new Dictionary<GameEngine_Pet.Rarity, Dictionary<int, PetRaritySetting>>();
	public Dictionary<int, PetStarData> PetStarDataDict = new Dictionary<int, PetStarData>();
	public Dictionary<string, SignInEventData> dict_AllSignInEventInfo = new Dictionary<string, SignInEventData>();
	public Dictionary<string, GuildBuildingItem> dict_GuildBuildingsInfo = new Dictionary<string, GuildBuildingItem>();
	public Dictionary<int, MallItemSetting> dict_MallItemSetting = new Dictionary<int, MallItemSetting>();
	public Dictionary<int, MallPackageSetting> dict_MallPackageSetting = new Dictionary<int, MallPackageSetting>();
	public Dictionary<int, ProgressionSetting> dict_ProgressionSetting = new Dictionary<int, ProgressionSetting>();
	public Dictionary<int, ProgressionRankSetting> dict_ProgressionRankSetting = new Dictionary<int, ProgressionRankSetting>();
	public Dictionary<string, GuildRaidSkillSetting> dict_AllGuildRaidSkillSetting = new Dictionary<string, GuildRaidSkillSetting>();
	public Dictionary<int, List<RewardData>> dict_AllGuildRaidFloorRewards = new Dictionary<int, List<RewardData>>();
	public Dictionary<string, GuildMissionSetting> dict_AllGuildMissionSetting = new Dictionary<string, GuildMissionSetting>();
	public Dictionary<string, List<EventShopItemSetting>> dict_EventShopContentSetting = new Dictionary<string, List<EventShopItemSetting>>();
	/// <summary>
	/// Keyed by a string, then by an int. ChapterRewardDataSetting itself carries a settingId and a
	/// chapterId.
	/// </summary>
	public Dictionary<string, Dictionary<int, ChapterRewardDataSetting>> dict_AllChapterRewardSetting = new Dictionary<string, Dictionary<int, ChapterRewardDataSetting>>();
	public Dictionary<string, PvPPersonalRewardSetting> dict_PVPRewardPersonalRewardSetting = new Dictionary<string, PvPPersonalRewardSetting>();
	public Dictionary<string, ExploreQuestSetting> dict_AllExploreQuestSetting = new Dictionary<string, ExploreQuestSetting>();
	public Dictionary<int, LevelRewardSetting> dict_AllLevelRewardSettings = new Dictionary<int, LevelRewardSetting>();
	/// <summary>
	/// Maps an int to a list of ints.
	/// </summary>
	public Dictionary<int, List<int>> dict_QuestGroupSettings = new Dictionary<int, List<int>>();
	public List<DailyQuestActivitySetting> dailyQuestActivitySettingList = new List<DailyQuestActivitySetting>();

	// null until their settings arrive: callers test for null
	public Dictionary<int, DataDrawMachine> dict_GachaSettings;
	public Dictionary<int, QuestSetting> dict_AllQuestSettings;
	public Dictionary<int, LevelMissionData> dict_AllLevelMissionData;
	public Dictionary<string, GuildBossRaidRewardSetting> dict_AllPersonalGuildBossRewardSetting;
}
