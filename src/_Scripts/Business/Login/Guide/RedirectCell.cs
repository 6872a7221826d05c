/*
 * Drives one tappable entry in a list of ways to obtain something. An entry either points at a
 * battle or at a game system (guild shop, PvP shop or summon). One of the two setupCell overloads
 * fills the labels and icon and stores battleRedirectedData, redirectInfo and targetSystem.
 * checkSystemOpen decides whether a blocked overlay covers the cell. On tap, goToPage plays a
 * short press animation and then branches on that stored state. A battle entry fetches the battle
 * from the server and opens a confirmation popup, or opens the clock-tower page for chapter "998".
 * A system entry either shows the system's block tip or navigates there after recording which page
 * to restore.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using SimpleJSON;
using NCmd;
using GameStruct;

public class RedirectCell : MonoBehaviour {

    [SerializeField] private UI2DSprite _2DSpriteIcon;
    /// <summary>
    /// Shown for battle entries and hidden for system entries.
    /// </summary>
    [SerializeField] private UISprite _2DSpriteBG;//if not use,set nothing
    [SerializeField] private UISprite SpriteIcon;
    [SerializeField] private UIWidget blockedLayerContainer;
    [SerializeField] private UIAtlas navAtlas;
    [SerializeField] private UIAtlas pvpAtlas;

    [SerializeField, Header("Battle Redirect")] private UIWidget battleUIContainer;
    [SerializeField] private UILabel lb_chapterName;
    [SerializeField] private UILabel lb_battleName;
    [SerializeField] private UILabel lb_IconText;
    [SerializeField] private GameObject battleConfirmPopupPrefab;
    [SerializeField] private GameObject CoopBattleConfirmPopupPrefab;


    [SerializeField, Header("Shop Redirect")] private UIWidget shopUIContainer;
    [SerializeField] private UILabel lb_shopMessage;

    [SerializeField] private GameObject prefabClockTower;

    /// <summary>
    /// A non-null value here sends goToPage down the battle path, whatever targetSystem says.
    /// </summary>
    public RedirectBattleInfo battleRedirectedData;
    protected Hashtable redirectInfo;
    public GameSystem targetSystem;

    static Dictionary<string, int> bli = new Dictionary<string, int>();

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// The navigation runs as a coroutine so the press animation can finish before anything opens.
    /// </summary>
    public void clicked()
    {
        StartCoroutine(goToPage());
    }

    protected IEnumerator goToPage()
    {
        // Press feedback: the cell scales to 0.9 for 0.02 s, overshoots to 1.1 over 0.08 s, then
        // returns to 1 in 0.03 s. Navigation therefore starts about 0.13 s after the tap.
        CommonMethod.scaleTo(this.gameObject, new Vector3(0.9f, 0.9f, 0.8f), 0.02f, 0.0f, UITweener.Style.Once, UITweener.Method.Linear);
        yield return new WaitForSeconds(0.02f);

        CommonMethod.scaleTo(this.gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.08f, 0.0f, UITweener.Style.Once, UITweener.Method.EaseOut, null);
        yield return new WaitForSeconds(0.08f);
        CommonMethod.scaleTo(this.gameObject, Vector3.one, 0.03f, 0.0f, UITweener.Style.Once, UITweener.Method.Linear);
        yield return new WaitForSeconds(0.03f);

        if (battleRedirectedData != null)
        {
           
            if (battleRedirectedData.chapter_id != "998")
            {
                GameEngine_Battle.BattleObject battle = null;

                // The server is asked for the full battle object by its id. The redirect record
                // carries only ids and names.
                Hashtable param = new Hashtable();
                param.Add("battle_id", battleRedirectedData.battle_id);

                APIRequest request = new APIRequest(APIPath.GetBattleObj, NetworkHandler.HTTP_METHOD_POST, param);
                Utility.showLoadingIndicator(false, .5f);
                // Both the success and the error callback hide the loading indicator. On error
                // nothing else happens, so the tap has no further effect.
                APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) =>
                {
                    Utility.hideHalfLoadingIndicator();
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                    // A response without a "battle" node opens no popup.
                    if (responseJSONNode["battle"] != null)
                    {
                        battle = new GameEngine_Battle.BattleObject(responseJSONNode["battle"]);
                        if (battle != null)
                        {
                            // Coop and non-coop battles use different popup prefabs, but both are
                            // set up through the same RedirectBattleConfirmPopup.setupBattle, with
                            // this cell's redirectInfo passed along.
                            if (!battle.IsCoopBattle)
                            {
                                GameObject popup = CommonMethod.ShowPopUpPage(battleConfirmPopupPrefab, false);
                                RedirectBattleConfirmPopup battlePopup = popup.GetComponent<RedirectBattleConfirmPopup>();
                                if (battlePopup != null)
                                {
                                    battlePopup.setupBattle(battle, redirectInfo);
                                }
                            }
                            else
                            {
                                GameObject popup = CommonMethod.ShowPopUpPage(CoopBattleConfirmPopupPrefab, false);
                                RedirectBattleConfirmPopup battlePopup = popup.GetComponent<RedirectBattleConfirmPopup>();
                                if (battlePopup != null)
                                {
                                    battlePopup.setupBattle(battle, redirectInfo);
                                }
                            }


                        }
                    }

                }, (www, apiError) => {
                    Utility.hideHalfLoadingIndicator();
                }, 15f, 30);
            }
            else
            {
                // For chapter "998" no request is sent. A clock-tower chapter page is pushed onto
                // the main scene's controller container instead.
                Transform controllerContainerTrans = MainGameController.RunningGame.GetMainScene()._controllerContainer.transform;
                GameObject stageSelectionLayerObj = GameObject.Instantiate(prefabClockTower) as GameObject;
                ClockTowerChapter stageSelectionLayer = stageSelectionLayerObj.GetComponent<ClockTowerChapter>();

                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(stageSelectionLayer, controllerContainerTrans, true);
            }
        }
        else
        {
            switch (targetSystem)
            {
                case GameSystem.GUILD:
                    // The guild is checked in three steps. If it is blocked, its tip is shown. If
                    // the player has no guild id, a dialog is shown whose confirm action opens the
                    // guild page. Otherwise the guild shop is recorded as the page to restore and
                    // the guild page is opened.
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild))
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        BlockSysGuide blocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Guild];
                        string msg = blocker.Tips;
                        PopupAlert.ShowAlertMessage(msg, 2f, "eb3b1e", 10002);
                    }
                    else if (MainGameController.RunningGame.playerInfo.GuildId == string.Empty)
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        Utility.ShowConfirmDialog(Localization.Get("Redirect_Guild_Not_Join_Title"),
                            Localization.Get("Redirect_Guild_Not_Join_Message")
                                , () =>
                                {
                                    MainGameController.RunningGame.GetMainScene().OnClick_PageGuild(true);
                                },
                                null);
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                        // The restore page is set before the guild page opens, with Info cleared
                        // so no stale data from an earlier redirect carries over.
                        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.GuildShop;
                        MainGameController.RunningGame.RestorePageAction.Info = null;
                        MainGameController.RunningGame.GetMainScene().OnClick_PageGuild(true);
                    }
                    break;
                case GameSystem.PvP:
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        BlockSysGuide blocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.PVP];
                        string msg = blocker.Tips;
                        PopupAlert.ShowAlertMessage(msg, 2f, "eb3b1e", 10002);
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PVP_Shop;
                        MainGameController.RunningGame.RestorePageAction.Info = null;
                        GameObject controllerContainer = MainSceneController.Instance._controllerContainer;
                        // Nothing opens unless both the main page controller and the controller
                        // container exist. The restore page has already been set at that point.
                        if(MainPageController.instance != null && controllerContainer != null)
                        {
                            Transform controllerContainerTrans = controllerContainer.transform;

                            GameObject pageLayerObj = GameObject.Instantiate(MainPageController.instance._pvpMainPanelPrefab) as GameObject;
                            PVPMainNavPage pvp = pageLayerObj.GetComponent<PVPMainNavPage>();
                            // The PvP page opens on start index 2. The analytics call below
                            // reports tab 2 to match.
                            pvp.UpdateStartIndex(2);
                            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pvp, controllerContainerTrans, true);

                            GA.View("PVP_View");
                            GA.PVPTab(2);
                        }
                    }
                    break;

                case GameSystem.Summon:
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Summon))
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        BlockSysGuide blocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Summon];
                        string msg = blocker.Tips;
                        PopupAlert.ShowAlertMessage(msg, 2f, "eb3b1e", 10002);
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.Summon;
                        MainGameController.RunningGame.RestorePageAction.Info = null;
                        MainGameController.RunningGame.GetMainScene().OnClick_PageSummon();
                    }
                    break;

            }

        }
    }

    /// <summary>
    /// Configures the cell for a battle redirect. It always sets targetSystem to BATTLE and shows
    /// the battle background sprite rather than the system icon.
    /// </summary>
    public void setupCell(RedirectBattleInfo data, Hashtable redirectInfo = null)
    {
        targetSystem = GameSystem.BATTLE;
        battleUIContainer.gameObject.SetActive(true);
        shopUIContainer.gameObject.SetActive(false);
        _2DSpriteBG.gameObject.SetActive(true);
        SpriteIcon.gameObject.SetActive(false);

        battleRedirectedData = data;
        this.redirectInfo = redirectInfo;

        // The icon and its caption are filled only when the prefab's 2D sprite is empty. A preset
        // sprite keeps its caption unchanged.
        if (_2DSpriteIcon.sprite2D == null)
        {
            string spritePath = string.Empty;
            string iconText = string.Empty;
            // Unknown or missing types fall to the story icon through the default label. For
            // example, "guild_coop" shares the coop icon and caption, and "normal" shares the
            // elite ones.
            switch (data.battle_type)
            {
                case "story":
                default:
                    spritePath = "/battle/StoryIcon.png";
                    iconText = Localization.Get("story");
                    break;
                case "coop":
                case "guild_coop":
                    spritePath = "/battle/CoopIcon.png";
                    iconText = Localization.Get("coop");
                    break;
                case "normal":
                case "elite":
                    spritePath = "/battle/EliteIcon.png";
                    iconText = Localization.Get("elite");
                    break;
                case "evo":
                    spritePath = "/battle/EvoIcon.png";
                    iconText = Localization.Get("evo");
                    break;
            }
            _2DSpriteIcon.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(spritePath, true);

            lb_IconText.text = iconText;
        }

        // For example, chapter_name "Ch 1" with battle_number "3" gives "Ch 1 3". Chapter "998"
        // shows the chapter name alone.
        lb_chapterName.text = data.chapter_name + (data.chapter_id != "998" ? " " + data.battle_number : string.Empty);
        lb_battleName.text = data.battle_name;
        
        // A locked battle gets the overlay and also loses its BoxCollider, so it no longer
        // receives taps.
        if (!checkSystemOpen(targetSystem, data, redirectInfo))
        {
            blockedLayerContainer.gameObject.SetActive(true);
            blockedLayerContainer.alpha = 1f;
            GetComponent<BoxCollider>().enabled = false;
        }
    }

    /// <summary>
    /// Configures the cell for a system redirect. A system other than guild, PvP or summon matches
    /// no case: labels and targetSystem stay as they were, and checkSystemOpen returns false, so
    /// the overlay is shown.
    /// </summary>
    public void setupCell(GameSystem systemID, Hashtable redirectInfo = null)
    {
        switch (systemID)
        {
            case GameSystem.GUILD:
                battleUIContainer.gameObject.SetActive(true);
                shopUIContainer.gameObject.SetActive(false);
                _2DSpriteBG.gameObject.SetActive(false);
                SpriteIcon.gameObject.SetActive(true);
                setupSpriteBySystem(systemID);
                targetSystem = systemID;

                lb_chapterName.text = Localization.Get("guild") + Localization.Get("shop");
                // The second label reuses the first, for example the localized "guild" + "shop"
                // followed by "purchase".
                lb_battleName.text = lb_chapterName.text + Localization.Get("purchase");
                break;
            case GameSystem.PvP:
                battleUIContainer.gameObject.SetActive(true);
                shopUIContainer.gameObject.SetActive(false);
                _2DSpriteBG.gameObject.SetActive(false);
                SpriteIcon.gameObject.SetActive(true);
                setupSpriteBySystem(systemID);
                targetSystem = systemID;

                lb_chapterName.text = Localization.Get("pvp") + Localization.Get("shop");
                lb_battleName.text = lb_chapterName.text + Localization.Get("purchase");
                break;
            case GameSystem.Summon:
                battleUIContainer.gameObject.SetActive(true);
                shopUIContainer.gameObject.SetActive(false);
                _2DSpriteBG.gameObject.SetActive(false);
                SpriteIcon.gameObject.SetActive(true);
                setupSpriteBySystem(systemID);
                targetSystem = systemID;

                lb_chapterName.text = Localization.Get("summon");
                lb_battleName.text = lb_chapterName.text + Localization.Get("get");
                break;
        }

        // Unlike the battle overload, the collider stays enabled here. A blocked system can still
        // be tapped, and goToPage then shows the block tip or the no-guild dialog.
        if (!checkSystemOpen(systemID, null, redirectInfo))
        {
            blockedLayerContainer.gameObject.SetActive(true);
            blockedLayerContainer.alpha = 1f;
        }
    }

    /// <summary>
    /// Picks the atlas and sprite for each system. The PvP icon lives in its own atlas, and guild
    /// and summon share the navigation atlas.
    /// </summary>
    protected void setupSpriteBySystem(GameSystem systemID)
    {
        switch (systemID)
        {
            case GameSystem.GUILD:
                SpriteIcon.atlas = navAtlas;
                SpriteIcon.spriteName = "menubar_guild_icon";
                break;
            case GameSystem.PvP:
                SpriteIcon.atlas = pvpAtlas;
                SpriteIcon.spriteName = "Icon_PVP";
                break;
            case GameSystem.Summon:
                SpriteIcon.atlas = navAtlas;
                SpriteIcon.spriteName = "menubar_summon_icon";
                break;
        }
    }

    /// <summary>
    /// Returns false for null battle data and for any system not listed.
    /// </summary>
    protected bool checkSystemOpen(GameSystem system,RedirectBattleInfo data = null, Hashtable redirectInfo = null)
    {
        bool isOpen = false;
         
        switch (system)
        {
            case GameSystem.BATTLE:
                if (data != null)
                {
                    var PlayerData = MainGameController.RunningGame.playerInfo;

                    // A pre_battle_id of "-1" means the battle has no prerequisite. It is open
                    // unless its chapter is a clock-tower chapter whose UnlockClockTower tutorial
                    // step is not yet done. The else-if below belongs to this outer if, because
                    // the inner if/else is already complete.
                    if (data.pre_battle_id == "-1")
                        if (CoreGameHelper.IsClockTowerChaper(data.chapter_id))
                        {
                            if (TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.UnlockClockTower).AsBool())
                            {
                                isOpen = true;
                            }
                        }
                        else
                        {
                            isOpen = true;
                        }
                    else if (PlayerData.MetaNode["completed_battle_id"][data.pre_battle_id] != null && PlayerData.MetaNode["completed_battle_id"][data.pre_battle_id]["completed"].AsBool)
                        isOpen = true;

                }
                break;
            case GameSystem.GUILD:
                // Guild needs two things: no blocker entry and a non-empty guild id.
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild))
                {
                    if (MainGameController.RunningGame.playerInfo.GuildId != string.Empty)
                    {
                        isOpen = true;
                    }
                }
                break;
            case GameSystem.PvP:
                // PvP and summon depend only on the absence of a blocker entry.
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
                    isOpen = true;
                break;
            case GameSystem.Summon:
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Summon))
                    isOpen = true;
                break;
        }

            
        return isOpen;
    }
}
