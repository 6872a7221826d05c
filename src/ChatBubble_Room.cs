/*
 * Builds one chat-room message bubble from either a guild log JSON record or a chat socket
 * message, then lays it out over several frames. Both setup paths fill the name, time and icon,
 * choose the Player or Others side, and call saySomething, which starts the resizeBubble
 * coroutine; guild system notices instead write lb_systemMsg directly. isReady turns true only at
 * the end of resizeBubble or after a system notice is written, and ChatRoomPage waits on it before
 * repositioning its table.
 */
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatBubble_Room : MonoBehaviour
{
    public enum BubbleSide
    {
        Player,
        Others
    }

    /// <summary>
    /// At or beyond maxWidth the label wraps by height at a fixed width; below minWidth it is
    /// widened to minWidth.
    /// </summary>
    private const int maxWidth = 350;
    private const int minWidth = 50;
    private const int minHeight = 0;

    [Header("Bubble Elements")]
    [SerializeField]
    protected UISprite bubble_body;
    [SerializeField]
    protected UISprite buddle_tail;
    [SerializeField]
    protected UILabel lb_msg;
    [SerializeField]
    protected UILabel lb_name;
    [SerializeField]
    protected UILabel lb_time;
    [SerializeField]
    private UIWidget chatIconContainer;
    [SerializeField]
    private UITexture iconImage;

    /// <summary>
    /// Polled by the owning page; set only after layout finishes or a system notice is written.
    /// </summary>
    public bool isReady = false;

    public BubbleSide side;

    [Header("Guild Manage Message Element")]
    [SerializeField]
    private UILabel lb_systemMsg;

    [Header("Font")]
    [SerializeField]
    private UIFont emojiFont;

    /// <summary>
    /// Message time, used for the today/yesterday/date label and for the creation-date notice.
    /// </summary>
    protected System.DateTime logDate;

    /// <summary>
    /// Stays -1 unless setupBubble reads a log_id from a record that has an action_id.
    /// </summary>
    public int chatID = -1;

    private Color myMsgColor = new Color(168 / 255f, 231 / 255f, 228 / 255f);
    private Color theirsMsgColor = Color.white;

    void Awake()
    {
        if (lb_msg != null)
        {
            lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely; //not really overflow but expandable
            // Parks the label far off screen until resizeBubble moves it into its final place.
            lb_msg.transform.localPosition = new Vector3(-1000, -1000);
        }

        if (chatIconContainer != null)
        {
            // Icon and name start hidden; resizeBubble shows them only for bubbles on the Others
            // side.
            chatIconContainer.gameObject.SetActive(false);
        }

        if(lb_name != null)
        {
            lb_name.gameObject.SetActive(false);
        }
    } //end Awake

    public void setupBubble(JSONNode node)
    {
        // Records without action_id are ignored entirely, leaving the bubble not ready.
        if (node["action_id"] != null)
        {
            chatID = node["log_id"].AsInt;

            var senderName = node["sender_name"].Value;
            var targetName = node["target_name"].Value;
            var logDateInUnixtime = node["log_date"].AsLong;
            this.logDate = Utility.UnixtimeToDateTime(logDateInUnixtime);

            // Server time, compared by calendar date with logDate to choose the day label.
            var nowInUnixtime = Utility.GetServerNow(false);

            if (node["action_id"].AsInt == 9) //聊天內容
            {
                // Side is decided by comparing the sender's user id with the local player's id;
                // anything else counts as Others.
                this.side = node["user_id_sender"].Value.Equals(MainGameController.RunningGame.playerInfo.UserID) ? BubbleSide.Player : BubbleSide.Others;

                setIconImage(node["sender_leader_pet"].Value);

                var msg = node["message"].Value;

                string guildManagerName = string.Empty;
                // Positions 1 and 2 append a colored rank suffix in NGUI color markup; any other
                // position adds nothing.
                if (node["sender_position"].AsInt == 1) //會長
                {
                    guildManagerName = " [9DE308FF](會長)[-]";
                }
                else if (node["sender_position"].AsInt == 2) //副會長
                {
                    guildManagerName = " [9DE308FF](副會長)[-]";
                }

                this.lb_name.text = senderName + guildManagerName;

                var dateText = string.Empty;

                // A difference of 0 days gives 今天, 1 gives 昨天, otherwise month and day; a message
                // from the previous calendar day shows 昨天 even if it is only minutes old.
                if((nowInUnixtime.Date - logDate.Date).Days == 0)
                {
                    dateText = "今天";
                }
                else if((nowInUnixtime.Date - logDate.Date).Days == 1)
                {
                    dateText = "昨天";
                }
                else
                {
                    dateText = logDate.Month + "月" + logDate.Day + "日";
                }

                // Second line is the hour and a two-digit minute, so nine past five minutes shows
                // 9:05 rather than 9:5.
                this.lb_time.text = dateText + Utility.newLine + logDate.Hour + ":" + logDate.Minute.ToString("D2");
                // Layout continues asynchronously; isReady is not set until resizeBubble finishes.
                saySomething(msg);
            }
            else //系統通知
            {
                // Without a system label the notice is skipped and isReady stays false.
                if (this.lb_systemMsg != null)
                {
                    var actionID = node["action_id"].AsInt;
                    switch(actionID)
                    {
                        // Actions 1 and 2 produce no text and leave isReady false.
                        case 1: //團長提拔
                        case 2: //團長免職
                            break;

                        default:
                            string text_template = string.Empty;
                            string text = string.Empty;

                            // Key uses the action id padded to two digits, so action 3 looks up
                            // Action_ID_03.
                            text_template = Localization.Get("Action_ID_" + actionID.ToString("D2"));
                            // Argument order follows each template's placeholders, so cases 5 and
                            // 8 pass targetName first; an id without a case here leaves text empty
                            // but still marks the bubble ready.
                            switch (actionID)
                            {
                                //Action_ID_00 = 創立團體 (目前已知{0})
                                case 0:
                                    text = string.Format(text_template, this.logDate.ToShortDateString());
                                    break;
                                //Action_ID_03 = {0} 離開團體
                                case 3:
                                    text = string.Format(text_template, targetName);
                                    break;
                                //Action_ID_04 = {0} 不願被 {1} 驅逐離開團體
                                case 4:
                                    text = string.Format(text_template, senderName, targetName);
                                    break;
                                //Action_ID_05 = {0} 被 {1} 驅逐離開團體
                                case 5:
                                    text = string.Format(text_template, targetName, senderName);
                                    break;
                                //Action_ID_06 = {0} 退出, {1} 接任為新團長
                                case 6:
                                    text = string.Format(text_template, senderName, targetName);
                                    break;
                                //Action_ID_07 = 歡迎 {0} 加入
                                case 7:
                                    text = string.Format(text_template, targetName);
                                    break;
                                //Action_ID_08 = {1} 經過 {0} 的審核, 終於加入團體
                                case 8:
                                    text = string.Format(text_template, targetName, senderName);
                                    break;
                            }

                            lb_systemMsg.text = text;
                            isReady = true;
                            break;
                    } //end switch 
                } //end if
            }
        } //end if
    } //end setupBubble

    public void SetupBubble(ChatSocket.ChatMessage chatMessage)
    {
        // The chat server identifies senders by name, so the side is chosen by comparing it with
        // the local player's name.
        this.side = chatMessage.who.Equals(MainGameController.RunningGame.playerInfo.PlayerName) ? BubbleSide.Player : BubbleSide.Others;

        setIconImage(chatMessage.leaderPetId);

        var msg = chatMessage.message;
        this.logDate = chatMessage.time;

        var nowInUnixtime = Utility.GetServerNow(false);

        this.lb_name.text = chatMessage.who; //直接用聊天室server回傳字串

        var dateText = string.Empty;

        if ((nowInUnixtime.Date - logDate.Date).Days == 0)
        {
            dateText = "今天";
        }
        else if ((nowInUnixtime.Date - logDate.Date).Days == 1)
        {
            dateText = "昨天";
        }
        else
        {
            dateText = logDate.Month + "月" + logDate.Day + "日";
        }

        this.lb_time.text = dateText + Utility.newLine + logDate.Hour + ":" + logDate.Minute.ToString("D2");
        saySomething(msg);
    }

    /// <summary>
    /// Resets font size and free resizing so each message is first measured at its natural
    /// single-line width before resizeBubble constrains it.
    /// </summary>
    protected void saySomething(string msg)
    {
        lb_msg.fontSize = 30; //初始大家文字尺寸
        lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely;
        lb_msg.text = msg;

        StartCoroutine(resizeBubble());
    }

    protected IEnumerator resizeBubble()
    {
        // One frame must pass before lb_msg.width reflects the new text.
        yield return new WaitForEndOfFrame(); //等待lb_msg.width回到自己的實際長度才取值

        // Three cases: wide text switches to height resizing and is clamped to maxWidth so it
        // wraps, very narrow text is forced to minWidth, and anything between keeps its natural
        // width; a measured width of 500 becomes 350 with wrapped lines, and 30 becomes 50.
        if (lb_msg.width >= maxWidth)
        {
            lb_msg.overflowMethod = UILabel.Overflow.ResizeHeight; //改由高度調整
            yield return new WaitForEndOfFrame(); //等待同一行內容長短資料回傳才限制lb_msg.width

            lb_msg.width = maxWidth;

        } //end if
        else if(lb_msg.width < minWidth)
        {
            lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely;
            yield return new WaitForEndOfFrame();

            lb_msg.height = minHeight;
            lb_msg.width = minWidth;
        }

        // Waits again before bubble_body's width and height are read for placing the tail.
        yield return new WaitForEndOfFrame();
        if (this.side == BubbleSide.Player)
        {
            // Tail sits at the body's right edge, overlapping by 6 units, at half the body height;
            // body width 200 and tail width 20 give x = 100 + 10 - 6 = 104.
            this.buddle_tail.transform.localPosition = new Vector3(bubble_body.width / 2 + buddle_tail.width / 2 - 6, bubble_body.height / 2);
            this.buddle_tail.flip = UIBasicSprite.Flip.Nothing;

            this.bubble_body.color = myMsgColor;
            this.buddle_tail.color = myMsgColor;

            yield return new WaitForEndOfFrame();
            // Right-aligns the message: its centre is half its width left of x = 290, so a
            // 200-wide label sits at x = 190.
            lb_msg.transform.localPosition = new Vector3(320 - lb_msg.width / 2 - 30, -15, 0);
            // Spans the time label from 100 to 10 units left of its anchor's left edge on the
            // player side; the Others branch mirrors this to the right.
            this.lb_time.leftAnchor.relative = 0f;
            this.lb_time.leftAnchor.absolute = -100;
            this.lb_time.rightAnchor.relative = 0f;
            this.lb_time.rightAnchor.absolute = -10;
            lb_time.UpdateAnchors();

            this.lb_time.alignment = NGUIText.Alignment.Right;
        }
        else if (this.side == BubbleSide.Others)
        {
            // Mirrored tail on the body's left edge, placed 7 units lower than the player tail.
            this.buddle_tail.transform.localPosition = new Vector3(-bubble_body.width / 2 - buddle_tail.width / 2 + 6, bubble_body.height / 2 - 7);
            this.buddle_tail.flip = UIBasicSprite.Flip.Horizontally;

            this.bubble_body.color = theirsMsgColor;
            this.buddle_tail.color = theirsMsgColor;

            yield return new WaitForEndOfFrame();
            // Places the label's left edge 85 units right of the icon container's x: icon x + 40 +
            // 45 plus half the label width gives the centre.
            lb_msg.transform.localPosition = new Vector3(this.chatIconContainer.transform.localPosition.x + 40 + lb_msg.width / 2 + 45, -15, 0);
            this.chatIconContainer.gameObject.SetActive(true);
            this.lb_name.gameObject.SetActive(true);
            this.lb_time.leftAnchor.relative = 1f;
            this.lb_time.leftAnchor.absolute = 10;
            this.lb_time.rightAnchor.relative = 1f;
            this.lb_time.rightAnchor.absolute = 100;
            lb_time.UpdateAnchors();

            this.lb_time.alignment = NGUIText.Alignment.Left;
        }

        yield return new WaitForEndOfFrame();
        // One more frame lets the final positions apply before the page reads isReady.
        this.isReady = true;
    } //end resizeBubble

    protected void setIconImage(string PetID)
    {
        // An empty pet id leaves the current icon texture unchanged.
        if (PetID != string.Empty)
        {
            this.iconImage.mainTexture = AssetsManager.CreatePetIconSpriteWithPetId(PetID);
        }
    }
}
