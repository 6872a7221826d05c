/// <summary>
/// String keys in two groups: time-based notification keys that end in "_notify", and setting keys,
/// where one ends in "_notify" and three upper-case keys equal their own field names.
/// </summary>
public class ENotification
{
    // Time notifications
	public static readonly string FULL_AP = "ap_full_notify";
	public static readonly string DAILY_LOGIN = "daily_login_notify";
	public static readonly string GUILD_BOSS = "guild_boss_notify";
	public static readonly string FREE_GACHA = "free_gacha_notify";

	public static readonly string COOP_FD = "fd_coop_notify";
	public static readonly string COOP_GUILD = "guild_coop_notify";

	public static readonly string PLAY_STORY = "play_story_notify";

	// External setting key
	public static readonly string SKILL_CONFIRM = "skill_comfirm_notify";
	public static readonly string SKIP_PET_SKILL_ANI = "SKIP_PET_SKILL_ANI";
	public static readonly string SKIP_GOD_SKILL_ANI = "SKIP_GOD_SKILL_ANI";
	public static readonly string SPEED_UP_AUTO_CONNECT = "SPEED_UP_AUTO_CONNECT";
}
