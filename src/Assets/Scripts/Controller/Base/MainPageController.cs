/*
 * Runs the game's main menu page: it shows the leader portrait, battle banners, notification
 * badges and shop package buttons, and it opens each sub-system page from its button. When the
 * page appears with no restore action pending, a chain runs in order: an announcement popup at
 * most once per calendar day and month, then the daily sign-in, then CheckStatus. CheckStatus
 * refreshes the blocker fields, tutorial fingers, glows and package buttons. Click handlers refuse
 * while a blocker field is non-null, and they record the open page in atWhichPage and atTopPage.
 * Glows light up at once only on the top main page; otherwise they are stored in _show…OnAppear
 * flags for CheckStatus to re-apply later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Awake stores the latest instance in the static field, so a second MainPageController that wakes
/// up replaces the first as the one reachable through instance.
/// </summary>
public class MainPageController : PageControllerBase
{
    // Singleton
    public static MainPageController instance;
    /// <summary>
    /// The values are stored in atWhichPage by the click handlers; only Main, together with
    /// atTopPage, lets the badge updaters switch glows on immediately instead of deferring them.
    /// </summary>
    public enum whichPage
    {
        /// <summary>
        /// Main is zero, so a fresh controller already reads as being on Main; atTopPage still
        /// starts false, which keeps glows deferred until didAppear sets both.
        /// </summary>
        Main = 0,
        Map,
        Event,
        Coop,
        PVP,
        Mail,
        Reward,
        LevelReward,
        Announcement,
        Explore
    };
    #region Elements

    /// <summary>
    /// Background texture, loaded in willAppear and unloaded in didDisappear.
    /// </summary>
    public ImageFromFile bgLoader;
    public GameObject _storyMapView;

    /// <summary>
    /// Grid that holds the package shop buttons; PackageButtonSetup destroys its children and
    /// rebuilds them on every call.
    /// </summary>
    public UIGrid topLeft;
    public UISprite btn_mail;
    public UISprite btn_sign;
    public UISprite btn_reward;
    public UISprite btn_levelReward;
    public UISprite btn_Announcement;
    /// <summary>
    /// Badge sprites that sit on the buttons; their visibility is set by the Update…Sign methods
    /// together with the matching glow objects.
    /// </summary>
    public UISprite m_NewMailSign;
    public UISprite m_RewardNotification;
    public UISprite m_LevelRewardNotification;
    public UISprite m_AnnouncementNotification;

    /// <summary>
    /// _questBtn is the button that opens the Explore page and carries the Explore blocker tint.
    /// </summary>
    public UIButton _mapBtn;
    public UIButton _pvpBtn;
    public UIButton _questBtn;
    public UIButton _coopBtn;
    public UIButton _eventBtn;
    /// <summary>
    /// Its render order is reset on every didAppear so the button board draws above the other
    /// panels.
    /// </summary>
    public UIPanel buttonBoardPanel;

    /// <summary>
    /// Glow effects: willDisappear hides all of them, and CheckStatus turns back on the ones whose
    /// deferred flag is true.
    /// </summary>
    public GameObject m_MailGlow;
    public GameObject m_RewardGlow;
    public GameObject m_LevelRewardGlow;
    public GameObject m_AnnouncementGlow;
    /// <summary>
    /// Pointer used by the guide-mode steps in Awake; the map, PVP and coop handlers hide it once
    /// the player moves on.
    /// </summary>
    public GameObject _tapFinger;
    
    public ImageFromFile leadLoader;
    /// <summary>
    /// Fixed banner slots filled by index from the running game's banner settings in
    /// BattleBannerSetup.
    /// </summary>
    public List<BattleBanner> battleBannerList;
    #endregion
    private GameObject _mapDetailView;

    // Properties
    public bool isAppear = false;
    /// <summary>
    /// Reset at the start of CheckBtnBlockers and set only when the Explore unlock popup starts, so
    /// CheckStatus skips its own finger check and the popup's close callback runs it instead.
    /// </summary>
    private bool hadSystemUnlockPopup = false;

    /// <summary>
    /// Set true only in didAppear; the map, event, PVP and coop handlers set it false. It is one
    /// half of the gate that decides whether a glow may show at once.
    /// </summary>
    public bool atTopPage;
    public whichPage atWhichPage;

    /// <summary>
    /// Each blocker is non-null while its system is locked; CheckBtnBlockers sets or clears it, and
    /// the click handlers refuse to open the page while it is set, showing its Tips text instead.
    /// </summary>
    public BlockSysGuide PVPBlocker;
    public BlockSysGuide signInBlocker;
    public BlockSysGuide rewardBlocker;
    public BlockSysGuide mailBlocker;
    public BlockSysGuide coopBlocker;
    public BlockSysGuide exploreBlocker;
    public BlockSysGuide levelRewardBlocker;
    public BlockSysGuide announcementBlocker;

    /// <summary>
    /// "New" markers for just-unlocked systems: CheckBtnBlockers shows them while the unlock guide
    /// is JustCompleted but not UserCheckedOut, and the matching click handler hides them and sets
    /// UserCheckedOut.
    /// </summary>
    public UISprite NewUnlockPvP;
    public UISprite NewUnlockMail;
    public UISprite NewUnlockSignIn;
    public UISprite NewUnlockReward;
    public UISprite NewUnlockLevelReward;
    public UISprite NewUnlockAnnouncement;

    /// <summary>
    /// Last computed glow visibility for each badge; kept so glows hidden by willDisappear can be
    /// restored by CheckStatus without recomputing the badge state.
    /// </summary>
    private bool _showMailGlowOnAppear;
    private bool _showRewardGlowOnAppear;
    private bool _showLevelRewardGlowOnAppear;
    private bool _showAnnouncementGlowOnAppear;

    /// <summary>
    /// Shown during loading when CoopRoomCount reports at least one available room.
    /// </summary>
    public UIWidget coopHasRoom;

    /// <summary>
    /// Page prefabs instantiated anew on each click; the resulting page is pushed onto the page
    /// manager's navigation stack.
    /// </summary>
    [Header("- Prefabs -")]
    public GameObject _cooperationPagePrefab;
    public GameObject _chapterMapPrefab;
    public GameObject _eventPanelPrefab;
    public GameObject _pvpMainPanelPrefab;
    public GameObject _explorePagePrefab;
    public GameObject _mailBoxPagePrefab;
    public GameObject _rewardPagePrefab;
    public GameObject _levelRewardPagePrefab;
    public GameObject announcementPagePrefab;
    public GameObject prefabClockTower;

    /// <summary>
    /// Debounce for the sign-in button: a click clears it and dailySigninClickedDelay sets it again
    /// one second later, so taps inside that second open nothing.
    /// </summary>
    private bool dailySigninFlag = true;

    /// <summary>
    /// Same signature that Awake also assigns directly.
    /// </summary>
    public override void pageSignature()
    {
        signature = PageSignature.MainPage;
    }

    /// <summary>
    /// The getter reads activeInHierarchy, so it reports false whenever any parent of the badge is
    /// inactive, even if the badge itself is set active.
    /// </summary>
    private bool ShowNewMailSign
    {
        get{
            return m_NewMailSign.gameObject.activeInHierarchy;
        }
        // The glow changes right away only on the top main page; the badge always follows the
        // value, and the stored flag lets CheckStatus restore the glow later.
        set {
            if (atWhichPage == whichPage.Main && atTopPage)
            {
                m_MailGlow.gameObject.SetActive(value);
            }
            m_NewMailSign.gameObject.SetActive(value);
            _showMailGlowOnAppear = value;
        }
    }

    // Mathod

    void Awake()
    {
        // The base setup runs first; then the signature and the static instance are set for other
        // controllers to find this page.
        base.Awake();

        signature = PageSignature.MainPage;
        instance = this;

        _pvpBtn.isEnabled = true;
        // The event button appears only after strictly more finished battles than the guide
        // threshold, e.g. 6 battles against a threshold of 5 shows it, while 5 against 5 keeps it
        // hidden.
        _eventBtn.gameObject.SetActive(Config.FinishedBattleCount > Config.RankUpgradeGuideOnBattleCount);
        // In guide mode the event button is disabled and its scale tween stopped; then at most one
        // guide step runs, the first branch whose condition holds.
        if (Config.isGuideMode)
        {
            _eventBtn.isEnabled = false;
            _eventBtn.GetComponent<TweenScale>().enabled = false;
            // Coop introduced but coop reward not yet: the map button is locked so only the guided
            // target stays usable, and the finger appears at a fixed spot once the player
            // dismisses the text.
            if (Config.NormalCoopIntroduced && !Config.CoopRewardIntroduced)
            {
                _mapBtn.isEnabled = false;
                string text = GuideDialog.GuideTexts["144"];
                GuideDialog.ShowGuideText(text, GuideDialogPosition.Center, delegate
                {
                    GuideDialog.DismissGuideText();
                    _tapFinger.SetActive(true);
                    _tapFinger.transform.localPosition = new Vector3(150, -90, 0);
                });
            }
            else if (Config.RequiredFinishStageIdForMaterialStage && !Config.MaterialStageIntroduced)
            {
                _coopBtn.isEnabled = false;
                string text = GuideDialog.GuideTexts["150"];
                GuideDialog.ShowGuideText(text, GuideDialogPosition.Center, delegate
                {
                    GuideDialog.DismissGuideText();
                    _tapFinger.SetActive(true);
                });
            }
            else if (Config.RequiredFinishStageIdForPVP && !Config.PVPIntroduced)
            {
                _coopBtn.isEnabled = false;
                string text = GuideDialog.GuideTexts["160"];
                GuideDialog.ShowGuideText(text, GuideDialogPosition.Center, delegate
                {
                    GuideDialog.DismissGuideText();
                    _tapFinger.SetActive(true);
                    _tapFinger.transform.localPosition = new Vector3(79, 109, 0);
                });
            }
        }
    }

    /// <summary>
    /// Page load fills the portrait, map render order, mail badge, banners and coop-room badge
    /// synchronously; the level-reward and quest checks run half a second later in their own
    /// coroutine.
    /// </summary>
    protected override IEnumerator loading()
    {
        RefreshLeader();
        Utility.ResetRenderOrder(_storyMapView, 1);
        UpdateNewMailSign();
        // A plain assignment replaces every earlier subscriber of UpdateNotification, including a
        // SwitchRewardPage added by OnRewardClick that has not fired yet.
        ManagerQuest.Instance.UpdateNotification = UpdateQuestNotificationSign;

        BattleBannerSetup();
        int roomCount = CoopRoomCount.Instance.AvailableRoom;
        coopHasRoom.gameObject.SetActive(roomCount > 0);

        // Started and not awaited, so loading completes after one frame without waiting for the
        // delayed badge checks.
        StartCoroutine(CheckRewardSign());
        yield return null;
    }

    /// <summary>
    /// Waits half a second, updates the level-reward badge, then asks the quest manager to refresh;
    /// the quest badge is updated through the UpdateNotification callback set in loading.
    /// </summary>
    private IEnumerator CheckRewardSign()
    {
        yield return new WaitForSeconds(0.5f);
        UpdateLevelRewardNotificationSign();
        ManagerQuest.Instance.RefreshQuestData();
    }

    private float lastRefreshQuestData = 0;
    /// <summary>
    /// Loads the big portrait only when none is loaded yet or when forced. The pet id comes from
    /// the leader pet, falling back to the first pet of the first team; e.g. pet id 12 loads
    /// "/pets/Pet12/Pet12_Big.png".
    /// </summary>
    public void RefreshLeader(bool forceUpdate = false)
    {
        if (!leadLoader.HasImage || forceUpdate)
        {
            PlayerData playerData = MainGameController.RunningGame.playerInfo;
            string currPetID = string.Empty;
            if (playerData.LeaderPetData != null)
            {
                currPetID = playerData.LeaderPetData.pet_id;
            }
            if (string.IsNullOrEmpty(currPetID))
            {
                if (playerData.battleTeams.Count > 0 && playerData.battleTeams[0].PetList.Count > 0)
                {
                    currPetID = playerData.battleTeams[0].PetList[0].pet_id;
                }
            }
            leadLoader.LoadTex(string.Format("/pets/Pet{0}/Pet{0}_Big.png", currPetID));
        }
    }

    /// <summary>
    /// Returns true when the blocker is null. Otherwise it plays the blocked sound, shows the
    /// blocker's tip in a two-second alert and returns false, so callers open their page only on
    /// true.
    /// </summary>
    private bool IsBtnOpened(BlockSysGuide blocker)
    {
        if (blocker != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            string tipText = blocker.Tips;
            PopupAlert.ShowAlertMessage(tipText, 2f, "eb3b1e", 10002);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Polls the running game's new-mail flag every frame. The flag is cleared only while mail is
    /// unlocked, so mail that arrives while mail is locked is handled on the first frame after
    /// unlock.
    /// </summary>
    void Update()
    {
        base.Update();
        if (MainGameController.RunningGame.m_HasNewMail && mailBlocker == null)
        {
            MainGameController.RunningGame.m_HasNewMail = false;
            UpdateNewMailSign();
        }
        // Pressing the keypad Enter key shows the nav bar's level-up display.
        if(Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            NavBar.shardedNavBar.navTopBar.ShowLevelUp();
        }
    }

    /// <summary>
    /// Reopens the sub-page named by the pending restore action. RestorePageActionEnd is called
    /// only in some branches; the others leave the action pending, which also keeps didAppear and
    /// CheckTutorialFinger from running their checks.
    /// </summary>
    public override void restorePageActionImplementation()
    {
        base.restorePageActionImplementation();
        if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story)
        {
            string chapterId = string.Empty;
            if(MainGameController.RunningGame.RestorePageAction.Info.Contains("chapter_id"))
            {
                chapterId = (string)MainGameController.RunningGame.RestorePageAction.Info["chapter_id"];
            }
            // These two chapter ids open the clock tower page through the banner handler instead
            // of the chapter map, and the restore action is not ended here.
            if(chapterId == "997" || chapterId == "998")
            {
                BattleBannerOnClick();
            }
            else
            {
                loadChapterMap();
                // The action ends here unless the info holds both "stage" and "isRetry"; e.g. info
                // with "stage" but no "isRetry" is ended at once.
                if(!MainGameController.RunningGame.RestorePageAction.Info.Contains("stage") || !MainGameController.RunningGame.RestorePageAction.Info.Contains("isRetry"))
                {
                    MainGameController.RunningGame.RestorePageActionEnd();
                }
            }
        }
        else if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.CoopEvent)
        {
            coopBattleClicked(null);
            MainGameController.RunningGame.RestorePageActionEnd();
        }
        else if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP_Shop)
        {
            OnPVPClicked(null);
            if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP)
            {
                MainGameController.RunningGame.RestorePageActionEnd();
            }
        }
        else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Explore)
        {
            // Explore opens through the blocker check and a data fetch, and the restore action is
            // not ended in this branch.
            onMaterialStageClicked(null);
        }
    }

    #region Page Override Method
    /// <summary>
    /// Glows are hidden while leaving; their _show…OnAppear flags are left unchanged so CheckStatus
    /// can bring them back.
    /// </summary>
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        isAppear = false;
        m_MailGlow.SetActive(false);
        m_RewardGlow.SetActive(false);
        m_LevelRewardGlow.SetActive(false);
        m_AnnouncementGlow.SetActive(false);

        base.willDisappear(isPageIn, nextPage);
    }

    /// <summary>
    /// The background texture starts loading before the base appear sequence runs.
    /// </summary>
    public override IEnumerator willAppear()
    {
        bgLoader.LoadTex();
        yield return StartCoroutine(base.willAppear());
    }

    /// <summary>
    /// The top-page state is set before the checks, so the badge setters called from CheckStatus
    /// can light glows immediately. With a restore action pending, none of the announcement,
    /// sign-in or status chain runs.
    /// </summary>
    public override void didAppear()
    {
        Utility.ResetRenderOrder(buttonBoardPanel.gameObject, 1, false);
        isAppear = true;
        atTopPage = true;
        atWhichPage = whichPage.Main;
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Empty)
        {
            // Day and month of the last login are compared with the values saved in PlayerPrefs;
            // GetInt returns 0 for a missing key, and real days and months start at 1, so the
            // first run always counts as a new day.
            int newDay = MainGameController.RunningGame.playerInfo.LastLoginTime.Day;
            int newMonth = MainGameController.RunningGame.playerInfo.LastLoginTime.Month;

            int lastDay = PlayerPrefs.GetInt("lastTimeLoginDay");
            int lastMonth = PlayerPrefs.GetInt("lastTimeLoginMonth");

            // Only when announcements are unlocked and the day or month differs, e.g. saved 5/3
            // against a login on 6/3. The popup's close callback continues the chain into
            // CheckDailySignin, and the new day is saved as soon as the popup opens.
            if(!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement) && (newDay != lastDay || newMonth != lastMonth))
            {
                OnAnnouncementShow(CheckDailySignin);
                PlayerPrefs.SetInt("lastTimeLoginDay", newDay);
                PlayerPrefs.SetInt("lastTimeLoginMonth", newMonth);
            }
            else
            {
                CheckDailySignin();
            }
        }
    }

    /// <summary>
    /// Opens sign-in only when the system is unblocked, a record exists, the record can sign now
    /// and the player is due. lastSignIn is set to today before the popup opens; CheckStatus then
    /// runs after it closes, or immediately when sign-in is skipped.
    /// </summary>
    public void CheckDailySignin()
    {
        if(!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
        {
            SignInRecord signInRecord = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
            if(signInRecord!=null)
            {
                System.DateTime time = System.DateTime.Now;
                if (signInRecord.canSign(time) && MainGameController.RunningGame.playerInfo.IsSignInDue())
                {
                    MainGameController.RunningGame.playerInfo.lastSignIn = System.DateTime.Today;
                    StartCoroutine(MainGameController.RunningGame.GetMainScene().openDailySignin(signInRecord.signID, signInRecord.count, CheckStatusAndMainSceneTurtoral));
                    return;
                }
            }
        }
        CheckStatus();
    }

    /// <summary>
    /// Close callback of the sign-in popup: the main scene's restore check runs before the status
    /// refresh.
    /// </summary>
    public void CheckStatusAndMainSceneTurtoral()
    {
        MainSceneController.Instance.RestorePageCheck();
        CheckStatus();
    }

    /// <summary>
    /// Blockers are refreshed first so the blocker fields and hadSystemUnlockPopup are current
    /// before the finger and badges use them. Glows are only switched on here, never off, because
    /// willDisappear has already hidden them.
    /// </summary>
    public void CheckStatus()
    {
        CheckBtnBlockers();
        if (!hadSystemUnlockPopup)
        {
            CheckTutorialFinger();
        }
        UpdateQuestNotificationSign();

        if (_showAnnouncementGlowOnAppear)
        {
            m_MailGlow.SetActive(_showMailGlowOnAppear);
        }
        if (_showMailGlowOnAppear)
        {
            m_MailGlow.SetActive(_showMailGlowOnAppear);
        }
        if (_showRewardGlowOnAppear)
        {
            m_RewardGlow.SetActive(_showRewardGlowOnAppear);
        }
        if (_showLevelRewardGlowOnAppear)
        {
            m_LevelRewardGlow.SetActive(_showLevelRewardGlowOnAppear);
        }

        // The chat button is shown only when the player has guild data.
        NavBar.shardedNavBar.ShowChatButton(MainGameController.RunningGame.playerInfo.guildData != null, true);

        PackageButtonSetup();
    }

    /// <summary>
    /// Rebuilds the top-left shop buttons from scratch: a first-pay button when a new-player
    /// package exists, and an event-package button when at least one buyable package passes the
    /// level rule below.
    /// </summary>
    public void PackageButtonSetup()
    {
        Utility.DestroyChildren(topLeft.transform);

        // The stored package is reused by OnClick_FirstPay, so this call also decides what that
        // button opens.
        firstPackage = MainGameController.GetTargetPackage((int)MallPackageType.NewPlayerPackage);
        if (firstPackage != null)
        {
            firstPackageButtonGO = Instantiate(prefabBtnFirstPay) as GameObject;
            firstPackageButtonGO.name = "1.First Pay";
            firstPackageButtonGO.transform.parent = topLeft.transform;
            firstPackageButtonGO.transform.Reset();
            UIEventTrigger mouseEvent = NGUITools.AddMissingComponent<UIEventTrigger>(firstPackageButtonGO);
            EventDelegate.Set(mouseEvent.onClick, new EventDelegate.Callback(OnClick_FirstPay));

        }

        bool hasCrossNCountPackage = false;
        List<MallPackageSetting> packageCandidate = MainGameController.GetCanBuyPackage();
        foreach (MallPackageSetting setting in packageCandidate)
        {
            // 等級不為0
            // 等級為10的倍數
            // 玩家等級>=等級需求
            if (setting.levelRequirement > 0 && setting.levelRequirement % 10 == 0 && MainGameController.RunningGame.playerInfo.Level >= setting.levelRequirement)
            {
                hasCrossNCountPackage = true;
                break;
            }
        }
        if (hasCrossNCountPackage)
        {
            eventPackageButtonGO = Instantiate(prefabBtnEventPackage) as GameObject;
            eventPackageButtonGO.name = "2.Event Package";
            eventPackageButtonGO.transform.parent = topLeft.transform;
            eventPackageButtonGO.transform.Reset();
            UIEventTrigger mouseEvent = NGUITools.AddMissingComponent<UIEventTrigger>(eventPackageButtonGO);
            EventDelegate.Set(mouseEvent.onClick, new EventDelegate.Callback(OnClickEventPackage));
        }

        // Destroy only removes the old children at the end of the frame, so the immediate
        // Reposition still sees them; repositionNow makes the grid lay itself out again on its
        // next update.
        topLeft.Reposition();
        topLeft.repositionNow = true;
    }

    /// <summary>
    /// Both textures are released while the page is off screen; willAppear reloads the background.
    /// </summary>
    public override void didDisappear()
    {
        base.didDisappear();
        leadLoader.Unload();
        bgLoader.Unload();
    }
    #endregion

    // Method
    #region TUTORIAL

    void playUnlockNewSystemAnimation(BlockSysGuide blockGuide, Transform target)
    {
        if (MainGameController.RunningGame.GetMainScene().currentPage == MenuPageEnum.Main
            && MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Empty
            && !blockGuide.JustCompleted)
        {
            blockGuide.JustCompleted = true;
            StartCoroutine(AnimationManager.PlayLevelUpAnimation(target, 0f, Vector3.zero));
        }
    }

    /// <summary>
    /// For each system: if it is in dict_blockSysGuide, the button gets the blocked tint and its
    /// blocker field is set. Otherwise, if it is in dict_oriBlockSysGuide, a held blocker is
    /// cleared, the tint is reset to white, the unlock animation runs and the "new" marker is
    /// shown. A system in neither dictionary is left unchanged.
    /// </summary>
    public void CheckBtnBlockers()
    {
        hadSystemUnlockPopup = false;
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
        {
            btn_sign.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
            signInBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
        {
            if (signInBlocker != null)
            {
                signInBlocker = null;
                btn_sign.GetComponent<UIButton>().defaultColor = Color.white;
            }
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin], btn_sign.gameObject.transform);

            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin].UserCheckedOut)
            {
                NewUnlockSignIn.gameObject.SetActive(true);
            }
        }

        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem))
        {
            btn_reward.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
            rewardBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem))
        {
            if (rewardBlocker != null)
            {
                btn_reward.GetComponent<UIButton>().defaultColor = Color.white;
                rewardBlocker = null;
            }
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem], btn_reward.gameObject.transform);

            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].UserCheckedOut)
            {
                NewUnlockReward.gameObject.SetActive(true);
            }
            // The quest badge is suppressed while the reward system is locked or not yet
            // JustCompleted, so it is re-evaluated right after the unlock state changes.
            UpdateQuestNotificationSign();
        }

        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
        {
            _pvpBtn.defaultColor = ConstValue.defaultBlockSysColor;
            PVPBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.PVP];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
        {
            if (PVPBlocker != null)
            {
                _pvpBtn.GetComponent<UIButton>().defaultColor = Color.white;
                PVPBlocker = null;
            }
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.PVP], _pvpBtn.gameObject.transform);

            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.PVP].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.PVP].UserCheckedOut)
            {
                NewUnlockPvP.gameObject.SetActive(true);
            }
        }

        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail))
        {
            btn_mail.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
            mailBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Mail];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail))
        {
            if (mailBlocker != null)
            {
                btn_mail.GetComponent<UIButton>().defaultColor = Color.white;
                mailBlocker = null;
            }
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail], btn_mail.gameObject.transform);
            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].UserCheckedOut)
            {
                NewUnlockMail.gameObject.SetActive(true);
            }


            // Re-evaluated here for the same reason: the mail badge stays hidden until the mail
            // unlock is JustCompleted.
            UpdateNewMailSign();
        }

        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.LevelReward))
        {
            btn_levelReward.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
            levelRewardBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.LevelReward];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.LevelReward))
        {
            if (levelRewardBlocker != null)
            {
                btn_levelReward.GetComponent<UIButton>().defaultColor = Color.white;
                levelRewardBlocker = null;
            }
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.LevelReward], btn_levelReward.gameObject.transform);
            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.LevelReward].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.LevelReward].UserCheckedOut)
            {
                NewUnlockLevelReward.gameObject.SetActive(true);
            }


            // Also re-runs the level-reward check, which can hide the button when every mission is
            // collected.
            UpdateLevelRewardNotificationSign();
        }

        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement))
        {
            btn_Announcement.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
            announcementBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement))
        {
            // Unlike the other systems, the announcement "new" marker appears only when this same
            // call cleared a blocker that this controller had stored, that is, when the unlock
            // happened while the page was alive.
            bool blockerCheck = false;
            if (announcementBlocker != null)
            {
                blockerCheck = true;
                btn_Announcement.GetComponent<UIButton>().defaultColor = Color.white;
                announcementBlocker = null;
            }
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement], btn_Announcement.gameObject.transform);
            if (blockerCheck && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].UserCheckedOut)
            {
                NewUnlockAnnouncement.gameObject.SetActive(true);
            }
        }

        // The quest and coop tints and the coop blocker are reset on every call, so the coop lock
        // is recomputed from scratch each time.
        _questBtn.GetComponent<UIButton>().defaultColor = Color.white;
        _coopBtn.GetComponent<UIButton>().defaultColor = Color.white;
        coopBlocker = null;
        // Coop counts as locked only while the Stage3EliteBattle tutorial step is unfinished and a
        // CoopBattle block entry exists.
        if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.Stage3EliteBattle).AsBool() && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.CoopBattle))
        {
            _coopBtn.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
            coopBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.CoopBattle];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.CoopBattle))
        {
            if (coopBlocker != null)
            {
                _coopBtn.GetComponent<UIButton>().defaultColor = Color.white;
                coopBlocker = null;
            }
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.CoopBattle], _coopBtn.gameObject.transform);
        }

        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Explore))
        {
            _questBtn.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
            exploreBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Explore];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Explore))
        {
            if (exploreBlocker != null)
            {
                _questBtn.GetComponent<UIButton>().defaultColor = Color.white;
                exploreBlocker = null;
            }
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Explore], _questBtn.gameObject.transform);
            // The Explore unlock popup appears once: the UnlockExplore step is marked before the
            // popup starts, and it requires the PVP introduction to be done first. Its close
            // callback runs the finger check that CheckStatus skips.
            if (TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPIntro).AsBool() && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.UnlockExplore).AsBool())
            {
                hadSystemUnlockPopup = true;
                TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.UnlockExplore);
                StartCoroutine(SystemUnlockedPopup.ShowUnlockPopup(GameSystem.Explore,
                    () =>
                    {
                        CheckTutorialFinger();
                    }));
            }
            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Explore].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Explore].UserCheckedOut)
            {
                NewUnlockMail.gameObject.SetActive(true);
            }
        }

        // The Kizuna unlock popup likewise appears once, guarded by its own tutorial step.
        if (KizunaManager.Opened && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.UnlockKizuna).AsBool())
        {
            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.UnlockKizuna);
            StartCoroutine(SystemUnlockedPopup.ShowUnlockPopup(GameSystem.Kizuna));
        }
    }

    /// <summary>
    /// Back-button hook from sub-pages; it only re-runs the tutorial finger check.
    /// </summary>
    public void BackFromPagesBackButton()
    {
        CheckTutorialFinger();
    }

    /// <summary>
    /// Does nothing while a restore action is pending. Otherwise it switches on the current
    /// tutorial step: one step opens the map directly, the others show a forced finger on a button,
    /// some after a guide text. Two steps are marked done only in the finger's callback.
    /// </summary>
    public void CheckTutorialFinger()
    {
        if (MainGameController.RunningGame.RestorePageAction.PageId != RestorePageId.Empty)
        {
            return;
        }
        TutorialStepID tutorialID = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        PagesManager pageManager = MainGameController.RunningGame.pageManager;
        switch (tutorialID)
        {
            case TutorialStepID.Stage1Battle1 :
                // Passing a null sender means OnChapterClicked's tutorial-target check cannot
                // match, so the map opens without changing the tutorial id.
                OnChapterClicked(null);
                break;
            case TutorialStepID.Stage2Battle1 :
                pageManager.TutorialControl.ShowFingerOnTarget(_mapBtn.GetComponent<UIWidget>(),TutorialManager.TutorialMode.Forcibly);
                break;
            case TutorialStepID.SetRepresent:
                string tutText1 = GuideDialog.GuideTexts_v2["6.01.1"];
                GuideDialog.ShowGuideText(tutText1, GuideDialogPosition.Bottom, delegate
                {
                    GuideDialog.DismissGuideText();
                    pageManager.TutorialControl.ShowFingerOnTarget(NavBar.shardedNavBar.navTopBar.rankWidget.GetComponent<UIWidget>(),TutorialManager.TutorialMode.Forcibly);
                });
                break;
            case TutorialStepID.LeaveSetRepresent:
                string tutText2 = GuideDialog.GuideTexts_v2["6.03.1"];
                GuideDialog.ShowGuideText(tutText2, GuideDialogPosition.Bottom, delegate
                {
                    GuideDialog.DismissGuideText();
                    pageManager.TutorialControl.ShowFingerOnTarget(_mapBtn.GetComponent<UIWidget>(),TutorialManager.TutorialMode.Forcibly, delegate()
                    {
                        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.LeaveSetRepresent, bool.TrueString);
                    });
                });
                break;
            case TutorialStepID.LeaveGodPetAddTeam:
                pageManager.TutorialControl.ShowFingerOnTarget(_mapBtn.GetComponent<UIWidget>(),
                                                                  TutorialManager.TutorialMode.Forcibly,
                                                                  delegate()
                                                                  {
                                                                      TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.LeaveGodPetAddTeam, bool.TrueString);
                                                                  });
                break;
            case TutorialStepID.AchievementReard:
                pageManager.TutorialControl.ShowFingerOnTarget(btn_reward.GetComponent<UIWidget>(),TutorialManager.TutorialMode.Forcibly);
                break;
            case TutorialStepID.CoopIntro:
                string tutText3 = GuideDialog.GuideTexts_v2["7.00.0"];
                GuideDialog.ShowGuideText(tutText3, GuideDialogPosition.Center, delegate
                {
                    GuideDialog.DismissGuideText();
                    pageManager.TutorialControl.ShowFingerOnTarget(_coopBtn.GetComponent<UIWidget>(),TutorialManager.TutorialMode.Forcibly);
                });
                break;
            case TutorialStepID.ExploreIntro:
                string tutText4 = GuideDialog.GuideTexts_v2["907.1"];
                GuideDialog.ShowGuideText(tutText4, GuideDialogPosition.Bottom, delegate
                {
                    GuideDialog.DismissGuideText();
                    pageManager.TutorialControl.ShowFingerOnTarget(_questBtn.GetComponent<UIWidget>(),TutorialManager.TutorialMode.Forcibly);
                });
                break;
            default:
                // Steps not handled by this page fall through to the bottom-bar finger check.
                MainSceneController.CheckTutorialFingerBottomBar();
                break;
        }
    }
    #endregion
    /// <summary>
    /// Opens the chapter from the restore info when a Story restore carries "chapter_id" and a true
    /// "complete" flag; otherwise it opens the player's current chapter from MetaNode. The current
    /// menu page is set to ChapterMap and this page's content is hidden first.
    /// </summary>
    void loadChapterMap()
    {
        string chapter_id = string.Empty;
        MainGameController.RunningGame.GetMainScene().currentPage = MenuPageEnum.ChapterMap;
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story && 
            MainGameController.RunningGame.RestorePageAction.Info.Contains("chapter_id") && 
            (bool)MainGameController.RunningGame.RestorePageAction.Info["complete"])
        {
            chapter_id = (string)MainGameController.RunningGame.RestorePageAction.Info["chapter_id"];
        }
        else
        {
            chapter_id = MainGameController.RunningGame.playerInfo.MetaNode["current_chapter_id"].Value;
        }
        ContentPanel.gameObject.SetActive(false);
        MainSceneController.LoadChapterMap(chapter_id);
    }

    public void __testPVPReplay()
    {
    }

    public void onMailClick(GameObject sender)
    {
        // The page opens only when unblocked; a pending unlock marker is acknowledged by setting
        // UserCheckedOut before the page opens.
        if (IsBtnOpened(mailBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null &&
                MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail))
            {
                if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].JustCompleted)
                {
                    MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].UserCheckedOut = true;
                    NewUnlockMail.gameObject.SetActive(false);
                }
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            GameObject nextPage = Object.Instantiate(_mailBoxPagePrefab) as GameObject;
            // The page is pushed only when the prefab carries a MailBoxPage, but the mail badge
            // and its glow are cleared in either case.
            if (nextPage.GetComponent<MailBoxPage>() != null)
            {
                PagesManager.RecycleFinger();
                MainSceneController.CheckTutorialFingerBottomBar();
                MailBoxPage page = nextPage.GetComponent<MailBoxPage>();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, transform);
                atWhichPage = whichPage.Mail;
            }
            ShowNewMailSign = false;
        }
    }

    /// <summary>
    /// Sets only the deferred announcement glow flag: true as soon as any entry in the player's
    /// MailList passes NewMailCheck, false when none does or the list is empty.
    /// </summary>
    public void UpdateAnnouncementSign()
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        bool isNewMailExist = false;
        foreach (var data in playerData.MailList)
        {
            if (data.Value.NewMailCheck())
            {
                isNewMailExist = true;
                break;
            }
        }
        _showAnnouncementGlowOnAppear = isNewMailExist;
    }

    /// <summary>
    /// The badge is forced off while mail is blocked, or unblocked but not yet JustCompleted; e.g.
    /// an entry in dict_oriBlockSysGuide with JustCompleted false hides the badge even with unread
    /// mail. Otherwise it scans the mail list and stops at the first new mail.
    /// </summary>
    public void UpdateNewMailSign()
    {
        bool isNewMailExist = false;
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail) ||
            (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail) &&
            !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].JustCompleted))
        {
            isNewMailExist = false;
        }
        else
        {
            PlayerData playerData = MainGameController.RunningGame.playerInfo;

            foreach (var data in playerData.MailList)
            {
                if (data.Value.NewMailCheck())
                {
                    isNewMailExist = true;
                    break;
                }
            }
        }
        ShowNewMailSign = isNewMailExist;
    }

    /// <summary>
    /// Starts from the quest manager's notification state and applies the same lock gating as the
    /// mail badge. The badge follows the result, the glow only on the top main page, and the flag
    /// always.
    /// </summary>
    public void UpdateQuestNotificationSign()
    {
        bool needToShowSign = ManagerQuest.Instance.HasNotification();
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem) ||
            (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem) &&
            !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].JustCompleted))
        {
            needToShowSign = false;
        }
        if (m_RewardNotification != null)
        {
            m_RewardNotification.gameObject.SetActive(needToShowSign);
        }
        if (atWhichPage == whichPage.Main && atTopPage)
        {
            m_RewardGlow.SetActive(needToShowSign);
        }
        _showRewardGlowOnAppear = needToShowSign;
    }

    /// <summary>
    /// Does nothing when the level mission data is not loaded. The loop breaks at the first
    /// Completed mission and otherwise counts Collected ones; the button hides only when every
    /// mission is Collected, e.g. 4 of 4 collected hides it, and an empty set (0 of 0) hides it
    /// too.
    /// </summary>
    public void UpdateLevelRewardNotificationSign()
    {
        bool needToShowSign = false;
        if (ServerSettingManager.SharedManager.dict_AllLevelMissionData == null)
        {
            return;
        }
        List<LevelMissionData> sortedLevelMissionList = ServerSettingManager.SharedManager.dict_AllLevelMissionData.Values.ToList<LevelMissionData>();

        int collectedCount = 0;
        foreach (LevelMissionData levelMission in sortedLevelMissionList)
        {
            if (levelMission.Status == LevelMissionData.MissionStatus.Completed)
            {
                needToShowSign = true;
                break;
            }
            else if (levelMission.Status == LevelMissionData.MissionStatus.Collected)
            {
                collectedCount++;
            }
        }
        // The result does not depend on the order of the values: a Completed entry stops the count
        // early, so the count can never match the total and the button stays visible.
        btn_levelReward.gameObject.SetActive(sortedLevelMissionList.Count!=collectedCount);

        if (atWhichPage == whichPage.Main && atTopPage)
        {
            m_LevelRewardGlow.SetActive(needToShowSign);
        }
        _showLevelRewardGlowOnAppear = needToShowSign;
        m_LevelRewardNotification.gameObject.SetActive(needToShowSign);
    }

    /// <summary>
    /// After the blocker, unlock-marker and tutorial bookkeeping, the reward page opens immediately
    /// unless the first daily quest has a parseable, unexpired expiry time. In that case quest data
    /// is refreshed and the page opens from the UpdateNotification callback.
    /// </summary>
    public void OnRewardClick(GameObject sender)
    {
        if (IsBtnOpened(rewardBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null &&
                MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem))
            {
                if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].JustCompleted)
                {
                    MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].UserCheckedOut = true;
                    NewUnlockReward.gameObject.SetActive(false);
                }
            }
            PagesManager.RecycleFinger();
            if (!MainGameController.RunningGame.playerInfo.localSetting.isSystemTutorialFinished(GameSystemBlocker.BlockedSystemType.RewardSystem))
            {
                MainGameController.RunningGame.playerInfo.localSetting.setTutorialID(GameSystemBlocker.BlockedSystemType.RewardSystem, true);
                PagesManager pageManager = MainGameController.RunningGame.pageManager;
                pageManager.TutorialControl.Hide();
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

            bool willEnterRewardPage = false;
            if (MainGameController.RunningGame.playerInfo.DailyQuestList.Count > 0)
            {
                string period = MainGameController.RunningGame.playerInfo.DailyQuestList.Values.ToList<QuestData>()[0].ExpiryTime;
                if (period != null && period != "" && period != "0000-00-00 00:00:00") //ensure that is a valid DateTime string
                {
                    string format = "yyyy-MM-dd HH:mm:ss";
                    // ParseExact needs the string to match the format exactly and throws
                    // FormatException otherwise; the result is treated as local time.
                    System.DateTime questExpDate = System.DateTime.SpecifyKind(System.DateTime.ParseExact(period, format, System.Globalization.CultureInfo.InvariantCulture), System.DateTimeKind.Local);
                    // Expiry is judged by comparing the localized countdown text with the
                    // localized "ended" string.
                    if (Utility.TimeLeftStringByDateTime(questExpDate) != Localization.Get("ended"))
                    {
                        // Subscribed with +=, so the existing badge callback still runs as well; a
                        // later loading assignment of UpdateNotification would drop this
                        // subscription.
                        ManagerQuest.Instance.UpdateNotification += SwitchRewardPage;
                        ManagerQuest.Instance.RefreshQuestData();
                        willEnterRewardPage = true;
                    }
                }
            }

            if (!willEnterRewardPage)
            {
                SwitchRewardPage();
            }
        }
    }

    /// <summary>
    /// Unsubscribes itself first so later quest refreshes do not push the page again; removing a
    /// delegate that is not subscribed does nothing, so the direct call path is unaffected.
    /// </summary>
    private void SwitchRewardPage()
    {
        ManagerQuest.Instance.UpdateNotification -= SwitchRewardPage;
        GameObject nextPage = Object.Instantiate(_rewardPagePrefab) as GameObject;
        MissionMainPage page = nextPage.GetComponent<MissionMainPage>();
        if (page != null)
        {
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, transform);
            atWhichPage = whichPage.Reward;
            GA.View("MissionPage_View");
        }
    }

    /// <summary>
    /// Same gating as the other handlers; the opened page receives the level-reward badge updater
    /// so it can refresh the badge from there.
    /// </summary>
    public void OnLevelRewardClick(GameObject sender)
    {
        if (IsBtnOpened(levelRewardBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null &&
                MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.LevelReward))
            {
                if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.LevelReward].JustCompleted)
                {
                    MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.LevelReward].UserCheckedOut = true;
                    NewUnlockLevelReward.gameObject.SetActive(false);
                }
            }
            PagesManager.RecycleFinger();
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

            GameObject nextPage = Object.Instantiate(_levelRewardPagePrefab) as GameObject;
            LevelRewardPage page = nextPage.GetComponent<LevelRewardPage>();
            if (page != null)
            {
                page.UpdateNotification = UpdateLevelRewardNotificationSign;
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, transform);
                atWhichPage = whichPage.LevelReward;
                GA.View("RankUpGift_View");
            }
        }
    }

    /// <summary>
    /// Shows the announcement as a popup with no close callback; atWhichPage is left unchanged.
    /// </summary>
    public void OnAnnouncementClick(GameObject sender)
    {
        if (IsBtnOpened(announcementBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null &&
                MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement))
            {
                if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].JustCompleted)
                {
                    MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].UserCheckedOut = true;
                    NewUnlockAnnouncement.gameObject.SetActive(false);
                }
            }
            PagesManager.RecycleFinger();
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            GameObject nextPage = CommonMethod.ShowPopUpPage(announcementPagePrefab, false);
        }
    }

    /// <summary>
    /// Same bookkeeping as the click handler but without the blocker check, and it hands the close
    /// delegate to the popup, which didAppear uses to continue into CheckDailySignin.
    /// </summary>
    public void OnAnnouncementShow(PopupPageContainer.OnCloseDelegate onCloseDelegate)
    {
        if (MainGameController.RunningGame.dict_oriBlockSysGuide != null &&
                MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].JustCompleted)
            {
                MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].UserCheckedOut = true;
                NewUnlockAnnouncement.gameObject.SetActive(false);
            }
        }
        PagesManager.RecycleFinger();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject nextPage = CommonMethod.ShowPopUpPage(announcementPagePrefab, false);
        nextPage.GetComponent<AnnouncementPopup>().onCloseDelegate = onCloseDelegate;
    }

    /// <summary>
    /// A real tap on the map button while it is the tutorial finger's target and the tutorial id is
    /// -1 moves the id to 1 and hides the finger. In guide mode with the PVP introduction pending,
    /// the click only plays the sound.
    /// </summary>
    public void OnChapterClicked(GameObject sender)
    {
        PagesManager.RecycleFinger();
        if (MainGameController.RunningGame.playerInfo.localSetting.CurrentTutorialID == -1 &&
            sender == _mapBtn.gameObject &&
            MainGameController.RunningGame.pageManager.TutorialControl.targetObj != null &&
            sender == MainGameController.RunningGame.pageManager.TutorialControl.targetObj.gameObject)
        {
            MainGameController.RunningGame.playerInfo.localSetting.CurrentTutorialID = 1;
            PagesManager pageManager = MainGameController.RunningGame.pageManager;
            pageManager.TutorialControl.Hide();
        }
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (Config.isGuideMode)
        {
            if (Config.RequiredFinishStageIdForPVP && !Config.PVPIntroduced)
            {
                return;
            }
        }
        _tapFinger.SetActive(false);
        loadChapterMap();
        atTopPage = false;
        atWhichPage = whichPage.Map;
    }

    /// <summary>
    /// Plays the blocked sound and nothing else.
    /// </summary>
    public void onInfoClicked(GameObject sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
    }
    /// <summary>
    /// The Explore page opens only after the player's explore data has been fetched, from the fetch
    /// callback.
    /// </summary>
    public void onMaterialStageClicked(GameObject sender)
    {
        if (IsBtnOpened(exploreBlocker))
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            MainGameController.GetPlayerExploreData(() => { GetExploreQuestCallBack(); });
        }
    }
    /// <summary>
    /// Pushes the Explore page under this controller and records Explore as the open page.
    /// </summary>
    public void GetExploreQuestCallBack()
    {
        GameObject nextPage = Object.Instantiate(_explorePagePrefab) as GameObject;
        ExploreMainPage page = nextPage.GetComponent<ExploreMainPage>();
        page.SetData();
        if (page != null)
        {
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, transform);
            atWhichPage = whichPage.Explore;
            GA.View("Explore_View");
        }
    }

    /// <summary>
    /// After the blocker and marker bookkeeping, the debounce flag lets at most one sign-in popup
    /// open per second, and only when a sign-in record exists; unlike CheckDailySignin it does not
    /// check whether signing is due.
    /// </summary>
    public void onDailySigninClicked()
    {
        if (IsBtnOpened(signInBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null &&
                MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
            {
                if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin].JustCompleted)
                {
                    MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin].UserCheckedOut = true;
                    NewUnlockSignIn.gameObject.SetActive(false);
                }
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            if (dailySigninFlag)
            {
                PagesManager.RecycleFinger();
                MainSceneController.CheckTutorialFingerBottomBar();
                dailySigninFlag = false;
                StartCoroutine(dailySigninClickedDelay());
                SignInRecord signInRecord = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
                if(signInRecord!=null)
                {
                    StartCoroutine(MainGameController.RunningGame.GetMainScene().openDailySignin(signInRecord.signID, signInRecord.count));
                }
            }
        }
    }

    /// <summary>
    /// Restores the debounce flag one second after a sign-in click.
    /// </summary>
    IEnumerator dailySigninClickedDelay()
    {
        yield return new WaitForSeconds(1f);
        dailySigninFlag = true;
    }

    /// <summary>
    /// Replaces the main scene's controller with the event panel instead of pushing a navigation
    /// layer, after the same guide-mode PVP check as the map button.
    /// </summary>
    public void OnEventClicked(GameObject sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (Config.isGuideMode)
        {
            if (Config.RequiredFinishStageIdForPVP && !Config.PVPIntroduced)
            {
                return;
            }
        }
        MainGameController.RunningGame.GetMainScene().ReplaceController(_eventPanelPrefab);
        atTopPage = false;
        atWhichPage = whichPage.Event;
    }

    /// <summary>
    /// The PVP tutorial is marked finished only when the sender is the finger's target, so restore
    /// calls with a null sender leave it untouched. The page is pushed under the main scene's
    /// controller container and only when that container exists.
    /// </summary>
    public void OnPVPClicked(GameObject sender)
    {
        if (IsBtnOpened(PVPBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null &&
                MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
            {
                if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.PVP].JustCompleted)
                {
                    MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.PVP].UserCheckedOut = true;
                    NewUnlockPvP.gameObject.SetActive(false);
                }
            }
            PagesManager.RecycleFinger();
            if (!MainGameController.RunningGame.playerInfo.localSetting.isSystemTutorialFinished(GameSystemBlocker.BlockedSystemType.PVP) &&
                MainGameController.RunningGame.pageManager.TutorialControl.targetObj != null &&
                sender == MainGameController.RunningGame.pageManager.TutorialControl.targetObj.gameObject)
            {
                MainGameController.RunningGame.playerInfo.localSetting.setTutorialID(GameSystemBlocker.BlockedSystemType.PVP, true);
                PagesManager pageManager = MainGameController.RunningGame.pageManager;
                pageManager.TutorialControl.Hide();
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            _tapFinger.SetActive(false);
            GameObject container = MainSceneController.Instance._controllerContainer;
            if (container != null)
            {
                Transform parentObject = container.transform;
                GameObject nextPage = Object.Instantiate(_pvpMainPanelPrefab) as GameObject;

                PVPMainNavPage page = nextPage.GetComponent<PVPMainNavPage>();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, parentObject);

                atTopPage = false;
                atWhichPage = whichPage.PVP;
                GA.View("PVP_View");
                GA.PVPTab(0);
            }
        }
    }

    /// <summary>
    /// Performs its own blocker check instead of IsBtnOpened, so the click sound plays before the
    /// blocked sound. The page is pushed without a parent transform, and only when the main scene
    /// is available.
    /// </summary>
    public void coopBattleClicked(GameObject sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (coopBlocker != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            string tipText = coopBlocker.Tips;
            PopupAlert.ShowAlertMessage(tipText, 2f, "eb3b1e", 10002);

            return;
        }
        if (Config.isGuideMode)
        {
            if (Config.RequiredFinishStageIdForPVP && !Config.PVPIntroduced)
            {
                return;
            }
        }
        _tapFinger.SetActive(false);
        if (MainGameController.RunningGame.GetMainScene())
        {
            GameObject nextPage = Object.Instantiate(_cooperationPagePrefab) as GameObject;
            
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(nextPage.GetComponent<CoopLobbyNavPage>());

            atTopPage = false;
            atWhichPage = whichPage.Coop;
            GA.View("CoopPage_View");
        }
    }

    /// <summary>
    /// Fills the banner slots by index; e.g. 3 slots with 2 settings show slots 0 and 1 and hide
    /// slot 2, and 5 settings fill only the 3 slots. All slots are hidden while the clock tower is
    /// blocked or there are no settings.
    /// </summary>
    public void BattleBannerSetup()
    {
        List<BattleBannerSetting> battleBannerSettingList = MainGameController.RunningGame.battleBannerSettingList;
        if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower) && 
            battleBannerSettingList != null && battleBannerSettingList.Count > 0)
        {
            for (int i = 0; i < battleBannerList.Count; i++)
            {
                if (i < battleBannerSettingList.Count)
                {
                    battleBannerList[i].ImportData(battleBannerSettingList[i]);
                    battleBannerList[i].gameObject.SetActive(true);
                    Utility.ResetRenderOrder(battleBannerList[i].gameObject, 5);
                }
                else
                {
                    battleBannerList[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            foreach (BattleBanner battleBanner in battleBannerList)
            {
                battleBanner.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Logs the view first, then recomputes the block state from the player info instead of the
    /// cached dictionary; the clock tower page is pushed only when that fresh check finds it
    /// unblocked.
    /// </summary>
    public void BattleBannerOnClick()
    {
        MainSceneController mainSceneController = MainSceneController.Instance;
        if (mainSceneController)
        {
            Transform parentObject = mainSceneController._controllerContainer.transform;
            GA.View("ClockTower_View");
            if (!GameSystemBlocker.checkSystemIsBlock(MainGameController.RunningGame.playerInfo).ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower))
            {
                GameObject nextPage = Object.Instantiate(prefabClockTower) as GameObject;
                ClockTowerChapter page = nextPage.GetComponent<ClockTowerChapter>();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, parentObject);
            }
        }
    }

    /// <summary>
    /// Returning to this page re-runs the badge updaters, the tutorial finger check and the shop
    /// button rebuild, but not the blocker refresh.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        UpdateNewMailSign();
        UpdateQuestNotificationSign();
        UpdateLevelRewardNotificationSign();
        CheckTutorialFinger();

        PackageButtonSetup();
    }


    /// <summary>
    /// Button instances created by PackageButtonSetup; the first-pay instance is destroyed when its
    /// package popup reports completion.
    /// </summary>
    private GameObject firstPackageButtonGO;
    public GameObject prefabBtnFirstPay;
    private GameObject eventPackageButtonGO;
    public GameObject prefabBtnEventPackage;
    public GameObject packageDetailPrefab;
    public GameObject packageListPagePrefab;

    /// <summary>
    /// Set on every PackageButtonSetup and cleared by the first-pay popup callback, which keeps
    /// OnClick_FirstPay from opening a stale package.
    /// </summary>
    MallPackageSetting firstPackage;
    MallPackageSetting recommendPackage;

    /// <summary>
    /// Opens the package detail popup; its callback clears the package, destroys the button and
    /// re-lays out the grid. A later PackageButtonSetup creates the button again if the package is
    /// still offered.
    /// </summary>
    public void OnClick_FirstPay()
    {
        if (firstPackage != null)
        {
            GameObject goPage = CommonMethod.ShowPopUpPage(packageDetailPrefab, false);
            goPage.GetComponent<PackageDetailPopup>().SetData(firstPackage, () =>
            {
                firstPackage = null;
                if (firstPackageButtonGO != null)
                {
                    GameObject.Destroy(firstPackageButtonGO);
                }
                topLeft.Reposition();
                topLeft.repositionNow = true;
            });
        }
    }

    /// <summary>
    /// Pushes the package list page under this object's parent rather than under this page itself.
    /// </summary>
    public void OnClickEventPackage()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject goPage = Object.Instantiate(packageListPagePrefab) as GameObject;
        PackageListPage pkgPage = goPage.GetComponent<PackageListPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pkgPage, this.gameObject.transform.parent);
    }
}
