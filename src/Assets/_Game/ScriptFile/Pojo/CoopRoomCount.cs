/*
 * Polls the number of open coop rooms through the coop lobby socket every interval seconds, and
 * only while Config.showHasCoopRoom enables the component. The count then drives the room
 * indicator on the main page and the coop help message in the bottom nav bar. co holds the running
 * request coroutine, so at most one poll runs at a time, and each coroutine resets co when it
 * finishes.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class CoopRoomCount : MonoBehaviour {
	public static CoopRoomCount Instance {
		get {
			MainSceneController m = MainSceneController.Instance;
			if (m != null)
				return m.GetComponentInChildren<CoopRoomCount> ();
			return null;
		}
	}
    public const string api = "coop_battle/get_coop_room_count";
	public float interval = 5f;
	public float next = 0f;
    public int AvailableRoom = 0;
	public Coroutine co;

	void Start () {
		interval = 5f;
		this.enabled = Config.showHasCoopRoom;
		this.next = Time.time + 5f;
	}

	void Update ()
	{
		// The next poll time moves forward even when the request below is skipped.
		if(Time.time.CompareTo(this.next) >= 0) {
			this.next = Time.time + this.interval;
			
			// canContact ends up true when the request must be skipped: while the loading screen
			// shows or the global socket is not registered.
			bool canContact = false;
			canContact |= SceneLoading.isShowLoading;
			canContact |= GlobalSocket.Instance.isRegistered == false;
			
			if(canContact == false && this.co == null) {
				this.co = StartCoroutine(CallSocket());
			}
		}
	}

	/// <summary>
	/// This is the HTTP variant. On failure it leaves AvailableRoom and the indicators unchanged,
	/// and it clears co either way.
	/// </summary>
	IEnumerator CallAPI ()
	{
		bool wait = true;
		bool fail = false;
		int room = 0;
		APIRequest apiRequest = new APIRequest(api, NetworkHandler.HTTP_METHOD_GET);
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate(JSONNode responseJSONNode) {
			if(responseJSONNode["room_count"] != null)
				room = responseJSONNode["room_count"].AsInt;
			wait = false;
		}, delegate (WWW www, APIError apiError){
			wait = false;
			fail = true;
		}, 15f, 30);
		while(wait) {
			yield return null;
		}
		if(!fail) {
			SetRoom(room);
			this.AvailableRoom = room;
		}
		this.co = null;
		yield break;
	}

	IEnumerator CallSocket ()
	{
		float time = Time.time;
		CoopLobbySocket.GetRoomCount(null);
		// Waits until the lobby clears callAPI or 10 seconds pass. On timeout the old count is
		// kept.
		while(CoopLobbySocket.Instance.callAPI && (Time.time - time).CompareTo(10f) < 0) {
			yield return null;
		}
		CoopLobbySocket lobby = CoopLobbySocket.Instance;
		if(lobby.callAPI == false) {
			int room = lobby.roomCount;
			SetRoom(room);
			this.AvailableRoom = room;
		}
		this.co = null;
		yield break;
	}
	
	/// <summary>
	/// Sets the room.
	/// </summary>
	public void SetRoom(int count) {
		GameObject helpMessageObj = null;
		GameObject hasRoom = null;
		
		PagesManager pm = MainGameController.RunningGame.pageManager;
		
		// hasRoom is only found on the main page, so other pages toggle only the help message.
		if(pm._currentDisplayConetentLayer is MainPageController)
		{
			MainPageController mainPage = (pm._currentDisplayConetentLayer as MainPageController);
			hasRoom = mainPage.coopHasRoom.gameObject;
		}
		///特定活動獲取人數時減掉"自己創房間但是還沒有進入房間的情形"
		else if(pm._currentDisplayConetentLayer is CoopRoomWaitingNavPage)
		{
			CoopRoomWaitingNavPage coopRoom = (pm._currentDisplayConetentLayer as CoopRoomWaitingNavPage);
			if (coopRoom._isRoomOwner)
			{
				count--;
			}
		}
		
		if(NavBar.shardedNavBar != null)
		{
			NavBottomBar n = NavBar.shardedNavBar.navBottomBar;
			helpMessageObj = n.coopHelpMessage.gameObject;

			//烈焰挑戰教學未完成，卻想成為房主
			if(!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.Stage3EliteBattle).AsBool() 
			   && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.CoopBattle))
			{
				if(hasRoom != null)
				    hasRoom.SetActive(false);
		
				if(helpMessageObj != null)
				   helpMessageObj.SetActive(false);
			}
			else
			{
				// For example, a room owner on the waiting page with count 1 gets 0 after the
				// decrement, so the help message is hidden.
				if(hasRoom != null)
				    hasRoom.SetActive(count > 0);

				if(helpMessageObj != null)
				   helpMessageObj.SetActive(count > 0);
			}
		}
	}
}
