/*
 * A guild chat page that fetches message history while loading, then polls for newer entries every
 * 15 seconds once shown. setupHistory turns message nodes into bubbles stored in bubbleDict by
 * chat ID, removes the lowest IDs beyond Config.chatRoomMaxMessage, and re-parents the bubbles
 * under the table in ID order. creatingList keeps a second build from starting while one runs, and
 * currentChatID carries the highest log ID seen into the next poll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class GuildChatRoomPage : PageControllerBase {

	public override void pageSignature ()
	{
		signature = PageSignature.GuildChatRoomPage;
	}

	[SerializeField]
	private UIScrollView 		scrollView;
	[SerializeField]
	private UITable				table;
	[SerializeField]
	private SymeniaDragScrollView _dragScrollView;
	[SerializeField]
	private UIProgressBar		progressBar;
	[SerializeField]
	private GameObject			chatBubblePrefab;
	[SerializeField]
	private GameObject			manageMessagePrefab;

	public bool 							creatingList;
	protected string						saveKey;
	private Dictionary<int, ChatBubble_Room> bubbleDict		= new Dictionary<int, ChatBubble_Room>();
	/// <summary>
	/// Only the first history load is capped while nodes are read; later loads add every new node
	/// and rely on the trim.
	/// </summary>
	private bool							isFirstSetHistory	= true;

	/// <summary>
	/// Stays -1 until history is read; the poll sends it as log_id.
	/// </summary>
	public int	currentChatID = -1;
	// Use this for initialization
	void Start () {
		Title = "公會聊天室";
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		// Scoped to user and guild, for example "u7_12_chatID".
		saveKey = playerData.UserID + "_" + playerData.GuildId.ToString() + "_chatID";
		// The page is destroyed when popped, which also stops coroutines running on it.
		destroyWhenPop = true;
	}

	void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
	}

	protected override IEnumerator loading ()
	{		
		bool isGetHistoryEnd = false;
		Hashtable param = new Hashtable();
		param.Add("log_id", 0);
		var apiRequest = new APIRequest(APIPath.GuildChatRoom_GetHistory, NetworkHandler.HTTP_METHOD_POST, param);
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
		                                                 {
			// Builds history only when both message and join_date are present. The flag is set
			// either way, so loading stops waiting.
			if (responseJSONNode["message"] != null
			    && responseJSONNode["join_date"] != null)
			{
				StartCoroutine(setupHistory(responseJSONNode["message"], responseJSONNode["join_date"].AsInt));
			}
			isGetHistoryEnd = true;
		},
		                                                 (www, ae) =>
		                                                 {
			Utility.Trace("Update chat room fail!!!!!");		
			isGetHistoryEnd = true;
			Utility.hideHalfLoadingIndicator();
		}, 15f, 30);
		// loading waits for the reply only, not for setupHistory, which goes on as its own
		// coroutine.
		while (!isGetHistoryEnd)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	public override void didDisappear ()
	{
		base.didDisappear ();		
		NavBar.shardedNavBar.ShowChatButton(MainGameController.RunningGame.playerInfo.guildData != null, true);
	}
	
	public override void didAppear ()
	{
		NavBar.shardedNavBar.navTitleBar.Visible(true, true);		
		StartCoroutine(getNewMessageLoop());
	}

	public IEnumerator setupHistory(JSONNode historyNode, int joinGuildTime = 0)
	{
		// While a build is running, a new call returns at once and its batch is dropped.
		if (historyNode.AsArray != null && !creatingList) {
			Utility.showLoadingIndicator(false, 0.5f);
			creatingList = true;
			int lastID = 0;
			bool hasChange = false;
			int i = 0;
			currentChatID = 0;
			foreach (JSONNode chatNode in historyNode.AsArray) {
				// Keeps the largest log ID seen and saves it for every node read, including the
				// node that ends the loop.
				lastID = currentChatID = Mathf.Max(chatNode["log_id"].AsInt, lastID);
				PlayerPrefs.SetInt(saveKey, lastID);
				// The first node that is already in bubbleDict, or dated before join_date, ends
				// the loop, and later nodes are not read.
				if (!bubbleDict.ContainsKey(chatNode["log_id"].AsInt)
				    && joinGuildTime <= chatNode["log_date"].AsInt) {
					if (!isFirstSetHistory 
					    || (isFirstSetHistory && bubbleDict.Count < Config.chatRoomMaxMessage)) {
						GameObject obj = null;
						int actionId = chatNode["action_id"].AsInt;
						// action_id 9 makes a chat bubble, 1 and 2 make nothing, and any other
						// value makes a management message.
						if (actionId == 9) {
							obj = Instantiate(chatBubblePrefab) as GameObject;
						} else if (actionId != 1 && actionId != 2) {
							obj = Instantiate(manageMessagePrefab) as GameObject;
						}
						if (obj != null) {
							// New objects wait far off-screen until the table positions them.
							obj.transform.localPosition = new Vector3(-5000f, -5000f, 0f);
							var bubble = obj.GetComponent<ChatBubble_Room>();
							if (bubble != null) {
								bubble.setupBubble(chatNode);
								bubbleDict[bubble.chatID] = bubble;
							}
							hasChange = true;
						}
						yield return null;
					} else {
						break;
					}
				} else {
					break;
				}
				i++;
				// Besides yielding after each new bubble, it waits for frame end every 10 nodes to
				// spread the work over frames.
				if (i % 10 == 0) {
					yield return new WaitForEndOfFrame();
				}
			}
			isFirstSetHistory = false;
			// Removes bubbles in ascending ID order. If the limit were 50 and 53 bubbles existed,
			// the three lowest IDs would be destroyed.
			if (bubbleDict.Count > Config.chatRoomMaxMessage) {
				List<int> keys = new List<int>(bubbleDict.Keys);
				keys.Sort();
				while (keys.Count > Config.chatRoomMaxMessage) {
					int key = keys[0];
					ChatBubble_Room bubble =  bubbleDict[key];
					if (bubble != null)
					{
						GameObject.Destroy(bubble.gameObject);
						hasChange |= true;
					}
					bubbleDict.Remove(key);
					keys.RemoveAt(0);
					yield return null;
				}
				yield return new WaitForEndOfFrame();
			}
			if (hasChange)
			{
				// Every bubble is re-parented in chatID order so the table follows message order.
				// Each must report isReady before the next one is handled.
				foreach (var pair in from t in bubbleDict
				         orderby t.Value.chatID
				         select t)
				{
					var bubble = pair.Value;
					bubble.transform.parent = table.transform;
					bubble.transform.localPosition = new Vector3(-5000f, -5000f,  0f);
					bubble.transform.localScale    = Vector3.one;
					while(!bubble.isReady)
					{
						yield return new WaitForEndOfFrame();
					}
				}
				table.Reposition();
				yield return new WaitForEndOfFrame();
				scrollView.ResetPosition();				
				scrollView.gameObject.SetActive(false);
				yield return new WaitForEndOfFrame();
				scrollView.gameObject.SetActive(true);
				_dragScrollView.resizeCollisionBox();
				// A value of 1 moves the scroll to the end of the list.
				progressBar.value = 1f;
			}
			creatingList = false;
			Utility.hideHalfLoadingIndicator();
		}
	}

	protected IEnumerator getNewMessageLoop()
	{
		bool isGetHistoryEnd;
		while (true)
		{
			// The wait comes first, so the first poll runs 15 seconds after didAppear.
			yield return new WaitForSeconds(15f);
			if (!creatingList) {
				isGetHistoryEnd = false;
				Hashtable param = new Hashtable();
				param.Add("log_id", currentChatID);
				var apiRequest = new APIRequest(APIPath.GuildChatRoom_GetHistory, NetworkHandler.HTTP_METHOD_POST, param);
				APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
				                                                 {
					if (responseJSONNode["message"] != null
					    && gameObject.activeSelf)
					{
						// Started on the page manager's current content layer rather than on this
						// page. The reply is used only while this page's object is active.
						MainGameController.RunningGame.pageManager
							._currentDisplayConetentLayer
								.StartCoroutine(setupHistory(responseJSONNode["message"],
								                   		responseJSONNode["join_date"].AsInt));
					}
					isGetHistoryEnd = true;
					Utility.hideHalfLoadingIndicator();
				},
				                                                 (www, ae) =>
				                                                 {
					Utility.Trace("Update chat room fail!!!!!");		
					isGetHistoryEnd = true;
					Utility.hideHalfLoadingIndicator();
				}, 15f, 30);
				while (!isGetHistoryEnd)
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}
	}
}
