/*
 * Holds build constants and battle, coop and menu tunables as static fields. It also keeps two
 * lazily loaded caches backed by files in persistentDataPath: a JSON settings object and a table
 * of user data with string values. Each cache is read from its file on first access, or again when
 * its path changes. Changes stay in memory until the matching save method writes the whole cache
 * back. FinishedBattleCount reads the user data, while targetFPS60 and the Notification properties
 * read and write the settings through Get and Set, each with its own default.
 */
using System.Collections;
using System.IO;
using SimpleJSON;
using UnityEngine;

public static class Config
{
	public const string AppVersion = "1.0.0", BuildVersion = "100", AssetsBundleExtetion = "unity3d", CURRENT_LANGUAGE = "ChineseTraditional";
	public const string TalkingDataAppID = "", TalkingDataChannel = "", PVPBattleNumber = "PVP";
	public const string renameFirst = "改名需要 {0} 鑽石", renameConfirm = "確定花費 {0} 鑽石改名？";
	/// <summary>
	/// Directory.CreateDirectory makes the Assets folder when it is missing and returns its full
	/// path. This runs on every read.
	/// </summary>
	public static string PersistentAssetsDirectory { get { return Directory.CreateDirectory(Application.persistentDataPath + "/Assets").FullName; } }

	// battle tunables
	public static int moveDefault = 3, specialPerCombo = 10, specialPerBlocks = 5, bonusBlocks = 2, bonusBlocksIfNoMoreMove = 2, blockMinimumConnectKill = 3;
	/// <summary>
	/// The tunables are static fields rather than const, so their values can be changed while the
	/// game runs.
	/// </summary>
	public static float DamageFactorInc = 1.5f, DamageFactorDec = 0.5f, comboDamageMultiple = 0.1f, comboHealMultiple = 0.1f, blockDamageOver3 = 0.25f;
	public static float blockHeal1Multiple = 1f, blockHeal2Multiple = 2f, blockHeal3Multiple = 3f;
	public static float godInTeamPercent = 1f, pvpAtkMultiple = 1f, pvpHpMultiple = 1f, pvpRhpMultiple = 1f;
	public static bool godATKInTeam = true, godHPInTeam = true, godRecoverInTeam = true, teamEditorPvp = true;
	public static bool autoEnable = true, passRoundEnable = true, autoTagetBattleClear = true, attackShareDamage, battleMultiTargeting, balanceBlocks = true;
	public static bool healBlockContinueLinks = true, reloadBlocksIfNoMoreMove, poolBlocks = true, hasEaster = true, showWarningIfWillDead = true;
	public static bool battlePetMoveIn = true, damageShowOnEnemy = true, damageShowOnPlayer = true, damageShowTotal = true, damageShowZeroInsteadMiss;
	public static float battlePetMoveInTime = 1f, battlePetMoveInIdle = 0.5f;
	public static int FlyParticleSize = 20;
	public static float FlyParticleOffset = 30f, FlyParticleFadeIn = 0.1f, FlyParticleTime = 0.5f, FlyParticleDelay = 0.1f, FlyParticleTail = 0.2f, FlyParticleChain = 0.2f;

	// coop, guild, pvp
	public static float coopTimeLimit = 30f, coopOverWait = 5f, coopStartWait = 20f, coopWaitHost = 30f, coopWaitMember = 30f, coopAskRebornTime = 10f;
	public static int kickSelfAfterNoAction = 3, coopRoomRankNear = 10, bossBattleShowRank = 3, chatRoomMaxMessage = 50, kizunaOpenRank = 20, renameCost = 100, noticeDays = 7;
	public static bool kickSelfIfContinue = true, coopTakeOverHost = true, coopTimeCouting = true, coopShowLinking = true, coopHasEaster = true, coopAskAllReborn = true;
	public static bool coopFailJoinAndCreate = true, ChangeHostIfDisconnected = true, singlePlayIfDisconnected = true, showHasCoopRoom = true;
	public static bool bossBattleOpened = true, bossBattleShowZeroScore, botWouldSkill = true;

	// menus, guide, downloads, debug
	public static float navUpDownDuration = 0.3f, navLeftRightDuration = 0.3f;
	public static bool redirectHideSummonIfHasWay = true, redirectShowSummonIfNoWay = true, tourSkipIntroIfBattled = true, worldShowLastIfNotReach = true;
	public static bool isGuideMode, GuildIntroduced = true, PVPIntroduced = true, MaterialStageIntroduced = true, NormalCoopIntroduced = true, CoopRewardIntroduced = true;
	public static bool RequiredFinishStageIdForPVP = true, RequiredFinishStageIdForMaterialStage = true;
	public static int RankUpgradeGuideOnBattleCount = 5, SummonGuideOnBattleCount = 1;
	public static bool dlInSceneLoading = true, dlKeepSession, dlOneBarOneFile, dlForceGlobal, RuntimeDebug, IsKenTest;

	public static int FinishedBattleCount
	{
		// Saved user data values are strings. A missing or non-numeric TutorialStoryStage gives 0,
		// while "12" gives 12.
		get { int n; return int.TryParse(CurrentUserData[ConfigKey.kTutorialStoryStage] as string, out n) ? n : 0; }
	}

	public static bool targetFPS60
	{
		get { return CurrentSetting[ConfigKey.kLocalSettingFPS].AsInt == 1; }
		// The value is stored as 1 or 0 so that the getter's AsInt == 1 test reads it back. The
		// change stays in memory until saveCurrentSetting runs.
		set { CurrentSetting[ConfigKey.kLocalSettingFPS] = new JSONData(value ? 1 : 0); }
	}

	// persisted settings: server setting blocks, local options (sound, FPS, notifications)
	static JSONNode setting;
	static Hashtable userData;
	/// <summary>
	/// These hold the path each cache was loaded from. A cache reloads when its path no longer
	/// matches, which happens only if persistentDataPath changes.
	/// </summary>
	static string settingFrom, userDataFrom;
	static string SettingPath { get { return Application.persistentDataPath + "/setting.json"; } }
	static string UserDataPath { get { return Application.persistentDataPath + "/userdata.json"; } }

	public static JSONNode CurrentSetting
	{
		get
		{
			if (setting == null || settingFrom != SettingPath)
			{
				settingFrom = SettingPath;
				// A missing file, or JSON that is not an object, leaves an empty JSONClass, so the
				// getter always returns an object that can be indexed.
				setting = (File.Exists(settingFrom) ? JSON.Parse(File.ReadAllText(settingFrom)) : null) as JSONClass ?? new JSONClass();
				// In SimpleJSON a missing key compares equal to null, so BGM and SFX are set to 1
				// only when they are absent.
				if (setting[ConfigKey.kLocalSettingBGM] == null) setting[ConfigKey.kLocalSettingBGM] = new JSONData(1f);
				if (setting[ConfigKey.kLocalSettingSFX] == null) setting[ConfigKey.kLocalSettingSFX] = new JSONData(1f);
			}
			return setting;
		}
	}

	public static void saveCurrentSetting()
	{
		// Writes the whole cached settings object, loading it first if nothing has read it yet.
		File.WriteAllText(SettingPath, CurrentSetting.ToString());
	}

	public static Hashtable CurrentUserData
	{
		get
		{
			if (userData == null || userDataFrom != UserDataPath)
			{
				userDataFrom = UserDataPath;
				userData = new Hashtable();
				JSONNode node = File.Exists(userDataFrom) ? JSON.Parse(File.ReadAllText(userDataFrom)) : null;
				// Only top-level keys are kept, each with its string Value.
				if (node != null) foreach (var kp in node.JSONDict) userData[kp.Key] = kp.Value.Value;
			}
			return userData;
		}
	}

	public static void saveCurrentUserData()
	{
		JSONClass node = new JSONClass();
		// Each value is converted with as string, matching the string form that CurrentUserData
		// reads back. The file is overwritten in full.
		foreach (DictionaryEntry e in CurrentUserData) node[(string)e.Key] = e.Value as string;
		File.WriteAllText(UserDataPath, node.ToString());
	}

	/// <summary>
	/// Returns byDefault only for an absent key; a value that is present is read through AsBool.
	/// </summary>
	static bool Get(string key, bool byDefault) { JSONNode n = CurrentSetting[key]; return n == null ? byDefault : n.AsBool; }
	/// <summary>
	/// Changes only the in-memory settings; saveCurrentSetting must run for the change to persist.
	/// </summary>
	static void Set(string key, bool value) { CurrentSetting[key] = new JSONData(value); }

	public static bool Notification_FULL_AP { get { return Get(ENotification.FULL_AP, true); } set { Set(ENotification.FULL_AP, value); } }
	public static bool Notification_DAILY_LOGIN { get { return Get(ENotification.DAILY_LOGIN, true); } set { Set(ENotification.DAILY_LOGIN, value); } }
	public static bool Notification_GUILD_BOSS { get { return Get(ENotification.GUILD_BOSS, true); } set { Set(ENotification.GUILD_BOSS, value); } }
	public static bool Notification_FREE_GACHA { get { return Get(ENotification.FREE_GACHA, true); } set { Set(ENotification.FREE_GACHA, value); } }
	public static bool Notification_COOP_FD { get { return Get(ENotification.COOP_FD, true); } set { Set(ENotification.COOP_FD, value); } }
	public static bool Notification_COOP_GUILD { get { return Get(ENotification.COOP_GUILD, true); } set { Set(ENotification.COOP_GUILD, value); } }
	public static bool Notification_PLAY_STORY { get { return Get(ENotification.PLAY_STORY, true); } set { Set(ENotification.PLAY_STORY, value); } }
	public static bool Notification_SKILL_CONFIRM { get { return Get(ENotification.SKILL_CONFIRM, true); } set { Set(ENotification.SKILL_CONFIRM, value); } }
	/// <summary>
	/// The two skip options and the speed-up option default to off; the eight notifications above
	/// default to on.
	/// </summary>
	public static bool Notification_SKIP_PET_SKILL_ANI { get { return Get(ENotification.SKIP_PET_SKILL_ANI, false); } set { Set(ENotification.SKIP_PET_SKILL_ANI, value); } }
	public static bool Notification_SKIP_GOD_SKILL_ANI { get { return Get(ENotification.SKIP_GOD_SKILL_ANI, false); } set { Set(ENotification.SKIP_GOD_SKILL_ANI, value); } }
	public static bool Notification_SPEED_UP_AUTO_CONNECT { get { return Get(ENotification.SPEED_UP_AUTO_CONNECT, false); } set { Set(ENotification.SPEED_UP_AUTO_CONNECT, value); } }
}
