/*
 * Shows the guild chat history as a table of ChatBubble_Room instances and refreshes it each time
 * the chat socket reports a sent or received message. didAppear hooks both socket callbacks to
 * setupHistory, and OnDestroy clears them only if they still point at this page. setupHistory adds
 * bubbles for messages beyond those already shown, waits until every bubble is ready, then
 * repositions the table and scrolls to the bottom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatRoomPage : PageControllerBase
{
    /// <summary>
    /// Set in Awake and cleared again in didDisappear.
    /// </summary>
    public static ChatRoomPage instance;

    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private UITable table;
    [SerializeField]
    private SymeniaDragScrollView _dragScrollView;
    [SerializeField]
    private UIProgressBar progressBar;

    [SerializeField]
    private GameObject chatBubblePrefab;

    [SerializeField]
    private GameObject manageMessagePrefab;
    /// <summary>
    /// Running counter used only to give each created bubble a unique GameObject name.
    /// </summary>
    public int index;
    /// <summary>
    /// Bubbles in the same order as the socket's message list; its count is compared with the
    /// list's to find new messages.
    /// </summary>
    private List<ChatBubble_Room> bubbleList = new List<ChatBubble_Room>();

    public int currentChatID = -1;

    public override void pageSignature()
    {
        signature = PageSignature.GuildChatRoomPage;
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        this.Title = Localization.Get("chatRoom");
        PlayerData player = MainGameController.RunningGame.playerInfo;

        this.destroyWhenPop = true;
    }

    void OnDestroy()
    {
        // Callbacks are cleared only when their target is this page, so a handler set by another
        // object is left in place.
        if (ChatSocket.Instance.TalkCallBack != null && ChatSocket.Instance.TalkCallBack.Target == this)
            ChatSocket.Instance.TalkCallBack = null;
        if (ChatSocket.Instance.ReceviceCallBack != null && ChatSocket.Instance.ReceviceCallBack.Target == this)
            ChatSocket.Instance.ReceviceCallBack = null;
        Resources.UnloadUnusedAssets();
    }

    protected override IEnumerator loading()
    {
        StartCoroutine(this.setupHistory());
        yield break;
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
    }
    
    public override void didDisappear()
    {
        base.didDisappear();
        instance = null;
    }

    public override void didAppear()
    {
        NavBar.shardedNavBar.navTitleBar.Visible(true, true);
        // Both callbacks run the same refresh, so sent and received messages update the list in
        // the same way.
        ChatSocket.Instance.TalkCallBack = ChatSocket.Instance.ReceviceCallBack = delegate
        {
            StartCoroutine(this.setupHistory());
        };
        Utility.AddRenderOrder(this.gameObject, 10, true);
    }
    
    public IEnumerator setupHistory()
    {
        // A null list skips the whole refresh, including the loading indicator.
        var messageList = ChatSocket.Get(int.MaxValue);
        if (messageList != null)
        {
            Utility.showLoadingIndicator(false, 0.5f);

            // When the counts already match, the oldest bubble is dropped so the loop below
            // creates one for the newest message; with 50 bubbles and 50 messages, bubble 0 is
            // destroyed, 49 remain, and message 49 gets a new bubble.
            if (messageList.Count > 0 && bubbleList.Count == messageList.Count)
            {
                if (bubbleList[0] != null)
                    Destroy(bubbleList[0].gameObject);
                bubbleList.RemoveAt(0);
            }

            for (int i = 0; i < messageList.Count; i++)
            {
                var message = messageList[i];
                // Only indexes past the existing bubbles get new ones; earlier bubbles are kept as
                // they are.
                if (messageList.Count > bubbleList.Count && i >= bubbleList.Count)
                {
                    GameObject __go = UnityEngine.Object.Instantiate(chatBubblePrefab) as GameObject;
                    __go.name = "chatBubble_" + index++;
                    
                    if (__go != null)
                    {
                        // Created off screen so a bubble is not seen before its layout coroutine
                        // places it.
                        __go.transform.localPosition = new Vector3(-5000f, -5000f, 0f);

                        ChatBubble_Room bubble_room = __go.GetComponent<ChatBubble_Room>();

                        if (bubble_room != null)
                        {
                            bubble_room.SetupBubble(message);

                            bubbleList.Add(bubble_room); //需要 lb_msg.width 取值來設定lb_name 與 lb_time 的位置20150929
                            bubble_room.transform.parent = table.transform;
                            bubble_room.transform.localPosition = new Vector3(-5000f, -5000f, 0f);
                            bubble_room.transform.localScale = Vector3.one;
                        } //end if
                    } //end if
                } //end if //over amount of records and not yet being set into new msg bubble
            } //end for

            foreach (var bubble_room in bubbleList)
            {
                // Waits on every bubble, including older ones, so the table measures only finished
                // layouts.
                while (bubble_room.isReady == false)
                {
                    yield return new WaitForEndOfFrame(); //避免上限圖片尚未初始化, 尺寸位置有誤把下限圖片壓住
                }
            }

            this.table.Reposition();

            yield return new WaitForEndOfFrame();
            scrollView.ResetPosition(); //滑動條重設

            this.scrollView.gameObject.SetActive(false); //重設圖片排序避免舊的圖片壓住新的對話泡泡(左上側為重新初始化的區域, 因此最新初始化的圖片不被遮住)
            yield return new WaitForEndOfFrame();
            this.scrollView.gameObject.SetActive(true);
            _dragScrollView.resizeCollisionBox();

            //滑動條 1 = 最低
            progressBar.value = 1f;

            Utility.hideHalfLoadingIndicator();
        }
    } //end setupHistory
}
