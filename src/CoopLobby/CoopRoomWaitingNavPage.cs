using GameEngine_Battle;
using SimpleJSON;
using UnityEngine;

// The coop room the player waits in: the room's message, ready, the owner's start and leaving. The room's news comes through CoopRoomSocket.
public class CoopRoomWaitingNavPage : PageControllerBase
{
	public JSONNode battleNode;
	public BattleObject CoopBattle;
	public string LobbyId;
	public UIInput InputField;
	public bool _isRoomOwner, isLoaded, roomConnected, silentQuit, quitToRoot = true;
	bool ready;

	public override void pageSignature()
	{
		signature = PageSignature.GuildLobbyNavPage;
	}

	public void InitRoom()
	{
		CoopRoomSocket room = CoopRoomSocket.Instance;
		room.battleNode = battleNode;
		room.onRoomStatus = () => isLoaded = true;
		room.onRoomMessage = () => InputField.value = room.roomMessage;
		room.onOwnerQuit = () => { silentQuit = false; QuitRoom(); };
		room.onEnterBattle = OnEnterBattle;
		title = CoopBattle.BattleName;
		isLoaded = room.RoomDetailNode != null;
	}

	public void OnClick_Ready()
	{
		ready = !ready;
		CoopRoomSocket.Ready(ready);
	}

	public void OnSubmitMessage()
	{
		CoopRoomSocket.UpdateRoom(InputField.value);
	}

	public void OnClick_Start()
	{
		if (_isRoomOwner) CoopRoomSocket.EnterBattle();
	}

	void OnEnterBattle()
	{
		CoopBattle.IsCoopBattle = true;
		if (!_isRoomOwner) CoopBattle.Meta.BattleLogId = CoopRoomSocket.Instance.BattleLogId;
		CoopBattle.Meta.BattleCoopId = CoopRoomSocket.Instance.BattleCoopId;
		BattleManager.PrepareBattle(CoopBattle, RestorePageId.CoopEvent);
		MainGameController.initBattleScene();
	}

	public void QuitRoom()
	{
		if (roomConnected) CoopRoomSocket.Leave();
		roomConnected = false;
		CoopLobbySocket.Instance.isInRoom = false;
		if (silentQuit) return;
		if (quitToRoot) MainGameController.RunningGame.pageManager.PopAllToRoot();
		else MainGameController.RunningGame.pageManager.PopCurrentLayer();
	}
}
