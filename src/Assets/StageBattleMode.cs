/*
 * Runs the mode panel shown after a coop battle cell is picked. Toggle lifts the chosen bar to
 * topPosition while the stage list fades, then fades in the whole panel; MoveOut fades the panel
 * out and returns the bar to the list. isToggleing and isShowing gate both, so only one transition
 * runs at a time, and each direction needs the state the other leaves. Solo play goes through
 * StageSelectionLayer, while room creation and quick join both end in EnterRoom, which opens the
 * room waiting page after the socket enters the room.
 */
using System.Collections;

using System.Collections.Generic;

using SimpleJSON;

using UnityEngine;

public class StageBattleMode : MonoBehaviour
{

	[Header("UI")]
	public UIWidget whole;
	public UIWidget modeSingle;
	public UIWidget modeCreate;
	public UIWidget modeQuick;
	public bool isToggleing;
	public bool isShowing;
	public JSONNode SelectBattle;

	[Header("Stage bar")] 
	public GameObject SelectBar;
	public UIWidget barPanel;
	public Transform barTable;
	/// <summary>
	/// Bar's world position before MoveToTop; MoveToOrigin returns the bar here, so MoveToTop must
	/// have run first.
	/// </summary>
	public Vector3 barPosition;
	public AnimationCurve moveCurve;

	[Header("In/Out")]
	public float fadeTime = 0.3f;
	/// <summary>
	/// FadeIn slides whole from local y ya to yb (-100 to -15) while fading in; FadeOut scales it
	/// from sa to sb (1 to 0.85) while fading out.
	/// </summary>
	public float ya = -100f;
	public float yb = -15f;
	public float sa = 1f;
	public float sb = 0.85f;
	public Vector3 topPosition = new Vector3(0f, 0.124405f, 0f);
	public float moveTime = 0.2f;

	[Header("Coop")]
	public GameObject coopRoomPrefab;
	public CoopCreateRoomPopup createRoomPopup;
	/// <summary>
	/// Non-null while SocketAndEnter runs; EnterRoom ignores calls until that coroutine clears it
	/// at its end.
	/// </summary>
	public Coroutine coEntering;
	public bool fakeCoop;

	/// <summary>
	/// Restores the hidden state with the stage list visible; it overwrites topPosition and the
	/// slide range, so inspector values for those do not survive a Toggle.
	/// </summary>
	public void Reset()
	{
		isToggleing = false;
		isShowing = false;
		topPosition = new Vector3(0f, 0.167254f, 0f);
		ya = -100f;
		yb = -15f;
		barPanel.gameObject.SetActive(true);
		barTable.gameObject.SetActive(true);
		barPanel.alpha = 1f;
		whole.gameObject.SetActive(false);
	}

	public IEnumerator MoveToTop(GameObject bar)
	{
		// Moving the bar out of barTable keeps it visible when StartIn later deactivates the list
		// containers; the off/on toggle re-runs its disable and enable callbacks under the new
		// parent.
		bar.transform.parent = transform;
		bar.gameObject.SetActive(false);
		bar.gameObject.SetActive(true);
		Vector3 origin = barPosition = bar.transform.position;
		Vector3 _top = topPosition;
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		float start = Time.time;
		float end = start + fadeTime;
		// t runs 0 to 1 over fadeTime; with 0.3 s, halfway gives t 0.5, list alpha 0.5 and a
		// position taken from moveCurve(0.5). With fadeTime 0 the loop is skipped and the snap
		// below places the bar.
		while(Time.time.CompareTo(end) < 0)
		{
			float t = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
			barPanel.alpha = 1f - t;
			t = moveCurve.Evaluate(t);
			bar.transform.position = Vector3.Lerp(origin, _top, t);
			yield return eof;
		}
		bar.transform.position = _top;
	}

	public IEnumerator MoveToOrigin(GameObject bar)
	{
		Vector3 origin = topPosition;
		Vector3 _origin = barPosition;
		// Two phases: the bar slides back while the list stays transparent, then the list fades
		// in; the bar rejoins barTable only after both.
		barPanel.alpha = 0f;
		bar.GetComponent<UIWidget>().ParentHasChanged();
		barPanel.gameObject.SetActive(true);
		barTable.gameObject.SetActive(true);
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		float start = Time.time;
		float end = start + fadeTime;
		while(Time.time.CompareTo(end) < 0)
		{
			float t = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
			bar.transform.position = Vector3.Lerp(origin, _origin, t);
			yield return eof;
		}
		start = Time.time;
		end = start + fadeTime;
		while(Time.time.CompareTo(end) < 0)
		{
			float t = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
			barPanel.alpha = t;
			yield return eof;
		}
		bar.transform.parent = barTable;
		bar.transform.position = _origin;
	}

	public IEnumerator FadeIn()
	{
		Vector3 origin = new Vector3(0f, ya, 0f);
		Vector3 idle = new Vector3(0f, yb, 0f);
		whole.alpha = 0f;
		whole.transform.localPosition = origin;
		whole.transform.localScale = Vector3.one;
		whole.gameObject.SetActive(true);
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		float start = Time.time;
		float end = start + fadeTime;
		while(Time.time.CompareTo(end) < 0)
		{
			float t = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
			whole.alpha = t;
			whole.transform.localPosition = Vector3.Lerp(origin, idle, t);
			yield return eof;
		}
		whole.alpha = 1f;
		whole.transform.localPosition = idle;
	}

	public IEnumerator FadeOut()
	{
		Vector3 origin = new Vector3(sa, sa, 1f);
		Vector3 idle = new Vector3(sb, sb, 1f);
		whole.alpha = 1f;
		whole.transform.localScale = origin;
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		float start = Time.time;
		float end = start + fadeTime;
		while(Time.time.CompareTo(end) < 0)
		{
			float t = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
			whole.alpha = 1f - t;
			whole.transform.localScale = Vector3.Lerp(origin, idle, t);
			yield return eof;
		}
		whole.alpha = 0f;
		whole.transform.localScale = idle;
		whole.gameObject.SetActive(false);
	}

	internal void Toggle(GameObject bar, JSONNode battleNode)
	{
		if(isToggleing)
			return;
		if(isShowing)
			return;

		Reset();
		isToggleing = true;
		SelectBar = bar;
		SelectBattle = battleNode;

		StopAllCoroutines();

		if(whole.gameObject.activeInHierarchy == false)
			StartCoroutine(StartIn(bar));
	}

	internal void MoveOut()
	{
		if(SelectBar == null)
			return;
		if(isToggleing)
			return;
		if(!isShowing)
			return;

		isToggleing = true;
		StopAllCoroutines();
		StartCoroutine(StartOut(SelectBar));
	}

	IEnumerator StartIn(GameObject bar)
	{
		// Yielding a started coroutine waits for it to finish, so the bar move, the panel fade and
		// the hiding of the list happen in strict order.
		yield return StartCoroutine(MoveToTop(bar));
		yield return StartCoroutine(FadeIn());
		barPanel.gameObject.SetActive(false);
		barTable.gameObject.SetActive(false);
		isToggleing = false;

		fakeCoop = false;
		if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.Stage3EliteBattle)
		{
			fakeCoop = true;
			MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(modeCreate, TutorialManager.TutorialMode.Forcibly);
		}

		isShowing = true;
	}

	IEnumerator StartOut(GameObject bar)
	{
		yield return StartCoroutine(FadeOut());
		yield return StartCoroutine(MoveToOrigin(bar));
		isToggleing = false;
		isShowing = false;
	}

	public void OnClick_Single()
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;
		StageSelectionLayer select = GetComponentInParent<StageSelectionLayer>();
		GameEngine_Battle.BattleObject bObj = SelectBar.GetComponent<BattleSelectionCell>().BattleObj;
		int needAP = bObj.Meta.ApCost;
		CheckAPBeforeBattle checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
		// The callback compares AP with the cost again and does nothing when it is short.
		checkAP.CheckAP(needAP, delegate
		{
			if(me.APAmount >= needAP)
			{
				bObj.IsCoopBattle = false;
				select.enterBattle(bObj);
			}
		});
	}
	
	public void OnClick_CreateRoom()
	{
		GameEngine_Battle.BattleObject bObj = SelectBar.GetComponent<BattleSelectionCell>().BattleObj;
		PlayerData me = MainGameController.RunningGame.playerInfo;
		int needAP = bObj.Meta.ApCost;
		CheckAPBeforeBattle checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
		checkAP.CheckAP(needAP, delegate
		{
			if(me.APAmount >= needAP)
			{
				// The popup is created once and cached; after the stage page destroys it, Unity's
				// null comparison is true again and a fresh one is loaded.
				if(createRoomPopup == null)
				{
					GameObject popup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/StageSelection/CoopCreateRoomPopup") as GameObject, false);
					createRoomPopup = popup.GetComponent<CoopCreateRoomPopup>();
				}
				createRoomPopup.Setup(delegate
				{
					string pass = string.Empty;
					bool nearPlayer = false;
					// Rank-near wins over the password option; with neither option chosen, the
					// room gets an empty password.
					if(createRoomPopup.shouldRankNear)
						nearPlayer = true;
					else if(createRoomPopup.withPassword)
					{
						pass = createRoomPopup.password;
					}
					EnterRoom(SelectBattle, true, pass, nearPlayer);
				});
			}
		});
	}

	public void OnClick_QuickJoin()
	{
		Utility.showLoadingIndicator(false, 0f);
		StartCoroutine(QuickJoin());
	}
	
	public IEnumerator QuickJoin()
	{
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		bool wait = false;
		SocketIO.SocketIOComponent socket = GlobalSocket.Socket;
		// An unregistered socket gets auto connect, a half-second wait, then registration, and is
		// then polled each frame until it reports registered.
		if(!GlobalSocket.Instance.isRegistered)
		{
			socket.autoConnect = true;
			yield return new WaitForSeconds(0.5f);
			GlobalSocket.RegisterClient();
			while(!GlobalSocket.Instance.isRegistered)
				yield return eof;
		}

		GameEngine_Battle.BattleObject target = new GameEngine_Battle.BattleObject(SelectBattle);

		List<JSONNode> toJoin = new List<JSONNode>();
		// Keeps only rooms whose battle id matches the selected battle, then clears wait to
		// release the loop below.
		CoopLobbySocket.Instance.onGetRooms = delegate
		{
			foreach(JSONNode roomListNode in CoopLobbySocket.Instance.roomList)
			{
				if(roomListNode != null)
				{
					GameEngine_Battle.BattleObject bObj = new GameEngine_Battle.BattleObject(roomListNode);
					if(bObj != null && bObj.BattleId == target.BattleId)
					{
						toJoin.Add(roomListNode);
					}
				}
			}
			wait = false;
		};

		wait = true;
		CoopLobbySocket.GetRooms();

		while(wait)
			yield return eof;

		JSONNode final = null;
		if(toJoin.Count > 0)
		{
			// Picks among about the first half of the matches; Random.Range excludes its upper
			// bound, so 5 matches give upper 3 and index 0 to 2, and 1 match gives index 0.
			int upper = toJoin.Count / 2 + 1;
			int idx = UnityEngine.Random.Range(0, upper);
			final = toJoin[idx];
		}


		// Detach the callback so later room list updates no longer add to this list.
		CoopLobbySocket.Instance.onGetRooms = null;
		Utility.hideHalfLoadingIndicator();

		// Without a match, the config flag decides between creating an owned room for the selected
		// battle and showing an alert.
		if(final != null)
		{
			EnterRoom(final, false);
		}
		else if(Config.coopFailJoinAndCreate)
		{
			EnterRoom(SelectBattle, true);
		}
		else
		{
			Utility.ShowAlertMessageBox(string.Empty, "暫時未有適合房間，請稍後再試。");
		}
	}

	public void EnterRoom(JSONNode room, bool owner, string pass = "", bool nearPlayer = false)
	{
		if(coEntering == null)
		{
			Utility.showLoadingIndicator();
			coEntering = StartCoroutine(SocketAndEnter(room, owner, pass, nearPlayer));
		}
	}

	public IEnumerator SocketAndEnter(JSONNode room, bool owner, string pass, bool nearPlayer)
	{
		// GlobalSocket.Room is read only after the lobby entry finishes, for the detail node,
		// lobby id and message.
		yield return StartCoroutine(CoopLobbySocket.Instance.EnterRoom(room, owner, pass, nearPlayer, fakeCoop));
		GameObject go = Instantiate(coopRoomPrefab);
		CoopRoomWaitingNavPage navPage = go.GetComponent<CoopRoomWaitingNavPage>();
		navPage.battleNode = GlobalSocket.Room.RoomDetailNode;
		navPage.CoopBattle = new GameEngine_Battle.BattleObject(room);
		navPage._isRoomOwner = owner;
		navPage.LobbyId = GlobalSocket.Room.lobbyId;
		navPage.InputField.value = GlobalSocket.Room.roomMessage;
		navPage.InitRoom();
		navPage.roomConnected = true;

		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(navPage);
		Utility.hideHalfLoadingIndicator();
		coEntering = null;
	}
}
