/*
 * Handles the co-op lobby: creating, joining, listing and counting rooms, all over the shared
 * socket. Each request starts a CallWithRetry coroutine, whose handle is stored in coCreateRoom,
 * coJoinRoom or coGetRooms. The matching response handler stops that coroutine, so the retry and
 * failure path only runs when no answer comes. EnterRoom drives the full flow: it registers the
 * socket, leaves any current room, creates the room when owner, then joins. It waits on one-shot
 * onCreateRoom and onJoinRoom callbacks, each with a 30-second limit. The room data that comes
 * back is stored on CoopRoomSocket.
 */
using GameEngine_Battle;
using GameEngine_Pet;
using SocketIO;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoopLobbySocket : MonoBehaviour {
    public static CoopLobbySocket Instance { get { return GlobalSocket.Lobby; } }

    public bool isInRoom = false;
    public bool callAPI = false;
    public List<object> roomList = new List<object>();
    public int roomCount = 0;

    public Coroutine coCreateRoom = null;
    public Coroutine coJoinRoom = null;
    public Coroutine coGetRooms = null;

    public Action onCreateRoom;
    public Action onJoinRoom;
    public Action onGetRooms;

    public string pet1;
    public string pet2;
    public string god;

    void Start() {
        var s = GlobalSocket.Socket;
        s.On("create_room_response", OnCreateRoom);
        s.On("join_room_response", OnJoinRoom);
        s.On("get_rooms_response", OnGetRooms);
        s.On("leave_lobby_response", OnLeaveRoom);
        s.On("leave_lobby_response", OnLeaveRoom);

        s.On("get_coop_room_count_response", OnCountRoom);
    }

    /// <summary>
    /// Sends the event, waits, then sends it again until the retries run out, and only then calls
    /// fail and rebuilds the socket. Stopping the coroutine from a response handler ends this
    /// chain. For example, wait 5 with retry 3 sends up to four times and gives up about 20 seconds
    /// after the first send. Retry 0 sends once.
    /// </summary>
    public IEnumerator CallWithRetry(string key, JSONNode node, float wait = 5, int retry = 30, Action fail = null) {
        Utility.showLoadingIndicator(false, 0.5f);
        callAPI = true;
        GlobalSocket.Instance.Emit(key, node);
        yield return new WaitForSeconds(wait);
        if (retry > 0) {
            yield return CallWithRetry(key, node, wait, retry - 1, fail);
        } else {
            if (fail != null) {
                fail();
            }
            GlobalSocket.Instance.ReBuild();
        }
    }

    /// <summary>
    /// Any room-list poll in progress is stopped first, so a late rooms answer cannot stop this
    /// request's coroutine or change the list while the create is pending.
    /// </summary>
    public static void CreateRoom(JSONNode battleNode, string pass, bool nearPlayer, bool hiddenRoom) {
        Utility.showLoadingIndicator(false, 0.5f);

        JSONNode node = JSON.Parse("{}");
        node.Add("battle", battleNode);
        node.Add("is_tutor", new JSONData(hiddenRoom)); // setting tutorial to be true is actually hiding the room
        node.Add("room_id", pass);
        // The nearPlayer flag is sent under the key hidden.
        node.Add("hidden", new JSONData(nearPlayer));
        Utility.Log("create_lobby_room: " + node.ToString());
        var CoopLobby = CoopLobbySocket.Instance;
        if (CoopLobby.coGetRooms != null) {
            CoopLobby.StopCoroutine(CoopLobby.coGetRooms);
        }
        CoopLobby.coCreateRoom = CoopLobby.StartCoroutine(CoopLobby.CallWithRetry(
            "create_lobby_room", node, 20, 0, () => {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("Network_WifiRecommend"), string.Empty, () => { }, NGUIText.Alignment.Center);
        }));
    }

    /// <summary>
    /// Sends the player's team along with the join request. The team is the leader pet, a second
    /// pet chosen from the star-rated pets sorted by starSoul from high to low, and optionally the
    /// god with the highest starSoul.
    /// </summary>
    public static void JoinRoom(JSONNode battleNode) {
        Utility.showLoadingIndicator(false, 0.5f);

        var playerInfo = MainGameController.RunningGame.playerInfo;
        // get petList
        var petList = new List<PetSerializedData_v2>(playerInfo.PetList.Values);
        var validTeam = new List<PetSerializedData_v2>();
        // Only pets whose starData exists and has a non-negative ID count as valid team members.
        validTeam.AddRange(petList.Where((x) => { return x.starData != null && x.starData.ID >= 0; }));
        validTeam.Sort((x, y) => {
            return y.starSoul.CompareTo(x.starSoul);
        });

        // get godList
        var godList = new List<GodSerializedData>(playerInfo.GodPetList.Values);
        var validGod = new List<GodSerializedData>();
        validGod.AddRange(godList.Where((x) => { return x.starData != null && x.starData.Id >= 0; }));
        validGod.Sort((x, y) => {
            return y.starSoul.CompareTo(x.starSoul);
        });

        JSONNode team = JSON.Parse("[]");

        var pet1 = playerInfo.LeaderPetData;
        // The second pet comes from the sorted list, under a condition that its SerialId is not
        // the leader's, so the leader is not sent twice.
        var pet2 = validTeam.Until((x) => x.SerialId != pet1.SerialId);
        team.Add(pet1.SerialId);
        team.Add(pet2.SerialId);
        // When this yields null, pet_god_id is left out of the request and the stored god keeps
        // its old value.
        var god = validGod.At(0, null);
        JSONNode myTeam = JSON.Parse("{}");

        myTeam.Add("pet_serial_ids", team);
        if (god != null) {
            myTeam.Add("pet_god_id", god.pet_id);
        }

        JSONNode node = JSON.Parse("{}");
        node.Add("lobbyBattle_id", battleNode["lobbyId"]);
        node.Add("battle_id", battleNode["battle_id"]);
        node.Add("my_team", myTeam);

        var CoopLobby = CoopLobbySocket.Instance;
        CoopLobby.pet1 = pet1.SerialId;
        CoopLobby.pet2 = pet2.SerialId;
        if (god != null) {
            CoopLobby.god = god.pet_id;
        }

        if (CoopLobby.coGetRooms != null) {
            CoopLobby.StopCoroutine(CoopLobby.coGetRooms);
        }
        CoopLobby.coJoinRoom = CoopLobby.StartCoroutine(CoopLobby.CallWithRetry(
            "join_lobby_room", node, 20, 0, () => {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("Network_WifiRecommend"), string.Empty, () => {
                GetRooms();
            }, NGUIText.Alignment.Center);
        }));
    }

    /// <summary>
    /// Restarts the room-list poll, so only one is ever active. After four sends with no answer, an
    /// alert is shown, and confirming it starts polling again.
    /// </summary>
    public static void GetRooms() {
        var CoopLobby = CoopLobbySocket.Instance;
        if (CoopLobby.coGetRooms != null) {
            CoopLobby.StopCoroutine(CoopLobby.coGetRooms);
        }
        CoopLobby.coGetRooms = CoopLobby.StartCoroutine(CoopLobby.CallWithRetry(
            "get_lobby_rooms", JSON.Parse("{}"), 5, 3, () => {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("Network_WifiRecommend"), string.Empty, () => {
                GetRooms();
            }, NGUIText.Alignment.Center);
        }));
    }

    /// <summary>
    /// This request has no retry coroutine. OnCountRoom clears callAPI when the answer comes.
    /// </summary>
    public static void GetRoomCount(JSONNode param) {
        var CoopLobby = CoopLobbySocket.Instance;
        CoopLobby.callAPI = true;
        GlobalSocket.Instance.Emit("get_coop_room_count", param ?? JSON.Parse("{}"));
    }

    public void OnCreateRoom(SocketIOEvent e) {
        Utility.hideHalfLoadingIndicator();
        Utility.Log("[SocketIO] OnCreateRoom received: " + e.name + " " + e.data);

        if (GlobalSocket.isSucceedResponse(e.data)) {
            CoopRoomSocket Room = CoopRoomSocket.Instance;
            JSONNode node = JSON.Parse(e.data.ToString());
            Room.battleNode = node["response"]["battle"];
            // Chained assignment: the lobby id is stored on the room socket and also written into
            // the battle node. That node then carries the id that JoinRoom reads as lobbyId.
            Room.lobbyId = Room.battleNode["lobbyId"] = node["response"]["lobbyBattle_id"];
            Room.roomMessage = Room.battleNode["message"] = node["response"]["message"];
        }
        if (onCreateRoom != null) {
            onCreateRoom();
        }
        // Runs on failure as well, so the retry coroutine stops as soon as any answer arrives.
        Instance.callAPI = false;
        Instance.StopCoroutine(Instance.coCreateRoom);
    }
    public void OnJoinRoom(SocketIOEvent e) {
        Utility.hideHalfLoadingIndicator();
        Utility.Log("[SocketIO] OnJoinRoom received: " + e.name + " " + e.data);

        CoopRoomSocket Room = CoopRoomSocket.Instance;
        // Cleared before the success check. A failed join leaves it null, and EnterRoom's join
        // callback reads that as not joined.
        Room.RoomDetailNode = null;
        if (GlobalSocket.isSucceedResponse(e.data)) {
            JSONNode node = JSON.Parse(e.data.ToString());
            JSONNode roomDetail = node["response"]["room_detail"];
            Room.RoomDetailNode = roomDetail;

            // After a successful join, the top navigation bar is made unclickable.
            NavTopBar navTopBar = NavBar.shardedNavBar.navTopBar;
            if (navTopBar != null) {
                navTopBar.disableClick = true;
            }
        }
        if (onJoinRoom != null) {
            onJoinRoom();
        }
        Instance.callAPI = false;
        Instance.StopCoroutine(Instance.coJoinRoom);
    }

    public void OnGetRooms(SocketIOEvent e) {
        Utility.hideHalfLoadingIndicator();
        Utility.Log("[SocketIO] OnGetRooms received: " + e.name + " " + e.data);

        if (GlobalSocket.isSucceedResponse(e.data)) {
            JSONNode node = JSON.Parse(e.data.ToString());
            // roomList is only rebuilt when the response has a rooms object. Otherwise the
            // previous list stays.
            if (node["response"]["rooms"] != null) {
                var myData = MainGameController.RunningGame.playerInfo;
                int nearRoomCount = 0;
                roomList.Clear();
                var rooms = node["response"]["rooms"];
                // Each key is a lobby id. Fields from the holder are copied onto its battle node,
                // so every list entry is a single node that JoinRoom can take as is.
                foreach (var key in rooms.Keys) {
                    var holder = rooms[key];
                    var room = holder["battle"];
                    // append battleNode
                    room["lobbyId"] = new JSONData(key);
                    room["message"] = holder["message"];
                    room["amount"] = holder["amount"];
                    room["room_id"] = holder["room_id"];
                    room["lv"] = holder["lv"];
                    room["owner"] = holder["host_username"].Value;
                    object loaded = room;
                    roomList.Add(loaded);
                    // count room
                    if (room["room_id"] == null || room["room_id"].Value.Length <= 0) {
                        ++nearRoomCount;
                    }
                    if (room["lv"] == null || Mathf.Abs(room["lv"].AsInt - myData.Level) <= Config.coopRoomRankNear) {
                        ++nearRoomCount;
                    }
                }
                CoopRoomCount.Instance.SetRoom(nearRoomCount);
                if (onGetRooms != null) {
                    onGetRooms();
                }
            }
        }
        callAPI = false;
        StopCoroutine(coGetRooms);
    }

    public void OnLeaveRoom(SocketIOEvent e) {
        isInRoom = false;
    }

    public void OnCountRoom(SocketIOEvent e) {
        if (GlobalSocket.isSucceedResponse(e.data)) {
            JSONNode node = JSON.Parse(e.data.ToString());
            JSONNode response = node["response"];
            // roomCount changes only on a successful response. callAPI is cleared either way.
            roomCount = response["room_count"].AsInt;
        }
        callAPI = false;
    }

    /// <summary>
    /// Loops until the socket is registered, connecting and registering on each pass. For an owner,
    /// the room is created first, and the join only happens if the create callback reports a battle
    /// node and a lobby id. A non-owner goes straight to the join. Each wait ends on its callback
    /// or after 30 seconds of Time.time, whichever comes first.
    /// </summary>
    public IEnumerator EnterRoom(JSONNode room, bool owner, string pass, bool nearPlayer, bool hiddenRoom = false) {
        var socket = GlobalSocket.Instance;
        while (!GlobalSocket.Instance.isRegistered) {
            Utility.showLoadingIndicator(false, 0.5f);
            yield return socket.StartCoroutine(GlobalSocket.Connect());
            yield return socket.StartCoroutine(
                socket.CallWithRetry(GlobalSocket.RegisterClient, GlobalSocket.RegisterFail, 30, 5)
                );
            Utility.hideHalfLoadingIndicator();
        }
        if (GlobalSocket.Instance.isRegistered) {
            if (isInRoom) {
                yield return Instance.StartCoroutine(QuitRoom());
            }
            // A non-owner assumes the room exists. For an owner, this becomes true only inside the
            // onCreateRoom callback.
            bool roomExist = !owner;
            if (owner) {
                bool wait = true;
                float timeout = Time.time + 30;
                onCreateRoom = () => {
                    wait = false;
                    isInRoom = false;
                    var roomSocket = GlobalSocket.Room;
                    if (roomSocket != null) {
                        // The created room's lobby id and message are copied into the room node,
                        // because JoinRoom reads lobbyId from that node.
                        room["lobbyId"] = roomSocket.lobbyId;
                        room["message"] = roomSocket.roomMessage;
                        roomExist = roomSocket.battleNode != null && !string.IsNullOrEmpty(roomSocket.lobbyId);
                        isInRoom = true;
                    }
                };
                CreateRoom(room, pass, nearPlayer, hiddenRoom);
                while (wait && Time.time.CompareTo(timeout) < 0) {
                    yield return null;
                }
                // The callback is removed after the wait, so a create response that arrives late
                // only sets variables of this finished run.
                onCreateRoom = null;
            }
            if (roomExist) {
                bool wait = true;
                float timeout = Time.time + 30;
                onJoinRoom = () => {
                    wait = false;
                    isInRoom = false;
                    var roomSocket = GlobalSocket.Room;
                    // A non-null RoomDetailNode means OnJoinRoom saw a successful response. The
                    // room's id, message and password are then copied onto the room socket.
                    if (roomSocket.RoomDetailNode != null) {
                        roomSocket.lobbyId = room["lobbyId"];
                        roomSocket.roomMessage = room["message"];
                        roomSocket.roomPass = pass;
                        isInRoom = true;
                    }
                };
                JoinRoom(room);
                while (wait && Time.time.CompareTo(timeout) < 0) {
                    yield return null;
                }
                onJoinRoom = null;
            }
        }
    }

    /// <summary>
    /// If the waiting-room page is on screen, it is told to quit without prompting and without
    /// going back to the root. Otherwise the room socket leaves directly.
    /// </summary>
    public IEnumerator QuitRoom() {
        if (isInRoom) {
            PagesManager pageMan = MainGameController.RunningGame.pageManager;
            if (pageMan._currentDisplayConetentLayer is CoopRoomWaitingNavPage) {
                var page = pageMan._currentDisplayConetentLayer as CoopRoomWaitingNavPage;
                page.silentQuit = true;
                page.quitToRoot = false;
                page.QuitRoom();
            } else {
                CoopRoomSocket.Leave();
            }
            isInRoom = false;
            while (isInRoom) {
                yield return null;
            }
        }
    }

    static void FailMessage() {
        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("Network_WifiRecommend"), string.Empty, null, NGUIText.Alignment.Center);
    }
}
