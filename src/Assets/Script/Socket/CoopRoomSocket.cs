/*
 * Client side of a co-op battle room over the shared Socket.IO connection. The static methods
 * build small JSON payloads and send them straight through GlobalSocket.Socket, without the
 * registration wait that GlobalSocket.Emit adds. Start subscribes four handlers. They store the
 * server's room data in public fields (message, room detail, battle IDs) and then fire the
 * matching Action callbacks, so UI code should read those fields inside the callbacks.
 * InviteFriends and BoardcastRoomDetail rely on battleNode and RoomDetailNode having been filled
 * beforehand.
 */
using UnityEngine;
using System;
using SimpleJSON;
using SocketIO;
using GameEngine_Pet;

public class CoopRoomSocket : MonoBehaviour
{
    public bool gotoBattle = false;
    public JSONNode battleNode;
    public string lobbyId;
    public string roomPass;
    public string roomMessage;
    public JSONNode RoomDetailNode;
    public Action onRoomMessage;
    public Action onRoomStatus;
    public Action onEnterBattle;
    public Action onOwnerQuit;
    public string BattleLogId;
    public string BattleCoopId;

    /// <summary>
    /// Resolves through GlobalSocket.Room, which searches the socket object's children, so this
    /// component must sit under that object to be found.
    /// </summary>
    public static CoopRoomSocket Instance { get { return GlobalSocket.Room; }}

    void Start()
    {
        SocketIOComponent m_SocketIO = GlobalSocket.Socket;
        m_SocketIO.On("room_status_response", OnRoomStatusChangedReponse);
        m_SocketIO.On("battle_enter_response", OnEnterBattleReponse);
        m_SocketIO.On("quit_room_response", OnRoomOwnerQuitReponse);
        m_SocketIO.On("room_message_response", OnRoomMessageReponse);
    }

    public static void Ready(bool ready)
    {
        JSONNode node = JSON.Parse(@"{}");
        node["is_ready"] = new JSONData(ready);

        Utility.Log("user_ready: " + node.ToString());
        GlobalSocket.Socket.Emit("user_ready", node);
    }

    public static void UpdateRoom(string message)
    {
        JSONNode node = JSON.Parse(@"{}");
        node["message"] = message;

        Utility.Log("update_lobby_message: " + node.ToString());
        GlobalSocket.Socket.Emit("update_lobby_message", node);
    }

    public static void UpdateTeam(PetSerializedData_v2 pet1, PetSerializedData_v2 pet2, GodSerializedData god)
    {
        JSONNode node = JSON.Parse(@"{}");
        JSONArray array = new JSONArray();
        // Null pets are skipped, so pet_serial_ids holds zero to two serial IDs, and the god ID
        // key is present only when a god is given.
        if (pet1 != null) array.Add(pet1.SerialId);
        if (pet2 != null) array.Add(pet2.SerialId);
        node.Add(@"pet_serial_ids", array);
        if (god != null)
            node.Add(@"pet_god_id", god.pet_id);

        JSONNode node2 = JSON.Parse(@"{}");
        node2["my_team"] = node;

        GlobalSocket.Socket.Emit("edit_pet", node2);
    }

    public static void EnterBattle()
    {
        JSONNode node = JSON.Parse(@"{}");

        Utility.Log("battle_enter: " + node.ToString());
        GlobalSocket.Socket.Emit("battle_enter", node);
    }

    public static void Leave()
    {
        JSONNode node = JSON.Parse(@"{}");

        Utility.Log("leave_lobby_room: " + node.ToString());
        GlobalSocket.Socket.Emit("leave_lobby_room", node);
    }

    public static void InviteFriends(bool friend, bool guild)
    {
        JSONNode node = JSON.Parse(@"{}");

        // Flags travel as the strings "1" and "0", not as JSON booleans.
        node["friends"] = friend ? "1" : "0";
        node["guild"] = guild ? "1" : "0";

        JSONNode battleNode = Instance.battleNode;
        JSONNode presetsNode = JSON.Parse(@"{}");
        string[] presetKeys = new [] { "battle_id", "battle_number", "name" };
        foreach (string key in presetKeys) presetsNode[key] = battleNode[key];
        // Only battle_id, battle_number and name are copied, and the result is stored as JSON text
        // inside a string field; GlobalSocket.OnRoomInvite parses that text back with JSON.Parse.
        node["param"] = presetsNode.ToString();

        GlobalSocket.Socket.Emit("invite_friends", node);
    }

    // on socket response or callbacks
    public void OnRoomMessageReponse(SocketIOEvent e)
    {
        Utility.hideHalfLoadingIndicator();

        Utility.Log("[SocketIO] OnRoomMessageReponse received: " + e.name + " " + e.data);
        // Unlike the other handlers, this one reads the message without checking for success.
        roomMessage = e.data["response"]["room_detail"]["message"].str;

        if (onRoomMessage != null)
            onRoomMessage();
    }

    public void OnRoomStatusChangedReponse(SocketIOEvent e)
    {
        Utility.hideHalfLoadingIndicator();

        Utility.Log("[SocketIO] OnRoomStatusChangedReponse received: " + e.name + " " + e.data);
        // e.data is a JSONObject, so this calls the overload that returns false without showing an
        // alert.
        if (GlobalSocket.isSucceedResponse(e.data))
        {
            JSONNode node = JSON.Parse(e.data.ToString());
            RoomDetailNode = node["response"]["room_detail"];

            if (onRoomStatus != null)
                onRoomStatus();
        }
    }

    public void OnEnterBattleReponse(SocketIOEvent e)
    {
        Utility.hideHalfLoadingIndicator();

        Utility.Log("[SocketIO] OnEnterBattleReponse received: " + e.name + " " + e.data);
        if (GlobalSocket.isSucceedResponse(e.data))
        {
            JSONNode node = JSON.Parse(e.data.ToString());
            // Missing IDs become empty strings rather than keeping values from an earlier battle.
            if (node["response"]["battle_log_id"] != null)
                BattleLogId = (string)node["response"]["battle_log_id"];
            else
                BattleLogId = string.Empty;

            if (node["response"]["battle_coop_id"] != null)
                BattleCoopId = (string)node["response"]["battle_coop_id"];
            else
                BattleCoopId = string.Empty;

            if (node["response"]["timestamp"] != null)
            {
                int serverTime = 0;
                // The timestamp must parse as an int; otherwise the clock fields keep their
                // previous values. timeOffset is server minus local time: a server time of 1000
                // and a local time of 990 give 10.
                if (int.TryParse(node["response"]["timestamp"].Value, out serverTime))
                {
                    var sock = GlobalSocket.Instance;
                    sock.serverTime = serverTime;
                    sock.localTime = Utility.CurrentUnixTime(false, true);
                    sock.timeOffset = sock.serverTime - sock.localTime;
                    sock.timeTune = true;
                }
            }

            if (onEnterBattle != null)
                onEnterBattle();
        }
    }

    public void OnRoomOwnerQuitReponse(SocketIOEvent e)
    {
        // The lobby's in-room flag is cleared before the callback, so handlers already see the
        // player as outside the room.
        CoopLobbySocket.Instance.isInRoom = false;
        if (onOwnerQuit != null)
            onOwnerQuit();
    }

    internal static void BoardcastRoomDetail()
    {
        JSONNode node = JSON.Parse(@"{}");
        node["key"] = @"bcroomdetail";
        // Relayed to other clients as a test_socket broadcast keyed bcroomdetail, carrying the
        // last stored room detail.
        node["room_detail"] = Instance.RoomDetailNode;

        GlobalSocket.Boardcast(node);
    }

    internal static void BoardcastRoomKizuna(PetSerializedData_v2 pet)
    {
        JSONNode node = JSON.Parse(@"{}");
        node["key"] = @"roomKizuna";
        node["pet"] = pet.SerialId;
        node["dat"] = KizunaManager.PetToJson(pet);

        GlobalSocket.Boardcast(node);
    }
}
