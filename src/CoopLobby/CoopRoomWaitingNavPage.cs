/*
 * InitRoom expects CoopBattle, _isRoomOwner and battleNode to be set already. It hooks the room
 * socket's callbacks and the global broadcast handler, shows the room and sends the kizuna pets.
 * Room status updates, and detail broadcasts received by non-owners, redraw the member list.
 * Leaving, the owner quitting, and entering the battle all pass through Unhook, which clears those
 * callbacks so later socket events do not reach this page. OnEnterBattle turns battleNode's users
 * into four battle seats and starts the battle scene.
 */
using System.Collections.Generic;
using SimpleJSON;
using SocketIO;
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;

// the coop room while its members get ready: shows the room the socket hands on, and leaves it or takes it into the battle
public class CoopRoomWaitingNavPage : PageControllerBase
{
    /// <summary>
    /// The room detail last shown. OnClick_Start and OnEnterBattle read its users and owner.
    /// </summary>
    public JSONNode battleNode;
    public BattleObject CoopBattle;
    /// <summary>
    /// Decides whether the Start or the Ready button shows, whether room messages are sent, and
    /// whether the room detail is rebroadcast.
    /// </summary>
    public bool _isRoomOwner;
    public string LobbyId;
    public UIInput InputField;
    public bool isLoaded;
    public bool roomConnected;
    /// <summary>
    /// When true, leaving skips the confirmation and the owner quitting skips the closed-room
    /// alert.
    /// </summary>
    public bool silentQuit;
    /// <summary>
    /// Close pops every layer back to the root when true, and only the current layer otherwise.
    /// </summary>
    public bool quitToRoot = true;

    public UILabel battleName;
    /// <summary>
    /// There are four slots, so members beyond the fourth are not drawn.
    /// </summary>
    public UILabel[] memberNames = new UILabel[4];
    public UISprite[] memberReady = new UISprite[4];
    public UIButton btnReady;
    public UIButton btnStart;
    /// <summary>
    /// Starts false and flips on each Ready tap.
    /// </summary>
    bool isReady;

    public override void pageSignature()
    {
        signature = PageSignature.GuildLobbyNavPage;
    }

    public override void Awake()
    {
        base.Awake();
        startupUIMode = NavBar.NavBarMode._1HiddenBottomBar;
        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
    }

    // the nav bar's chat button opens the room's chat while the room is shown
    public override void didAppear()
    {
        base.didAppear();
        NavBar.shardedNavBar.ShowChatButton(true, false);
    }

    public void InitRoom()
    {
        CoopRoomSocket room = GlobalSocket.Room;
        room.onRoomStatus = OnRoomStatus;
        room.onRoomMessage = OnRoomMessage;
        room.onEnterBattle = OnEnterBattle;
        room.onOwnerQuit = OnOwnerQuit;
        GlobalSocket.Instance.onBoardcast = OnBoardcast;
        // The back button goes through the same leave path as the Leave button.
        backButtonHandler = OnClick_Leave;
        Title = battleName.text = CoopBattle.BattleName;
        // the room's battle, as an invite hands it on (the invite banner reads its name)
        room.battleNode = CoopBattle.JsonData;
        room.battleNode["name"] = CoopBattle.BattleName;
        btnStart.gameObject.SetActive(_isRoomOwner);
        btnReady.gameObject.SetActive(!_isRoomOwner);
        // Draws the battleNode set before InitRoom; if it is null the list stays as it was.
        ShowRoom(battleNode);
        SendKizuna();
    }

    void ShowRoom(JSONNode detail)
    {
        if (detail == null) return;
        battleNode = detail;
        // The order of the keys decides which slot each member fills.
        List<string> users = new List<string>(detail["users"].Keys);
        for (int i = 0; i < memberNames.Length; i++)
        {
            bool has = i < users.Count;
            memberNames[i].text = has ? detail["users"][users[i]]["name"].Value : string.Empty;
            // The owner's mark always shows; other members show theirs only when is_ready is set.
            // For users [A (owner), B not ready], A's mark is on and B's is off.
            memberReady[i].gameObject.SetActive(has && (users[i] == detail["owner"].Value || detail["users"][users[i]]["is_ready"].AsBool));
        }
        isLoaded = true;
    }

    void SendKizuna()
    {
        Dictionary<string, PetSerializedData_v2> pets = MainGameController.RunningGame.playerInfo.PetList;
        CoopLobbySocket lobby = CoopLobbySocket.Instance;
        // Takes the lobby's pet1 and pet2 serials; each one that is non-empty and found in the
        // player's pet list is broadcast.
        foreach (string serial in new[] { lobby.pet1, lobby.pet2 })
            if (!string.IsNullOrEmpty(serial) && pets.ContainsKey(serial))
                CoopRoomSocket.BoardcastRoomKizuna(pets[serial]);
    }

    void OnRoomStatus()
    {
        ShowRoom(GlobalSocket.Room.RoomDetailNode);
        // The owner rebroadcasts the detail, which non-owners pick up as a "bcroomdetail"
        // broadcast.
        if (_isRoomOwner) CoopRoomSocket.BoardcastRoomDetail();
        SendKizuna();
    }

    void OnRoomMessage()
    {
        InputField.value = GlobalSocket.Room.roomMessage;
    }

    void OnBoardcast(SocketIOEvent e)
    {
        JSONNode node = JSON.Parse(e.data.ToString());
        // A reply wrapped with "success" is unwrapped to response.test when present, and to
        // response otherwise.
        if (node["success"] != null) node = node["response"]["test"] != null ? node["response"]["test"] : node["response"];
        string key = node["key"].Value;
        if (key == "roomKizuna")
            CoopBattle.coopKizuna[node["pet"].Value] = node["dat"];
        else if (key == "bcroomdetail" && !_isRoomOwner)
            ShowRoom(GlobalSocket.Room.RoomDetailNode = node["room_detail"]);
    }

    public void OnSubmit_Message()
    {
        // Only the owner's input changes the room message.
        if (_isRoomOwner) CoopRoomSocket.UpdateRoom(InputField.value);
    }

    public void OnClick_Ready()
    {
        isReady = !isReady;
        // The new state is sent to the room every time it changes.
        CoopRoomSocket.Ready(isReady);
    }

    // the second pet (the first is the leader) is changed from the pet list
    public void OnClick_ChangePets()
    {
        CharacterBackpackPage pets = MainSceneController.Instance.GetSummonList().GetComponent<CharacterBackpackPage>();
        pets.setupOnePetMode(true);
        pets.confirmSelection = chosen =>
        {
            CoopLobbySocket lobby = CoopLobbySocket.Instance;
            PlayerData me = MainGameController.RunningGame.playerInfo;
            // The chosen pet replaces pet2 and pet1 stays. pet1 must still be in the player's pet
            // list for the update to go out.
            lobby.pet2 = chosen[0].SerialPetData.SerialId;
            CoopRoomSocket.UpdateTeam(me.PetList[lobby.pet1], me.PetList[lobby.pet2], MyGod(lobby.god));
        };
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pets, null, true);
    }

    GodSerializedData MyGod(string id)
    {
        // Searches the owned gods by pet_id and returns null when none matches.
        foreach (GodSerializedData god in MainGameController.RunningGame.playerInfo.GodPetList.Values)
            if (god.pet_id == id) return god;
        return null;
    }

    public void OnClick_Invite()
    {
        CoopRoomSocket.InviteFriends(true, true);
    }

    public void OnClick_Start()
    {
        // Every member other than the owner must be ready, or an alert shows and nothing is sent.
        foreach (string user in battleNode["users"].Keys)
        {
            if (user != battleNode["owner"].Value && !battleNode["users"][user]["is_ready"].AsBool)
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("coopNotAllReady"));
                return;
            }
        }
        Utility.showLoadingIndicator(false, 0.5f);
        // The battle itself starts later, in OnEnterBattle, when the room calls back.
        CoopRoomSocket.EnterBattle();
    }

    public void OnClick_Leave()
    {
        if (silentQuit) QuitRoom();
        else Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("coopLeaveRoom"), QuitRoom, null);
    }

    public void QuitRoom()
    {
        CoopRoomSocket.Leave();
        // Close unhooks the callbacks and pops the page, so it runs after the leave request.
        Close();
    }

    void OnOwnerQuit()
    {
        if (!silentQuit) Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("coopRoomClosed"));
        Close();
    }

    void Close()
    {
        // Unhooking first keeps socket events from reaching the page while it is being popped.
        Unhook();
        CoopLobbySocket.Instance.isInRoom = false;
        PagesManager pageMan = MainGameController.RunningGame.pageManager;
        if (quitToRoot) pageMan.PopAllToRoot();
        else pageMan.PopCurrentLayer();
    }

    void Unhook()
    {
        roomConnected = false;
        CoopRoomSocket room = GlobalSocket.Room;
        room.onRoomStatus = room.onRoomMessage = room.onEnterBattle = room.onOwnerQuit = null;
        // The broadcast handler is cleared only if it is still this page's own, so a handler set
        // by another page is kept.
        if (GlobalSocket.Instance.onBoardcast == (System.Action<SocketIOEvent>)OnBoardcast) GlobalSocket.Instance.onBoardcast = null;
        backButtonHandler = null;
        // Lets the nav top bar take clicks again.
        NavBar.shardedNavBar.navTopBar.disableClick = false;
    }

    // the room's members and their pets become the coop battle's, seat by seat: seat i goes to member i % count
    void OnEnterBattle()
    {
        CoopRoomSocket room = GlobalSocket.Room;
        PlayerData me = MainGameController.RunningGame.playerInfo;
        JSONNode users = battleNode["users"];
        List<string> ids = new List<string>(users.Keys);
        BattleObject battle = CoopBattle;
        battle.IsCoopBattle = true;
        battle.coopHostId = battleNode["owner"].Value;
        battle.Meta.BattleLogId = room.BattleLogId;
        battle.Meta.BattleCoopId = room.BattleCoopId;
        battle.coopMembers.Clear();
        battle.coopBot.Clear();
        battle.coopPets.Clear();
        battle.coopNames.Clear();
        // Every member's name is recorded, whether or not they get a seat.
        foreach (string id in ids) battle.coopNames[id] = users[id]["name"].Value;
        // With members A, B and C, seats 0 to 3 go to A, B, C, A, and n = seat / 3 gives 0, 0, 0,
        // 1, so seat 3 takes A's second pet. With two members the seats go A, B, A, B with n = 0,
        // 0, 1, 1. There must be at least one user.
        for (int seat = 0; seat < 4; seat++)
        {
            string id = ids[seat % ids.Count];
            JSONNode team = users[id]["my_team"];
            int n = seat / ids.Count;
            string serial = team["pet_serial_ids"][n].Value;
            PetSerializedData_v2 pet = null;
            // The player's own pets come from the local pet list. Other members' pets are built
            // from the team's "pets" JSON, and a seat's pet stays null when neither source has it.
            if (id == me.UserID && me.PetList.ContainsKey(serial)) pet = me.PetList[serial];
            else if (team["pets"][n] != null) pet = new PetSerializedData_v2(team["pets"][n]);
            battle.coopMembers.Add(id);
            // Every seat is marked as not a bot.
            battle.coopBot.Add(false);
            battle.coopPets.Add(pet);
        }
        // The god comes from the player's own team. It is null when the player owns no god with
        // that id.
        battle.coopGod = MyGod(users[me.UserID]["my_team"]["pet_god_id"].Value);
        // gotoBattle is set on the room before the callbacks are unhooked and the battle is
        // prepared.
        room.gotoBattle = true;
        Unhook();
        CoopLobbySocket.Instance.isInRoom = false;
        BattleManager.PrepareBattle(battle, RestorePageId.CoopEvent);
        MainGameController.initBattleScene();
    }
}
