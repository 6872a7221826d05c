/*
 * Notice that invites the player into a co-op room. Set writes the stage label from battle JSON,
 * and clicking join runs one JoinRoom coroutine at a time. JoinRoom makes sure the global socket
 * is registered, leaves any current lobby room and refreshes the room list. It then finds the room
 * whose lobbyId equals roomId and enters it, pushing the room waiting page, or shows an alert if
 * no room matches.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class NoticeCoop : NoticeBasic
{
    public UILabel title;
    public UILabel stage;
    public UILabel stageType;
    public ImageFromFile iconLoader;
    public GameObject coopRoomPrefab;
    public Coroutine coEntering;
    [Header("- Room Data -")]
    public string roomId = string.Empty;

    /// <summary>
    /// A null battle leaves the labels untouched. Story battles prefix the battle number, so type
    /// story, number 3 and name Forest give 3 Forest, while other types show only the name.
    /// </summary>
    public void Set(JSONNode battle)
    {
        if (battle != null)
        {
            string stageText = string.Empty;
            bool isStory = false;
            if (battle["type"] != null)
            {
                isStory = battle["type"].Value == "story";
            }
            if (isStory && battle["battle_number"] != null)
            {
                stageText = stageText + battle["battle_number"].Value + " ";
            }
            if (battle["name"] != null)
            {
                stageText += battle["name"].Value;
            }
            stage.text = stageText;
        }
    }

    public void OnClick_Join()
    {
        if (coEntering == null)
        {
            coEntering = StartCoroutine(JoinRoom());
        }
    }

    private IEnumerator JoinRoom()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        SocketIO.SocketIOComponent socket = GlobalSocket.Socket;
        // Registration is requested only when not yet registered, after enabling auto-connect and
        // a half-second pause. The coroutine then waits frame by frame until registration
        // succeeds.
        if (!GlobalSocket.Instance.isRegistered)
        {
            socket.autoConnect = true;
            yield return new WaitForSeconds(0.5f);
            GlobalSocket.RegisterClient();
            while (!GlobalSocket.Instance.isRegistered)
            {
                yield return eof;
            }
        }

        Utility.showLoadingIndicator(false, 0.5f);
        CoopLobbySocket lobby = CoopLobbySocket.Instance;
        if (lobby.isInRoom)
        {
            yield return StartCoroutine(lobby.QuitRoom());
        }

        // Waits one second before fetching rooms, then polls lobby.callAPI until the request
        // clears.
        Utility.showLoadingIndicator(false, 0.5f);
        yield return new WaitForSeconds(1f);
        CoopLobbySocket.GetRooms();
        while (lobby.callAPI)
        {
            yield return eof;
        }

        JSONNode room = null;
        string pass = string.Empty;
        foreach (JSONNode item in lobby.roomList)
        {
            // Rooms are matched by exact lobbyId; the password is taken from the entry when
            // present, else stays empty.
            if (item != null && item["lobbyId"] != null && item["lobbyId"].Value.Equals(roomId))
            {
                room = item;
                if (item["pass"] != null)
                {
                    pass = item["pass"].Value;
                }
                break;
            }
        }

        if (room != null)
        {
            Utility.showLoadingIndicator(false, 0.5f);
            yield return StartCoroutine(SocketAndEnter(room, pass));
        }
        else
        {
            Utility.ShowAlertMessageBox(string.Empty, "無法進入，房間已關閉。", string.Empty, null, NGUIText.Alignment.Center);
        }

        Utility.hideHalfLoadingIndicator();
        // Clearing coEntering re-enables joining after either outcome.
        coEntering = null;
    }

    public IEnumerator SocketAndEnter(JSONNode room, string pass)
    {
        // The waiting page is built only after EnterRoom completes, since it reads the room
        // detail, lobby id and message from GlobalSocket.Room, as a non-owner.
        yield return StartCoroutine(CoopLobbySocket.Instance.EnterRoom(room, false, pass, false, false));
        GameObject go = Instantiate<GameObject>(coopRoomPrefab);
        CoopRoomWaitingNavPage navPage = go.GetComponent<CoopRoomWaitingNavPage>();
        navPage.battleNode = GlobalSocket.Room.RoomDetailNode;
        navPage.CoopBattle = new GameEngine_Battle.BattleObject(room);
        navPage._isRoomOwner = false;
        navPage.LobbyId = GlobalSocket.Room.lobbyId;
        navPage.InputField.value = GlobalSocket.Room.roomMessage;
        navPage.InitRoom();
        navPage.roomConnected = true;
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(navPage, null, true);
    }
}
