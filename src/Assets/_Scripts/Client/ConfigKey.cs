/// <summary>
/// String keys for saved settings and user data: setting blocks, each paired with a Version key,
/// the local BGM, SFX and FPS options, and the tutorial story stage that Config.FinishedBattleCount
/// parses.
/// </summary>
public static class ConfigKey
{
	public const string kAssetVersion = "AssetVersion", kSysConfig = "SysConfig", kSysConfigVersion = "SysConfigVersion";
	public const string kPetSetting = "PetSetting", kPetSettingVersion = "PetSettingVersion", kPetGodSetting = "PetGodSetting", kPetGodSettingVersion = "PetGodSettingVersion";
	public const string kItemSetting = "ItemSetting", kItemSettingVersion = "ItemSettingVersion", kGachaSetting = "GachaSetting", kGachaSettingVersion = "GachaSettingVersion";
	public const string kSkillSetting = "SkillSetting", kSkillSettingVersion = "SkillSettingVersion", kRewardSetting = "RewardSetting", kRewardSettingVersion = "RewardSettingVersion";
	public const string kLocalSettingBGM = "LocalSettingBGM", kLocalSettingSFX = "LocalSettingSFX", kLocalSettingFPS = "LocalSettingFPS", kTutorialStoryStage = "TutorialStoryStage";
}
