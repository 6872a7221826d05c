/*
 * Owns the single Socket.IO connection and the persistent object that carries it, along with its
 * child sockets for lobby, room, guild boss and chat. The object is found by name on every
 * Instance access and built from a prefab the first time; at that point the handlers for
 * registration, broadcasts, invites and lobby chat are subscribed. Sends made through Emit wait
 * for registration. RegisterClient emits a register message built from the player's data, and
 * OnRegisterClient sets isRegistered when the server accepts it. ReBuild reacts to a lost
 * connection according to the current scene, while SelfDestroy and ClearSocketCallback remove
 * handlers.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;
using SocketIO;

public class GlobalSocket : MonoBehaviour
{
    #region Static
    public const string ObjectName = "SocketIO";

    public static GlobalSocket Instance
    {
        get
        {
            // No reference is cached here, so each access performs a GameObject.Find by name.
            var so = GameObject.Find(ObjectName);
            if (so == null)
            {
                var prefab = Resources.Load<GameObject>(@"Prefabs/SocketIO");
                so = Instantiate(prefab);
                // The name must be set before the nested Instance calls below, so that they find
                // this object instead of instantiating another prefab.
                so.name = ObjectName;
                var socket = NGUITools.AddMissingComponent<SocketIOComponent>(Instance.gameObject);
                socket.pingInterval = 4f;
                socket.On("register_response", Instance.OnRegisterClient);
                socket.On("test_socket_response", Instance.OnBoardcast);
                socket.On("invite_friend_response", Instance.OnRoomInvite);
                socket.On("lobby_room_chat_response", Chat.OnLobbyChat);
                DontDestroyOnLoad(so);
            }
            return NGUITools.AddMissingComponent<GlobalSocket>(so);
        }
    }

    SocketIOComponent ptrSocket;
    public static SocketIOComponent Socket {
    get {
            // The component is cached on first access, and AddMissingComponent reuses one already
            // on the object.
            return Instance.ptrSocket ?? (Instance.ptrSocket = NGUITools.AddMissingComponent<SocketIOComponent>(Instance.gameObject));
        }
    }

    CoopLobbySocket ptrLobby;
    public static CoopLobbySocket Lobby {
        get {
            // A found child is cached, but a null result is not, so the search repeats on each
            // access until the child exists.
            return Instance.ptrLobby ?? (Instance.ptrLobby = Instance.gameObject.GetComponentInChildren<CoopLobbySocket>());
        }
    }

    CoopRoomSocket ptrRoom;
    public static CoopRoomSocket Room {
        get {
            return Instance.ptrRoom ?? (Instance.ptrRoom = Instance.gameObject.GetComponentInChildren<CoopRoomSocket>());
        }
    }

    CoopBossSocket ptrBoss;
    public static CoopBossSocket GuildBoss {
        get {
            return Instance.ptrBoss ?? (Instance.ptrBoss = Instance.gameObject.GetComponentInChildren<CoopBossSocket>());
        }
    }

    ChatSocket ptrChat;
    public static ChatSocket Chat {
        get {
            return Instance.ptrChat ?? (Instance.ptrChat = Instance.gameObject.GetComponentInChildren<ChatSocket>());
        }
    }

    public static void On(string key, Action<SocketIOEvent> handle)
    {
        Socket.On(key, handle);
    }

    public static void Off(string key, Action<SocketIOEvent> handle)
    {
        Socket.Off(key, handle);
    }

    void SocketDisconnect()
    {
        ReBuild();
    }

    public void ReBuild()
    {
        Debug.Log("Socket Rebuild");

        Utility.hideHalfLoadingIndicator();

        GameObject gameSystem = null;
        // In the main scene, reconnection is handed to a MainSceneController coroutine. Elsewhere,
        // only an unfinished co-op battle reacts: it switches to single play or force-quits,
        // depending on Config.singlePlayIfDisconnected.
        if (MainGameController.CurrentScene == GameSceneLevel.MainGameScene)
        {
            var core = MainSceneController.Instance;
            core.StartCoroutine(core.ReconnectNodeJs());
        }
        else if ((gameSystem = GameObject.Find(@"GameSystem")) != null)
        {
            Coop_LinkMatch match = gameSystem.GetComponent<Coop_LinkMatch>();
            if (match != null && match.IsCoopBattle && !match._gameEnd)
            {
                if (Config.singlePlayIfDisconnected)
                {
                    match.SwitchToCoopSingle();
                }else
                    match.ForceQuitGame(false);
            }
        }
    }
    #endregion

    public static IEnumerator Connect()
    {
        var socket = Socket;
        socket.autoConnect = true;
        // After a one-second pause the coroutine yields every frame until IsConnected is true.
        yield return new WaitForSeconds(1f);
        while (!socket.IsConnected) yield return null;
    }

    public void Emit(string key, JSONNode node)
    {
        StartCoroutine(EmitAfterRegister(key, node));
    }

    IEnumerator EmitAfterRegister(string key, JSONNode node)
    {
        // The first call sends the register message. The loop then polls each frame, and
        // RegisterClient resends only when a pending call is more than ten seconds old.
        if (!isRegistered && !isRegCall) RegisterClient();
        while (!RegisterClient()) yield return null;
        Socket.Emit(key, node);
    }

    public IEnumerator CallWithRetry(Func<bool> fn, Action fail, float timeout = 30f, int retry = 5)
    {
        WaitForSeconds w1s = new WaitForSeconds(0.1f);
        // elapsed is this round's deadline. fn is polled every 0.1 seconds until it returns true
        // or the deadline passes. Each retry starts a fresh round, so with the defaults (30
        // seconds, 5 retries) polling can last about 180 seconds over six rounds before fail runs.
        float elapsed = Time.time + timeout;
        bool pass = false;
        while (!pass && Time.time.CompareTo(elapsed) < 0)
        {
            pass = fn();
            yield return w1s;
        }

        if (!pass && retry > 0)
            yield return StartCoroutine(CallWithRetry(fn, fail, timeout, retry - 1));
        else if (!pass && fail != null)
            fail();
    }

    // after boardcast as user dead
    public static void RegisterFail()
    {
        // Clearing both flags lets the next RegisterClient call emit at once instead of waiting
        // out the ten-second resend window.
        Instance.isRegCall = false;
        Instance.isRegistered = false;
    }

    public static bool RegisterClient()
    {
        if (!Instance.isRegistered)
        {
            // A register call left unanswered for more than ten seconds is treated as lost, so it
            // can be sent again.
            if (Instance.isRegCall && (Time.time - Instance.callTime).CompareTo(10f) > 0)
                Instance.isRegCall = false;

            if (!Instance.isRegCall)
            {
                PlayerData playerData = MainGameController.RunningGame.playerInfo;
                long timestamp = Utility.CurrentUnixTime(false, true);
                // The d field is the SHA-1 of user ID, token and Unix timestamp joined by #, and
                // the same timestamp is also sent as t.
                string hash = Utility.sha1Hashed(playerData.UserID + "#" + playerData.UserToken + "#" + timestamp);

                JSONNode node = JSON.Parse(@"{}");
                node.Add(@"n", playerData.PlayerName);
                node.Add(@"u", playerData.UserID);
                node.Add(@"d", hash);
                node.Add(@"t", timestamp.ToString());
                node.Add(@"lv", playerData.Level.ToString());

                Utility.Log("nudt: " + playerData.UserID + " " + timestamp);
                
                Socket.Emit("register", node);
                Instance.isRegCall = true;
                Instance.callTime = Time.time;
            }
        }

        // The result reflects only earlier replies; a freshly sent register is answered later
        // through OnRegisterClient.
        return Instance.isRegistered;
    }

    public static void Boardcast(JSONNode node)
    {
        Socket.Emit("test_socket", node);
    }

    public static bool isSucceedResponse(JSONNode responseNode)
    {
        bool success = responseNode[@"success"].AsBool;
        // The alert text comes from the localization key formed by error_code, an underscore and
        // error_message; for example, 12 and full give 12_full.
        if (!success)
            Utility.ShowAlertMessageBox(Localization.Get(@"notice"), Localization.Get(responseNode[@"error_code"].Value + @"_" + responseNode[@"error_message"].Value));
        return success;
    }

    public static bool isSucceedResponse(JSONObject responseObject)
    {
        // Unlike the JSONNode overload, this one shows no alert, and a missing success field
        // counts as failure.
        var successNode = responseObject[@"success"];
        if (successNode != null)
            return successNode.b;
        return false;
    }

    public float callTime;
    public bool isRegCall;

    public bool isRegistered;
    public Action onRegister;
    public void OnRegisterClient(SocketIOEvent e)
    {
        Utility.Log("[SocketIO] OnAuthSuccess received: " + e.name + " " + e.data);
        if(isSucceedResponse(e.data))
        {
            isRegistered = true;
            isRegCall = false;
            if (onRegister != null)
                onRegister();
        }
    }

    public Action<SocketIOEvent> onBoardcast;

    /// <summary>
    /// Filled by CoopRoomSocket when a battle_enter_response carries a timestamp.
    /// </summary>
    [Header(@" - 與伺服器時間差 - ")]
    public bool timeTune;
    public long serverTime;
    public long localTime;
    public long timeOffset;

    #region Socket.on activate
    void OnBoardcast(SocketIOEvent e)
    {
        // Replies carrying a success field are unwrapped to response.test, or to response when
        // test is missing; raw broadcasts are used as they are.
        JSONObject resonse = e.data[@"success"] != null ? e.data[@"response"][@"test"] ?? e.data[@"response"] : e.data;
        string key = resonse.GetString(@"key");

        // Chat broadcasts go to the chat socket; every other key goes to the single onBoardcast
        // listener.
        if (key.Equals(@"chat"))
        {
            Chat.Recevice(resonse);
        }
        else if (onBoardcast != null)
            onBoardcast(e);
    }

    void OnRoomInvite(SocketIOEvent e)
    {
        if (MainGameController.CurrentScene == GameSceneLevel.MainGameScene)
        {
            JSONNode node = JSON.Parse(e.data.ToString());
            // A reply with a lobby ID shows the co-op room indicators and queues a notice; any
            // other reply hides the indicators.
            if(node[@"response"] != null  &&  node[@"response"][@"lobby_id"] != null)
            {
                string lobbyId = node[@"response"][@"lobby_id"].Value;
                JSONNode param = JSON.Parse(node[@"response"][@"param"].Value);

                PagesManager pager = MainGameController.RunningGame.pageManager;
                if (pager._currentDisplayConetentLayer is MainPageController)
                {
                    var mainPage = pager._currentDisplayConetentLayer as MainPageController;
                    mainPage.coopHasRoom.gameObject.SetActive(true);
                }

                var barScript = NavBar.shardedNavBar.navBottomBar;
                barScript.coopHelpMessage.gameObject.SetActive(true);

                var noticeCenter = MainSceneController.Instance.noticeCenter;
                noticeCenter.PushCoop(lobbyId, param);
            }
            else
            {
                PagesManager pager = MainGameController.RunningGame.pageManager;
                if (pager._currentDisplayConetentLayer is MainPageController)
                {
                    var mainPage = pager._currentDisplayConetentLayer as MainPageController;
                    mainPage.coopHasRoom.gameObject.SetActive(false);
                }

                var barScript = NavBar.shardedNavBar.navBottomBar;
                barScript.coopHelpMessage.gameObject.SetActive(false);
            }
        }
    }

    public void ImAlive()
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        long timestamp = Utility.CurrentUnixTime(false, true);

        JSONNode node = JSON.Parse(@"{}");
        // Sent as an alive broadcast through test_socket directly, without waiting for
        // registration.
        node[@"key"] = @"alive";
        node[@"u"] = playerData.UserID;
        node[@"t"] = timestamp.ToString();

        Socket.Emit(@"test_socket", node);
    }

    #endregion

    internal void SelfDestroy()
    {
        Socket.ClearCallback();
        // Clearing the cached references makes the next access look the components up again
        // instead of returning destroyed ones.
        ptrSocket = null;
        ptrLobby = null;
        ptrRoom = null;
        ptrBoss = null;
        ptrChat = null;
        Destroy(gameObject);
    }

    internal static void ClearSocketCallback()
    {
        Socket.ClearCallback();
        // After clearing, only the broadcast handler is subscribed again; the register, invite and
        // lobby chat handlers are not restored.
        Socket.On("test_socket_response", Instance.OnBoardcast);
    }
}
