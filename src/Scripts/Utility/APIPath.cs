/*
 * Holds the server's base addresses and the relative paths of its HTTP API as static strings. The
 * main domain is read once from the GAME_SERVER environment variable, with a fixed default host
 * when that variable is unset, and API_MAIN_DOMAIN is built from it. The sub-server domain, co-op
 * domain and API_VERSION are plain static fields that can be reassigned. Every endpoint path is
 * relative, with no leading slash, and grouped by a feature prefix such as auth, guild, pvp or
 * explore. Some paths carry %NAME% tokens that must be replaced with an id before use.
 */
using UnityEngine;

public class APIPath
{
    /// <summary>
    /// Evaluated once, when the class is first initialised, so changing GAME_SERVER later has no
    /// effect on this value or on API_MAIN_DOMAIN.
    /// </summary>
    public static readonly string MAIN_DOMAIN = System.Environment.GetEnvironmentVariable("GAME_SERVER") ?? "203.0.113.10";
    /// <summary>
    /// Not readonly, unlike the main domain, so it can be swapped at run time. It ends in a slash
    /// for the same joining reason as the domain.
    /// </summary>
    public static string API_VERSION = "api/";
    public static readonly string API_MAIN_DOMAIN = "http://" + MAIN_DOMAIN + "/";
    /// <summary>
    /// Both start empty and are not readonly; until something assigns them, any URL built on them
    /// has no host part.
    /// </summary>
    public static string API_SUBSERVER_DOMAIN = string.Empty;
    public static string COOP_SERVER_DOMAIN = string.Empty;



    /// <summary>
    /// Account, login and profile endpoints. Register and login each come in a game-account form
    /// and a user form under the auth prefix.
    /// </summary>
    public static readonly string SystemProperty = "system/property";
    public static readonly string RegisterGameAccount = "auth/register/game-account";
    public static readonly string LoginGameAccount = "auth/login/game-account";
    public static readonly string RegisterUser = "auth/register/user";
    public static readonly string LoginUser = "auth/login/user";
    public static readonly string UpdateNotifySetting = "user/update_user_notify_meta";
    public static readonly string ChangeNickname = "user/change_name";
    public static readonly string UpdateUserMeta = "user/update_user_meta";
    public static readonly string UpdatePushNotification = "push_notification/update_record";


    public static readonly string InitGame = "init";
    public static readonly string SiginGetReward = "sign_in/get_sign_in_reward";

    /// <summary>
    /// The %CHAPTER_ID% and %STAGE_ID% tokens stay literal here, and nothing in this class replaces
    /// them. A caller must substitute the real id; for example, chapter 3 turns the first path into
    /// chapter/3/stage.
    /// </summary>
    public static readonly string Chapter = "chapter/%CHAPTER_ID%/stage";
    public static readonly string Stage = "stage/%STAGE_ID%";

    /// <summary>
    /// Start and end share the %BATTLE_ID% token, so the same id substitution serves both.
    /// </summary>
    public static readonly string BattleStart = "battle/%BATTLE_ID%/start";
    public static readonly string BattleEnd = "battle/%BATTLE_ID%/end";

    /// <summary>
    /// Co-op paths use three different tokens: create takes %BATTLE_ID%, while join, share and
    /// result take %BATTLE_LOG_ID%, and end takes %BATTLE_COOP_ID%. Each must be filled with the
    /// matching kind of id.
    /// </summary>
    public static readonly string CoopBattleCreate = "coop/battle/%BATTLE_ID%/create";
    public static readonly string CoopBattleJoin = "coop/battle/%BATTLE_LOG_ID%/start";
    public static readonly string CoopBattleEnd = "coop/battle/%BATTLE_COOP_ID%/end";
    public static readonly string CoopBattleShareTo = "coop/battle/%BATTLE_LOG_ID%/share";
    public static readonly string CoopBattleResult = "coop/battle/result/all";
    public static readonly string CoopGetBattleResult = "coop/battle/%BATTLE_LOG_ID%/result";

    public static readonly string CoopBattleList = "coop_battle/show_coop_battle_list";
    public static readonly string UnlockBattle = "battle/unlock_battle";
    public static readonly string UnlockStage = "stage/unlock_stage";
    public static readonly string BattleRaid = "battle/battle_sweep";

    /// <summary>
    /// This path has no prefix folder and differs from PVP_Init further down, which is
    /// pvp/pvp_init.
    /// </summary>
    public static readonly string PvPSocketInit = "pvp_socket_init";

    /// <summary>
    /// Two gachapon endpoints, one for gem summoning and one for drawing. The plain pet and god
    /// creation paths further down live under pet and pet_god instead.
    /// </summary>
    public static readonly string GemSummon = "gachapon/gems";
    public static readonly string SummonPet = "gachapon/draw";

    //--------------------Friend Request
    public static readonly string AddedFdList = "me/fd-list"; 
    /// <summary>
    /// Friend lists are read under me/, while sending, accepting and cancelling requests go under
    /// user/; removing a friend returns to me/.
    /// </summary>
    public static readonly string FdRequestList = "me/fd-request"; 
    public static readonly string SuggestFdList = "me/suggest-fd-list"; 
    public static readonly string SearchFriend = "user/search"; 

    public static readonly string AddFdRequest = "user/send-fd-request"; 
    public static readonly string AcceptFdRequest = "user/accept-fd-request"; 
    public static readonly string CancelFdrequest = "user/cancel-fd-request"; 
    public static readonly string DeleteFd = "me/remove-fd";

    /// <summary>
    /// Family requests mirror the friend request set, but all four sit under user/, including
    /// removal.
    /// </summary>
    public static readonly string SendFamilyRequest = "user/send-family-request";
    public static readonly string AcceptFamilyRequest = "user/accept-family-request";
    public static readonly string CancelFamilyrequest = "user/cancel-family-request";
    public static readonly string DeleteFamily = "user/remove-family";

    public static readonly string AddFriendLimit = "user/add_fd_limit";

    public static readonly string GiveFriendAP = "user/send_ap";

    //---------------------Guild
    public static readonly string FindGuilds = "guild/find_guild";
    public static readonly string PreCreateGuild = "guild/pre_create_guild";
    public static readonly string CreateGuild = "guild/create_guild";
    public static readonly string GetGuildDetail = "guild/get_guild_detail";
    public static readonly string ApplyingList = "guild/guild_request_list";
    public static readonly string JoinGuildRequest = "guild/guild_request";
    public static readonly string AcceptGuildRequest = "guild/guild_accept";
    public static readonly string DenyGuildRequest = "guild/guild_reject";
    public static readonly string QuiteGuild = "guild/quit_guild";
    public static readonly string GetGuildBossBattle = "guild/guild_boss_detail";
    public static readonly string GetGuildMemberBossDamageRanking = "guild/get_guild_boss_damage_list";
    public static readonly string GetGuildRaidSkillSetting = "guild/get_guild_boss_buff_settings";
    public static readonly string GetGuildRaidCurrentBuffs = "guild/get_guild_boss_current_buffs";
    public static readonly string GetGuildRaidCurrentUserBuff = "guild/get_guild_boss_user_buff";
    public static readonly string DrawGuildRaidCurrentUserBuff = "guild/draw_guild_boss_buff";
    public static readonly string GetGuildBossRanking = "guild/get_guild_boss_rank_list_all";
    //Building
    public static readonly string GuildBuildingDetail = "guild/get_guild_building_meta";
    public static readonly string GuildBuildingUpdate = "guild/update_guild_building_meta";
    public static readonly string GuildBuildingLevelUp = "guild/level_up_building";
    public static readonly string GuildBuildingDonateTicket = "guild/donate_building_ticket";
    //GuildBulletin
    public static readonly string GuildUpdateBulletin = "guild/update_guild_bulletin";
    public static readonly string GuildUpdateDesc = "guild/update_guild_description";
    //Donate
    public static readonly string GuildDonationPrize = "guild/get_oblation_list";
    public static readonly string GuildDonate = "guild/oblation";
    public static readonly string GuildDonateReward = "guild/get_reward_list";
    public static readonly string GuildDonateRewardClaim = "guild/get_reward_box";
    //GuildShop
    public static readonly string GuildShopData = "guild/get_store_list";
    public static readonly string GuildShopReset = "guild/guild_store_reset";
    public static readonly string GuildPurchaseGift = "guild/purchase_gift";
    //Member
    public static readonly string GuildMemberKick = "guild/kick_member";
    public static readonly string GuildMemberPosition = "guild/change_position";
    public static readonly string GetUserGuildMission = "guild/get_user_guild_boss_mission";
    public static readonly string GetGuildDonateRanking = "guild/get_oblation_rank_list";
    //Mail
    public static readonly string GeneratePassiveSkill = "pet/get_random_passive_skill";

    /// <summary>
    /// Mail actions, all under mail/ and free of path tokens.
    /// </summary>
    public static readonly string MarkMailAsRead = "mail/read_mail";
    public static readonly string ClaimMailReward = "mail/claim_mail";
    public static readonly string DeleteMail = "mail/delete_mail";
    public static readonly string ClaimAll = "mail/claim_all_mails";
    public static readonly string GetNewMails = "mail/get_new_mails";
    public static readonly string MarkMailUnNew = "mail/unnew_mail";

    /// <summary>
    /// Despite the name FriendList, this path lies under battle/ and is separate from the
    /// me/fd-list friend list above.
    /// </summary>
    public static readonly string FriendList = "battle/teammate-list";
    public static readonly string UpdateTeam = "me/pet-team/update";
    public static readonly string UpdateGodTeam = "me/pet-god-team/update";

    /// <summary>
    /// Pet and god progression: pet paths use pet/ and god paths use pet_god/. UpdateGodTeam above
    /// is the exception and sits under me/.
    /// </summary>
    public static readonly string PetQualityUp = "pet/evolution";
    public static readonly string PetStarUp = "pet/star_up";
    public static readonly string GodStarUp = "pet_god/star_up";
    public static readonly string PetLevelUp = "pet/level_up";
    public static readonly string GodLevelUp = "pet_god/evolute";
    public static readonly string PetSuccinctPassiveSkill = "pet/get_random_passive_skill";


    public static readonly string RemoveItemByID = "user/remove_item_serial";

    public static readonly string SummonPetNormal = "pet/create_pet_serial";
    public static readonly string SummonGodNormal = "pet_god/create_pet_god_serial";

    public static readonly string GuildChatRoom_GetHistory = "guild/get_guild_message";
    public static readonly string GuildChatRoom_SendMessage = "guild/create_guild_message";
    public static readonly string GuildChatRoom_MessageCount = "guild/get_guild_message_count";

    public static readonly string GetRederictData = "system/get_item_sources";

    public static readonly string GetPurchaseAP = "user/get_purchase_ap_setting";
    public static readonly string PurchaseAP = "user/purchase_ap";

    public static readonly string UseItem = "user/use_item";

    public static readonly string UpdateGameMeta = "user/update_user_game_meta";

    public static readonly string GetBattleObj = "battle/get_battle";
    public static readonly string BattleReborn = "battle/revive";

	//--------------------Coop Quest(CoopMode)--------------
	public static readonly string NormalCoopBattleList= "coop/battle/normal/all";
	public static readonly string EventCoopBattleList = "coop/battle/event/all";

    /// <summary>
    /// PvP paths; only battle start and end carry a token, the same %BATTLE_ID% used by the story
    /// battle paths.
    /// </summary>
    public static readonly string PVP_Init                  = "pvp/pvp_init";
    public static readonly string PVP_OpponentDetail        = "pvp/get_opponent_detail";
    public static readonly string PVP_RefreshOpponent       = "pvp/refresh_opponent";
    public static readonly string PVP_BattleStart           = "pvp/battle/%BATTLE_ID%/start";
    public static readonly string PVP_BattleEnd             = "pvp/battle/%BATTLE_ID%/end";
    public static readonly string PVP_rankingList           = "pvp/get_ranking_list";
    public static readonly string PVP_Replay                = "pvp/get_pvp_replay";

    public static readonly string PVP_store_list = "pvp/get_store_list";
    public static readonly string PVP_battle_record = "pvp/get_pvp_record";
    public static readonly string PVP_purchase_gift = "pvp/purchase_gift";
    public static readonly string PVP_Refill = "pvp/refill_pvp";
    public static readonly string PVP_SeasonReward = "pvp/get_pvp_prize";

    public static readonly string PVP_LastSeasonRecoard = "pvp/get_last_quarter_detail";
    public static readonly string PVP_OpponentList = "pvp/get_user_pvp_opponents";
    public static readonly string PVP_CDReduce = "pvp/clear_pvp_battle_cd";

    /// <summary>
    /// Quest and reward endpoints under reward/; ClaimLevelReward also uses this prefix.
    /// </summary>
    public static readonly string AchievementData = "reward/get_user_reward_achievement";
    public static readonly string DailyQuestData = "reward/get_user_reward_daily";
    public static readonly string ClaimQuestReward = "reward/get_reward";

    public static readonly string GetDailyQuestActivityReward = "reward/get_user_daily_activity";
    public static readonly string ClaimDailyQuestActivityReward = "reward/claim_user_daily_activity";
    
    public static readonly string SetLeader = "pet/set_leader_pet";

    /// <summary>
    /// Exploration quest endpoints, all under explore/ with no tokens.
    /// </summary>
    public static readonly string GetExploreQuest = "explore/get_explore_settings";
    public static readonly string StartExploreQuest = "explore/start";
    public static readonly string CancelExploreQuest = "explore/cancel";
    public static readonly string ResetExploreQuests = "explore/reset_quests"; 
    public static readonly string GetUserExploreQuests = "explore/get_user_explore_quests"; 
    public static readonly string ExploreQuestBoost = "explore/speed_up";
    public static readonly string ClaimExploreQuestReward = "explore/claim";
    public static readonly string GetExploreQuestResult = "explore/result";

    public static readonly string ClaimLevelReward = "reward/claim_growth_reward";

    public static readonly string GetChapterRewardStatus = "stage/get_user_chapter_reward";
    public static readonly string ClaimChapterReward = "stage/claim_chapter_reward";

    //shop setting
    public static readonly string GetEventShopSetting = "shop/get_event_shop_settings";
    public static readonly string GetUserEventShopData = "shop/get_user_event_shop_data";
    public static readonly string PurchaseItem = "shop/purchase";
    public static readonly string PurchaseGem = "mall/purchase_gem";
    public static readonly string PurchasePackage = "mall/purchase_package";
    public static readonly string GetUserPackageRecord = "mall/get_user_package_record";

	/// <summary>
	/// Game-data settings, all fetched from system/get_*_settings paths; GetRederictData above also
	/// lives under system/.
	/// </summary>
	public static readonly string GetPetSettings = "system/get_pet_settings"; 
	public static readonly string GetSkillSettings = "system/get_skill_settings"; 
	public static readonly string GetPetGodSettings = "system/get_pet_god_settings"; 
	public static readonly string GetItemSettings = "system/get_item_settings"; 

    public static readonly string GetRewardSetting = "system/get_reward_settings";

	public static readonly string GetGachaSettings = "system/get_gachapon_settings"; 

    public static readonly string GetBattleBanner = "stage/get_stage_promotion";

    public static readonly string GetUserProgressionRecord = "progression/get_user_progression_record";
}
