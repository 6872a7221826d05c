/*
 * Sends HTTP requests through Unity's WWW as coroutines on one persistent MonoBehaviour. Failures
 * are retried on a schedule paced by the timeout, and each outcome goes to the success or failure
 * delegate the caller supplied. A successful response first passes through SuccessProcess before
 * onSuccess runs. SuccessProcess caches server configuration blocks in Config.CurrentSetting,
 * rebuilds the ServerSettingManager tables when a version field changes or a target is not yet
 * built, and refreshes player data. Server-reported errors stop retries and may show alerts.
 * SetServers and ChangeServer choose the API and socket endpoints written into APIPath, and
 * GetOfflineResponse builds a response from a bundled text asset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;

using SimpleJSON;


/// <summary>
/// API request sender.
/// </summary>
public class APIRequester : NetworkHandler
{
    /// <summary>
    /// Occurs when on success response.
    /// </summary>
    private OnAPISuccessResponse _onSuccess;
    /// <summary>
    /// Occurs when on failed response.
    /// </summary>
    private OnAPIFailedResponse _onFailed;

    /// <summary>
    /// The _instance.
    /// </summary>
    private static APIRequester _instance;

    private static bool _petInited = false;

    /// <summary>
    /// Whether APIRequester is actived.
    /// </summary>
    public static bool isActive{get { return _instance != null; }}

    /// <summary>
    /// True while a request is being polled. It is cleared when the request finishes or just before
    /// a retry is scheduled. One flag is shared by every in-flight request, so the first one to
    /// finish clears it even if another is still waiting.
    /// </summary>
    public bool isCalling =  false;

    /// <summary>
    /// Determines whether this instance let back landing.
    /// </summary>
    public bool letBackLanding = false;
    
    /// <summary>
    /// Gets the instance of APIRequester.
    /// </summary>
    /// <value>The shared instance of APIRequester.</value>
    public static APIRequester Instance
    {
        // Lazy lookup. On first access it reuses an APIRequester already present in the loaded
        // scenes. Only if there is none does it build a host GameObject, so repeated access yields
        // the same component.
        get
        {
            // The cached reference is only replaced when it is null. Later calls skip the scene
            // search entirely.
            if (_instance == null)
            {
                // FindObjectOfType returns an existing component if one is loaded. This avoids a
                // second requester when one was placed in a scene.
                _instance = (APIRequester)FindObjectOfType(typeof(APIRequester));

                // Creating the object marks it DontDestroyOnLoad, so coroutines started on it keep
                // running across scene changes.
                if (_instance == null)
                {
                    // if not exist, create a new one.
                    GameObject singleton   = new GameObject("_apirequester");

                    // set lifetime through SceneManager beginning.
                    DontDestroyOnLoad(singleton);

                    // add component.
                    _instance              = singleton.AddComponent<APIRequester>();
                }
            }
            // Never null here: either the found component or the newly added one is returned.
            return _instance;
        }
    }

    // ---------------------------------------------------------------------------------------- //
    // API Server Manager
    // ---------------------------------------------------------------------------------------- //
    public List<string> _apiServerList = new List<string>();
    /// <summary>
    /// Holds domains taken from server-list entries whose name starts with "Socket Server". Every
    /// other valid entry goes to _apiServerList. ChangeServer picks from both lists.
    /// </summary>
    public List<string> _coopServerList = new List<string>();

    /// <summary>
    /// Splits the server_list array into API and socket domains, then immediately picks active
    /// endpoints. If server_list is absent, nothing changes, including the current APIPath values.
    /// </summary>
    public void SetServers(JSONNode node)
    {
        if(node["server_list"] != null)
        {
            // Entries are read by index. An entry lacking either api_domain or name is skipped and
            // not counted in either list.
            var serverList = node["server_list"].AsArray;

            var apiServers = new List<string>();
            var coopServers = new List<string>();

            for (int i = 0; i < serverList.Count; i++)
            {
                if(serverList[i]["api_domain"] != null && serverList[i]["name"] != null)
                {
                    string name = serverList[i]["name"].Value;
                    string domain = serverList[i]["api_domain"].Value;
                    // The prefix test decides the role. For example, a name of "Socket Server 2"
                    // files its domain as a coop server, while any other name files it as an API
                    // server.
                    if(name.StartsWith("Socket Server"))
                    {
                        coopServers.Add(domain);
                    }
                    else
                    {
                        apiServers.Add(domain);
                    }
                }
            }

            // Replaces both stored lists before ChangeServer reads them, so the pick below always
            // comes from this response's list.
            SetServers(apiServers, coopServers);
            ChangeServer();
        }
    }
    
    /// <summary>
    /// Clears and refills the existing list objects rather than keeping the caller's lists. Later
    /// edits to the arguments therefore do not affect the stored servers.
    /// </summary>
    public void SetServers(List<string> apiServer, List<string> coopServer)
    {
        _apiServerList.Clear();
        _coopServerList.Clear();
        
        _apiServerList.AddRange(apiServer);
        _coopServerList.AddRange(coopServer);
    }
    
    /// <summary>
    /// Writes the chosen endpoints into the static APIPath fields used by other code. An empty list
    /// yields string.Empty for that endpoint instead of leaving the previous value.
    /// </summary>
    public void ChangeServer()
    {
        if(_apiServerList.Count > 0)
        {
            APIPath.API_SUBSERVER_DOMAIN = $"http://{_apiServerList.Random()}/";
        }
        else
        {
            APIPath.API_SUBSERVER_DOMAIN = string.Empty;
        }
        
        if(_coopServerList.Count > 0)
        {
            // The socket endpoint wraps the chosen domain as a websocket URL with socket.io query
            // parameters for protocol version 4 and websocket transport.
            APIPath.COOP_SERVER_DOMAIN = $"ws://{_coopServerList.Random()}/socket.io/?EIO=4&transport=websocket";
        }
        else
        {
            APIPath.COOP_SERVER_DOMAIN = string.Empty;
        }
        
        // Both chosen URLs are logged, including the empty case, which shows when a list had no
        // entries.
        Debug.Log("API Server Url: " + APIPath.API_SUBSERVER_DOMAIN);
        Debug.Log("Coop Server Url: " + APIPath.COOP_SERVER_DOMAIN);
    }

    // ---------------------------------------------------------------------------------------- //
    // Request Function
    // ---------------------------------------------------------------------------------------- //
    public void SendAPIRequestWithResponse(APIRequest apiRequest, OnAPISuccessResponse onSuccess, OnAPIFailedResponse onFailed, float timeout = 15f, int retry = 30)
    {
        // 給 GA 紀錄最後送出的 API Path
        GA.API = apiRequest._apiPath;

        // Fire-and-forget. Results arrive only through onSuccess or onFailed once the coroutine
        // completes, and one attempt is made plus up to retry further attempts.
        StartCoroutine(SendRequest(apiRequest, onSuccess, onFailed, timeout, retry));
    }

    /// <summary>
    /// Start Coroutine of API service.
    /// </summary>
    /// <param name="apiRequest">API request.</param>
    /// <param name="onSuccess">Occurs when on success response.</param>
    /// <param name="onFailed">Occurs when on failed response.</param>
    /// <param name="timeout">Seconds until Timeout.</param>
    /// <param name="retry">The maximum of retry times.</param>
    protected IEnumerator SendRequest(APIRequest apiRequest, OnAPISuccessResponse onSuccess, OnAPIFailedResponse onFailed, float timeout = 15f, int retry = 30)
    {
        // Start time of this attempt. It is used both for the timeout check while polling and for
        // the delay before a retry.
        float time                      = Time.time;
        bool fail                       = false;
        bool serverError                = false;
        string error                    = string.Empty;
        WWW www = null;

        // While letBackLanding is set, no request is built and www stays null. The coroutine then
        // falls through without calling either delegate, so requests made during a relogin alert
        // are dropped.
        if(letBackLanding == false)
        {
            // initialize() must run before _www is read, because it is what creates the WWW for
            // this attempt.
            apiRequest.initialize();
            www = apiRequest._www;
            isCalling =  true;
            while(www.isDone == false && fail == false)
            {
                yield return null;

                error = www.error;
                fail |= string.IsNullOrEmpty(error) == false;
                // Timeout check. With timeout 15, polling stops once Time.time is at least 15
                // seconds past the attempt's start.
                fail |= ((Time.time - time).CompareTo(timeout) >= 0);
            }
        }
        
        // Only completed downloads are inspected. A timed-out or errored attempt skips straight to
        // disposal and the retry logic.
        if(fail == false && www != null)
        {
            //Log API 將log儲存到電腦端
            if(Application.isEditor && apiRequest.saveLog)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("api:" + apiRequest._apiPath);
                sb.AppendLine("url:" + www.url);
                sb.AppendLine("status:" + www.responseHeaders["STATUS"]);
                sb.AppendLine(www.text);
                // In the editor, when the request asks for it, the URL, status header and body are
                // saved to a file. The file is named after the request plus a local timestamp so
                // repeated calls do not overwrite each other.
                string path = Application.persistentDataPath + "/" + apiRequest.name + DateTime.Now.ToString("yyyyMMddhhmmss") + ".log";
                File.WriteAllText(path, sb.ToString());
            }
            
            // A response is parsed only when WWW reported no error and no relogin alert appeared
            // meanwhile.
            if(www.error == null && letBackLanding == false)
            {
                JSONNode json               = JSON.Parse(www.text);

                if(json != null)
                {
                    // 顯示錯誤訊息
                    UIAlert alert               = null;

                    // The envelope carries a success flag. When it is true, server_time and
                    // timeZone, if present, update GameTime before any handler sees the payload.
                    if(json["success"].AsBool)
                    {
                        if(json["server_time"] != null)
                        {
                            GameTime.ServerUnix = json["server_time"].AsLong;
                        }

                        if(json["timeZone"] != null)
                        {
                            GameTime.Timezone = json["timeZone"].AsInt;
                        }

                        // Only the inner "response" object is processed and handed to onSuccess.
                        // The envelope fields are not passed on.
                        JSONNode responseJSONNode   = json["response"];

                        // Settings and player data are refreshed before onSuccess, so the caller's
                        // handler already sees updated ServerSettingManager tables and player
                        // info.
                        SuccessProcess(responseJSONNode);

                        onSuccess(responseJSONNode);
                    }
                    else
                    {
                        APIError apiError;

                        // The numeric error_code is cast to APIErrorCode. The message is localized
                        // from a key built as code, underscore, server message; error_code 42 with
                        // error_message "FOO" looks up "42_FOO".
                        apiError.code = (APIErrorCode) json["error_code"].AsInt;
                        apiError.message = Localization.Get(json["error_code"].Value + "_" + json["error_message"].Value);

                        // onFailed runs before any alert is shown, and also when dontShowError
                        // suppresses the alert.
                        onFailed(www, apiError);

                        // A server-side error is final. Forcing retry to 0 means the retry block
                        // below does nothing further for this request.
                        serverError = true;
                        retry = 0;

                        if(apiRequest.dontShowError == false)
                        {
                            // Login-required and maintenance errors set letBackLanding, which
                            // blocks every later SendRequest. The flag is only cleared in the
                            // alert's callback, after ReloginUser(false) is called.
                            if(apiError.code == APIErrorCode._REQUIRE_LOGIN)
                            {
                                letBackLanding = true;
                                alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11020_RESTART_APP"), string.Empty, () => {
                                    MainGameController.ReloginUser(false);
                                    letBackLanding = false;
                                }, NGUIText.Alignment.Center);
                            }
                            else if(apiError.code == APIErrorCode._UNDER_MAINTENANCE)
                            {
                                letBackLanding = true;
                                alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("1999_SERVER_MAINTENANCE"), string.Empty, () => {
                                    MainGameController.ReloginUser(false);
                                    letBackLanding = false;
                                }, NGUIText.Alignment.Center);
                            }
                            else if(apiError.code == APIErrorCode._USER_NOT_IN_GUILD)
                            {
                                // 被踢出公會
                                var me          = MainGameController.RunningGame.playerInfo;
                                // Guild membership is recorded before guild data is cleared. The
                                // removal alert therefore appears only if the player still had
                                // guild data, so a repeated error does not alert twice.
                                var hasGuild    = me.guildData != null;
                                me.guildData    = null;
                                
                                // When the guild page is on screen it is reopened through
                                // OnClick_PageGuild(true) so it reflects the cleared membership.
                                if(MainSceneController.Instance != null && MainSceneController.Instance.currentPage == MenuPageEnum.Guild)
                                {
                                    MainSceneController.Instance.OnClick_PageGuild(true);
                                }

                                if(hasGuild)
                                {
                                    alert       = Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("removedFromGuild"), string.Empty, null, NGUIText.Alignment.Center);
                                }
                            }
                            else
                            {
                                // Any other server error shows the localized message built above
                                // in a notice box.
                                alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null, NGUIText.Alignment.Center);
                            }
                        }
                    }

                    // While the loading screen is shown, the alert's render order is raised so the
                    // error box is drawn over it.
                    if(alert != null && SceneLoading.isShowLoading == true)
                    {
                        // 保證錯誤訊息 UI 能一定出現
                        Utility.ResetRenderOrder(alert.gameObject, 11000, true);
                    }
                }
                else {
                    // A body that SimpleJSON cannot parse counts as a network-style failure, so it
                    // goes through the normal retry path.
                    fail = true;
                }
            }
        }

        // The WWW of every attempt is disposed here, whether it succeeded, failed or timed out.
        // Each retry builds a fresh one through initialize().
        if(www != null)
        {
            www.Dispose();
        }
        
        // No retry and no failure callback while a relogin alert is pending.
        if (letBackLanding == true)
        {

        }
        else if(fail || serverError)
        {
            // Each retry is a new coroutine with retry reduced by one. The default of 30 therefore
            // allows 31 attempts in total.
            if(retry > 0)
            {
                // Retries are spaced one timeout apart from the start of each attempt. With
                // timeout 15 and a failure after 3 seconds, the wait is 12 seconds. A timed-out
                // attempt has no remainder and retries at once.
                float remain = timeout - (Time.time - time);
                if(remain.CompareTo(0f) > 0)
                {
                    yield return new WaitForSeconds(remain);
                }
                // isCalling is cleared before the next attempt starts, and the new coroutine sets
                // it again once it begins sending.
                isCalling = false;
                StartCoroutine(SendRequest(apiRequest, onSuccess, onFailed, timeout, retry - 1));
                yield break;
            }
            else
            {
                if(fail)
                {
                    APIError apiError;
                    apiError.code = APIErrorCode._INTERNET_CONNECTION_ERROR;
                    apiError.message = error;

                    onFailed(www, apiError);

                    if(apiRequest.dontShowError == false)
                    {
                        Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null, NGUIText.Alignment.Center);
                    }
                }
            }
        }
        // Reached on every path except a scheduled retry, which exits earlier with yield break.
        isCalling =  false;
    }

    /// <summary>
    /// Check setting version.
    /// </summary>
    /// <returns><c>true</c>, if setting version was checked, <c>false</c> otherwise.</returns>
    /// <param name="versionKey">Version key.</param>
    /// <param name="node">Node.</param>
    public static bool checkSettingVersion(string versionKey, JSONNode node)
    {
        // Returns true only when node is present and the stored value is missing or has different
        // text. In that case the node is stored as the new version, and it is kept only in memory
        // until some later Config.saveCurrentSetting call.
        bool needUpdate = false;
        if(node!=null)
        {
            // Update Config
            if(Config.CurrentSetting[versionKey]==null || Config.CurrentSetting[versionKey].Value != node.Value)
            {
                Config.CurrentSetting[versionKey] = node;
                needUpdate = true;
            }
        }
        return needUpdate;
    }

    /// <summary>
    /// Updates the init settings.
    /// 初始化資料、降星值、突破值、升星值。
    /// </summary>
    /// <param name="responseJSONNode">Resonpose JSON node.</param>
    private static void UpdateInitSettings(JSONNode responseJSONNode)
    {
        // The version check runs before init_setting is cached. Whether the tables below are
        // rebuilt therefore depends on sver alone, not on whether this response carried
        // init_setting.
        bool needUpdate = checkSettingVersion(ConfigKey.kSysConfigVersion, responseJSONNode["sver"]);

        if(responseJSONNode["init_setting"]!=null)
        {
            // The body is cached even when its version is unchanged. The rebuild below reads from
            // this cache, so a response carrying only sver reuses the previously saved body.
            Config.CurrentSetting[ConfigKey.kSysConfig]=responseJSONNode["init_setting"];
            Config.saveCurrentSetting();
        }

        if(responseJSONNode["sver"]!=null)
        {
            // A rebuild happens when sver changed or the manager has never been initialized.
            // Inited is set first, so later responses with the same version skip this block.
            if(needUpdate || !ServerSettingManager.SharedManager.Inited){
                ServerSettingManager.SharedManager.Inited = true;
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["sys_ap_restore_time"]!=null)
                {
                    // Each scalar is copied only if its key exists, so an absent key leaves the
                    // manager's previous value in place.
                    ServerSettingManager.SharedManager.APRegenTime = Config.CurrentSetting[ConfigKey.kSysConfig]["sys_ap_restore_time"].AsInt;
                }
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["sys_ap_restore_unit"]!=null)
                {
                    ServerSettingManager.SharedManager.APRegenUnit = Config.CurrentSetting[ConfigKey.kSysConfig]["sys_ap_restore_unit"].AsInt;
                }
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["sys_bp_restore_time"]!=null)
                {
                    ServerSettingManager.SharedManager.BPRegenTime = Config.CurrentSetting[ConfigKey.kSysConfig]["sys_bp_restore_time"].AsInt;
                }
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["sys_bp_restore_unit"]!=null)
                {
                    ServerSettingManager.SharedManager.BPRegenUnit = Config.CurrentSetting[ConfigKey.kSysConfig]["sys_bp_restore_unit"].AsInt;
                }
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_count"] != null)
                {
                    ServerSettingManager.SharedManager.battleMission = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_count"].AsInt;
                }
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["guild_boss_setting"] != null)
                {
                    ServerSettingManager.SharedManager.guild_boss_start_hour = Config.CurrentSetting[ConfigKey.kSysConfig]["guild_boss_setting"]["guild_boss_start_hour"].Value;
                    ServerSettingManager.SharedManager.guild_boss_end_hour = Config.CurrentSetting[ConfigKey.kSysConfig]["guild_boss_setting"]["guild_boss_end_hour"].Value;
                }
                
                // 簽到表
                var all_sign_in_event_setting = Config.CurrentSetting[ConfigKey.kSysConfig]["sign_in_setting"];
                // Sign-in events are written by key without clearing first. Events missing from a
                // newer response stay in the dictionary.
                if(all_sign_in_event_setting != null)
                {
                    foreach(var kp in all_sign_in_event_setting.JSONDict)
                    {
                        ServerSettingManager.SharedManager.dict_AllSignInEventInfo[kp.Key] = new SignInEventData(kp.Value);
                    }
                }

                // The four PvP values are read as integers. Inside the pvp_setting block, any
                // missing subkey yields whatever AsInt returns for an absent node.
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"] != null)
                {
                    ServerSettingManager.SharedManager.pvp_challenge_cooldown         = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_challenge_cooldown"].AsInt;
                    ServerSettingManager.SharedManager.pvp_refresh_cap                = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_refresh_cap"].AsInt;
                    ServerSettingManager.SharedManager.pvp_refresh_gem_cost           = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_refresh_gem_cost"].AsInt;
                    ServerSettingManager.SharedManager.pvp_refresh_opponent_limit     = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_refresh_opponent_limit"].AsInt;
                }

                /// 闖關進度獎勵
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["progression_setting"] != null)
                {
                    // The progression table is replaced rather than merged. Its ids must be
                    // unique, since Dictionary.Add throws on a repeated key.
                    ServerSettingManager.SharedManager.dict_ProgressionSetting = new Dictionary<int, ProgressionSetting>();
                    var progressionSetting = Config.CurrentSetting[ConfigKey.kSysConfig]["progression_setting"].JSONDict;
                    foreach(var kp in progressionSetting)
                    {
                        var setting = new ProgressionSetting(kp.Value);
                        ServerSettingManager.SharedManager.dict_ProgressionSetting.Add(setting.id, setting);
                    }
                }

                /// 闖關排名獎勵
                if(Config.CurrentSetting[ConfigKey.kSysConfig]["progression_rank_setting"] != null)
                {
                    // Rebuilt from scratch like the progression table, keyed by each setting's id,
                    // with the same uniqueness requirement.
                    ServerSettingManager.SharedManager.dict_ProgressionRankSetting = new Dictionary<int, ProgressionRankSetting>();
                    var progressionRankSetting = Config.CurrentSetting[ConfigKey.kSysConfig]["progression_rank_setting"].JSONDict;
                    foreach(var kp in progressionRankSetting)
                    {
                        var setting = new ProgressionRankSetting(kp.Value);
                        ServerSettingManager.SharedManager.dict_ProgressionRankSetting.Add(setting.id, setting);
                    }
                }
            }
        }

        // Everything below updates the running player from this response on every successful call,
        // independent of any version check.
        var player              = MainGameController.RunningGame.playerInfo;

        
        JSONNode sign_in_record         = responseJSONNode["sign_in_record"];
        // A node whose text is "null" is skipped. For an array, each element replaces
        // playerDailySignInRecord in turn, so the last record wins.
        if(sign_in_record != null && !sign_in_record.Value.Equals("null")){
            foreach(JSONNode json in sign_in_record.AsArray) {
                player.playerDailySignInRecord        = new SignInRecord(json);
            }
        }

        // Item
        if(responseJSONNode["item_list"] != null)
        {
            // The inventory is rebuilt from item_list alone. Item ids unknown to
            // dict_AllItemBaseInfo are dropped, which is why item settings must already be loaded
            // when this runs.
            player.itemDict.Clear();
            foreach(var kp in responseJSONNode["item_list"].JSONDict)
            {
                string itemId       = kp.Key;
                int qty             = kp.Value.AsInt;
                if(ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey(itemId))
                {
                    // Each entry is a clone of the base item with its quantity set, so the shared
                    // base data is not modified.
                    ItemData item       = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[itemId].Clone();
                    item.ItemQTY        = qty;
                    if(player.itemDict.ContainsKey(itemId))
                    {
                        player.itemDict[itemId].ItemQTY = qty;
                    }
                    else
                    {
                        player.itemDict.Add(itemId, item);
                    }
                }
            }
        }

        // User Profile
        if(responseJSONNode["me"] != null)
        {
            MainGameController.RunningGame.playerInfo.SetUserProfile(responseJSONNode["me"]);
            // Quick-test mode is read from PlayerPrefsX under a per-user key. A user id of 123
            // reads "123_QT".
            MainGameController.RunningGame.quick_test_mode = PlayerPrefsX.GetBool(MainGameController.RunningGame.playerInfo.UserID + "_QT");
        }

        // Player Pet List
        player.SetPetList(responseJSONNode["pet_list_v2"]);
        // Both pet lists are set even when their nodes are absent from the response; how a null
        // node is treated is up to the player methods.
        player.SetGodPetList(responseJSONNode["pet_god_list"]);
        
        // 活動章節資料
        MainGameController.RunningGame.playerInfo.SetEventStageData(responseJSONNode);

        // 活動關卡資料
        MainGameController.RunningGame.playerInfo.SetEventBattleData(responseJSONNode);
    }
    
    /// <summary>
    /// Caches pet_setting and rebuilds the pet tables in ServerSettingManager and
    /// ServerSetingDefaultValue when pet_ver changes or no pet base info is loaded yet.
    /// </summary>
    private static void UpdatePetSettings(JSONNode responseJSONNode)
    {
        // Same pattern as the other Update*Settings methods: version check, cache the body, then
        // rebuild from the cached copy.
        bool needUpdate = checkSettingVersion(ConfigKey.kPetSettingVersion, responseJSONNode["pet_ver"]);
        if(responseJSONNode["pet_setting"]!=null)
        {
            Config.CurrentSetting[ConfigKey.kPetSetting] = responseJSONNode["pet_setting"];
            Config.saveCurrentSetting();
        }
        
        if(responseJSONNode["pet_ver"]!=null)
        {
            // A rebuild starts by clearing the base-info table. A response whose cached body lacks
            // pet_setting leaves it empty, which makes the next response with pet_ver try again.
            if(needUpdate == true || ServerSettingManager.SharedManager.dict_AllPetBaseInfo.Count == 0)
            {
                ServerSettingManager.SharedManager.dict_AllPetBaseInfo.Clear();
                // The cached value is the server's pet_setting wrapper, so the actual settings sit
                // one level down under the same key.
                JSONNode ps           = Config.CurrentSetting[ConfigKey.kPetSetting]["pet_setting"];
                if(ps != null)
                {
                    if(ps["max_quality"] != null) {
                        ServerSettingManager.SharedManager.pet_quality_limit        = ps["max_quality"].AsInt;
                    }

                    if(ps["max_star"] != null) {
                        ServerSettingManager.SharedManager.pet_star_limit           = ps["max_star"].AsInt;
                    }

                    if(ps["pet_level_limit"] != null) {
                        ServerSettingManager.SharedManager.pet_level_limit          = ps["pet_level_limit"].AsInt;
                    }

                    // 存放升星相關設定
                    if(ps["pet_star"] != null && ps["pet_star"].AsArray != null) {
                        foreach(JSONNode star in ps["pet_star"].AsArray) {
                            // Star data is keyed by each entry's id and overwritten in place. Star
                            // ids absent from the new data keep their old entries.
                            ServerSettingManager.SharedManager.PetStarDataDict[star["id"].AsInt] = new PetStarData(star);
                        }
                    }

                    // 突破相關
                    if(ps["pet_quality_advance_settings"] != null)
                    {
                        // The list index equals the array position. Each element is a pair of
                        // coins_required followed by level_requirement.
                        ServerSetingDefaultValue.QualityRequirement = new List<int[]>();
                        foreach (JSONNode Json in ps["pet_quality_advance_settings"].AsArray)
                        {
                            ServerSetingDefaultValue.QualityRequirement.Add(new int[] { Json["coins_required"].AsInt, Json["level_requirement"].AsInt });
                        }
                    }

                    // 所有突破包含的內容
                    if(ps["pet_quality"] != null)
                    {
                        ServerSetingDefaultValue.PetQualityDataMapping = new Dictionary<int, PetQualityData>();
                        foreach (JSONNode pq in ps["pet_quality"].AsArray)
                        {
                            // Keyed by quality id. The last constructor argument is always null
                            // here, and ids must be unique because Add is used.
                            ServerSetingDefaultValue.PetQualityDataMapping.Add(pq["id"].AsInt, new PetQualityData(pq["id"].AsInt, pq["ability_addition"].AsFloat, pq["active_skill_level"].AsInt, null));
                        }
                    }

                    //突破數值對應於 Clan 1,2,3... or 1,2,3,4,5, ...
                    if(ps["pet_clan_setting"]!=null){
                        ServerSetingDefaultValue.PetQualityExtraValueProportionMapping = new Dictionary<int, Vector3>();
                        foreach(var kkk in ps["pet_clan_setting"].JSONDict){
                            // Maps clan_id to a Vector3 whose x, y and z are the hp, atk and rhp
                            // factors, in that order.
                            ServerSetingDefaultValue.PetQualityExtraValueProportionMapping.Add(kkk.Value["clan_id"].AsInt, new Vector3(kkk.Value["hp"].AsFloat, kkk.Value["atk"].AsFloat, kkk.Value["rhp"].AsFloat));
                        }
                    }

                    // 全服排行設定
                    JSONNode rankingSetting  = ps["ranking_setting"];
                    // Only the first element of ranking_setting is used. Each limit is updated
                    // only when its field exists and is not the text "null".
                    if(rankingSetting != null && rankingSetting.AsArray != null && rankingSetting.AsArray.Count > 0){
                        rankingSetting = rankingSetting.AsArray[0];
                        if(rankingSetting != null && !rankingSetting.Value.Equals("null")){
                            if(rankingSetting["atk_ranking"] != null && !rankingSetting["atk_ranking"].Value.Equals("null")){
                                ServerSettingManager.SharedManager.Pet_Global_ATK__limit = rankingSetting["atk_ranking"].AsInt;
                            }
                            if(rankingSetting["hp_ranking"] != null && !rankingSetting["hp_ranking"].Value.Equals("null")){
                                ServerSettingManager.SharedManager.Pet_Global_HP__limit = rankingSetting["hp_ranking"].AsInt;
                            }
                            if(rankingSetting["rhp_ranking"] != null && !rankingSetting["rhp_ranking"].Value.Equals("null")){
                                ServerSettingManager.SharedManager.Pet_Global_RHP__limit = rankingSetting["rhp_ranking"].AsInt;
                            }
                        }
                    }

                    JSONNode ptsc = ps["pet_skill_complement"];
                    if(ptsc != null){
                        // The skill complement node is handed to KizunaManager as serialized JSON
                        // text rather than as a node.
                        KizunaManager.Share.Reload(ptsc.ToString());
                    }
                    
                    // Base info is built only when the info, clan and property tables are all
                    // present. Clan and property lists are looked up by the pet id converted to a
                    // string.
                    if(ps["pet_basic_info"] != null && ps["pet_basic_info_clan"] != null && ps["pet_basic_info_property"] != null)
                    {
                        Utility.Trace("Num Of Pet Basic info = " + ps["pet_basic_info"].ToString());
                        foreach(var patBaseInfo in ps["pet_basic_info"].JSONDict)
                        {
                            GameEngine_Pet.CharacterBaseInfo_v2 baseInfo = new GameEngine_Pet.CharacterBaseInfo_v2(patBaseInfo.Value);

                            // Setting Clan
                            var clanJSON                                 = ps["pet_basic_info_clan"][baseInfo.pet_id.ToString()];
                            if(clanJSON != null)
                            {
                                baseInfo.ClanList           = new List<GameEngine_Pet.PetClan>();

                                foreach(JSONNode node in clanJSON.AsArray)
                                {
                                    if(node["clan_id"] != null)
                                    {
                                        int cc          = node["clan_id"].AsInt;
                                        baseInfo.ClanList.Add(GameEngine_Pet.PetClan.Get(cc));
                                    }
                                }

                                // A clan node that yields no clan ids still gets clan 1 as a
                                // fallback. When the clan node is absent, ClanList is left as the
                                // constructor set it.
                                if(baseInfo.ClanList.Count <= 0)
                                {
                                    baseInfo.ClanList.Add(GameEngine_Pet.PetClan.Get(1));
                                }
                            }
                            
                            // Setting Poroperty
                            var propertyJSON                              = ps["pet_basic_info_property"][baseInfo.pet_id.ToString()];
                            if(propertyJSON != null)
                            {
                                baseInfo.PropertyList       = new List<GameEngine_Pet.CharacterProperty>();
                                foreach(JSONNode node in propertyJSON.AsArray)
                                {
                                    if(node["property"] != null)
                                    {
                                        int pp = node["property"].AsInt;
                                        // Property ids not present in CharacterPropertyMapping are
                                        // skipped. If none remain, the entry under key 1 is used
                                        // as a fallback, which requires that key to exist.
                                        if(ServerSetingDefaultValue.CharacterPropertyMapping.ContainsKey(pp))
                                        {
                                            baseInfo.PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[pp]);
                                        }
                                    }
                                }

                                if(baseInfo.PropertyList.Count <= 0){
                                    baseInfo.PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[1]);
                                }
                            }
                            
                            // Written by indexer, so a later entry with the same pet_id replaces
                            // an earlier one.
                            ServerSettingManager.SharedManager.dict_AllPetBaseInfo[baseInfo.pet_id] = baseInfo;
                        }
                    }

                    JSONNode petLevelUpExp = ps["pet_level_up_exp"];
                    // Cleared on every rebuild. An entry whose constructor throws
                    // ArgumentException is traced and skipped, while the remaining levels still
                    // load.
                    ServerSettingManager.SharedManager.dict_AllPetLevelExpinfo.Clear();
                    if(petLevelUpExp != null){
                        foreach(var kp in petLevelUpExp.JSONDict)
                        {
                            try
                            {
                                PetLevelExpData data = new PetLevelExpData(kp.Value);
                                ServerSettingManager.SharedManager.dict_AllPetLevelExpinfo[data.Level] = data;
                            }
                            catch(ArgumentException ex)
                            {
                                Utility.Trace(ex);
                            }
                        }
                    }

                    JSONNode petRaritySetting = ps["pet_rarity_setting"];
                    ServerSettingManager.SharedManager.dict_AllPetRaritySettings.Clear();
                    if(petRaritySetting != null){
                        foreach(var kp1 in petRaritySetting.JSONDict)
                        {
                            foreach(var kp2 in kp1.Value.JSONDict)
                            {
                                // The outer key is the rarity and the inner key the quality. Both
                                // must be decimal integer strings because int.Parse throws
                                // otherwise.
                                GameEngine_Pet.Rarity rarity = (GameEngine_Pet.Rarity) int.Parse(kp1.Key);
                                if(ServerSettingManager.SharedManager.dict_AllPetRaritySettings.ContainsKey(rarity) == false)
                                {
                                    ServerSettingManager.SharedManager.dict_AllPetRaritySettings.Add(rarity, new Dictionary<int, PetRaritySetting>());
                                }

                                int quality = int.Parse(kp2.Key);
                                ServerSettingManager.SharedManager.dict_AllPetRaritySettings[rarity].Add(quality, new PetRaritySetting(kp2.Value));
                            }
                        }
                    }
                }
            }   
        }
    }

    /// <summary>
    /// Caches item_setting and, when items_ver changes or no items are loaded, rebuilds the item
    /// catalogue, guild buildings, mall items and mall packages from the cached copy.
    /// </summary>
    private static void UpdateItemSettings(JSONNode responseJSONNode)
    {
        bool needUpdate = checkSettingVersion(ConfigKey.kItemSettingVersion, responseJSONNode["items_ver"]);
        if(responseJSONNode["item_setting"]!=null)
        {
            Config.CurrentSetting[ConfigKey.kItemSetting]=responseJSONNode["item_setting"];
            Config.saveCurrentSetting();
        }

        if(responseJSONNode["items_ver"]!=null)
        {
            if(needUpdate || ServerSettingManager.SharedManager.dict_AllItemBaseInfo.Count==0)
            {
                // The item catalogue is cleared before refilling. An item whose constructor throws
                // is silently left out and does not stop the loop.
                ServerSettingManager.SharedManager.dict_AllItemBaseInfo.Clear();
                JSONNode ps           = Config.CurrentSetting[ConfigKey.kItemSetting]["item_setting"];
                if(ps!=null && ps["game_item"]!=null)
                {
                    foreach (var itemBaseInfo in ps["game_item"].JSONDict)
                    {
                        try
                        {
                            ItemData info = new ItemData(itemBaseInfo.Value);
                            ServerSettingManager.SharedManager.dict_AllItemBaseInfo[info.Item_id] = info;
                        }
                        catch
                        {
                        }

                    }
                }
                // Guild Building
                var guildSettingNode            = Config.CurrentSetting[ConfigKey.kItemSetting]["guild_setting"];
                if(guildSettingNode != null)
                {
                    // Guild buildings are replaced wholesale, keyed by each item's ID. A repeated
                    // ID keeps the last entry.
                    ServerSettingManager.SharedManager.dict_GuildBuildingsInfo = new Dictionary<string, GuildBuildingItem>();

                    foreach(var kp in guildSettingNode.JSONDict)
                    {
                        GuildBuildingItem item      = new GuildBuildingItem(kp.Value);
                        ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[item.ID] = item;
                    }
                }

                // Mall Item Setting
                var mallItemSettingNode         = Config.CurrentSetting[ConfigKey.kItemSetting]["mall_basic_settings"];
                if(mallItemSettingNode != null)
                {
                    // The mall item table is replaced, and ids must be unique since Add throws on
                    // a repeat.
                    ServerSettingManager.SharedManager.dict_MallItemSetting = new Dictionary<int, MallItemSetting>();
                    foreach(var kp in mallItemSettingNode.JSONDict)
                    {
                        MallItemSetting mallItemSetting = new MallItemSetting(kp.Value);
                        ServerSettingManager.SharedManager.dict_MallItemSetting.Add(mallItemSetting.id, mallItemSetting);
                    }
                }

                // Mall Package Setting
                var mallPackageSettingNode      = Config.CurrentSetting[ConfigKey.kItemSetting]["mall_package_settings"];
                if(mallPackageSettingNode != null)
                {
                    // The mall package table is replaced the same way, keyed by package id through
                    // Add.
                    ServerSettingManager.SharedManager.dict_MallPackageSetting = new Dictionary<int, MallPackageSetting>();
                    foreach(var kp in mallPackageSettingNode.JSONDict)
                    {
                        MallPackageSetting mallPackageSetting = new MallPackageSetting(kp.Value);
                        ServerSettingManager.SharedManager.dict_MallPackageSetting.Add(mallPackageSetting.id, mallPackageSetting);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caches pet_god_setting and, when pet_god_ver changes or no gods are loaded, rebuilds god
    /// star, skill level, base info and rune consumption data from the cached copy.
    /// </summary>
    private static void UpdatePetGodsSettings(JSONNode responseJSONNode)
    {  
        bool needUpdate = checkSettingVersion(ConfigKey.kPetGodSettingVersion, responseJSONNode["pet_god_ver"]);
        if(responseJSONNode["pet_god_setting"]!=null)
        {
            Config.CurrentSetting[ConfigKey.kPetGodSetting] = responseJSONNode["pet_god_setting"];
            Config.saveCurrentSetting();
        }
        
        if(responseJSONNode["pet_god_ver"]!=null)
        {
            if(needUpdate == true || ServerSettingManager.SharedManager.dict_AllGodBaseInfo.Count==0)
            {
                JSONNode gs = Config.CurrentSetting[ConfigKey.kPetGodSetting]["pet_god_setting"];
                if(gs!=null)
                {
                    var pr=gs["max_god_star"];
                    if(pr != null)
                    {
                        ServerSettingManager.SharedManager.god_star_limit = pr.AsInt;
                    }
                    
                    // 升星設定
                    if(gs["pet_god_star"]!=null)
                    {
                        // Keyed by the JSON key parsed as an integer, not by the entry's own id
                        // field.
                        ServerSetingDefaultValue.GodStarDataMapping = new Dictionary<int, GodStarData>();
                        foreach(var kp in gs["pet_god_star"].JSONDict)
                        {
                            ServerSetingDefaultValue.GodStarDataMapping.Add(int.Parse(kp.Key), new GodStarData(kp.Value["id"].AsInt, kp.Value["star_spirit_need"].AsInt, kp.Value["summon_star_spirit_need"].AsInt, kp.Value["max_level"].AsInt));
                        }
                    }
                    // 等級與技能參考
                    if(gs["pet_god_skill_level"] != null)
                    {
                        ServerSetingDefaultValue.GodSkillActiveDataMapping = new Dictionary<int, GodSkillActiveData>();
                        foreach(var kp in gs["pet_god_skill_level"].JSONDict)
                        {
                            // Skill level data is likewise keyed by the parsed JSON key, which
                            // must therefore be numeric.
                            ServerSetingDefaultValue.GodSkillActiveDataMapping.Add(int.Parse(kp.Key), new GodSkillActiveData(kp.Value["pet_god_level"].AsInt, kp.Value["active_skill_level"].AsInt, kp.Value["passive_skill_level"].AsInt, kp.Value["resonance_skill_leve"].AsInt));
                        }
                    }
                    
                    
                    JSONNode godBaseInfoNode            = gs["pet_god_basic_info"];
                    JSONNode godBaseInfoPropertyNode    = gs["pet_god_basic_info_property"];

                    // Cleared even when the base-info nodes are missing, so a god rebuild without
                    // them leaves no gods loaded.
                    ServerSettingManager.SharedManager.dict_AllGodBaseInfo.Clear();
                    if(godBaseInfoNode != null && godBaseInfoPropertyNode != null)
                    {
                        foreach(var patBaseInfo in gs["pet_god_basic_info"].JSONDict)
                        {
                            GameEngine_Pet.GodBaseInfo baseInfo = new GameEngine_Pet.GodBaseInfo(patBaseInfo.Value);

                            // Setting Property
                            var propertyJSON                              = godBaseInfoPropertyNode[baseInfo.pet_id.ToString()];
                            if(propertyJSON != null)
                            {
                                baseInfo.PropertyList       = new List<GameEngine_Pet.CharacterProperty>();
                                foreach(JSONNode node in propertyJSON.AsArray)
                                {
                                    if(node["property"] != null)
                                    {
                                        // Unlike the pet path, no fallback property is added here
                                        // when the list ends up empty.
                                        baseInfo.PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[node["property"].AsInt]);
                                    }
                                }
                            }
                            else
                            {
                                Utility.Trace(string.Format("No Property in God [{0}. {1}]", baseInfo.pet_id, baseInfo.Name));
                            }

                            Utility.Trace(baseInfo.ToString());
                            ServerSettingManager.SharedManager.dict_AllGodBaseInfo[baseInfo.pet_id] = baseInfo;
                        }
                    }
                    
                    // 技能消耗
                    var skillConsumeSetting = gs["skill_consum_setting"];
                    if(skillConsumeSetting != null)
                    {
                        int r, b, g, y;
                        // Rune costs are attached only to gods already loaded above. A god id that
                        // fails the lookup, or any other exception, abandons that god's remaining
                        // skills through the empty catch.
                        foreach(string godId in skillConsumeSetting.Keys)
                        {
                            try
                            {
                                var god     = ServerSettingManager.SharedManager.dict_AllGodBaseInfo[godId];
                                // The four counters are reset once per god, not once per skill.
                                // For example, skill 0 with {"1":2,"3":1} and skill 1 with {"2":4}
                                // give skill 1 r=2, b=4, g=1.
                                r = b = g = y = 0;
                                for(int i = 0; i < skillConsumeSetting[godId].Count; i++)
                                {
                                    var skill   = skillConsumeSetting[godId][i]["value"];
                                    foreach(string key in skill.Keys)
                                    {
                                        switch(key)
                                        {
                                            // Keys "1" to "4" map to runeR, runeB, runeG and runeY
                                            // in that order; any other key is ignored.
                                            case "1": r   = skill[key].AsInt; break;
                                            case "2": b   = skill[key].AsInt; break;
                                            case "3": g   = skill[key].AsInt; break;
                                            case "4": y   = skill[key].AsInt; break;
                                        }
                                    }
                                    god.skillConsum[i]  = new GameEngine_Pet.GodBaseInfo.SkillConsum(){runeR = r, runeB = b, runeG = g, runeY = y};
                                }
                                ServerSettingManager.SharedManager.dict_AllGodBaseInfo[godId] = god;
                            }
                            catch{}
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caches gachapon_settings and, when gachapon_ver changes or no table exists yet, rebuilds the
    /// gacha machine table from the cached copy.
    /// </summary>
    private static void UpdateGachaSettings(JSONNode responseJSONNode)
    {
        bool needUpdate = checkSettingVersion(ConfigKey.kGachaSettingVersion, responseJSONNode["gachapon_ver"]);
        if(responseJSONNode["gachapon_settings"]!=null)
        {
            Config.CurrentSetting[ConfigKey.kGachaSetting]=responseJSONNode["gachapon_settings"];
            Config.saveCurrentSetting();
        }

        if(responseJSONNode["gachapon_ver"]!=null)
        {
            if(needUpdate || ServerSettingManager.SharedManager.dict_GachaSettings==null)
            {
                // A new, empty dictionary is assigned before the cached body is checked. A rebuild
                // without a body therefore leaves an empty but non-null table.
                ServerSettingManager.SharedManager.dict_GachaSettings = new Dictionary<int, DataDrawMachine>();
                JSONNode gs = Config.CurrentSetting[ConfigKey.kGachaSetting]["gachapon_settings"];
                if(gs != null)
                {
                    // 實作按 MachineId 排序
                    var gachaDict = gs.JSONDict;
                    var dataList = new List<DataDrawMachine>();
                    foreach(var kp in gachaDict)
                    {
                        dataList.Add(new DataDrawMachine(kp.Value));
                    }

                    // Machines are sorted by descending MachineID before insertion. If two share
                    // an id, the one inserted last stays.
                    dataList.Sort((x, y) => y.MachineID.CompareTo(x.MachineID));

                    var settingDict = ServerSettingManager.SharedManager.dict_GachaSettings;
                    settingDict.Clear();
                    foreach(var data in dataList)
                    {
                        settingDict[data.MachineID] = data;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Replaces the running game's skill rules with the cached skill_setting node when skill_ver
    /// changes or none are loaded.
    /// </summary>
    private static void UpdateSkillSettings(JSONNode responseJSONNode)
    {
        bool needUpdate = checkSettingVersion(ConfigKey.kSkillSettingVersion, responseJSONNode["skill_ver"]);
        if(responseJSONNode["skill_setting"]!=null)
        {
            Config.CurrentSetting[ConfigKey.kSkillSetting]=responseJSONNode["skill_setting"];
            Config.saveCurrentSetting();
        }

        if(responseJSONNode["skill_ver"]!=null)
        {
            if(needUpdate || MainGameController.RunningGame.SkillSetting==null)
            {
                if(Config.CurrentSetting[ConfigKey.kSkillSetting]["skill_setting"]!=null)
                {
                    MainGameController.RunningGame.SkillSetting = Config.CurrentSetting[ConfigKey.kSkillSetting]["skill_setting"];
                }
            }
        }
    }

    /// <summary>
    /// Item settings are refreshed before UpdateInitSettings, whose inventory rebuild drops ids
    /// missing from dict_AllItemBaseInfo. Pet and god settings likewise precede the player's pet
    /// lists. Returns its argument unchanged.
    /// </summary>
    private static JSONNode SuccessProcess(JSONNode responseJSONNode)
    {
        UpdatePetSettings(responseJSONNode);
        UpdateItemSettings( responseJSONNode);
        UpdatePetGodsSettings(responseJSONNode);
        UpdateGachaSettings(responseJSONNode);

        // 初始化資料、降星值、突破值、升星值。
        UpdateInitSettings(responseJSONNode);

        // 主動技能，被動技能規則
        UpdateSkillSettings(responseJSONNode);
        return responseJSONNode;
    }

    internal static JSONNode GetOfflineResponse(string path)
    {
        // Slashes become underscores to form the resource name, so "user/login" loads the resource
        // "user_login". Only the logged copy is lowercased.
        path = path.Replace("/", "_");
        Utility.Log("json path: " + path.ToLower());
        TextAsset textAsset = Resources.Load<TextAsset>(path);
        // Returns null when no matching TextAsset is bundled, leaving the fallback to the caller.
        if (textAsset == null)
        {
            return null;
        }
        string json = Resources.Load<TextAsset>(path).text;
        long time = Utility.CurrentUnixTime(false, true);
        JSONNode node = JSON.Parse(json);
        // Overwrites server_time with the local current time, so a success handler given this node
        // reads a fresh timestamp.
        node["server_time"] = new JSONData(time);
        return node;
    }

    /// <summary>
    /// On success delegate.
    /// </summary>
    public delegate void OnAPISuccessResponse(JSONNode responseJSONNode);

    /// <summary>
    /// On failed delegate.
    /// </summary>
    public delegate void OnAPIFailedResponse(WWW www, APIError apiError);
}
