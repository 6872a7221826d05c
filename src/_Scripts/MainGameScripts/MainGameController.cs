/*
 * Holds the game-wide controller: a lazily created singleton that owns player state, cached server
 * settings, stage battle lists and the page manager, plus static routines that run the
 * login-to-menu and battle-start flows over HTTP API calls. initMainGameScene fires several
 * independent requests, then starts five setting downloads whose success callbacks each set a flag
 * in _loadingSettingList; whichever callback sets the last flag calls getInitSetting, which loads
 * the player's data and, when asked, moves on through NextMenuScene. initBattleScene builds a team
 * payload, posts it to a path chosen by battle kind, fills the current BattleObject from the reply
 * and runs the GoBattle coroutine, which for guild boss battles first registers a socket. The
 * static flags _isInitingMainGameScene, apiIsFail and the error fields are shared between these
 * callbacks and callers. Mall package checks read per-package purchase bits packed into
 * packageRecord.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using GameEngine_Battle;
using LitJson;
using UnityEngine;
using GameEngine_Pet;

/// <summary>
/// Plain C# class, not a MonoBehaviour, so coroutines and scene loads are run through MainGameMono
/// or MainSceneController.
/// </summary>
public class MainGameController
{
	/// <summary>
	/// Backing field for the singleton; null means no controller exists yet, and ReloginUser sets
	/// it back to null so the next RunningGame access builds a new one.
	/// </summary>
	private static MainGameController myMainGameController = null;
	/// <summary>
	/// Reading this property can create the controller and also instantiate the PagesManager
	/// prefab, because pageManager, petInspector and godInspector are each rebuilt on any access
	/// that finds them null.
	/// </summary>
	public static MainGameController RunningGame
	{
		get {

			if (myMainGameController == null) {
				myMainGameController = new MainGameController ();
				myMainGameController.init ();
			}


			// if this is the first time
			if (myMainGameController.pageManager == null) {
				// Loads the prefab from Resources and instantiates it; the fixed name lets other
				// code find the object as "PagesManager".
				GameObject obj = (GameObject)(GameObject.Instantiate (Resources.Load ("Prefabs/Pages UI/Navigation/PagesManager")) as GameObject);
				obj.name = "PagesManager";
				// The prefab is parented under "/UI Root/Camera" when that object exists;
				// otherwise it stays at the scene root.
				var camHolder = GameObject.Find("/UI Root/Camera");
				if(camHolder != null)
				{
					obj.transform.parent = camHolder.transform;
				}

                // Scale and position are reset after parenting because assigning transform.parent
                // keeps the world transform, which would otherwise leave odd local values under
                // the camera.
                if (obj)
                {
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = Vector3.zero;
                }
				
				// If the prefab has no PagesManager component this stays null, and the whole block
				// runs again on the next RunningGame access.
				myMainGameController.pageManager = obj.GetComponent<PagesManager> ();
			}
			// The fields are declared as PromptInspector but hold a PetInspector and a
			// GodInspector instance.
			if (myMainGameController.petInspector == null) {
				myMainGameController.petInspector = new PetInspector ();
			}
			
			if (myMainGameController.godInspector == null) {
				myMainGameController.godInspector = new GodInspector ();
			}

			return myMainGameController;
		}
	}

	/// <summary>
	/// Replaces the singleton with a fresh, initialised instance; its pageManager is null, so the
	/// next RunningGame access instantiates a new PagesManager.
	/// </summary>
	public static void ResetRunningGame()
	{	
		myMainGameController = new MainGameController ();
		myMainGameController.init ();
	}

    public bool quick_test_mode = false;

    /// <summary>
    /// Created in init, so each new controller gets its own pool manager.
    /// </summary>
    public ObjectPoolManager m_PoolManager;
    /// <summary>
    /// Created on first use by the QuestManager property.
    /// </summary>
    private ManagerQuest m_MQuest;

    /// <summary>
    /// The current scene.
    /// </summary>
    public static GameSceneLevel CurrentScene = GameSceneLevel.GameLogin;
    /// <summary>
    /// if this flag is true, initMainGameScene() will return immediately.
    /// </summary>
    public static bool _isInitingMainGameScene = false;
    /// <summary>
    /// Set to true by the failure callbacks of getInitSetting and getSetting, together with
    /// apiErrorCode and apiErrorMessage; nothing in this class sets it back to false.
    /// </summary>
    public static bool apiIsFail = false;
    public static APIErrorCode apiErrorCode;
    public static string apiErrorMessage = string.Empty;
    /// <summary>
    /// Written by initMainGameScene before any request is sent and read in the getInitSetting
    /// success callback to decide whether NextMenuScene runs.
    /// </summary>
    private static bool _changeSceneAfterAPI = false;

    public PagesManager pageManager;
    public PromptInspector petInspector;
    public PromptInspector godInspector;

    public UILabel debugLabel;

	/// <summary>
	/// Created in init with the device UID as its first entry; printLog writes the whole list out
	/// in one trace.
	/// </summary>
	public List<string> debugLog;

    /// <summary>
    /// Created in init with a null argument; getInitSetting later fills it from the server profile.
    /// </summary>
    public PlayerData playerInfo;
    public GuildData playerGuildData;
    /// <summary>
    ///  0 : CAN NOT CLAIM
    ///  1 : CAN CLAIM
    /// </summary>
    public int claimChapterRewardStatus;

    /// <summary>
    /// Both values are filled by GetPlayerLastPvpData; the score is truncated from a double.
    /// </summary>
    public int pvpLastSeasonScore;
    public int pvpLastSeasonRank;

    //Store cookies after login and previous for future use
    public string LoginedCookiesStr;
    //Backs up the navigate target when come back to MainScene
    public RestorePageAction RestorePageAction;
	public SimpleJSON.JSONNode SkillSetting;

	/// <summary>
	/// Replaced in the getInitSetting success callback with the result of
	/// GameSystemBlocker.checkSystemIsBlock for the current player.
	/// </summary>
	public Dictionary<GameSystemBlocker.BlockedSystemType, BlockSysGuide> dict_blockSysGuide;
	public Dictionary<GameSystemBlocker.BlockedSystemType, BlockSysGuide> dict_oriBlockSysGuide;

	/// <summary>
	/// Stays null until GetBattleBannerSetting receives a reply containing "special_event_promote".
	/// </summary>
	public List<BattleBannerSetting> battleBannerSettingList;

	/// <summary>
	/// Used by initBattleScene as the team for explore battles instead of a saved team from
	/// playerInfo.battleTeams.
	/// </summary>
	public PlayerBattleTeam exploreTeam;
	public DailyQuestActivityData dailyQuestActivityData;

    public bool gameplayBackToMenu;

	public static SimpleJSON.JSONNode postBattleStory;

    public bool m_HasNewMail = true;

    /// <summary>
    /// Replaced wholesale by GetUserEventShopDataCallback.
    /// </summary>
    public UserEventShopData userEventShopData = new UserEventShopData();




    /// <summary>
    /// One entry per setting download tracked in _loadingSettingList; Setting_MAX is the count used
    /// as the loop bound, not a setting of its own.
    /// </summary>
    private enum ESetting
    {
        Setting_Pet = 0,
        Setting_PetGod = 1,
        Setting_Item = 2,
        Setting_Gacha = 3,
        Setting_Skills = 4,
        Setting_MAX = 5,
    }
    /// <summary>
    /// Static, so it outlives ResetRunningGame; loadAllSettings sets all five entries to false
    /// before any download starts.
    /// </summary>
    private static Dictionary<ESetting, bool> _loadingSettingList = new Dictionary<ESetting, bool>();

    //Record the chapters the player have
    //Key  : Chapter ID
    //Value: ChapterJson of this chapter
    public Dictionary<string, SimpleJSON.JSONNode> ChaptersData = new Dictionary<string, SimpleJSON.JSONNode>();
    /// <summary>
    /// init appends six values to this list, so a newly created controller holds exactly six
    /// entries.
    /// </summary>
    public List<int> DroppingProbs = new List<int>();
    
    /// <summary>
    /// InitChapterData replaces this with an empty dictionary.
    /// </summary>
    public Dictionary<string, ChapterData> dict_Chapters = new Dictionary<string, ChapterData>();
    /// <summary>
    /// Cache of battle lists per stage ID, filled and trimmed by GetStageBattleList so it holds at
    /// most six stages.
    /// </summary>
    public Dictionary<string, List<BattleObject>> dict_StageBattleList = new Dictionary<string, List<BattleObject>>();

    public Dictionary<string, int> userGuildRaidMissionDict = new Dictionary<string, int>();

    /// <summary>
    /// Replaced with a new dictionary each time GetPlayerExploreData succeeds.
    /// </summary>
    public Dictionary<string, ExploreQuestData> dict_PlayerExploreQuest = new Dictionary<string, ExploreQuestData>();

    /// <summary>
    /// Each int packs 32 purchase flags: package id n is bit (n-1)%32 of entry (n-1)/32; for id 35
    /// that is entry 1, bit 2.
    /// </summary>
    public List<int> packageRecord = new List<int>();

    /// <summary>
    /// Runs once per new instance, from RunningGame or ResetRunningGame; playerInfo must be created
    /// first because the debug log entry reads its DeviceUID.
    /// </summary>
    protected void init()
	{
		playerInfo = new PlayerData (null);

		debugLog = new List<string>();
		debugLog.Add("Device UID: " + playerInfo.DeviceUID);

		// init the DroppingProbs arrary
		DroppingProbs.Add(24);
		DroppingProbs.Add(24);
		DroppingProbs.Add(24);
		DroppingProbs.Add(24);
		DroppingProbs.Add(0);
		DroppingProbs.Add(2);

        Localization.language = Config.CURRENT_LANGUAGE.ToString();
        m_PoolManager = new ObjectPoolManager();
    }

    /// <summary>
    /// clear the RestorePageAction obj
    /// </summary>
    public void RestorePageActionEnd()
    {
        // Goes through RunningGame and writes the fields directly, so RestorePageAction must
        // already be set when this is called.
        RunningGame.RestorePageAction.PageId = RestorePageId.None;
        RunningGame.RestorePageAction.Info = null;

        // Closes both the full loading indicator and the scene loading screen, which
        // initMainGameScene and initBattleScene open.
        Utility.hideFullLoadingIndicator();
        SceneLoading.Close();
    }


	
	#region helper functions

	/// <summary>
	/// Joins every debug entry with a newline into one string and traces it in a single call.
	/// </summary>
	public void printLog()
	{

			string buffer = string.Empty;

			foreach( string log in debugLog)
			{
				buffer += log + "\n";
			}

		Utility.Trace(buffer);
	}

	/// <summary>
	/// Check that if the User has valid token and ID.
	/// </summary>
	public bool isUserLogined()
	{
		// A null and an empty string are treated alike; the player counts as logged in only when
		// both the token and the user ID are non-empty.
		if ( playerInfo.UserToken == null || playerInfo.UserToken == string.Empty || 
		    playerInfo.UserID == null || playerInfo.UserID == string.Empty)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Switchs to level async.
	/// </summary>
	/// <param name="level">Level.</param>
	public void SwitchToLevelAsyncly(GameSceneLevel level)
	{
		// CurrentScene is updated before the load begins, so code reading it during the async load
		// already sees the target scene.
		CurrentScene = level;
		
		// A new GameObject with a MainGameMono is created on each call to host the load, since
		// this class cannot run coroutines itself.
		GameObject obj = new GameObject("SwitchToLevelAsyncly");
		MainGameMono mono = obj.AddComponent<MainGameMono>();
		mono.SwitchToLevelAsyncly(level);
	}

	/// <summary>
	/// Gets the main scene. Not use UnityEngine.Object.FindObjectOfType
	/// because the GameSceneManager.DestroyCurrentScene use the unityengine.object.destory
	/// will not remove the object instantly,the FindObjectOfType 
	/// may got the wrong MainScene
	/// </summary>
	public MainSceneController GetMainScene()
	{
		return MainSceneController.Instance;
	}

    /// <summary>
    /// Creates the ManagerQuest on first read and returns the same instance afterwards.
    /// </summary>
    public ManagerQuest QuestManager
    {
        get
        {
            if (m_MQuest == null)
            {
                m_MQuest = new ManagerQuest();
            }
            return m_MQuest;
        }
    }
	
	/// <summary>
	/// Drops the singleton, destroys the socket and reloads scene index 0; AUTO_LOGIN is assigned
	/// after the load request.
	/// </summary>
	public static void ReloginUser(bool auto = false)
	{

		// destroy the running game
		myMainGameController = null;
		
		// kill the socket
		GlobalSocket.Instance.SelfDestroy();
		
		// reload the game
		Application.LoadLevel(0);
		
		LoginManager.AUTO_LOGIN = auto;
	}
	#endregion

	#region Init Scenes

    /// <summary>
    /// Reentry guard: while a previous run is in progress this returns at once; the flag is cleared
    /// by getInitSetting's callbacks or by a failed setting download.
    /// </summary>
    public static void initMainGameScene(bool changeSceneAfterApi = true)
    {
        // if isInitingMainGameScene is true, the return immediatly
        if (_isInitingMainGameScene)
        {
            return;
        }
        _isInitingMainGameScene = true;

		// Completed battle IDs are reset to an empty list before the player's data is loaded
		// again.
		RunningGame.playerInfo.completeBattleID = new List<string>();
        // These requests are sent without waiting on each other, so their replies can arrive in
        // any order and are not tied to the setting chain below.
        UpdatePlayerChapterRewardStatus();
        GetEventShopSettings();
        GetUserEventShopData();
        GetUserPackageRecord();
        GetBattleBannerSetting();
        GetGuilldRaidSkillSetting();
        GetPlayerLastPvpData();
        // Stored before the downloads start because the getInitSetting success callback reads it
        // to choose whether to change scene.
        MainGameController._changeSceneAfterAPI = changeSceneAfterApi;
        SceneLoading.Show();

        // Frees cached pet, god and icon assets before the scene changes.
        AssetsManager.UnloadPets();
        AssetsManager.UnloadGods();
        AssetsManager.UnloadTeamIcon();
        AssetsManager.UnloadBigIcon();
        AssetsManager.UnloadSmallIcon();

        // Starts the setting chain that ends in getInitSetting; initQuestSettings runs separately
        // and does not take part in that chain.
        loadAllSettings();
        initQuestSettings();

        //// Set VSync and Framerate
        QualitySettings.vSyncCount = 0;
        // Menus run at 30 frames per second; initBattleScene may raise this to 60 for battles.
        Application.targetFrameRate = 30;
		
		{
	        /////// Redirect AP Mail
	        RedirectSetting redirectSetting = RedirectSetting.SharedSetting;

            /////// AP Purchasing
            AP_Purchase_Setting.getSettingFromServer();
		}
    }

	/// <summary>
	/// Load all settings.
	/// </summary>
	private static void loadAllSettings()
	{
		// Enum values are stepped as ints from Setting_Pet (0) up to but not including Setting_MAX
		// (5), so five entries are written.
		for(ESetting iterator = ESetting.Setting_Pet; iterator < ESetting.Setting_MAX; ++iterator)
		{
			// Resetting first matters: if flags from an earlier run stayed true, the first
			// callback to arrive would find every entry true and call getInitSetting too early.
			_loadingSettingList[iterator] = false;
		}

		/// pet setting is necessary
		getPetSettings();
		
		// The five requests go out in this order, but whichever reply arrives last is the one
		// whose callback calls getInitSetting.
		getPetGodSettings();

		getItemSettings();

		getGachaSettings();

        getSkillSettings();
	}

	/// <summary>
	/// Gets the init setting.
	/// </summary>
	private static void getInitSetting()
	{
		// Sends the stored system config version as "sver", or "1.0" when none is stored.
		Hashtable hashTable = new Hashtable();

		if (Config.CurrentSetting[ConfigKey.kSysConfigVersion] != null)
		{
			hashTable.Add("sver", (string)Config.CurrentSetting[ConfigKey.kSysConfigVersion].Value);
		}
		else
		{
			hashTable.Add("sver", "1.0");
		}

		APIRequest apiRequest = new APIRequest(APIPath.InitGame, NetworkHandler.HTTP_METHOD_GET, hashTable);

		// On success this applies growth data, mail and attachments, then the profile, then clears
		// the init flag, computes blocked systems, asks for the friend list and, if requested,
		// moves to the next scene.
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
			(SimpleJSON.JSONNode responseJSONNode) => {

			PlayerData playerData = RunningGame.playerInfo;
			// Clears any helper chosen earlier so it is not carried into the next battle.
			playerData.selectedTeamateData = null;

					// Only the first element of "growth_data" is read; uint.Parse throws if a
					// reward value is not an unsigned integer.
					if ( responseJSONNode["growth_data"] != null ) {
					
					if (responseJSONNode["growth_data"][0]["reward_data_1"] != null) {
							playerData.allLevelMissionStatus1 = uint.Parse(responseJSONNode["growth_data"][0]["reward_data_1"]);
						}
					if (responseJSONNode["growth_data"][0]["reward_data_2"] != null) {
							playerData.allLevelMissionStatus2 = uint.Parse(responseJSONNode["growth_data"][0]["reward_data_2"]);
						}
					}

					
					// The mail dictionary is cleared and rebuilt only when the reply has
					// "mail_list"; Dictionary.Add throws if two mails share a MailID.
					if (responseJSONNode["mail_list"] != null)
					{
						playerData.MailList.Clear ();
						
						foreach ( SimpleJSON.JSONNode json_maildata in responseJSONNode["mail_list"].AsArray )
						{
							MailData mailData = new MailData(json_maildata);
							playerData.MailList.Add(mailData.MailID, mailData);
						}
					}
					
					// Attachments are grouped per mail_id; two rewards with mail_id 7 end up as
					// one key 7 holding a list of two.
					if (responseJSONNode["mail_attachment_list"] != null)
					{
						playerData.MailAttachments.Clear ();
						
						foreach ( SimpleJSON.JSONNode json_reward in responseJSONNode["mail_attachment_list"].AsArray )
						{
							RewardData attachment = new RewardData(json_reward);
							int mail_id = json_reward["mail_id"].AsInt;
							
							// append the reward to the list
							if(!playerData.MailAttachments.ContainsKey(mail_id))
								playerData.MailAttachments.Add(mail_id,new List<RewardData>());
							
							playerData.MailAttachments[mail_id].Add(attachment);
						}
					}

            // The profile is set before checkSystemIsBlock, which is given the same playerData.
            playerData.SetUserProfile(responseJSONNode["me"]);

            // Cleared before NextMenuScene so a later initMainGameScene call is not blocked.
            MainGameController._isInitingMainGameScene = false;

			RunningGame.dict_blockSysGuide = GameSystemBlocker.checkSystemIsBlock(playerData);

			APIBattleFriends.Share.RequestList();

			// When false, the caller stays in its current scene and only the data is refreshed.
			if (MainGameController._changeSceneAfterAPI)
			{
				NextMenuScene();
			}
        }, (UnityEngine.WWW www, APIError apiError) => {

            // Clearing the guard lets initMainGameScene be called again; the error code and
            // message are kept for callers to show.
            MainGameController._isInitingMainGameScene = false;
            apiIsFail = true;
            apiErrorCode = apiError.code;
            apiErrorMessage = apiError.message;
        });
    }


	/// <summary>
	/// Gets the setting.
	/// </summary>
	/// <param name="configKey">Config key.</param>
	/// <param name="versionKey">Version key.</param>
	/// <param name="apiPath">API path.</param>
	private static void getSetting(string configKey, string versionKey, string apiPath, Action callback = null)
	{
		// Shared request routine for the five settings; versionKey names the query field and
		// configKey picks the stored version to send.
		Hashtable hashTable = new Hashtable();
		// Sends the stored version for configKey, or "1.0" when Config has no value for it.
		hashTable.Add(versionKey, Config.CurrentSetting[configKey] != null ? (string)Config.CurrentSetting[configKey].Value : "1.0");

		APIRequest apiRequest = new APIRequest(apiPath, NetworkHandler.HTTP_METHOD_GET, hashTable);
		
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
			(SimpleJSON.JSONNode responseJSONNode) => {
				// Nothing from the reply is passed to the callback; it only signals that this
				// download finished.
				if (callback != null) { callback (); }
			}, (UnityEngine.WWW www, APIError apiError) => {
				
				// On failure the callback is not invoked, so this setting's flag stays false and
				// getInitSetting is not reached in this run.
				MainGameController._isInitingMainGameScene = false;
				apiIsFail = true;
				
				apiErrorCode = apiError.code;
				apiErrorMessage = apiError.message;
			});
	}
	
	/// <summary>
	/// Gets the pet setting.
	/// </summary>
	private static void getPetSettings()
	{
		getSetting(ConfigKey.kPetSettingVersion, "pet_ver", APIPath.GetPetSettings, petSettingsLoaded);
	}
	
	/// <summary>
	/// Each *Loaded callback marks its own setting and calls getInitSetting only when every setting
	/// is marked.
	/// </summary>
	private static void petSettingsLoaded()
	{
		// Sets the pet flag; getInitSetting runs here only if this was the last of the five
		// downloads to finish.
		_loadingSettingList[ESetting.Setting_Pet] = true;
		if(allSettingsReady){
			getInitSetting();
		}
    }

	private static void getPetGodSettings()
	{
		getSetting(ConfigKey.kPetGodSettingVersion, "pet_god_ver", APIPath.GetPetGodSettings, petGodSettingsLoaded);
	}
	
	private static void petGodSettingsLoaded()
	{
		_loadingSettingList[ESetting.Setting_PetGod] = true;
		if(allSettingsReady){
			getInitSetting();
		}
	}

	/// <summary>
	/// Gets the item setting.
	/// </summary>
	private static void getItemSettings()
	{
		getSetting(ConfigKey.kItemSettingVersion, "items_ver", APIPath.GetItemSettings, itemSettingsLoaded);
	}

	private static void itemSettingsLoaded()
	{
		_loadingSettingList[ESetting.Setting_Item] = true;
		if(allSettingsReady){
			getInitSetting();
		}
	}

	/// <summary>
	/// Gets the gacha setting.
	/// </summary>
	private static void getGachaSettings()
	{
		getSetting(ConfigKey.kGachaSettingVersion, "gachapon_ver", APIPath.GetGachaSettings, gachaSettingsLoaded);
	}
	
	private static void gachaSettingsLoaded()
	{
		_loadingSettingList[ESetting.Setting_Gacha] = true;
		if(allSettingsReady){
			getInitSetting();
		}
	}

	/// <summary>
	/// get skill settings
	/// </summary>
	private static void getSkillSettings()
	{
		getSetting(ConfigKey.kSkillSettingVersion, "skill_ver", APIPath.GetSkillSettings, petSkillSettingsLoaded);
	}
	
	private static void petSkillSettingsLoaded()
	{
		_loadingSettingList[ESetting.Setting_Skills] = true;
		if(allSettingsReady){
			getInitSetting();
		}
	}

	/// <summary>
	/// True only when every entry in _loadingSettingList is true; on an empty dictionary it is also
	/// true, which is why loadAllSettings fills all five entries first.
	/// </summary>
	private static bool allSettingsReady
	{
		get {
			foreach(KeyValuePair<ESetting, bool> pair in _loadingSettingList)
			{
				if (pair.Value == false) {
					return false;
				}
			}
			
			return true;
		}
	}

    /// <summary>
    /// Inits the quest settings.
    /// </summary>
    public static void initQuestSettings()
    {
        // Sends the stored reward setting version as "reward_ver", or "1.0" when none is stored.
        Hashtable hashTable = new Hashtable();

        if (Config.CurrentSetting[ConfigKey.kRewardSettingVersion] != null)
        {
            hashTable.Add("reward_ver", (string)Config.CurrentSetting[ConfigKey.kRewardSettingVersion].Value);
        }
        else
        {
            hashTable.Add("reward_ver", "1.0");
        }

		// The indicator is hidden by loadQuestSettingCallback on success and by the failure action
		// otherwise.
		Utility.showLoadingIndicator(false, 0.5f);

        APIRequest.APICall(APIPath.GetRewardSetting,NetworkHandler.HTTP_METHOD_GET,hashTable
	               ,(responseNode)=>loadQuestSettingCallback(responseNode),
	               	()=>{
						Utility.hideHalfLoadingIndicator();
	               	});
    }

	private static void loadQuestSettingCallback(SimpleJSON.JSONNode responseNode)
	{
		Utility.hideHalfLoadingIndicator();

        bool hasNewVersion = true;
        // A reply that carries "reward_setting" is stored in Config and saved; without it, the
        // copy already in Config is parsed below.
        if (responseNode["reward_setting"] != null) //empty doesn't need to update
        {
            Config.CurrentSetting[ConfigKey.kRewardSetting] = responseNode["reward_setting"];
            Config.saveCurrentSetting();
        }

        // The tables below are rebuilt only when the reply carries "reward_ver".
        if (responseNode["reward_ver"] != null)
        {
            // hasNewVersion is true at this point, so every table is rebuilt whenever "reward_ver"
            // is present.
            if (hasNewVersion || ServerSettingManager.SharedManager.dict_AllQuestSettings == null)
            {
                ServerSettingManager.SharedManager.dict_AllQuestSettings = new Dictionary<int, QuestSetting>();

                ServerSettingManager.SharedManager.dict_QuestGroupSettings = new Dictionary<int, List<int>>();


                // Reads the nested "reward_setting" node inside the stored reward setting.
                SimpleJSON.JSONNode questSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["reward_setting"];

                if (questSettings != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in questSettings.JSONDict)
                    {
                        QuestSetting questSetting = new QuestSetting(pair.Value);

                        // Dictionary.Add throws on a duplicate quest ID; the group table lists
                        // quest IDs per GroupID in the order they are read.
                        ServerSettingManager.SharedManager.dict_AllQuestSettings.Add(questSetting.ID, questSetting);

                        if (!ServerSettingManager.SharedManager.dict_QuestGroupSettings.ContainsKey(questSetting.GroupID))
                        {
                            ServerSettingManager.SharedManager.dict_QuestGroupSettings[questSetting.GroupID] = new List<int>();
                        }
                        ServerSettingManager.SharedManager.dict_QuestGroupSettings[questSetting.GroupID].Add(questSetting.ID);
                    }
                }

                SimpleJSON.JSONNode levelMissionSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["growth_setting"];
                ServerSettingManager.SharedManager.dict_AllLevelMissionData = new Dictionary<int, LevelMissionData>();
                if (levelMissionSettings != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in levelMissionSettings.JSONDict)
                    {
                        LevelMissionData levelMissionSetting = new LevelMissionData(pair.Value);
                        ServerSettingManager.SharedManager.dict_AllLevelMissionData.Add(levelMissionSetting.ID, levelMissionSetting);
                    }
                }

                SimpleJSON.JSONNode levelRewardSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["growth_reward_setting"];
                ServerSettingManager.SharedManager.dict_AllLevelRewardSettings = new Dictionary<int, LevelRewardSetting>();
                if (levelRewardSettings != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in levelRewardSettings.JSONDict)
                    {
                        LevelRewardSetting levelRewardSetting = new LevelRewardSetting(pair.Value);
                        // The JSON key becomes the dictionary key through int.Parse, which throws
                        // if the key is not numeric.
                        ServerSettingManager.SharedManager.dict_AllLevelRewardSettings.Add(int.Parse(pair.Key), levelRewardSetting);
                    }
                }

                SimpleJSON.JSONNode guildBossRewardPersonalSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["guild_boss_reward_personal_settings"];
                ServerSettingManager.SharedManager.dict_AllPersonalGuildBossRewardSetting = new Dictionary<string, GuildBossRaidRewardSetting>();
                if (guildBossRewardPersonalSettings != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in guildBossRewardPersonalSettings.JSONDict)
                    {
                        ServerSettingManager.SharedManager.dict_AllPersonalGuildBossRewardSetting.Add(pair.Key,new GuildBossRaidRewardSetting(pair.Value));
                    }
                }

                SimpleJSON.JSONNode guildBossMissionSetting = Config.CurrentSetting[ConfigKey.kRewardSetting]["guild_boss_mission_settings"];
                ServerSettingManager.SharedManager.dict_AllGuildMissionSetting = new Dictionary<string, GuildMissionSetting>();
                if (guildBossMissionSetting != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in guildBossMissionSetting.JSONDict)
                    {
                        ServerSettingManager.SharedManager.dict_AllGuildMissionSetting.Add(pair.Key, new GuildMissionSetting(pair.Value));
                    }
                }

                SimpleJSON.JSONNode guildBossRewardsSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["guild_boss_reward_settings"];
                ServerSettingManager.SharedManager.dict_AllGuildRaidFloorRewards = new Dictionary<int, List<RewardData>>();
                if (guildBossRewardsSettings != null)
                {
                    // Outer array is rounds, inner array is rewards; rewards are grouped by
                    // wave_id, so two rewards with wave_id 3 form one list under key 3.
                    foreach (SimpleJSON.JSONNode json_round in guildBossRewardsSettings.AsArray)
                    {
                        foreach (SimpleJSON.JSONNode json_rewards in json_round.AsArray)
                        {
                            if (json_rewards != null)
                            {
                                int floor = json_rewards["wave_id"].AsInt;
                                RewardData reward = new RewardData((RewardType)json_rewards["asset_type"].AsInt, (string)json_rewards["asset_id"], (int)json_rewards["value"].AsInt);
                                if (ServerSettingManager.SharedManager.dict_AllGuildRaidFloorRewards.ContainsKey(floor))
                                {
                                    ServerSettingManager.SharedManager.dict_AllGuildRaidFloorRewards[floor].Add(reward);
                                }
                                else
                                {
                                    ServerSettingManager.SharedManager.dict_AllGuildRaidFloorRewards.Add(floor, new List<RewardData> { reward });
                                }
                            }
                        }
                    }
                }

                SimpleJSON.JSONNode exploreQuestSetting = Config.CurrentSetting[ConfigKey.kRewardSetting]["explore_settings"];
                ServerSettingManager.SharedManager.dict_AllExploreQuestSetting = new Dictionary<string, ExploreQuestSetting>();
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in exploreQuestSetting.JSONDict)
                {
                    // Each explore setting is stored under its JSON key; a duplicate key makes Add
                    // throw.
                    ServerSettingManager.SharedManager.dict_AllExploreQuestSetting.Add(pair.Key, new ExploreQuestSetting(pair.Value));
                }

                SimpleJSON.JSONNode dailyQuestActivitySettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["daily_activity_settings"];
                ServerSettingManager.SharedManager.dailyQuestActivitySettingList = new List<DailyQuestActivitySetting>();
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in dailyQuestActivitySettings.JSONDict)
                {
                    // Daily activity settings are kept in a list in the order they are read.
                    ServerSettingManager.SharedManager.dailyQuestActivitySettingList.Add(new DailyQuestActivitySetting(pair.Value));
                }

                SimpleJSON.JSONNode crownRewardSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["chapter_crown_reward_settings"];
                ServerSettingManager.SharedManager.dict_AllChapterRewardSetting = new Dictionary<string, Dictionary<int, ChapterRewardDataSetting>>();
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in crownRewardSettings.JSONDict)
                {
                    // Rewards are grouped by chapter_id and then keyed by crown_reward; a second
                    // reward with the same chapter and crown value makes Add throw.
                    var chapterID = pair.Value["chapter_id"].Value;
                    if (!ServerSettingManager.SharedManager.dict_AllChapterRewardSetting.ContainsKey(chapterID))
                    {
                        ServerSettingManager.SharedManager.dict_AllChapterRewardSetting.Add(chapterID, new Dictionary<int, ChapterRewardDataSetting>());
                    }
                    ServerSettingManager.SharedManager.dict_AllChapterRewardSetting[chapterID].Add(pair.Value["crown_reward"].AsInt, new ChapterRewardDataSetting(pair.Key, pair.Value));
                }

                SimpleJSON.JSONNode pvpRewardPersonalRewardSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["pvp_daily_reward_settings"];
                ServerSettingManager.SharedManager.dict_PVPRewardPersonalRewardSetting = new Dictionary<string, PvPPersonalRewardSetting>();
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in pvpRewardPersonalRewardSettings.JSONDict)
                {
                    // PvP personal reward settings are keyed by their JSON key.
                    ServerSettingManager.SharedManager.dict_PVPRewardPersonalRewardSetting.Add(pair.Key, new PvPPersonalRewardSetting(pair.Value));
                }
            }
        }
    }

    /// <summary>
    /// Inits the quest data.
    /// </summary>
    ///  Do not Use this anymore.
    public static void InitChapterData(Action callBack)
    {
        // Replaces the chapter cache with an empty dictionary before SetChapterData is called with
        // index 0.
        RunningGame.dict_Chapters = new Dictionary<string, ChapterData>();
		SetChapterData(0, callBack);
    }

    private static void SetChapterData(int index, Action callBack)
    {
    }

	public static void GetBattleBannerSetting()
	{
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequest apiRequest = new APIRequest(APIPath.GetBattleBanner, NetworkHandler.HTTP_METHOD_GET);
		
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
		                                                 (SimpleJSON.JSONNode responseJSONNode) => {
			// The banner list is replaced only when the reply has "special_event_promote";
			// otherwise the previous list stays.
			SimpleJSON.JSONNode specialEventPromote = responseJSONNode["special_event_promote"];
			if (specialEventPromote != null)
			{
				RunningGame.battleBannerSettingList = new List<BattleBannerSetting>();
				foreach (SimpleJSON.JSONNode node in specialEventPromote.AsArray) {
					RunningGame.battleBannerSettingList.Add(new BattleBannerSetting(node));
				}
			}
		}, (UnityEngine.WWW www, APIError apiError) => {
		});
	}

	/// <summary>
	/// get the guild data of the player.
	/// save to RunningGame.playerGuildData
	/// </summary>
	public static void GetGuildData()
	{
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequest apiRequest = new APIRequest(APIPath.GetGuildDetail, NetworkHandler.HTTP_METHOD_GET);
		
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
			(SimpleJSON.JSONNode responseJSONNode) => {
				// The indicator shown above is hidden on both success and failure.
				Utility.hideHalfLoadingIndicator();

				if (responseJSONNode["guild"] != null)
				{
                    // Left unchanged when the reply has no "guild" node.
                    RunningGame.playerGuildData = GuildDataManager.Manager.ImportGuildData(responseJSONNode["guild"]);
				}
			}, (UnityEngine.WWW www, APIError apiError) => {
				Utility.hideHalfLoadingIndicator();
			});
	}

    public static void UpdatePlayerChapterRewardStatus()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest apiRequest = new APIRequest(APIPath.GetChapterRewardStatus, NetworkHandler.HTTP_METHOD_GET);

        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
            (SimpleJSON.JSONNode responseJSONNode) =>
            {
                // 0 means a chapter reward cannot be claimed, 1 means it can, as documented on the
                // field.
                RunningGame.claimChapterRewardStatus = responseJSONNode["user_chapter_reward"]["claimed_rewards"].AsInt;
            }, (UnityEngine.WWW www, APIError apiError) =>
            { });
    }

    public static void GetPlayerLastPvpData()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest apiRequest = new APIRequest(APIPath.PVP_LastSeasonRecoard, NetworkHandler.HTTP_METHOD_GET);

        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
            (SimpleJSON.JSONNode responseJSONNode) =>
            {
                // The cast truncates toward zero, so an elo_score of 1523.8 is stored as 1523.
                RunningGame.pvpLastSeasonScore = (int)responseJSONNode["elo_score"].AsDouble;
                RunningGame.pvpLastSeasonRank = responseJSONNode["ranking"].AsInt;
            }, (UnityEngine.WWW www, APIError apiError) =>
            { });
    }

    public static void GetPlayerExploreData(Action callBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest apiRequest = new APIRequest(APIPath.GetUserExploreQuests, NetworkHandler.HTTP_METHOD_GET);

        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
            (SimpleJSON.JSONNode responseJSONNode) =>
            {
                // A new dictionary is built on each success, so quests missing from the reply are
                // dropped.
                RunningGame.dict_PlayerExploreQuest = new Dictionary<string, ExploreQuestData>();
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in responseJSONNode["user_explore_quest_list"].JSONDict)
                {
                    RunningGame.dict_PlayerExploreQuest.Add(pair.Key, new ExploreQuestData(pair.Value));
                }

                if (callBack != null)
                {
                    // The callback runs before the indicator is hidden, and is not called on
                    // failure.
                    callBack();
                }

                Utility.hideHalfLoadingIndicator();
            }, (UnityEngine.WWW www, APIError apiError) =>
            {
                Utility.hideHalfLoadingIndicator();
            });
    }

    /// <summary>
    /// get the battle need to update.
    /// get stageAPI data
    /// </summary>
    /// <param name="callBack"></param>
    public void GetStageBattleList(StageObject stage, Action<List<BattleObject>> callBack)
    {
        // Returns the battle list for a stage through callBack, fetching from the server when the
        // cache is missing, too short or holds a battle still waiting to unlock.
        string stageId = stage.StageId;

        bool hasNewBattle = false;

        // A cached list needs a refresh if any battle in it still reports NeedUnlock.
        if (dict_StageBattleList.ContainsKey(stageId))
        {
            foreach (BattleObject battle in dict_StageBattleList[stageId])
            {
                if (battle.Meta.NeedUnlock)
                {
                    hasNewBattle = true;
                    break;
                }
            }
        }
        
        // Example: a stage listing 4 battle IDs with only 3 cached battles triggers a fetch, as
        // does a stage with no cached entry at all.
        if (!dict_StageBattleList.ContainsKey(stageId) || 
            stage.battleId.Count > dict_StageBattleList[stageId].Count ||
            hasNewBattle)
        {
            Utility.showLoadingIndicator(false, 0.5f);

            // The stage ID is put into the request path in place of "%STAGE_ID%".
            string requestPath = APIPath.Stage.Replace("%STAGE_ID%", stageId);

            APIRequest apiRequest = new APIRequest(requestPath,NetworkHandler.HTTP_METHOD_GET);

            APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
                (SimpleJSON.JSONNode responseJSONNode) =>
                {
                    Utility.hideHalfLoadingIndicator();

                    // With a null reply the callback is not called, and the caller's continuation
                    // does not run.
                    if (responseJSONNode != null)
                    {
                        Utility.Trace(responseJSONNode.ToString());
                        List<BattleObject> battleList = new List<BattleObject>(0);

                        foreach (SimpleJSON.JSONNode json_battle in responseJSONNode["battles"].AsArray)
                        {
                            battleList.Add(new BattleObject(json_battle));
                        }
                        
                        if (dict_StageBattleList.ContainsKey(stageId))
                        {
                            // An existing entry is overwritten in place, so the cache size does
                            // not change.
                            dict_StageBattleList[stageId] = battleList;
                        }
                        else
                        {
                            // With six entries already cached, one key is removed before adding,
                            // so the count returns to six; the removed key is whichever Keys
                            // yields first.
                            if (dict_StageBattleList.Count > 5)
                            {
                                List<string> keyList = dict_StageBattleList.Keys.ToList();
                                dict_StageBattleList.Remove(keyList[0]);
                            }
                            dict_StageBattleList.Add(stageId, battleList);

                            
                        }

                        // The callback receives the list just stored, the same object now held in
                        // the cache.
                        callBack(dict_StageBattleList[stageId]);
                    }

                }, (UnityEngine.WWW www, APIError apiError) =>
                {
                    Utility.hideHalfLoadingIndicator();
                    // On a request failure the caller receives null.
                    callBack(null);
                });
        }
        else if (dict_StageBattleList.ContainsKey(stageId))
        {
            // Cached, complete and unlocked: the cached list is returned without a request.
            callBack(dict_StageBattleList[stageId]);
        }
        else
        {
            callBack(null);
        }
    }

    public static void GetGuilldRaidSkillSetting()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        // The table is emptied before the request, so it stays empty until a reply arrives and
        // remains empty if the request fails.
        ServerSettingManager.SharedManager.dict_AllGuildRaidSkillSetting = new Dictionary<string, GuildRaidSkillSetting>();

        APIRequest apiRequest = new APIRequest(APIPath.GetGuildRaidSkillSetting, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
            (SimpleJSON.JSONNode responseJSONNode) =>
            {
                // Each buff setting is keyed by its JSON key; a duplicate key makes Add throw.
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in responseJSONNode["guild_boss_buff_settings"].JSONDict)
                {
                    ServerSettingManager.SharedManager.dict_AllGuildRaidSkillSetting.Add(pair.Key, new GuildRaidSkillSetting(pair.Value));
                }
            }, (UnityEngine.WWW www, APIError apiError) =>
            {

            });
    }

    public static void GetEventShopSettings()
    {
        Utility.showLoadingIndicator(false, 0.5f);

        APIRequest.APICall(APIPath.GetEventShopSetting, NetworkHandler.HTTP_METHOD_GET, null, (responseNode) => GetEventShopSettingsCallback(responseNode),
                   () => Utility.hideHalfLoadingIndicator());
    }


    private static void GetEventShopSettingsCallback(SimpleJSON.JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        // Rebuilt on each reply; every top-level node in the reply is treated as one shop item
        // setting.
        ServerSettingManager.SharedManager.dict_EventShopContentSetting = new Dictionary<string, List<EventShopItemSetting>>();
        foreach (KeyValuePair<string,SimpleJSON.JSONNode> pair in responseNode.JSONDict)
        {
            EventShopItemSetting eventItemSetting = new EventShopItemSetting(pair.Value);
            // Items are grouped into one list per eventId, in the order they are read.
            if (!ServerSettingManager.SharedManager.dict_EventShopContentSetting.ContainsKey(eventItemSetting.eventId))
            {
                ServerSettingManager.SharedManager.dict_EventShopContentSetting.Add(eventItemSetting.eventId, new List<EventShopItemSetting>());
            }

            ServerSettingManager.SharedManager.dict_EventShopContentSetting[eventItemSetting.eventId].Add(eventItemSetting);
        }
    }

    public static void GetUserEventShopData()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.GetUserEventShopData, NetworkHandler.HTTP_METHOD_GET, null, (responseNode) => GetUserEventShopDataCallback(responseNode),
           () => Utility.hideHalfLoadingIndicator());
    }

    public static void GetUserEventShopDataCallback(SimpleJSON.JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        // Replaces the user's event shop data with a new object built from the whole reply.
        RunningGame.userEventShopData = new UserEventShopData(responseNode);
    }

    public static void GetUserPackageRecord(Action callBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest apiRequest = new APIRequest(APIPath.GetUserPackageRecord, NetworkHandler.HTTP_METHOD_GET);

        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
            (SimpleJSON.JSONNode responseJSONNode) =>
            {                
                GetUserPackageRecordCallBack(responseJSONNode);                                
                if (callBack != null)
                {
                    // The callback runs only after packageRecord has been rebuilt, and is not
                    // called on failure.
                    callBack();
                }
            }, (UnityEngine.WWW www, APIError apiError) =>
            { });
    }

    public static void GetUserPackageRecordCallBack(SimpleJSON.JSONNode node)
    {
        // Rebuilt from scratch; keys purchased_package_id_0, _1 and so on are read until the first
        // missing index, so keys _0 to _2 give three entries.
        RunningGame.packageRecord = new List<int>();
                
        for (int i = 0; node["purchased_package_id_" + i] != null; i++)
        {
            RunningGame.packageRecord.Add(node["purchased_package_id_" + i].AsInt);
        }       
    }

    /// <summary>
    /// Returns every mall package the player can buy now: inside its time window, within level,
    /// with any prerequisite purchased and not yet bought.
    /// </summary>
    public static List<MallPackageSetting> GetCanBuyPackage()
    {
        List<MallPackageSetting> canBuyList = new List<MallPackageSetting>();
        foreach (MallPackageSetting setting in ServerSettingManager.SharedManager.dict_MallPackageSetting.Values.ToList())
        {
            bool canBuy = true;
            // Entry of packageRecord that holds this package's bit; ids 1 to 32 use entry 0, ids
            // 33 to 64 entry 1.
            int recordPagePos = (setting.id - 1) / 32;
            long time = Utility.CurrentUnixTime();

            // A package is excluded before its start time or after its end time; an endTime of 0
            // means it has no end.
            if (setting.startTime > time ||(setting.endTime > 0 &&  setting.endTime < time))
            {
                canBuy = false;
            }
                        
            if (setting.levelRequirement > RunningGame.playerInfo.Level)
            {
                canBuy = false;
            }

            // A nonzero unlockedBy names a prerequisite package whose bit must be set, read from
            // the same entry as this package; for id 5 unlocked by 3, bit 2 of entry 0 is checked.
            if ((setting.unlockedBy != 0) &&
                ((RunningGame.packageRecord[recordPagePos] >> setting.unlockedBy - recordPagePos * 32 - 1) & 1) != 1)
            {
                canBuy = false;
            }

            // A package whose own bit is already set counts as purchased and is excluded.
            if (((RunningGame.packageRecord[recordPagePos] >> setting.id - recordPagePos * 32 - 1) & 1) == 1)
            {
                canBuy = false;
            }

            if(canBuy)
            {
                canBuyList.Add(setting);
            }
                        
        }

        return canBuyList;
    }

    /// <summary>
    /// Applies the same checks as GetCanBuyPackage to one package id and returns the setting, or
    /// null as soon as any check fails.
    /// </summary>
    public static MallPackageSetting GetTargetPackage(int id)
    {
        MallPackageSetting setting = ServerSettingManager.SharedManager.dict_MallPackageSetting[id];
        if (setting == null)
        {
            return null;
        }
        
        int recordPagePos = (setting.id - 1) / 32;
        long time = Utility.CurrentUnixTime();

        if (setting.startTime > time || (setting.endTime > 0 && setting.endTime < time))
        {
            return null;
        }
                
        if (setting.levelRequirement > RunningGame.playerInfo.Level)
        {
            return null;
        }

        if ((setting.unlockedBy != 0) &&
            ((RunningGame.packageRecord[recordPagePos] >> setting.unlockedBy - recordPagePos * 32 - 1) & 1) != 1)
        {
            return null;
        }

        if (((RunningGame.packageRecord[recordPagePos] >> setting.id - recordPagePos * 32 - 1) & 1) == 1)
        {
            return null;
        }

        return setting;
    }
	#endregion

	#region Game Top Manu
	#endregion

	#region Quest Screens
    /// <summary>
    /// battle json, (e)
    /// battle_id
    /// pet_ids
    /// pet_relic, if the user use the god.
    /// </summary>
    public static void initBattleScene()
    {
        // Reads the battle set up earlier in BattleManager; without one, an alert is shown and
        // nothing else happens.
        BattleObject currentBattle = BattleManager.GetCurrentBattle();
        if (currentBattle == null)
        {
            PopupAlert.ShowAlertMessage("No battle was found.", 2.0f, "ff0000", 10002);
            return;
        }
		// A battle is marked PVP when its number equals Config.PVPBattleNumber.
		if (currentBattle.BattleNumber == Config.PVPBattleNumber)
		{
			currentBattle.IsPVPBattle = true;
		}


        SceneLoading.Show();

        AssetsManager.UnloadPets();
        AssetsManager.UnloadGods();
        AssetsManager.UnloadTeamIcon();
        AssetsManager.UnloadBigIcon();
        AssetsManager.UnloadSmallIcon();
        
        QualitySettings.vSyncCount = 0;
        
        // Battles run at 60 frames per second when Config.targetFPS60 is set, otherwise at 30.
        Application.targetFrameRate = Config.targetFPS60 ? 60 : 30;

        string path;
		// Path choice: a PVP replay, a live PVP start that also clears the helper, a co-op or
		// guild boss battle that joins an existing log or creates a new one, or a normal battle
		// start.
		if (currentBattle.IsPVPBattle) {
			if (currentBattle.Meta.IsReplay) {
				path = APIPath.PVP_Replay;
			} else {
				RunningGame.playerInfo.selectedTeamateData = null;
				path = APIPath.PVP_BattleStart.Replace ("%BATTLE_ID%", currentBattle.BattleId);
			}
		} else if (currentBattle.IsCoopBattle || currentBattle.IsGuildBoss) {
            // A non-empty BattleLogId means joining a battle already created; an empty one creates
            // a new battle.
            if(currentBattle.Meta.BattleLogId.Length > 0)
            {
                path = APIPath.CoopBattleJoin.Replace("%BATTLE_LOG_ID%", currentBattle.Meta.BattleLogId);
            }
            else
            {
                path = APIPath.CoopBattleCreate.Replace("%BATTLE_ID%", currentBattle.BattleId);
            }
		} else {
			path = APIPath.BattleStart.Replace ("%BATTLE_ID%", currentBattle.BattleId);
		}
		
		PlayerData pd = RunningGame.playerInfo;


		PlayerBattleTeam battleTeam;
		// PVP uses the saved PVP attack team, explore uses exploreTeam and every other battle uses
		// the saved normal team.
		if (currentBattle.IsPVPBattle) {
			battleTeam = pd.battleTeams[pd.localSetting.PVP_ATK_TeamID];
		} else if (currentBattle.IsExplore) {
			battleTeam = RunningGame.exploreTeam;
		} else {
			battleTeam = pd.battleTeams[pd.localSetting.NormalTeamID];
		}

		// Team payload: pet serial IDs, the first god if any, the PVP opponent, the helper, PVP
		// team meta and the guild battle flag.
		SimpleJSON.JSONNode myTeamInfo = SimpleJSON.JSON.Parse ("{}");
		SimpleJSON.JSONNode pets = SimpleJSON.JSON.Parse ("[]");
		foreach (PetSerializedData_v2 pet in battleTeam.PetList) {
			pets.Add ((SimpleJSON.JSONNode)pet.SerialId);
		}
		myTeamInfo.Add ("pet_serial_ids", pets);

		// Only the first god in GodList is sent.
		if (battleTeam.GodList.Count > 0) {
			myTeamInfo.Add ("pet_god_id", (SimpleJSON.JSONNode)battleTeam.GodList [0].pet_id);
		}

		if (currentBattle.IsPVPBattle) {
			myTeamInfo.Add("opponent_user_id", (SimpleJSON.JSONNode)currentBattle.OpponentUserId);
		}


        if (pd.selectedTeamateData != null)
        {
            myTeamInfo.Add("helper", (SimpleJSON.JSONNode)pd.selectedTeamateData.UserID);
        }


		if(currentBattle.IsPVPBattle && !currentBattle.Meta.IsReplay)
		{
			// Live PVP sends the team meta built by KizunaManager; replays read it back from the
			// reply instead.
			myTeamInfo.Add ("my_team_skill_complement_meta",KizunaManager.TeamToJson(battleTeam));
		}

        myTeamInfo.Add("is_guild_battle", (SimpleJSON.JSONNode)(currentBattle.IsGuildBoss ? "1" : "0"));
		// The payload text is passed through ThreadSave.SetValue and sent as "e"; replays send
		// only battle_log_id instead.
		string encryptedData = ThreadSave.SetValue (myTeamInfo.ToString ());
		Hashtable hashTable = new Hashtable ();

		if (currentBattle.Meta.IsReplay)
		{
			hashTable.Add("battle_log_id", currentBattle.Meta.BattleLogId);
		}
		else
		{
			hashTable.Add ("e", encryptedData);
		}

		// Sent as POST to the path chosen above.
		APIRequest apiRequest = new APIRequest(path, NetworkHandler.HTTP_METHOD_POST, hashTable);

        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
            (SimpleJSON.JSONNode responseObject2) =>
        {
            // StartBattle runs before the current battle is read again, and that object is the one
            // filled in below.
            BattleManager.StartBattle();
		    BattleObject battle = BattleManager.GetCurrentBattle();

			SimpleJSON.JSONNode battleObject;

			// Replay data comes plainly from "replay"; other replies carry "e", which
			// ThreadSave.GetValue turns back into JSON text to parse.
			if (battle.Meta.IsReplay)
			{
				battleObject = responseObject2["replay"];
				battle.Meta.Replay_MyTeam = new PlayerBattleTeam(battleObject["my_team"]);
				battle.Meta.Replay_PVPActionScript = battleObject["pvp_data"];
			}
			else
			{

				// save the battle server
	            string encryptedData2 = responseObject2["e"].Value;

	            string dataBlackBox = ThreadSave.GetValue(encryptedData2);
	            
	            battleObject = SimpleJSON.JSON.Parse(dataBlackBox);
			}

			// The server's battle log ID replaces the one on the battle, including the one used to
			// join.
			battle.Meta.BattleLogId = battleObject["battle_log_id"].Value;

            if(battleObject["bg"] != null)
            {
                battle.Meta.BattleBgId = battleObject["bg"].Value;
            }


            if(battleObject["battle_coop_id"] != null)
            {
                battle.Meta.BattleCoopId = battleObject["battle_coop_id"].Value;
            }

			// Opponent details go into a new PlayerData; in a replay whose user_id is not the
			// local player's, that object gets the local player's UserID.
			if(battleObject["opponent_user_detail"] != null)
			{
				PlayerData pd_ = new PlayerData(null);
				pd_.PlayerName = battleObject["opponent_user_detail"]["display_name"].Value;
				pd_.Level = battleObject["opponent_user_detail"]["lv"].AsInt;
				pd_.PvPInfo.ELOScore = battleObject["opponent_user_detail"]["elo_score"].AsDouble;

				string user_id = battleObject["user_id"].Value;
				if (battle.Meta.IsReplay && !user_id.Equals(RunningGame.playerInfo.UserID)) {
					pd_.UserID = RunningGame.playerInfo.UserID;
				}
				battle.Meta.OpponentData = pd_;
			}

            // Waves are built here but assigned to the battle only after the other fields are set.
            List<BattleWave> battleWaves = new List<BattleWave>();
            foreach (SimpleJSON.JSONNode node_wave in battleObject["waves"].AsArray)
            {
                BattleWave wave = new BattleWave(node_wave);
                battleWaves.Add(wave);
            }

			// Missions are cleared and rebuilt only when the reply has "battle_mission"; otherwise
			// existing missions stay.
			if (battleObject["battle_mission"] != null) {
				battle.Meta.Missions.Clear();
				foreach (SimpleJSON.JSONNode node in battleObject["battle_mission"].AsArray) {
					battle.Meta.Missions.Add (new BattleMission(node));
				}
			}

            // Guild additions update the shared building table, and only for keys that table
            // already has.
            if (battleObject["guild_addition"] != null)
            {
                foreach (string key in battleObject["guild_addition"].Keys)
                {
                    Dictionary<string,GuildBuildingItem> dict_guildInfo = ServerSettingManager.SharedManager.dict_GuildBuildingsInfo;
                    if (dict_guildInfo.ContainsKey(key))
                    {
                        dict_guildInfo[key].Addition.Value = battleObject["guild_addition"][key].AsFloat;
                    }
                }
            }

            if (battleObject["max_coin_reward"] != null)
            {
                battle.Meta.maxCoinReward = battleObject["max_coin_reward"].AsInt;
            }
            if (battleObject["roundLimit"] != null)
            {
                battle.Meta.roundLimit = battleObject["roundLimit"].AsInt;
            }

			// Cleared on each start so values from a previous PVP battle do not carry over.
			battle.Meta.pvpKizunaPlayer = null;
			battle.Meta.pvpKizunaEnemy = null;
			if (battle.IsPVPBattle) {
				// The player's team meta is taken from the reply only in replays.
				if(battleObject["my_team_skill_complement_meta"] != null && battle.Meta.IsReplay)
				{
					battle.Meta.pvpKizunaPlayer = battleObject["my_team_skill_complement_meta"];
				}
				if(battleObject["opponent_team_skill_complement_meta"] != null )
				{
					battle.Meta.pvpKizunaEnemy = battleObject["opponent_team_skill_complement_meta"];
				}

			}
            
			battle.Waves = battleWaves;

		    PlayerData playerInfo = RunningGame.playerInfo;

			// All four story fields are cleared first and refilled only when
			// Config.Notification_PLAY_STORY is set or the player has not completed this battle.
			battle.preStoryNode = null;
			battle.preBossStory = null;
			battle.postStoryNode = null;
			battle.postBattleStory = null;
			if (Config.Notification_PLAY_STORY || !playerInfo.IsCompleteBattle(battle.BattleId)) {
				if(battle.preStoryNode == null && battleObject["pre_story"] != null)
				{
					battle.preStoryNode = battleObject["pre_story"];
				}
				
				if(battle.preBossStory == null && battleObject["pre_boss_story"] != null )
				{
					battle.preBossStory = battleObject["pre_boss_story"];
				}
				
				if(battle.postStoryNode == null && battleObject["post_story"] != null)
				{
					battle.postStoryNode = battleObject["post_story"];
				}
				
				if( battle.postBattleStory == null && battleObject["post_settlement_story"] != null)
				{
					battle.postBattleStory = battleObject["post_settlement_story"];
				}

				// The *_id lookups run after the inline nodes, so a story found by ID replaces an
				// inline story of the same slot.
				if(battleObject["pre_story_id"] != null)
				{
					battle.preStoryNode = BattleManager.FindStory(battleObject["pre_story_id"].AsInt);
				}
				
				if(battleObject["pre_boss_story_id"] != null)
				{
					battle.preBossStory = BattleManager.FindStory(battleObject["pre_boss_story_id"].AsInt);
				}
				
				if(battleObject["post_story_id"] != null)
				{
					battle.postStoryNode = BattleManager.FindStory(battleObject["post_story_id"].AsInt);
				}
				
				if(battleObject["post_settlement_story_id"] != null)
				{
					battle.postBattleStory = BattleManager.FindStory(battleObject["post_settlement_story_id"].AsInt);
				}

			}

            // The coroutine is hosted on MainSceneController.Instance because this class cannot
            // run coroutines.
            MainSceneController.Instance.StartCoroutine(GoBattle());
        }, (UnityEngine.WWW www, APIError apiError) => {

            // On failure the error is logged and the loading screens are closed, leaving the
            // player in the current scene.
            Utility.Log(apiError.message);

            Utility.hideFullLoadingIndicator();
            SceneLoading.Close();
        });
    }

    /// <summary>
    /// Nexts the menu scene.
    /// </summary>
    public static void NextMenuScene()
    {
        // Players who finished the user guide go to the main scene; others go to the intro.
        if(RunningGame.playerInfo.IsUserGuideFinished())
		{
            RunningGame.SwitchToLevelAsyncly(GameSceneLevel.MainGameScene);
        }
        else
        {
            if (Config.CurrentUserData[ConfigKey.kTutorialStoryStage] != null)
            {
                // Restores the tutorial battle count from stored user data; int.Parse throws if
                // the stored value is not numeric.
                UserGuideManager.CurrentGuideManager.FinishedBattleCount = int.Parse((string)Config.CurrentUserData[ConfigKey.kTutorialStoryStage]);
            }

            RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Intro);
        }
    }

    /// <summary>
    /// Gos the battle.
    /// </summary>
    /// <returns>The battle.</returns>
    private static IEnumerator GoBattle()
    {
        // Switches to the battle scene for the current battle; with no current battle it does
        // nothing.
        BattleObject battle = BattleManager.GetCurrentBattle();
        if (battle != null)
        {
            if (battle.IsGuildBoss)
            {
                var pass = true;
                var socket = GlobalSocket.Instance;
                // Repeats connecting and registering until the socket reports it is registered,
                // retrying registration with the given arguments on each pass.
                while(!GlobalSocket.Instance.isRegistered)
                {
                    Utility.showLoadingIndicator(false, 0.5f);
                    yield return socket.StartCoroutine(GlobalSocket.Connect());
                    yield return socket.StartCoroutine(socket.CallWithRetry(GlobalSocket.RegisterClient, GlobalSocket.RegisterFail, 30f, 5));
                    Utility.hideHalfLoadingIndicator();
                }

                // After registration the battle is joined; if joining fails, the coroutine stops
                // without switching scenes.
                if(GlobalSocket.Instance.isRegistered)
                {
                    yield return socket.StartCoroutine(CoopBossSocket.JoinBattle());
                    pass &= CoopBossSocket.Instance.isJoined;
                }
                if(!pass)
                {
                    yield break;
                }
            }

            // PVP battles load the PVP scene; every other battle loads the link match scene.
            if (battle.IsPVPBattle)
            {
                RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_PVP);
            }
            else
            {
                RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_LinkMatch);
            }
        }
    }

	#endregion

	#region View Friend

	#endregion

	#region OtherGameInfomation

	#endregion
}
