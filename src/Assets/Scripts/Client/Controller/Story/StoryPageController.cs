/*
 * Plays a scripted story as a sequence of dialogue boxes. ShowStory finds or instantiates the
 * story root, parents it beside the caller and calls improtStoryJSON, which parses the messages
 * into StoryNode entries, creates one prefab instance per node and resets the state. Update lays
 * out the boxes on the first frame and, after about 0.1 s, calls startScene, which fades the root
 * in and shows the first node. Each click advances with nextStroyNode, and skipping or passing the
 * last node calls endStoryReader, which fades out and invokes finish. finish destroys the root,
 * runs the caller's callback and clears IsShowing.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using System.Collections;
using UnityEngine;

public class StoryPageController : MonoBehaviour
{
    private const string _ImagePathRoot = "Textures/Pages UI/Story/";
    /// <summary>
    /// True from a successful ShowStory until finish runs.
    /// </summary>
    public static bool IsShowing = false;
    
    /// <summary>
    /// Set by each import so Update lays out the boxes once, on the next frame.
    /// </summary>
    private bool isFirstResize = true;

    /// <summary>
    /// Gates the delayed start in Update; cleared when startScene is called, so the start happens
    /// once per import.
    /// </summary>
    private bool canStart = true;
	private bool canMove = false;

    private const string BG_PATH_BASE = "";
    /// <summary>
    /// Vertical pixels between stacked dialogue boxes, used by both layout passes.
    /// </summary>
    private const int gap = 50;
    //storyNode
    public List<StoryNode> storyNodeList = new List<StoryNode>();

    //sgame object in scene
    public List<StoryNodeGameObject> storyNodeGameObjectList = new List<StoryNodeGameObject>();

    //event
    public delegate void OnFinished();
    public OnFinished finish;

    //storyData------------------------------------
    int storyID = 0;
    string storyName = string.Empty;
    /// <summary>
    /// After an import this is -1, meaning no node is shown yet; nextStroyNode increments before
    /// use, so its first call shows node 0.
    /// </summary>
    int currentStoryIndex = 0;
    //-----------------------------------------------

    //prefab
    public GameObject prefab = null; //for object creation Story Node

    //bg
    public BGController bgController = null;

    //Skip button
    public UIButton btn_skip;

    public UIPanel pl_dialogue;
    public UISprite dialogWaitingSprite;
    public UISprite storyBaseSprite;

    public UIPanel mainStoryRootPanel;
    public CharacterController characterController;
    public UILabel lb_name;

    [SerializeField]
    private UI2DSprite _fullPageBackground;

    [SerializeField]
    private UIButton _darkDefaultBackground;

    /// <summary>
    /// Rest position of the base sprite, saved before a shake so stopShakeAfterDelay can restore
    /// it.
    /// </summary>
    private Vector3 _dialogPosition;

    private UITweener _moveTweener;

    /// <summary>
    /// Once true, clicked and skipClicked return at once.
    /// </summary>
    bool storyFinish = false;


    void Start()
    {
        
    }
    /// <summary>
    /// Shows the story page under the parent of the given object and loads the story into it.
    /// </summary>
    /// <param name="storyNode">Story JSON Object.</param>
    /// <param name="parent">Object whose parent receives the story page.</param>
    /// <param name="onStoryFinished">Calling event when story close/finish.</param>
    public static StoryPageController ShowStory(JSONNode storyNode, GameObject parent, EventDelegate.Callback onStoryFinished = null)
    {
        StoryPageController spController = null;
        // With a null parent nothing is created, null is returned and IsShowing becomes false.
        if(parent != null)
        {
            // Reuses an existing object with this name so repeated calls don't stack pages; a new
            // instance takes the name for the next lookup.
            GameObject storyObj = GameObject.Find("StoryPageController");
            if(storyObj == null)
            {
                storyObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/StoryPage/StoryPageRootPanel"));
                storyObj.name = "StoryPageController";
            }
            // Attached to the parent's parent, so the page becomes a sibling of the given object,
            // at local z -60.
            storyObj.transform.parent = parent.transform.parent;
            storyObj.transform.localScale = Vector3.one;
            storyObj.transform.localPosition = new Vector3(0,0,-60);
            spController = storyObj.GetComponentInChildren<StoryPageController>();
            spController.improtStoryJSON(storyNode);
            spController.storyFinish= false;
            // Replaced on every call, so only the latest caller's callback runs.
            spController.finish = delegate() {
                Destroy(storyObj);
                if(onStoryFinished != null)
                {
                    onStoryFinished();
                }
                IsShowing = false;
            };
        }
        IsShowing = spController != null;
        return  spController;
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (isFirstResize)
        {
            isFirstResize = false;
            resizeDialogs();
        }

        if (canStart)
        {
            // Frame times accumulate until they reach 0.1 s, so the start comes a few frames after
            // the import.
            if (startTimer < 0.1f)
                startTimer += Time.deltaTime;
            else
            {
                canStart = false;
                Utility.Trace("[Story Base] Start animation");
                startScene();
            }
        }
    }

    void FixedUpdate()
    {
    }

    public void SetFullScreentBackground(Sprite sprite)
    {
        _fullPageBackground.sprite2D = sprite;

        // Without a sprite the overlay button is half opaque in every state; with one it drops to
        // 0.1 alpha so the image shows through.
        if (sprite == null)
        {
            _darkDefaultBackground.defaultColor = new Color(1, 1, 1, 0.5f);
            _darkDefaultBackground.hover = new Color(1, 1, 1, 0.5f);
            _darkDefaultBackground.pressed = new Color(1, 1, 1, 0.5f);
        }
        else
        {
            _darkDefaultBackground.GetComponent<UISprite>().color = new Color(1, 1, 1, 0.1f);
            _darkDefaultBackground.defaultColor = new Color(1, 1, 1, 0.1f);
            _darkDefaultBackground.hover = new Color(1, 1, 1, 0.1f);
            _darkDefaultBackground.pressed = new Color(1, 1, 1, 0.1f);
        }
    }

    public void startScene()
    {
        //set first bg
        if (currentStoryIndex == -1 && !string.IsNullOrEmpty(storyNodeGameObjectList[0].myStoryNode.bgImagePath))
        {
            string path = _ImagePathRoot + storyNodeGameObjectList[0].myStoryNode.bgImagePath;
            Texture2D imgTexture = AssetsManager.CreateTextureFromDocumentPath(path, TextureWrapMode.Clamp, FilterMode.Bilinear);
           
            bgController.changeBG(imgTexture);
        }

        // Fades the root to alpha 1 over 0.5 s; the callback then shows node 0 and fades the
        // dialogue panel in after 0.2 s.
        fadeInOut(mainStoryRootPanel.gameObject, 1, 0.5f, 0, startSceneAnimationEnded);
    }

    void startSceneAnimationEnded()
    {
        Utility.Trace("Start First Story Node");
        nextStroyNode();
        fadeInOut(pl_dialogue.gameObject, 1, 0.3f, 0.2f);
        bgController.storyStartAnimation();
    }

    //Next step for Story
    float clickDisable = 0;
    public void clicked()
    {

        if (storyFinish)
            return;
        if (Time.time.CompareTo(clickDisable) < 0)
            return;
        Utility.Trace("Clicked on screen!!!! next step");
        // Advances only while characterController reports ready.
        if (characterController.isReady)
        {
            nextStroyNode();
        }
    }
	
	public void skipClicked(){
    	
		if (storyFinish)
            return;
        if (Time.time.CompareTo(clickDisable) < 0)
            return;
        Utility.Trace("[Skip] End Story");
		endStoryReader();
	}

    void endStoryReader()
    {
        // Turns off the root panel's collider before the 0.5 s fade-out; finish runs when the fade
        // completes.
        mainStoryRootPanel.GetComponent<BoxCollider>().enabled = false;
        fadeInOut(mainStoryRootPanel.gameObject, 0, 0.5f, 0.0f, () => {
            if (finish != null)
            {
                finish();
            }
        });
        // Set at once, not after the fade, so input during the fade-out is ignored.
        storyFinish = true;
    }

    float startTimer = 0.0f;
    public void nextStroyNode()
    {
        // Incrementing first means a call on the last node falls to the else branch and ends the
        // story.
        currentStoryIndex++;

        dialogWaitingSprite.alpha = 0;

        if (currentStoryIndex < storyNodeGameObjectList.Count)
        {
            // Re-accumulates the heights of the current and later boxes to stack them downward
            // from the panel top.
            currentY = 0;
            for (int i = 0; i < storyNodeGameObjectList.Count; i++)
            {
                StoryNodeGameObject obj = storyNodeGameObjectList[i];
                if (currentStoryIndex > i)
                {
                    // Earlier boxes slide above the panel top and fade out: panel height 400 and a
                    // drawn label height of 60 give y = 200 + 60 + 23 = 283.
                    Vector3 targetPos = new Vector3(0, (int)(pl_dialogue.height / 2f + Math.Abs(obj.lb_message.drawingDimensions.w - obj.lb_message.drawingDimensions.y) + 23), 0);
                    moveTo(obj.gameObject, targetPos, 0.5f);
                    fadeInOut(obj.gameObject, 0, 0.2f, 0.05f);
                }
                else if( currentStoryIndex <= i)
                {
                    if (currentStoryIndex == i)
                    {
                        obj.IsActive = true;

                        characterController.ImportStoryNode(obj.myStoryNode);

                        lb_name.text = obj.myStoryNode.story_character.name.Replace("$name", MainGameController.RunningGame.playerInfo.PlayerName);
                    }

                    // Example: panel height 400, clip softness y 4, label height 60 at currentY 0
                    // give y = 200 - 0 - 30 - 4 + 23 = 189, and the next box starts 110 lower (60
                    // + gap 50).
                    Vector3 targetPos = new Vector3(0, pl_dialogue.height / 2f - currentY - obj.lb_message.height / 2 - pl_dialogue.clipSoftness.y + 23);
                    // Each finished move repositions the waiting sprite under the current box.
                    moveTo(obj.gameObject, targetPos, 0.4f, resetWaitingSpritePos);

                    currentY += obj.lb_message.height + gap;
                }
                
                // Background change and shake apply only to nodes after the first; node 0's
                // background is set in startScene.
                if (currentStoryIndex == i && currentStoryIndex > 0)
                {
                    if (!string.IsNullOrEmpty(obj.myStoryNode.bgImagePath))
                    {
                        string path = _ImagePathRoot + obj.myStoryNode.bgImagePath;
                        Texture2D imgTexture = AssetsManager.CreateTextureFromDocumentPath(path, TextureWrapMode.Clamp, FilterMode.Bilinear);
                        bgController.changeBG(imgTexture);
                    }
                    // A message containing this run of dots makes the base sprite ping-pong 8
                    // units up after 0.3 s, with a sound at 0.3 s and a stop at 0.8 s.
                    if (storyNodeGameObjectList[currentStoryIndex].lb_message.text.Contains("..........."))
                    {
                        _dialogPosition = storyBaseSprite.transform.localPosition;
                        _moveTweener = TweenPosition.Begin(storyBaseSprite.gameObject, 0.05f, new Vector3(_dialogPosition.x, _dialogPosition.y + 8, _dialogPosition.z));
                        _moveTweener.delay = 0.3f;
                        _moveTweener.style = UITweener.Style.PingPong;

                        StartCoroutine(playsoundAfterDelay(0.3f));
                        StartCoroutine(stopShakeAfterDelay(0.8f));
                    }
                }

            }
        }
        else
        {
            Utility.Trace("[Normal] End Story");
            endStoryReader();
        }
        
        // Every advance, the final one included, blocks input for 0.5 s.
        clickDisable = Time.time + 0.5f;
    }

    IEnumerator playsoundAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        SoundManger.PlaySound(SoundManger.SoundEffectType.story_shake);
    }

    IEnumerator stopShakeAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Null when no shake is active; otherwise the tween is disabled and the saved position
        // restored.
        if (_moveTweener == null)
            yield break;

        _moveTweener.enabled = false;
        _moveTweener = null;

        storyBaseSprite.transform.localPosition = _dialogPosition;        
    }


    void startAnimationEnded() {
        Utility.Trace("Story base Move event ended!!!!!!!!!!!");
    }
    
    void alphaEventEnded() {
        Utility.Trace(" Alpha event ended!!!!!!!!!!!");
    }

    void moveEventEnded()
    {
        Utility.Trace(" Move event ended!!!!!!!!!!!");
    }

    /// <summary>
    /// Starts a one-shot position tween and assigns endEvent as its finish handler through
    /// EventDelegate.Set.
    /// </summary>
    void moveTo(GameObject gameObject, Vector3 targetPos, float duration, EventDelegate.Callback endEvent = null)
    {
        TweenPosition tween = TweenPosition.Begin(gameObject, duration, targetPos);
        tween.style = UITweener.Style.Once;
        EventDelegate.Set(tween.onFinished, endEvent);
    }

    /// <summary>
    /// Starts an alpha tween toward the given value after the delay, wiring endEvent the same way
    /// as moveTo.
    /// </summary>
    void fadeInOut(GameObject gameObject, float alpha, float duration, float delay, EventDelegate.Callback endEvent = null)
    {
        TweenAlpha tween = TweenAlpha.Begin(gameObject, duration, alpha);
        tween.delay = delay;
        EventDelegate.Set(tween.onFinished, endEvent);
    }

    public void improtStoryJSON(JSONNode jsonObjCurrentStory)
    {
        //clear old object.
        storyNodeList.Clear();
        // Old box objects are destroyed only when they carry a UISprite; the list is then cleared.
        if (storyNodeGameObjectList.Count > 0)
        {
            foreach (StoryNodeGameObject obj in storyNodeGameObjectList)
            {
                UISprite spr = obj.GetComponent<UISprite>();
                if (spr)
                    GameObject.Destroy(spr.gameObject);
            }
        }
        storyNodeGameObjectList.Clear();

        storyID = jsonObjCurrentStory["story_id"].AsInt;
        storyName = jsonObjCurrentStory["name"].Value;
        int nodeID = 0;
        Utility.Trace("storyID: " + storyID + ", storyName: " + storyName + ", Total Story Node: " + storyNodeList.Count);
        foreach (JSONNode nodeTxt in jsonObjCurrentStory["messages"].AsArray)
        {
            StoryNode anode = createStoryNode(nodeTxt);
            // nodeID is the zero-based position in the messages array.
            anode.nodeID = nodeID;
            storyNodeList.Add(anode);
            nodeID++;
        }
        if (mainStoryRootPanel != null)
        {
            // Hides the root and waiting sprite so startScene's fade begins from transparent.
            mainStoryRootPanel.alpha = 0;
            dialogWaitingSprite.alpha = 0;
        }
        startTimer = 0;
        // Makes the first nextStroyNode call show node 0 and lets startScene load node 0's
        // background.
        currentStoryIndex = -1;
        createStoryScene();
        bgController.resetController();
        characterController.resetController();
        canMove = false;
        isFirstResize = true;
        canStart = true;
        pl_dialogue.alpha = 0;
    }

    StoryNode createStoryNode(JSONNode jsonObject)
    {
        StoryNode anode = new StoryNode();
        JSONNode jsonObjCharacter = jsonObject["character"];
        anode.story_character.story_character_id = jsonObject["story_character_id"].AsInt;
        anode.story_character.name = jsonObjCharacter["name"].Value;
        anode.story_character.expression = jsonObjCharacter["expression"].Value;
		anode.story_character.img_path = jsonObjCharacter["frontend_name"].Value;

        try
        {
            // Enum.Parse accepts names or numeric strings; the result is kept when it is a defined
            // value or a combined name list containing a comma, otherwise the position stays at
            // its default.
            CharacterPos pos = (CharacterPos)(Enum.Parse(typeof(CharacterPos), jsonObject["story_character_position"].Value));
            if (Enum.IsDefined(typeof(CharacterPos), pos) | pos.ToString().Contains(","))
            {
                anode.story_character.story_character_position = pos;
            }
            else
            {
                Utility.Trace(string.Empty + jsonObject["story_character_position"].Value + " is not an underlying value of the CharacterPos enumeration.");
            }
        }
        catch (ArgumentException)
        {
            Utility.Trace("'" + jsonObject["story_character_position"].Value + "' is not a member of the CharacterPos enumeration.");
        }
        anode.message = jsonObject["message"].Value;
        anode.is_click_to_next_step = jsonObject["is_click_to_next_step"].AsBool;
        anode.bgImagePath = jsonObject["bg_img"].Value;

        anode.bgMusicPath = jsonObject["bg_music"].Value;

        return anode;
    }

    public void createStoryScene()
    {
        // One prefab instance per parsed node, parented under the dialogue panel at unit scale, in
        // the same order as storyNodeList so indexes match.
        for (int i = 0; i < storyNodeList.Count; i++)
        {
            GameObject temp = Instantiate(prefab) as GameObject;
            StoryNodeGameObject otemp = temp.GetComponent<StoryNodeGameObject>();
            otemp.transform.parent = pl_dialogue.transform;
            otemp.transform.localScale = new Vector3(1f , 1f , 1f);
            StoryNode tempStoryNode = storyNodeList[i];
            otemp.myStoryNode = tempStoryNode;
            storyNodeGameObjectList.Add(otemp);
        }
    }

    int currentY = 0;
    /// <summary>
    /// Sets each label width to the panel width minus 40 (600 gives 560) and stacks the boxes from
    /// the panel top with gap between them, without the clip softness or +23 offset used in
    /// nextStroyNode.
    /// </summary>
    private void resizeDialogs()
    {
        currentY = 0;
        for (int i = 0; i < storyNodeGameObjectList.Count; i++)
        {
            StoryNodeGameObject obj = storyNodeGameObjectList[i];
            obj.lb_message.width = (int)(pl_dialogue.width - 40);
            obj.transform.localPosition = new Vector3(0, pl_dialogue.height / 2f - currentY - obj.lb_message.height / 2);
            currentY += obj.lb_message.height + gap;
        }
    }

    private void resetWaitingSpritePos()
    {
        Vector3 pos = new Vector3(0, 0, 0);
        // An index of -1 or past the end leaves the sprite where it is.
        if (storyNodeGameObjectList != null && storyNodeGameObjectList.Count > 0 && currentStoryIndex > -1 && currentStoryIndex < storyNodeGameObjectList.Count)
        {
            UILabel thelabel = storyNodeGameObjectList[currentStoryIndex].lb_message;
            // Sits 10 units below the label's bottom edge and three eighths of the label width
            // right of its center (560 wide gives 210), then fades in after 1 s.
            pos.y = thelabel.transform.localPosition.y - thelabel.height / 2 - dialogWaitingSprite.height - 10;
            pos.x = thelabel.transform.localPosition.x + thelabel.width / 2f * 3 / 4f;
            dialogWaitingSprite.transform.localPosition = pos;
            fadeInOut(dialogWaitingSprite.gameObject, 1, 0.2f, 1f);
        }
    }
}
