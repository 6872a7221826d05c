/*
 * Drives the chat input area and its sliding template panel for battle, lobby and guild chat. The
 * on-screen buttons call showTemplateAnimation, which toggles or swaps the emoji and
 * preset-message panels through showTemplate, openTemplatePanel and closeTemplatePanel. A chosen
 * template comes back through onSendTemplateMessage, and typed text comes back through
 * onInputChanged and onSubmit. Each message is routed by mode, either to ChatSocket.Talk or to an
 * HTTP post for the guild room. Incoming battle chat is shown by ReceivceChat as a bubble over the
 * sender's pet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class MessagerControllerPanel : MonoBehaviour
{
    /// <summary>
    /// Selects both the layout used by resetPage and the open and close animations, and the route a
    /// message takes. Battle and Lobby messages go through ChatSocket.Talk, and GuildChat messages
    /// go through an HTTP request.
    /// </summary>
    public enum DisplayMode
    {
        Battle,
        GuildChat,
        Lobby
    }
    
    /// <summary>
    /// Local y that the template container slides to when opened in GuildChat or Lobby mode; Battle
    /// slides it to -327 instead.
    /// </summary>
    const float templatePanelShowY = -362f;
    /// <summary>
    /// Resting local y of the text input container in GuildChat and Lobby; resetPage places it
    /// there once and it is not animated afterwards.
    /// </summary>
    const float msgInputPanelShowY = -524f;
    /// <summary>
    /// The budget is measured in the per-character weights that canPass assigns, not in characters.
    /// </summary>
    const int inputLimited = 100;//表情算兩格
    
    /// <summary>
    /// Used only by ReceivceChat to find the pet holder for a seat.
    /// </summary>
    public Coop_LinkMatch coopgame;
    /// <summary>
    /// Supplies currentChatID for guild posts and receives the history returned by the server.
    /// </summary>
    [SerializeField] GuildChatRoomPage guildChatRoom;
    public DisplayMode mode = DisplayMode.Battle;
    
    [SerializeField] UIWidget blocker;
    [SerializeField] UIWidget chatTemplateContainer;
    [SerializeField] UIWidget TextInputContainer;
    [SerializeField] UIWidget battleModeContainer;
    [SerializeField] UIInput inputField;
    [SerializeField] UISprite btn_battle_chat;

    /// <summary>
    /// Static, so every instance shares one value; it is sent as the third Talk argument in Lobby
    /// mode only.
    /// </summary>
    public static string iconPetId;
    /// <summary>
    /// Set when an open is requested and cleared by closeMessager or by a repeat request for the
    /// same panel; it stays true while switching between the emoji and preset panels.
    /// </summary>
    private bool isOpenTemplate = false;
    public bool IsOpenTemplate { get { return isOpenTemplate; } }
    /// <summary>
    /// The kind of panel currently shown; showTemplateAnimation compares the requested kind against
    /// it to decide whether to close or to switch.
    /// </summary>
    private ChatTemplateDisplayController.TemplateMode templateMode;
    /// <summary>
    /// Last input accepted by canPass; onInputChanged restores it when a new value goes over the
    /// budget.
    /// </summary>
    private string oldInputValue;
    
    /// <summary>
    /// resetPage reads mode as it is set at this point, so the starting layout follows the
    /// inspector value. Afterwards the template controller's send callback is routed to
    /// onSendTemplateMessage.
    /// </summary>
    void Awake()
    {
        resetPage();
        chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().OnSendMessage = onSendTemplateMessage;
    }

	internal void ReceivceChat(ChatSocket.ChatMessage chat)
	{
		// Shows the message over the pet at the sender's seat; seats with no holder are ignored.
		UIWidget target = coopgame.GetPetHolder (chat.seat);
		if (target != null) {
			ChatBubble chatBubble = target.GetComponentInChildren<ChatBubble>();
            // Messages containing emoji sit 4 units lower and pass 44 rather than 22 as the second
            // argument to saySomthing.
            if (UIEmojiLabel.HasEmoji(chat.message))
            {
                chatBubble.message.transform.localPosition = new Vector3(0f, 32f, 0f);
                chatBubble.saySomthing(chat.message, 44);
            }
            else
            {
                chatBubble.message.transform.localPosition = new Vector3(0f, 36f, 0f);
                chatBubble.saySomthing(chat.message, 22);
            }
		}
	}
    // Use this for initialization
    void Start()
    {
    }

    void Update()
    {
    }
    
    //==== callback
    public void closeMessager()
    {
        // Cleared before the coroutine starts, so a toggle made during the 0.15 s slide already
        // sees the panel as closed.
        this.isOpenTemplate = false;
        this.StartCoroutine(closeTemplatePanel());
    }
    
    public void openMessager(ChatTemplateDisplayController.TemplateMode mode)
    {
        // Every mode other than Emoji opens the preset-message panel.
        this.StartCoroutine(showTemplateAnimation(mode == ChatTemplateDisplayController.TemplateMode.Emoji));
    }
    
    public void OnClick_Emoji()
    {
        this.StartCoroutine(showTemplateAnimation(true));
    }
    
    public void OnClick_TemplateMsg()
    {
        this.StartCoroutine(showTemplateAnimation(false));
    }
    
    IEnumerator showTemplateAnimation(bool isEmoji = false)
    {
        // Toggle logic. If the panel is open with the same kind, it closes. If it is open with the
        // other kind, it slides out, swaps its content and slides back in, waiting for each step.
        if (this.isOpenTemplate)
        {
            // Same kind requested again. Example: the emoji panel is open and OnClick_Emoji is
            // pressed, so the panel closes.
            if ((templateMode == ChatTemplateDisplayController.TemplateMode.Emoji && isEmoji) || (templateMode != ChatTemplateDisplayController.TemplateMode.Emoji && !isEmoji))
            { 
                isOpenTemplate = false;
                yield return StartCoroutine(closeTemplatePanel());
            }
            else if (templateMode != ChatTemplateDisplayController.TemplateMode.Emoji && isEmoji)
            {
                templateMode = ChatTemplateDisplayController.TemplateMode.Emoji;
                yield return StartCoroutine(closeTemplatePanel());
				chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().showTemplate(templateMode);
                yield return StartCoroutine(openTemplatePanel());
            }
            else if (templateMode == ChatTemplateDisplayController.TemplateMode.Emoji && !isEmoji)
            {
                templateMode = ChatTemplateDisplayController.TemplateMode.PresetMsg;
                yield return StartCoroutine(closeTemplatePanel());
				chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().showTemplate(templateMode);
                yield return StartCoroutine(openTemplatePanel());
            }
                
        }
        else
        {
            // Opening from the closed state does not wait for the slide to finish, unlike the
            // switch branches above.
            this.isOpenTemplate = true;
            if (isEmoji)
            {
                templateMode = ChatTemplateDisplayController.TemplateMode.Emoji;
                chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().showTemplate(templateMode);
                this.StartCoroutine(openTemplatePanel());
            }
            else
            {
                templateMode = ChatTemplateDisplayController.TemplateMode.PresetMsg;
                chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().showTemplate(templateMode);
                this.StartCoroutine(openTemplatePanel());
            }
        }
    }
    
    IEnumerator closeTemplatePanel()
    {
        // Slides the container fully below the -568 edge. With a height of 300 the target is -568
        // - 150 - 20 = -738, and height / 2 uses integer division.
        CommonMethod.moveTo(chatTemplateContainer.gameObject, new Vector3(0f, -568 - chatTemplateContainer.height / 2 - 20, 0), 0.15f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
        
        switch(mode)
        {
            // Only Battle fades the template and input containers out; GuildChat and Lobby keep
            // alpha 1 and just slide, matching resetPage.
            case DisplayMode.Battle:
                CommonMethod.faldInOut(chatTemplateContainer.gameObject, 0f, 0.15f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
                CommonMethod.faldInOut(TextInputContainer.gameObject, 0f, 0.2f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
                break;
            case DisplayMode.GuildChat:
                break ;
            case DisplayMode.Lobby:
                break ;
        }
        
        // The blocker stays active until the 0.15 s slide has finished.
        yield return new WaitForSeconds(0.15f);
        
        blocker.gameObject.SetActive(false);
        yield return null;
    }
    
    IEnumerator openTemplatePanel()
    {
        switch(mode)
        {
            case DisplayMode.Battle:
                // The 0.3 s move and the fade overlap: the fade runs from 0.15 s to 0.3 s, and the
                // blocker turns on when the move ends.
                CommonMethod.moveTo(chatTemplateContainer.gameObject, new Vector3(0f, -327f, 0f), 0.3f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
                yield return new WaitForSeconds(0.15f);
                CommonMethod.faldInOut(chatTemplateContainer.gameObject, 1f, 0.15f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
                yield return new WaitForSeconds(0.15f);
                blocker.gameObject.SetActive(true);
                break ;
            case DisplayMode.GuildChat:
            case DisplayMode.Lobby:
                // Non-battle panels are already opaque from resetPage, so they only slide up to
                // templatePanelShowY.
                CommonMethod.moveTo(chatTemplateContainer.gameObject, new Vector3(0f, templatePanelShowY, 0f), 0.15f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
                yield return new WaitForSeconds(0.15f);
                blocker.gameObject.SetActive(true);
                break ;
        }
    }
    
    private void resetPage()
    {
        // Starts in the closed state. In Battle both containers sit off screen at alpha 0 and the
        // open animation fades them in. In GuildChat and Lobby both stay opaque, the input rests
        // in view and only the template container is off screen.
        blocker.gameObject.SetActive(false);
        switch(mode)
        {
            case DisplayMode.Battle:
                //template container
                chatTemplateContainer.transform.localPosition = new Vector3(0f, -705f, 0);
                chatTemplateContainer.alpha = 0f;
                //input container
                TextInputContainer.transform.localPosition = new Vector3(0f, -568 - TextInputContainer.height / 2 - 45, 0);
                TextInputContainer.alpha = 0f;
                break ;
            case DisplayMode.GuildChat:
            case DisplayMode.Lobby:
                //template container
                chatTemplateContainer.transform.localPosition = new Vector3(0f, -568 - chatTemplateContainer.height / 2 - 20, 0);
                
                chatTemplateContainer.alpha = 1f;
                // The template controller's bottom part is hidden outside Battle.
                chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().bottom.gameObject.SetActive(false);
                //input container
                TextInputContainer.transform.localPosition = new Vector3(0f, msgInputPanelShowY, 0);
                
                TextInputContainer.alpha = 1f;
                break ;
        }
    }

    
    //socket
    private void onSendTemplateMessage(string msg)
    {
        // The destination depends on mode, and the panel closes afterwards in every mode.
        if (mode == DisplayMode.Battle)
        {
            ChatSocket.Talk(msg, true, string.Empty);
        }
        else if (mode == DisplayMode.Lobby)
        {
            ChatSocket.Talk(msg, false, iconPetId);
        }
        else if (mode == DisplayMode.GuildChat)
        {
            StartCoroutine(sendToServer(msg));
        }
        
        closeMessager();
    }
    
    public void onInputChanged()
    {

        string value = inputField.value;

        // An over-budget value is replaced only when it is non-empty, and the last accepted text
        // comes back.
        if (!canPass(value))
        {
            if (value.Length>0)
            {
                inputField.value = oldInputValue;
            }
            
        }
        else
        {
            // The value-change sound plays only for accepted input.
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
            oldInputValue = value;
        }
        // Independently of the weight budget, text is cut to 50 characters, and the cut text also
        // becomes the remembered value. For example, 60 plain letters pass canPass (60 ≤ 100) but
        // only the first 50 are kept.
        if (inputField.value.Length > 50)
            inputField.value = oldInputValue = inputField.value.Remove(50, inputField.value.Length - 50);
    }

    bool canPass(string inputString)
    {
        int count = 0;
        for (int i = 0; i < inputString.Length; i++)
        {
            // Each UTF-16 unit is encoded on its own to find its UTF-8 byte length.
            byte[] sarr = System.Text.Encoding.UTF8.GetBytes(inputString.Substring(i, 1));//使用UTF-8格式进行转换。
            int c = 1;
            // Three-byte characters, such as most CJK characters, count 2; other lengths count as
            // their byte count. Example: "ab" plus two CJK characters gives 1 + 1 + 2 + 2 = 6.
            if (sarr.Length == 3)
            {
                c = 2;
            }
            else
            {
                c = sarr.Length;
            }
            count += c;
            
        }
        return count <= inputLimited;
        
    }
    
    public void onSubmit()
    {
        // Empty or whitespace-only input is ignored, but the untrimmed field value is what gets
        // sent. Battle mode sends nothing from here.
        string msg = inputField.value.Trim();
        if (string.IsNullOrEmpty(msg))
        { 
            return;
        }
        
        if (mode == DisplayMode.Lobby)
        {
            ChatSocket.Talk(inputField.value, false, iconPetId);
        }
        else if (mode == DisplayMode.GuildChat)
        {
            StartCoroutine(sendToServer(inputField.value));
        }
    }
    
    IEnumerator sendToServer(string msg)
    {
        Hashtable param = new Hashtable();
        // The message is posted under the guild room's current chat ID.
        param.Add("log_id", this.guildChatRoom.currentChatID);
        param.Add("message", msg);
        
        APIRequest apiRequest = new APIRequest(APIPath.GuildChatRoom_SendMessage, NetworkHandler.HTTP_METHOD_POST, param);
        
        // The coroutine finishes right away; the result arrives later through one of the two
        // callbacks.
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest , delegate(JSONNode responseJSONNode)
                                                         {
            // On success the returned message node rebuilds the room history. The input is cleared
            // even when there is no such node.
            if(responseJSONNode ["message"] != null && this.guildChatRoom != null)
                this.StartCoroutine(this.guildChatRoom.setupHistory(responseJSONNode ["message"]));//門會中心要求直接拿message


            inputField.value = string.Empty;
            Utility.hideHalfLoadingIndicator();
        } , delegate(WWW www , APIError apiError)
                                                         {
            // On failure the input keeps its text and only the indicator is hidden.
            Utility.Trace("Update chat room fail!!!!!");
            Utility.hideHalfLoadingIndicator();
        });
        
        yield break;
    }
}
