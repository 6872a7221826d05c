/*
 * Drives the main menu scene. On Start it fits the UI root, hooks push-token registration, applies
 * audio settings and shows the nav bars. It then opens the bottom tab that matches any pending
 * restore-page request, schedules the socket connection and runs the tutorial and system-lock
 * checks. Tab switching goes through the OnClick_Page* handlers and OnBottomBarItemClicked, which
 * attach a page under _controllerContainer and push its PageControllerBase onto the pages manager;
 * currentPage, isShowingSetting and the lock* guides are the shared state that gates each switch.
 * Sub-page getters lazily instantiate prefabs under pageStore and cache them. FixedUpdate polls
 * mail on a static timer, Update maps Escape to back, home or quit, and focus changes trigger a
 * relogin or a socket reconnect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CallbackDefs;
using SimpleJSON;

public class MainSceneController : MonoBehaviour {
	#region Get Mail List 
	/// <summary>
	/// Seconds of fixed-step time between mail polls, because FixedUpdate adds Time.fixedDeltaTime
	/// to the counter each step.
	/// </summary>
	private const int REFRESH_MAIL_LIST_PERIOD = 180;
	/// <summary>
	/// Static, so it is shared by every instance and keeps its value when the scene reloads.
	/// GetMails adds a whole period so the next FixedUpdate polls at once: a counter at 42 becomes
	/// 222, which is at least 180, so a request is sent and the counter drops back to 0.
	/// </summary>
	private static float REFRESH_MAIL_COUNTER;

	/// <summary>
	/// Unix time in seconds, recorded when the app loses focus and subtracted from the time focus
	/// returns.
	/// </summary>
	public long lostFouseTime;
	#endregion
	public AnchorNine ScreenAnchor;

	#region Screen Size Settings
	public GameObject _controllerContainer;
	public GameObject _navBarObject;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy. The static helpers below check it for null, so they
	/// do nothing while no scene instance exists.
	/// </summary>
	private static MainSceneController _instance;
	public static MainSceneController Instance {
		get {
			return _instance;
		}
	}
	
	public UIRoot uiRoot;
	
	[SerializeField] private GameObject _settingPagePrefab;
	
	[SerializeField] private UIButton _mainBtn;
	public UIButton MainBtn { get { return _mainBtn; } }
	[SerializeField] private UIButton _characterBtn;
	public UIButton CharacterBtn { get { return _characterBtn; } }
	[SerializeField] private UIButton _summonBtn;
	public UIButton SummonBtn { get { return _summonBtn; } }
	[SerializeField] private UIButton _storeBtn;
	public UIButton StoreBtn { get { return _storeBtn; } }
	[SerializeField] private UIButton _GuildBtn;
	public UIButton GuildBtn { get { return _GuildBtn; } }
	[SerializeField] private UIButton _FriendBtn;
	public UIButton FriendBtn { get { return _FriendBtn; } }

	public UISprite NewUnlockGuildIcon;
	public UISprite NewUnlockFriendIcon;

	[SerializeField] private GameObject _tapFinger;
	[SerializeField] public GameObject _GuideMask;
	[SerializeField] protected GameObject _DailySigninPrefab;
	
	private GameObject _currentDisaplyController;
	/// <summary>
	/// The button that startMenuBtnAnimate scales. It must be assigned before that coroutine
	/// starts, because the coroutine reads the field at each step rather than taking a parameter.
	/// </summary>
	private GameObject _selectedBtnObj;
	
	/// <summary>
	/// A non-null guide means that system is still blocked. isFunctionLocked tests only for null,
	/// and checkSystemLock sets or clears summon, guild, friend and shop through ref.
	/// </summary>
	public BlockSysGuide lockSummon;
	public BlockSysGuide lockGuild;
	public BlockSysGuide lockFriend;
	public BlockSysGuide lockShop;
	public BlockSysGuide lockTeamEdit;
	
	public UILabel lb_debug;
	
	/// <summary>
	/// The tab last opened. Each OnClick_Page* handler compares it with its own tab to choose
	/// between opening the tab and returning to the tab's root.
	/// </summary>
	public MenuPageEnum currentPage;
	/// <summary>
	/// Indexed by the numeric chapter id in loadChapterMapByChapterId; any id that does not map to
	/// an element falls back to element 0.
	/// </summary>
	public GameObject[] prefabChapter;

	#endregion
	public PromptRoot summonPromptRoot;
	public PromptRoot charPromptRoot;
	
	private bool _storyDidShow = false;
	/// <summary>
	/// Set only at the very end of Start. Until then OnBottomBarItemClicked skips its locked-button
	/// branch.
	/// </summary>
	private bool _inited = false;
	/// <summary>
	/// Set by ShowSettingPage and cleared by CloseSetting or a bottom-bar switch. While it is true,
	/// a tab tap first backs out of the settings page.
	/// </summary>
	public bool isShowingSetting = false;
	/// <summary>
	/// When true, Update ignores the Escape key entirely.
	/// </summary>
	public bool blockBackButton = false;

	public NoticeCenter noticeCenter;

	#region Screen Prefabs
	[Header(" - Prefabs - ")]
	public GameObject prefabTeamEditor;
	public GameObject prefabExploreTeamEditor;
	public GameObject prefabBackPack;
	public GameObject prefabFriends;
	public GameObject prefabGodDetail;
	public GameObject prefabPetDetail;
	public GameObject prefabProfile;
	public GameObject prefabGuild;
	public GameObject prefabCreateGuild;
	public GameObject prefabItemPack;
	public GameObject prefabMultiSummonResult;
	#endregion

	#region Screens
	/// <summary>
	/// Parent for lazily created pages, so they exist in the scene while they are not attached to
	/// the controller container.
	/// </summary>
	[Tooltip("Inactive page storage")]
	[Header(" - 各個頁面GameObject - ")]
	public Transform pageStore;
	
	[Space(10)]
	public GameObject pageMain;
	public GameObject pageTeam;
	public GameObject pageSummon;
	public GameObject pageShop;
	public GameObject pageGuild;
	public GameObject pageCreateGuild;
	public GameObject pageFriend;
	public GameObject pageProfile;
	#endregion

	#region Sub Pages

	[Header(" - 副頁 - ")]
	public GameObject teamEditor;
	public GameObject exploreTeamEditor;
	public GameObject godList;
	public GameObject summonedList;
	public GameObject nonSummonList;
	public GameObject friendList;
	public GameObject godDetail;
	public GameObject petDetail;
	public GameObject multiSummonResult;

	public StoryPlayer storyPlayer;
	/// <summary>
	/// Reads straight through to the shared battle-friends list, which Start asks to refresh with
	/// RequestList.
	/// </summary>
	public List<TeamateData> FriendsTeamates { get { return APIBattleFriends.Share.friendHelperList; } }
	#endregion
	#region Chapter Maps
	public Dictionary<string, Texture> dict_ChapterMaps = new Dictionary<string, Texture>();

	#endregion
	private UI2DSprite debugBase;

	/// <summary>
	/// The first highlight only lights the particle; later highlights also play the footer sound
	/// and the bounce animation.
	/// </summary>
	private bool firstTab = true;
	/// <summary>
	/// Keeps Escape from stacking a second quit dialog while one is open; both dialog callbacks
	/// reset it.
	/// </summary>
	private bool isQuitGameShowed = false;

	/// <summary>
	/// Raised by the notifications manager once Start has initialised it. Posts the registration id
	/// as device_token and the provider as platform. Both response callbacks are empty, so success
	/// and failure are both ignored, and the trailing 15f and 30 go to the requester unchanged.
	/// </summary>
	private void OnSendRegistrationIdHandler(string providerName, string registrationId) {
		Utility.Log("providerName: "
		             + providerName
		             + "; registrationId: "
		             + registrationId
		             );

		System.Collections.Hashtable data = new System.Collections.Hashtable ();
		data.Add("device_token", registrationId);
		data.Add("platform", providerName);

		APIRequest request = new APIRequest (APIPath.UpdatePushNotification, NetworkHandler.HTTP_METHOD_POST, data);
		APIRequester.Instance.SendAPIRequestWithResponse (
			request,
			delegate(JSONNode responseJSONNode) {				
			},
			delegate(WWW www, APIError apiError) {				
			}
			, 15f, 30
		);
	}
	
	#region MonoBehaviour methods
	/// <summary>
	/// Publishes the singleton in Awake, which runs before any Start, so other objects can reach
	/// Instance during their own Start.
	/// </summary>
	private void Awake() {
		_instance = this;
	}
	
	/// <summary>
	/// Clears the singleton so static helpers such as LoadChapterMap and ActivateMainScene see null
	/// after this scene is destroyed.
	/// </summary>
	private void OnDestroy() {
		_instance = null;
	}

	private void Start() {
		// On tablets the UI root scales by height instead of width.
		if (Utility.isIpadOrTablet ()) {
			uiRoot.fitWidth = false;
			uiRoot.fitHeight = true;
		}

		// A pending restore keeps the loading overlay up. Below, it is closed only when no restore
		// is pending, so for a restore it stays visible after Start.
		if (MainGameController.RunningGame.RestorePageAction.PageId != RestorePageId.NONE) {
			SceneLoading.Show ();
		}
		
		UTNotifications.Manager.Instance.SetNotificationsEnabled(true);
		// The handler is subscribed before Initialize, so a registration id raised during
		// initialisation still reaches it.
		UTNotifications.Manager.Instance.OnSendRegistrationId += OnSendRegistrationIdHandler;
		UTNotifications.Manager.Instance.Initialize(true, 0, false);
		
		BundleManager.GetInstance ().Remapping ();
		// Volumes come from the local settings node read as floats.
		SoundManger.SharedInstance._sfxAudioSource.volume = Config.CurrentSetting [ConfigKey.kLocalSettingSFX].AsFloat;
		SoundManger.SharedInstance._bgmAudioSource.volume = Config.CurrentSetting [ConfigKey.kLocalSettingBGM].AsFloat;
		SoundManger.PlayBackgroundMusic(SoundManger.MainSceneBackgroundMusicName);
		
		// Only the top and bottom bars are shown on the main scene; the title bar, back button and
		// chat button are hidden.
		NavBar navBar = NavBar.shardedNavBar;
		navBar.navTopBar.Visible(true, false);
		navBar.navBottomBar.Visible(true, false);
		
		navBar.navTitleBar.Visible(false, false);
		navBar.navBackButton.Visible(false, false);
		navBar.navChatButton.Visible(false, false);
		
		// A tab is opened only when nothing is attached to the container yet.
		if (_controllerContainer.transform.childCount == 0) {
			// Maps the restore id to a tab. Guild ids open the guild tab, the pet and god ids open
			// the team tab, and Summon and ItemBackpack open the summon and main tabs. Only
			// PetMenu, Summon and ItemBackpack end the restore here; the other ids leave it
			// pending.
			if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildBoss || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildBuilding) {
				OnClick_PageGuild (false);
			} 
			else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GodLevelUp || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetMenu || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GodDetail || 
			         MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_Summoned || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_nonSummoned || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp
			         || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup) {
				OnClick_PageTeam ();
				if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetMenu) {
					MainGameController.RunningGame.RestorePageActionEnd();
				}
			} 
			else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Summon) {
				OnClick_PageSummon ();
				MainGameController.RunningGame.RestorePageActionEnd ();
			} 
			else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.ItemBackpack) {
				OnClick_PageMain ();
				MainGameController.RunningGame.RestorePageActionEnd ();
			}
			else {
				OnClick_PageMain ();
			}
		}

		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.NONE) {
			SceneLoading.Close();
		}

		// Called by name after one second, so renaming ConnectNodeServer breaks this Invoke.
		Invoke ("ConnectNodeServer", 1f);
		APIBattleFriends.Share.RequestList ();
		// Runs after a tab has been opened, so the currentPage comparisons in the tutorial checks
		// see the opened tab.
		restorePageCheck();
		
		_inited = true;
	}
	
	/// <summary>
	/// Hides the prompt first. The prompt stays hidden while summon is locked. Otherwise it is
	/// shown at once when a free draw is available, or scheduled for the remaining seconds: with
	/// NextFreeDraw 300 s ahead, EnableDrawPrompt runs after 300 s. The long difference converts
	/// implicitly to the float delay that Invoke takes.
	/// </summary>
	public void CountDownFreeDraw() {
		summonPromptRoot.gameObject.SetActive (false);
		if (isFunctionLocked (SummonBtn.gameObject)) {
			return;
		}

		if (MainGameController.RunningGame.playerInfo.CanFreeDraw) {
			summonPromptRoot.gameObject.SetActive (true);
		} else {
			summonPromptRoot.gameObject.SetActive (false);
			Invoke ("EnableDrawPrompt", MainGameController.RunningGame.playerInfo.NextFreeDraw - Utility.CurrentUnixTime());
		}
	}

	/// <summary>
	/// Invoked by name from CountDownFreeDraw once the free-draw wait has passed.
	/// </summary>
	public void EnableDrawPrompt() {
		summonPromptRoot.gameObject.SetActive (true);	
	}

	/// <summary>
	/// Ignored in the editor. On regaining focus, an absence over 600 s relogs the user, over 10 s
	/// starts BackPageMain, and 10 s or less does nothing: away 120 s gives BackPageMain. Losing
	/// focus only records the time.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if(!Application.isEditor)
		{
			long currentTime = Utility.CurrentUnixTime();
			if(focus)
			{
				long lostFouseInterval = currentTime - lostFouseTime;
				if (lostFouseInterval > 10 * 60) {
					MainGameController.ReloginUser (false);	
				} else if (lostFouseInterval > 10 ) {
					StartCoroutine (BackPageMain ());
				}
			}
			else
			{
				lostFouseTime = currentTime;
			}
		}
	}
	#endregion

	#region Get Sub Pages

	/// <summary>
	/// Created once from its prefab under pageStore, then returned from the cache on every later
	/// call.
	/// </summary>
	public GameObject GetTeamEditor () {
		if (teamEditor == null) {
			teamEditor = Instantiate (prefabTeamEditor) as GameObject;
			teamEditor.transform.parent = pageStore;
			teamEditor.transform.Reset ();
		}
		return teamEditor;
	}

	public GameObject GetExploreTeamEditor () {
		if (exploreTeamEditor == null) {
			exploreTeamEditor = Instantiate (prefabExploreTeamEditor) as GameObject;
			exploreTeamEditor.transform.parent = pageStore;
			exploreTeamEditor.transform.Reset ();
		}
		return exploreTeamEditor;
	}

	/// <summary>
	/// With forceNew, the call returns a fresh backpack marked destroyWhenPop and leaves the cache
	/// untouched. Otherwise it fills the cache once with a backpack whose destroyWhenPop is false.
	/// Both are set to the all-god mode.
	/// </summary>
	public GameObject GetGodList (bool forceNew = false) {
		if (godList == null || forceNew) {
			GameObject backpack = Instantiate (prefabBackPack) as GameObject;
			backpack.transform.parent = pageStore;
			backpack.transform.Reset ();
            CharacterBackpackPage backpackScript = backpack.GetComponent<CharacterBackpackPage>();
			backpackScript.Mode = CharacterBackpackPage.CharacterBackpackMode.AllGodBackpack;
			backpackScript.destroyWhenPop = forceNew;
			if (forceNew) {
				return backpack;
			} else {
				godList = backpack;
			}
		}
		return godList;
	}

	/// <summary>
	/// Shares the backpack prefab with the other list getters; setupPetListOutMode(true) is what
	/// makes this copy different from the non-summoned list.
	/// </summary>
	public GameObject GetSummonList (){
		if (summonedList == null){
			summonedList = Instantiate (prefabBackPack) as GameObject;
			summonedList.transform.parent = pageStore;
			summonedList.transform.Reset ();
            CharacterBackpackPage summonedListScript = summonedList.GetComponent<CharacterBackpackPage>();
            summonedListScript.setupPetListOutMode(true);
		}
		return summonedList;

	}

	/// <summary>
	/// Same backpack prefab as the summoned list, set up with false instead of true.
	/// </summary>
	public GameObject GetNonSummonList () {
		if (nonSummonList == null) {
			nonSummonList = Instantiate(prefabBackPack) as GameObject;
			nonSummonList.transform.parent = pageStore;
			nonSummonList.transform.Reset();
            CharacterBackpackPage nonSummonListScript = nonSummonList.GetComponent<CharacterBackpackPage>();
            nonSummonListScript.setupPetListOutMode(false);
		}
		return nonSummonList;
	}

	public GameObject GetFriendList () {
		if (friendList == null) {
			friendList = Instantiate (prefabFriends) as GameObject;
			friendList.transform.parent = pageStore;
			friendList.transform.Reset();
		}
		return friendList;
	}

	public GameObject GetGodDetail () {
		if (godDetail == null) {
			godDetail = Instantiate(prefabGodDetail) as GameObject;				
			godDetail.transform.parent = pageStore;
			godDetail.transform.Reset();
		}
		return godDetail;
	}
	/// <summary>
	/// Same forceNew pattern as GetGodList: a forced detail page is uncached and marked
	/// destroyWhenPop, while the cached one is reused.
	/// </summary>
	public GameObject GetPetDetail (bool forceNew = false) {
		if (petDetail == null || forceNew) {
			GameObject detail = Instantiate(prefabPetDetail) as GameObject;				
			detail.transform.parent = pageStore;
			detail.transform.Reset();
            PetDetailPage_v2 detailScript = detail.GetComponent<PetDetailPage_v2>();
			detailScript.destroyWhenPop = forceNew;
			if (forceNew) {
				return detail;
			} else {
				petDetail = detail;
			}
		}
		return petDetail;
	}
	
	public GameObject GetMultiSummonPage () {
		if (multiSummonResult == null) {
			multiSummonResult = Instantiate(prefabMultiSummonResult) as GameObject;
			multiSummonResult.transform.parent = pageStore;
			multiSummonResult.transform.Reset();
		}
		return multiSummonResult;
	}
    /// <summary>
    /// Public entry point for the private check, so other objects can rerun the restore and
    /// tutorial checks.
    /// </summary>
    public void RestorePageCheck()
    {
        restorePageCheck();
    }

	/** 檢查restore頁面 embed with tutorial */
	private void restorePageCheck() {
		// When no restore is pending, daily sign-in is unlocked, the record allows signing today
		// and a sign-in is due, the method returns early. That skips the tutorial finger, the lock
		// refresh and the free-draw prompt. A Story restore at the DrawPet or PetLevelUp step also
		// suppresses the finger.
		bool checkTutorial = true;

		// 有簽到訊息，且可以簽到的時候，只進行簽到操作
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.NONE &&
		    !MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
		{
			SignInRecord signInRecord = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
			if (signInRecord != null) {
				// Sign-in eligibility is judged against the device's local clock.
				DateTime systemDateTime = DateTime.Now;;
				if (signInRecord.canSign (systemDateTime)){
					if(MainGameController.RunningGame.playerInfo.IsSignInDue()){
						return;
					}
				}
			}
		}
		// Restore Page
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story) {
			TutorialStepID currentStep = TutorialManager.CurrentTutorial.CurrentTutorialStep ();
			if (currentStep == TutorialStepID.DrawPet || currentStep == TutorialStepID.PetLevelUp) {
				checkTutorial = false;
			}
		}
		
		// Also skipped while a post-battle story is queued. Deferring by Invoke makes the finger
		// check run on a later frame than this call.
		if (checkTutorial && MainGameController.postBattleStory == null) {
			Invoke ("CheckTutorialFinger", 0.01f);
		}
	}

	/// <summary>
	/// For the current tutorial step, shows the guide text and points the finger at the matching
	/// bottom button, usually only when that tab is not already open. It then refreshes the lock
	/// state of each bottom button and the new-unlock badges, runs the guild intro once, and
	/// updates the free-draw prompt.
	/// </summary>
	private void CheckTutorialFinger() {
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep ();
		switch (step) {
			case TutorialStepID.DrawPet:
				if (currentPage != MenuPageEnum.Summon) {
					GuideDialog.ShowGuideText (
						GuideDialog.GuideTexts_v2 ["5.01.0"],
						GuideDialogPosition.Bottom,
						delegate() {
							GuideDialog.DismissGuideText ();
							pagesManager.TutorialControl.ShowFingerOnTarget (_summonBtn.GetComponent<UIWidget> ());
							// A y scale of -1 mirrors the finger vertically for bottom-bar
							// targets.
							pagesManager.TutorialControl.FingerScale = new Vector3 (1, -1, 1);
						});
				}
				break;
			case TutorialStepID.TeamEdit:
				GuideDialog.ShowGuideText ( 
				    GuideDialog.GuideTexts_v2["5.02.0"],
				    GuideDialogPosition.Center,
				    delegate() {
						GuideDialog.DismissGuideText ();
						// The dialog callback can run after the scene is gone, so the finger is
						// placed only while an instance still exists.
						if (Instance != null) {
							MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(CharacterBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate() {
								MainGameController.RunningGame.pageManager.TutorialControl.Hide();
							}, true);
						}
					});
				break;
			case TutorialStepID.SetRepresent:
				if (currentPage != MenuPageEnum.Main) {
					pagesManager.TutorialControl.ShowFingerOnTarget (_mainBtn.GetComponent<UIWidget> ());
				}
				break;
			case TutorialStepID.Stage2Battle1:
				if (currentPage != MenuPageEnum.Main) {
					pagesManager.TutorialControl.ShowFingerOnTarget (_mainBtn.GetComponent<UIWidget> ());
				}
				break;
			// The restore action ends here whether or not the finger was shown.
			case TutorialStepID.AchievementReard:
				if (currentPage != MenuPageEnum.Main) {
					pagesManager.TutorialControl.ShowFingerOnTarget (_mainBtn.GetComponent<UIWidget> (), TutorialManager.TutorialMode.Forcibly);
					pagesManager.TutorialControl.FingerScale = new Vector3 (1, -1, 1);
				}
				MainGameController.RunningGame.RestorePageActionEnd ();
				break;
			case TutorialStepID.GodPetAddTeam:
				GuideDialog.ShowGuideText ( 
				                          GuideDialog.GuideTexts_v2["ConfirmPetGod.1"],
				                          GuideDialogPosition.Bottom,
				                          delegate() {
					GuideDialog.ShowGuideText ( 
				    GuideDialog.GuideTexts_v2["ConfirmPetGod.2"],
				    GuideDialogPosition.Bottom,
				    delegate() {
						GuideDialog.DismissGuideText ();
						pagesManager.TutorialControl.ShowFingerOnTarget (CharacterBtn.GetComponent<UIWidget> ());
					});
				});
				break;
			case TutorialStepID.LeavePetLevelUp:
				// Stores the step value "True" through the tutorial manager and shows the finger
				// on the main button only in the completion callback, with a loading indicator up
				// until then.
				Utility.showLoadingIndicator (false, 0.5f);
				TutorialManager.CurrentTutorial.SetTutorialStep (TutorialStepID.LeavePetLevelUp, true.ToString (), delegate {
					Utility.hideHalfLoadingIndicator ();
					pagesManager.TutorialControl.ShowFingerOnTarget (_mainBtn.GetComponent<UIWidget> (), TutorialManager.TutorialMode.Forcibly);
				});
				break;
			case TutorialStepID.LeaveGodPetAddTeam:
				pagesManager.TutorialControl.ShowFingerOnTarget (_mainBtn.GetComponent<UIWidget> (), TutorialManager.TutorialMode.Forcibly);
				break;
			case TutorialStepID.PetLevelUp:
			case TutorialStepID.PetQualityUp:
			case TutorialStepID.PetStarUp:
			case TutorialStepID.GodPetSummon:
				if (currentPage != MenuPageEnum.Team) {
					// Reads the step again to pick the prompt. PetLevelUp and PetQualityUp show a
					// dialog first; PetStarUp and GodPetSummon reach default and get the finger
					// with no dialog.
					switch(TutorialManager.CurrentTutorial.CurrentTutorialStep())
					{
					case TutorialStepID.PetLevelUp:
						GuideDialog.ShowGuideText (
							GuideDialog.GuideTexts_v2 ["5.04.0"],
							GuideDialogPosition.Bottom,
							delegate() {
								GuideDialog.DismissGuideText ();
								pagesManager.TutorialControl.ShowFingerOnTarget (CharacterBtn.GetComponent<UIWidget> ());
								pagesManager.TutorialControl.FingerScale = new Vector3 (1, -1, 1);
						});
						break;
					case TutorialStepID.PetQualityUp:
						GuideDialog.ShowGuideText (
							GuideDialog.GuideTexts_v2 ["5.06.0"],
							GuideDialogPosition.Center,
							delegate() {
								GuideDialog.DismissGuideText ();
								pagesManager.TutorialControl.ShowFingerOnTarget (CharacterBtn.GetComponent<UIWidget> ());
								pagesManager.TutorialControl.FingerScale = new Vector3 (1, -1, 1);
						});
						break;
					default:
						pagesManager.TutorialControl.ShowFingerOnTarget (CharacterBtn.GetComponent<UIWidget> ());
						pagesManager.TutorialControl.FingerScale = new Vector3 (1, -1, 1);
						break;
					}
				}
		break;
		case TutorialStepID.PetStarUpDone:
			// Same store-then-prompt order as LeavePetLevelUp; the finger goes to the main button
			// only if the player is off the main tab when the dialog closes.
			Utility.showLoadingIndicator (false, 0.5f);
			TutorialManager.CurrentTutorial.SetTutorialStep (TutorialStepID.PetStarUpDone, true.ToString (), delegate {
				Utility.hideHalfLoadingIndicator ();
				GuideDialog.ShowGuideText ( 
				    GuideDialog.GuideTexts_v2["6.02.2"],
				    GuideDialogPosition.Bottom,
				    delegate() {
						GuideDialog.DismissGuideText ();
						if (currentPage != MenuPageEnum.Main) {
							pagesManager.TutorialControl.ShowFingerOnTarget (_mainBtn.GetComponent<UIWidget> ());
							pagesManager.TutorialControl.FingerScale = new Vector3 (1, -1, 1);
					}
				});
			});
			break;
		case TutorialStepID.CoopIntro:
			if (currentPage != MenuPageEnum.Main) {
				pagesManager.TutorialControl.ShowFingerOnTarget (_mainBtn.GetComponent<UIWidget> ());
				pagesManager.TutorialControl.FingerScale = new Vector3 (1, -1, 1);
			}
			// Like AchievementReard, this ends the restore even when the player is already on the
			// main tab.
			MainGameController.RunningGame.RestorePageActionEnd ();
			break;
		}

		// checkSystemLock must run before each badge test. For a newly unlocked system it sets
		// JustCompleted, and the badge then shows until opening that tab sets UserCheckedOut.
		checkSystemLock (_summonBtn, GameSystemBlocker.BlockedSystemType.Summon, ref lockSummon);
		checkSystemLock (_GuildBtn, GameSystemBlocker.BlockedSystemType.Guild, ref lockGuild);
		if(MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild) && 
		   MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Guild].JustCompleted &&
		   !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Guild].UserCheckedOut){
			NewUnlockGuildIcon.gameObject.SetActive(true);
		}
		checkSystemLock (_FriendBtn, GameSystemBlocker.BlockedSystemType.Friend, ref lockFriend);
		if(MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Friend) && 
		   MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Friend].JustCompleted &&
		   !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Friend].UserCheckedOut){
			NewUnlockFriendIcon.gameObject.SetActive(true);
		}
		checkSystemLock (_storeBtn, GameSystemBlocker.BlockedSystemType.Shop, ref lockShop);

		// The guild intro runs only once guild is unlocked, because lockGuild was just cleared
		// above, and only while the GuildIntro step is not yet true.
		if (lockGuild == null &&
		    !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.GuildIntro).AsBool())
		{
			GuideDialog.ShowGuideText (
				GuideDialog.GuideTexts_v2["905.1"],
				GuideDialogPosition.Bottom,
				delegate() {
					GuideDialog.DismissGuideText ();
					{
						// The unlock popup appears only while UnlockGuild is unset. Its callback
						// records the step, so later runs go straight to the finger branch.
						if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.UnlockGuild).AsBool()) {
							StartCoroutine (SystemUnlockedPopup.ShowUnlockPopup (GameSystem.GUILD, delegate() {
								TutorialManager.CurrentTutorial.UpdateTutorialStep (TutorialStepID.UnlockGuild);
								if (currentPage != MenuPageEnum.Guild) {
									pagesManager.TutorialControl.ShowFingerOnTarget(_GuildBtn.GetComponent<UIWidget> ());
								}
								MainGameController.RunningGame.RestorePageActionEnd ();
							}));
						} else {
							if (currentPage != MenuPageEnum.Guild) {
								pagesManager.TutorialControl.ShowFingerOnTarget(_GuildBtn.GetComponent<UIWidget> ());
							}
							MainGameController.RunningGame.RestorePageActionEnd ();
						}
					}
				}
			);
		}
		// Runs after the lock refresh, so the summon lock test inside it uses the current
		// lockSummon.
		CountDownFreeDraw ();
	}

	/// <summary>
	/// JustCompleted guards the animation so it plays only once for each guide object; the
	/// arguments go to the level-up animation unchanged.
	/// </summary>
	private void playUnlockNewSystemAnimation (BlockSysGuide blockGuide, Transform target) {
		// play unlock animation
		if (!blockGuide.JustCompleted) {
			blockGuide.JustCompleted = true;
			StartCoroutine (AnimationManager.PlayLevelUpAnimation (target, 1, Vector3.one, 2000));
		}
	}
	/// <summary>
	/// Still blocked: the button is tinted and the guide is held in the caller's field. Unlocked,
	/// meaning present in the original map but not the current one: a held guide is dropped, the
	/// tint resets to white and the unlock animation is tried. In neither map: nothing changes.
	/// </summary>
	private void checkSystemLock (UIButton btn, GameSystemBlocker.BlockedSystemType blockType, ref BlockSysGuide blockGuide) {
		if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(blockType)) {
			btn.defaultColor = ConstValue.defaultBlockSysColor;
			blockGuide = MainGameController.RunningGame.dict_blockSysGuide[blockType];
		} else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(blockType)) {
			if (blockGuide != null) {
				btn.defaultColor = Color.white;
				blockGuide = null;
			}
			playUnlockNewSystemAnimation (MainGameController.RunningGame.dict_oriBlockSysGuide [blockType], btn.gameObject.transform);
		} 
	}

	/// <summary>
	/// Waits 0.3 s first. An unknown sign-in id shows nothing, and the popup is filled only when it
	/// carries a DailySignInPopup component.
	/// </summary>
	public IEnumerator openDailySignin(string signInID, string count, PopupPageContainer.OnCloseDelegate onCloseDelegate = null) {
		yield return new WaitForSeconds(0.3f);

		Dictionary<string, SignInEventData> dict = ServerSettingManager.SharedManager.dict_AllSignInEventInfo;
		if (dict.ContainsKey(signInID)) {
			GameObject popupObj = CommonMethod.ShowPopUpPage (_DailySigninPrefab, false);
			if (popupObj.GetComponent<DailySignInPopup>() != null) {
				DailySignInPopup popup = popupObj.GetComponent<DailySignInPopup>();
				popup.onCloseDelegate = onCloseDelegate;
				popup.importSigninData(dict[signInID], count);
			}
		}
	}
	#endregion
	/// <summary>
	/// Escape acts only when no touch blocker, API call, loading view, tutorial or restore is
	/// active. A non-root page goes back one level, a root page other than main switches to the
	/// main tab, and the main root asks to quit.
	/// </summary>
	private void Update () {
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		
		// http update control
		if (!blockBackButton && Input.GetKeyDown (KeyCode.Escape) && !pagesManager._touchBlocker.activeInHierarchy && !APIRequester.Instance.isCalling && !Utility.GetLoading().gameObject.activeInHierarchy && !TutorialManager.DoingTutorial && MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.NONE) {
			if(!pagesManager._currentDisplayConetentLayer.IsRootPage){
				pagesManager.OnBackButtonTapped();
			} else if(!(pagesManager._currentDisplayConetentLayer is MainPageController)){
				// Routed through OnBottomBarItemClicked so the lock check and button animation
				// apply just as for a tap.
				OnBottomBarItemClicked(_mainBtn.gameObject);
			} else if(!isQuitGameShowed){
				Utility.ShowAlertWithCancel("退出遊戲", "是否要離開遊戲?", ()=>{
					isQuitGameShowed = false;
					Application.Quit();
				}, ()=>{
					isQuitGameShowed = false;
				});
				// Set after the dialog is requested; either button clears it again.
				isQuitGameShowed = true;

			}
		}
	}

	/// <summary>
	/// Time advances per fixed step, so with a 0.02 s step a poll happens about every 9000 steps.
	/// The new-day check also runs on every step while the main tab is open.
	/// </summary>
	private void FixedUpdate() {
		REFRESH_MAIL_COUNTER += Time.fixedDeltaTime;
		if (REFRESH_MAIL_COUNTER >= REFRESH_MAIL_LIST_PERIOD) {
			REFRESH_MAIL_COUNTER = 0;

			// get new mails from server
			APIRequest.APICall(APIPath.GetNewMails, NetworkHandler.HTTP_METHOD_GET, null, GetNewMailsCallback, null);
		}

		if (currentPage == MenuPageEnum.Main) {
			CheckNewDayRelogin ();
		}
	}

	/// <summary>
	/// Only mail ids not already in MailList are added and remembered for this response.
	/// Attachments are kept only for those ids and grouped per mail, so attachments for mail
	/// already known are dropped. The new-mail flag is only ever set here, never cleared.
	/// </summary>
	private void GetNewMailsCallback(JSONNode response) {

		// there is new mail
		List<int> mailIds = new List<int>();
		if (response ["new_mail_list"] != null) {
			bool hasNewMail = false;	// get if has new mail (for the unread mail icon)
			PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
			foreach (JSONNode mailNode in response ["new_mail_list"].AsArray) {
				MailData newMail = new MailData(mailNode);
				if (!playerInfo.MailList.ContainsKey(newMail.MailID)) {
					playerInfo.MailList.Add(newMail.MailID, newMail);
					hasNewMail = true;
					mailIds.Add (newMail.MailID);
				}
			}
			
			if (response ["mail_attachment_list"] != null) {
				foreach (JSONNode attachmentNode in response ["mail_attachment_list"].AsArray) {
					RewardData attachment = new RewardData(attachmentNode);
					int mailID = attachmentNode["mail_id"].AsInt;
					if (mailIds.IndexOf(mailID) != -1){
						// 收到系統郵件
						if (!playerInfo.MailAttachments.ContainsKey(mailID))
						{
							playerInfo.MailAttachments.Add(mailID, new List<RewardData>());
						}
						playerInfo.MailAttachments[mailID].Add(attachment);
					}
				}
			}

			if (hasNewMail) {
				MainGameController.RunningGame.m_HasNewMail = true;
			}
		}
	}
	
	/// <summary>
	/// Forces the next FixedUpdate to poll, whatever the counter held.
	/// </summary>
	public static void GetMails() {
		REFRESH_MAIL_COUNTER += REFRESH_MAIL_LIST_PERIOD; 
	}

	/// <summary>
	/// clone false attaches a kept page object itself; clone true instantiates the prefab. The
	/// object is reparented, reset to local origin and unit scale, activated, and pushed as a nav
	/// layer when it has a PageControllerBase. A null input returns null and changes nothing.
	/// </summary>
	private GameObject addControllerToContainer(GameObject go, bool clone = true)
	{
		if(go != null)
		{
			if(clone){
				go = GameObject.Instantiate(go) as GameObject;
			}
			
			go.transform.parent = _controllerContainer.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			
			PageControllerBase control = go.GetComponent<PageControllerBase>();
			if(control != null)
			{
				MainGameController.RunningGame.pageManager.PushNewNavPageLayer(control, _controllerContainer.transform, true);
			}
		}
		return go;
	}
	#region Setting
	/// <summary>
	/// Ignored over the detail, team, backpack, chat and item pages and while the top bar blocks
	/// clicks. isShowingSetting keeps a second settings page from being pushed.
	/// </summary>
	public void ShowSettingPage()
	{
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		if (pagesManager._currentDisplayConetentLayer is PetDetailPage_v2 || 
			pagesManager._currentDisplayConetentLayer is TeamArrangementPage || 
			pagesManager._currentDisplayConetentLayer is CharacterBackpackPage ||
			pagesManager._currentDisplayConetentLayer is ChatTemplatePage ||
			pagesManager._currentDisplayConetentLayer is ItemBackpackPage)
		{
			return;
		}

		NavTopBar topBar = NavBar.shardedNavBar.navTopBar;
		if (topBar != null && topBar.disableClick)
		{
			return;
		}

		if(!isShowingSetting)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			GameObject newPage = Instantiate(_settingPagePrefab) as GameObject;
			PagesManager.RecycleFinger();
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(newPage.GetComponent<SettingPage>(), _controllerContainer.transform, true);
			isShowingSetting = true;
		}
	}
	#endregion

	#region Bottom Bar Menu Control 
	/// <summary>
	/// Always clones, so every call adds a new instance of the prefab.
	/// </summary>
	public GameObject ReplaceController(GameObject controllerPrefab)
	{
		return addControllerToContainer(controllerPrefab);
	}
	
	/// <summary>
	/// Squashes to 0.9 over 0.08 s, overshoots to 1.05 over 0.05 s, then settles to 1.0 over 0.03
	/// s, 0.16 s in all, and then lights the particle.
	/// </summary>
	protected IEnumerator startMenuBtnAnimate()
	{
		float animationDuration = 0.08f;
		CommonMethod.scaleTo(_selectedBtnObj, new Vector3(0.9f,0.9f,0.9f), animationDuration);
		yield return new WaitForSeconds(animationDuration);
		
		animationDuration = 0.05f;
		CommonMethod.scaleTo(_selectedBtnObj, new Vector3(1.05f,1.05f,1.05f), animationDuration);
		yield return new WaitForSeconds(animationDuration);
		
		animationDuration = 0.03f;
		CommonMethod.scaleTo(_selectedBtnObj, Vector3.one, animationDuration);
		yield return new WaitForSeconds(animationDuration);
		

		BottomIconParticle (_selectedBtnObj, true);
	}
	
	/// <summary>
	/// Looks for a direct child named "Particle"; a button without one is left alone.
	/// </summary>
	private void BottomIconParticle (GameObject go, bool turnOn) {
		Transform particle = go.transform.FindChild ("Particle");
		if (particle != null) {
			particle.gameObject.SetActive (turnOn);
		}
	}

	/// <summary>
	/// Main is locked only during the MenuLock tutorial step. The other buttons are locked while
	/// their guide field is non-null, and any other sender is never locked.
	/// </summary>
	private bool isFunctionLocked(GameObject sender) {
		bool ret = false;
		if (sender == _mainBtn.gameObject && TutorialManager.CurrentTutorial.CurrentTutorialStep () == TutorialStepID.MenuLock) {
			return true;
		}

		if (sender == _characterBtn.gameObject) {
			ret = lockTeamEdit != null;
		} else if (sender == _summonBtn.gameObject) {
			ret = lockSummon != null;
		} else if (sender == _GuildBtn.gameObject) {
			ret = lockGuild != null;
		} else if (sender == _FriendBtn.gameObject) {
			ret = lockFriend != null;
		} else if (sender == _storeBtn.gameObject) {
			ret = lockShop != null;
		}
		return ret;
	}

	/// <summary>
	/// Page-based twin of the overload above; Main is locked only during MenuLock and otherwise
	/// falls through to false.
	/// </summary>
	private bool isFunctionLocked(MenuPageEnum page) {
		if (page == MenuPageEnum.Main && TutorialManager.CurrentTutorial.CurrentTutorialStep () == TutorialStepID.MenuLock) {
			return true;
		}

		switch (page) {
		case MenuPageEnum.Main:
			
			break;
		case MenuPageEnum.Team:
			return lockTeamEdit != null;
		case MenuPageEnum.Summon:
			return lockSummon != null;
		case MenuPageEnum.Shop:
			return lockShop != null;
		case MenuPageEnum.Guild:
			return lockGuild != null;
		case MenuPageEnum.Friend:
			return lockFriend != null;
		}

		return false;
	}

	/// <summary>
	/// Returns false when a tap on the current tab is handled here. With settings open, the tap
	/// closes them. On the main tab's top page, it backs out of the Mail, PVP or Reward view. Both
	/// play the bounce. A null MenuButton or any other tab returns true.
	/// </summary>
	private bool checkStartMenuBtnAnimation (MenuButton menuBtn) {
		bool ret = true;

		if (menuBtn != null && menuBtn.pageFlag == currentPage) {
			if (this.isShowingSetting) {
				PagesManager.TapBackButton();
				StartCoroutine (startMenuBtnAnimate());
				ret = false;
			} else {
				if (currentPage == MenuPageEnum.Main) {
					MainPageController mainPage = _controllerContainer.GetComponentInChildren<MainPageController>();

					if (mainPage != null && mainPage.atTopPage) {
						if (mainPage.atWhichPage == MainPageController.whichPage.Mail ||
							mainPage.atWhichPage == MainPageController.whichPage.PVP ||
							mainPage.atWhichPage == MainPageController.whichPage.Reward) {
							PagesManager.TapBackButton();
						}
						StartCoroutine (startMenuBtnAnimate());
						ret = false;
					}
				} 				
			}
		}
		return ret;
	}
	/// <summary>
	/// Locked buttons get a blocked sound and a two-second alert. The store and main buttons have
	/// no message branch, so their alert text stays empty. Otherwise the tap attaches the button's
	/// page, highlights it, and records its page flag.
	/// </summary>
	public void OnBottomBarItemClicked(GameObject sender)
	{
		if (_inited && this.isFunctionLocked (sender)) {

			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);

			string msg = string.Empty;
			if(sender == _summonBtn.gameObject) {
				msg = lockSummon.Tips;
			} else if(sender == _GuildBtn.gameObject) {
				msg = lockGuild.Tips;
			} else if(sender == _FriendBtn.gameObject) {
				msg = lockFriend.Tips;
			} else if(sender == CharacterBtn.gameObject){
				msg = lockTeamEdit.Tips;
			}

			PopupAlert.ShowAlertMessage(msg, 2);

			return;
		}

		PagesManager.RecycleFinger();
		NavBar.shardedNavBar._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
		
		MenuButton menuBtn = sender.GetComponent<MenuButton>();		
		if(checkStartMenuBtnAnimation(menuBtn)) {
			this.isShowingSetting = false;

			// 公會遊戲主頁
			if (sender == _GuildBtn.gameObject) {
				// A null or empty guild id means no guild. Unlike OnClick_PageGuild, this path
				// clones the prefab on every tap.
				if (MainGameController.RunningGame.playerInfo.GuildId == null || MainGameController.RunningGame.playerInfo.GuildId == string.Empty) {
					addControllerToContainer (prefabCreateGuild);
				} else {
					Utility.Log ("Guild_id: " + MainGameController.RunningGame.playerInfo.GuildId);
					addControllerToContainer (prefabGuild);
				}
			} else if (menuBtn != null) {
				addControllerToContainer (menuBtn.connectPagePrefab);
			}
			
			_selectedBtnObj = sender;
			
			BottomIconParticle (_mainBtn.gameObject, false);
			BottomIconParticle (_characterBtn.gameObject, false);
			BottomIconParticle (_summonBtn.gameObject, false);
			BottomIconParticle (_storeBtn.gameObject, false);
			BottomIconParticle (_GuildBtn.gameObject, false);
			BottomIconParticle (_FriendBtn.gameObject, false);

			// The first switch only lights the particle; later switches play the footer sound and
			// the bounce.
			if(firstTab){
				firstTab = false;
				BottomIconParticle (_selectedBtnObj, true);

			}else{
				SoundManger.PlaySound (SoundManger.SoundEffectType.btn_footer);	
				StartCoroutine (startMenuBtnAnimate ());

			}

			// currentPage changes only when the sender carries a MenuButton.
			if (menuBtn != null) {
				currentPage = menuBtn.pageFlag;
			}
		}
	}

	/// <summary>
	/// Consumes the flag so a new day triggers just one relogin. A true return tells the tab
	/// handlers to stop.
	/// </summary>
	public bool CheckNewDayRelogin() {
		if (GameTime.Instance.nextDayLogin) {
			GameTime.Instance.nextDayLogin = false;
			MainGameController.ReloginUser(true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true only when settings were not open, which lets the caller go on. When settings
	/// were open, they are closed and the caller stops.
	/// </summary>
	public bool CloseSetting() {
		if (isShowingSetting) {
			PagesManager.TapBackButton();
			StartCoroutine (startMenuBtnAnimate());
			isShowingSetting = false;
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Same highlight logic as in OnBottomBarItemClicked, for the direct tab handlers.
	/// </summary>
	private void BottomIconParticle(GameObject select) {
		_selectedBtnObj = select;

		BottomIconParticle (_mainBtn.gameObject, false);
		BottomIconParticle (_characterBtn.gameObject, false);
		BottomIconParticle (_summonBtn.gameObject, false);
		BottomIconParticle (_storeBtn.gameObject, false);
		BottomIconParticle (_GuildBtn.gameObject, false);
		BottomIconParticle (_FriendBtn.gameObject, false);

		if(firstTab){
			firstTab = false;
			BottomIconParticle (_selectedBtnObj, true);
		}else{
			SoundManger.PlaySound (SoundManger.SoundEffectType.btn_footer);	
			StartCoroutine (startMenuBtnAnimate ());
		}
	}

	/// <summary>
	/// Shows nothing for a null guide or empty tips.
	/// </summary>
	private void ShowBlockMessage(BlockSysGuide guide) {
		if (guide!=null && !string.IsNullOrEmpty(guide.Tips)) {
			PopupAlert.ShowAlertMessage(guide.Tips, 2);
		}
	}

	/// <summary>
	/// Unlike the other tabs, this handler has no new-day check. With no root layer yet, the
	/// MenuLock check is skipped so Start can still open main. A tap while already on main pops to
	/// the root instead of reattaching, and both paths set the main signature.
	/// </summary>
	public void OnClick_PageMain()
	{
		// 播劇情中禁止點擊
		if (StoryPlayer.isShow) {
			return;
		}
		if (CloseSetting())
		{
			PagesManager pagesManager = MainGameController.RunningGame.pageManager;
			bool needShow = pagesManager.RootContentLayer == null;
			if (!needShow && isFunctionLocked(MenuPageEnum.Main))
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				return;
			}

			bool needChange = true;
			bool isInChildrenPage = false;
			if (currentPage == MenuPageEnum.Main)
			{
				MainPageController mainPage = pageMain.GetComponent<MainPageController>();
				needChange = false;
				isInChildrenPage = mainPage.atWhichPage != MainPageController.whichPage.Main;
			}
			
			if (needChange)
			{
				PagesManager.RecycleFinger();
				NavBar.shardedNavBar._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
				
				currentPage = MenuPageEnum.Main;
				BottomIconParticle (_mainBtn.gameObject);
				addControllerToContainer(pageMain, false);
				pagesManager._currentDisplayConetentLayer.SetSignature (PageSignature.MainPage);
			}
			else
			{
				pagesManager.PopAllToRoot();
				pagesManager._currentDisplayConetentLayer.SetSignature (PageSignature.MainPage);
			}
		}
	}
	
	/// <summary>
	/// Checks run in this order: new day, story, settings, lock. Tapping the open team tab again
	/// pops back to its root.
	/// </summary>
	public void OnClick_PageTeam()
	{
		if (CheckNewDayRelogin ()) {
			return;
		}
		// 播劇情中禁止點擊
		if (StoryPlayer.isShow) {
			return;
		}
		if (CloseSetting())
		{
			if (isFunctionLocked (MenuPageEnum.Team)) {

				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage (lockTeamEdit);
				return;
			}

			if (currentPage == MenuPageEnum.Team) {

				MainGameController.RunningGame.pageManager.PopAllToRoot();
			} else {
				bool needChange = true;
				if (needChange) {
					PagesManager.RecycleFinger();
					NavBar.shardedNavBar._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;

					currentPage = MenuPageEnum.Team;
					BottomIconParticle (_characterBtn.gameObject);
					addControllerToContainer (pageTeam, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Tapping the open summon tab again does nothing.
	/// </summary>
	public void OnClick_PageSummon()
	{
		if (CheckNewDayRelogin ()) {
			return;
		}
		// 播劇情中禁止點擊
		if (StoryPlayer.isShow) {
			return;
		}
		if (CloseSetting())
		{
			if (isFunctionLocked(MenuPageEnum.Summon)) {

				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockSummon);
				return;
			}

			if (currentPage != MenuPageEnum.Summon)
			{
				bool needChange = true;
				if (needChange)
				{
					PagesManager.RecycleFinger();
					NavBar.shardedNavBar._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;

					currentPage = MenuPageEnum.Summon;
					BottomIconParticle (_summonBtn.gameObject);
					addControllerToContainer(pageSummon, false);
				}
			}
		}
	}
	
	/// <summary>
	/// The blocked sound plays on every call before any check. Tapping the open shop again goes
	/// back one level rather than to the root.
	/// </summary>
	public void OnClick_PageShop()
	{
		// 播劇情中禁止點擊
		if (StoryPlayer.isShow) {
			return;
		}
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_blocked);
		if (CheckNewDayRelogin ()) {
			return;
		}
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		if (CloseSetting())
		{
			if (isFunctionLocked(MenuPageEnum.Shop)) {

				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockShop);
				return;
			}

			if (currentPage != MenuPageEnum.Shop)
			{
				bool needChange = true;
				if (needChange)
				{
					PagesManager.RecycleFinger();
					NavBar.shardedNavBar._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;

					currentPage = MenuPageEnum.Shop;
					BottomIconParticle (_storeBtn.gameObject);
					addControllerToContainer(pageShop, false);
				}
			}
			else
			{
				pagesManager.OnBackButtonTapped();
			}
		}
	}
	
	/// <summary>
	/// forceReload reattaches the guild tab even when it is already open. Opening clears the
	/// new-unlock badge and marks the guide as checked out. Then it lazily creates the create-guild
	/// page or the guild page according to the guild id; the view is logged only when the guild
	/// page is first created.
	/// </summary>
	public void OnClick_PageGuild(bool forceReload = false)
	{
		if(CheckNewDayRelogin()){
			return;
		}
		// 播劇情中禁止點擊
		if (StoryPlayer.isShow) {
			return;
		}
		if (CloseSetting())
		{
			if (isFunctionLocked (MenuPageEnum.Guild)) {

				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockGuild);
				return;
			}

			if (forceReload || currentPage != MenuPageEnum.Guild) {
				NewUnlockGuildIcon.gameObject.SetActive(false);
				if(MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild)){
					MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Guild].UserCheckedOut = true;
				}
				bool needChange = true;
				if (needChange) {
					PagesManager.RecycleFinger();
					NavBar.shardedNavBar._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;

					currentPage = MenuPageEnum.Guild;
					BottomIconParticle (_GuildBtn.gameObject);

					// 沒有seza_id(沒有公會)
					if (MainGameController.RunningGame.playerInfo.GuildId == null || MainGameController.RunningGame.playerInfo.GuildId == string.Empty) {
						if (pageCreateGuild == null) {
							pageCreateGuild = Instantiate (prefabCreateGuild) as GameObject;
							pageCreateGuild.transform.parent = pageStore;
							pageCreateGuild.transform.Reset ();
						}
						addControllerToContainer (pageCreateGuild, false);
					} 
					// 有seza_id(已加入公會)
					else {
						if (pageGuild == null) {
							pageGuild = Instantiate (prefabGuild) as GameObject;
							pageGuild.transform.parent = pageStore;
							pageGuild.transform.Reset ();

							GA.View ("Guild_View");
						}
						addControllerToContainer(pageGuild, false);
					}
				}
			} else {
				MainGameController.RunningGame.pageManager.PopAllToRoot();
			}
		}
	}
	public void setGuildAlert(bool isON)
	{
	}
	
	/// <summary>
	/// Same pattern as the guild tab minus the reload option; opening clears the friend badge and
	/// marks the guide as checked out.
	/// </summary>
	public void OnClick_PageFriend()
	{
		if (CheckNewDayRelogin ()) {
			return;
		}
		// 播劇情中禁止點擊
		if (StoryPlayer.isShow) {
			return;
		}
		if (CloseSetting())
		{
			// Guide
			if (isFunctionLocked(MenuPageEnum.Friend)) {
				
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockFriend);
				return;
			}

			if (currentPage != MenuPageEnum.Friend)
			{
				NewUnlockFriendIcon.gameObject.SetActive(false);
				if(MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Friend)){
					MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Friend].UserCheckedOut = true;
				}
				bool needChange = true;
				if (needChange)
				{
					PagesManager.RecycleFinger();
					NavBar.shardedNavBar._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;

					currentPage = MenuPageEnum.Friend;
					BottomIconParticle (_FriendBtn.gameObject);
					addControllerToContainer(pageFriend, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Acts only when the finger exists and is active. It hides or shows the finger by setting the
	/// skeleton colour's alpha to 0 or 1, keeping the rest of the colour.
	/// </summary>
	private void setTapFingerHidden(bool flag)
	{
		if( _tapFinger !=null && _tapFinger.activeSelf )
		{
			Color cc = _tapFinger.GetComponentInChildren<SkeletonAnimation>().skeleton.GetColor();
			if(flag == true)
			{
				cc.a = 0; 
			}
			else
			{
				cc.a = 1;
			}
			_tapFinger.GetComponentInChildren<SkeletonAnimation>().skeleton.SetColor(cc);
		}
	}
	#endregion

	#region Map
	/// <summary>
	/// Does nothing when no scene instance exists.
	/// </summary>
	public static void LoadChapterMap (string id, PagesManagerLayerMaskColor maskColor = PagesManagerLayerMaskColor.None) {
		if (Instance != null) {
			Instance.StartCoroutine(Instance.loadChapterMapByChapterId(id, maskColor));
		}
	}
	
	/// <summary>
	/// A non-numeric, negative or too-large id loads prefab 0; with two prefabs, "3" loads element
	/// 0. The chapter data lookup still uses the original id string. The map is built inactive and
	/// collects its stage icons, inactive ones included. It loads cached or server data, is pushed
	/// with an opaque mask at sorting order 20, then fades in. The event point stays hidden unless
	/// the clock tower is unblocked.
	/// </summary>
	private IEnumerator loadChapterMapByChapterId (string id, PagesManagerLayerMaskColor maskColor = PagesManagerLayerMaskColor.None) {
		WaitForEndOfFrame eof = new WaitForEndOfFrame();

		int idx = 0;
		if (!int.TryParse (id, out idx) || idx < 0 || idx >= prefabChapter.Length) {
			idx = 0;
		}

		GameObject go = Instantiate (prefabChapter[idx]) as GameObject;
		go.SetActive(false);

		ChapterMap map = go.GetComponent<ChapterMap>();
		map.TransitionMaskColor = maskColor;
		map._stageIcons.Clear();
		map._stageIcons.AddRange (map._stageSelectionPanel.GetComponentsInChildren<StageSelectionIcon> (true));

		yield return eof;
		
		if (MainGameController.RunningGame.dict_Chapters.ContainsKey(id)) {
			map.updateMapContent();
			yield return eof;
		} else {
			// Without cached chapter data, the coroutine waits for the map to fetch it before
			// pushing the page.
			yield return StartCoroutine(map.AskChapterData());
		}

		yield return eof;

		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(map, null, false);

		map.GetComponent<UIPanel>().alpha = 1;
		map.blackMask.alpha = 1;
		map.blackMask.sortingOrder = 20;
		map.blackMask.Refresh();

		if (map._eventPoint != null) {
			map._eventPoint.SetActive(false);
		}

		yield return eof;

		bool fadeOut = false;
		if (fadeOut) {
			map.blackMask.alpha = 0;
		} else {
			map.FadeOutMask();
		}

		// 舊guide logic: _isClockTowerBlocked
		if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower)) {
			map.shouldShowClockTower = true;
			if (map._eventPoint != null) {
				map._eventPoint.SetActive(true);
			}
		}
	}
	#endregion
	#region Tutorial control Flow
	public static void CheckTutorialFingerBottomBar() {
		if (Instance != null && Instance != null) {
			Instance.CheckTutorialFinger ();
		}
	}
	
	#endregion
	
	/// <summary>
	/// Shows or hides both the page container and the nav bar together.
	/// </summary>
	public static void ActivateMainScene(bool Activate = true) {
		if (Instance != null) {
			Instance._controllerContainer.SetActive(Activate);
			Instance._navBarObject.SetActive(Activate);
		}
	}

	#region PlayerProfile
	/// <summary>
	/// The profile page is created once, as a sibling of the nav bar object, then shown each call.
	/// </summary>
	public void ShowProfile () {
		if (pageProfile == null) {
			pageProfile = Instantiate (prefabProfile) as GameObject;
			pageProfile.transform.parent = _navBarObject.transform.parent;
			pageProfile.transform.Reset();
		}
		PlayerProfile profile = pageProfile.GetComponent<PlayerProfile> ();
		profile.Show ();
	}
	#endregion

	#region Node.js
	/// <summary>
	/// Invoked by name from Start, so renaming it breaks that call.
	/// </summary>
	public void ConnectNodeServer() {
		StartCoroutine (ConnnectNodeJs ());
	}

	/// <summary>
	/// Does nothing while a registration is in progress or already done. Otherwise it connects
	/// first and then registers through CallWithRetry with 30f and 5.
	/// </summary>
	public IEnumerator ConnnectNodeJs() {
		GlobalSocket socket = GlobalSocket.Instance;

		if (!socket.isRegCall && !socket.isRegistered) {
			yield return socket.StartCoroutine (GlobalSocket.Connect ());

			// 註冊
			yield return socket.StartCoroutine (socket.CallWithRetry (GlobalSocket.RegisterClient, GlobalSocket.RegisterFail, 30f, 5));
		}
	}

	/// <summary>
	/// Leaves the coop waiting or lobby pages for the main tab before reconnecting.
	/// </summary>
	public IEnumerator BackPageMain() {
		PagesManager pageMan = MainGameController.RunningGame.pageManager;
		if (pageMan._currentDisplayConetentLayer is CoopRoomWaitingNavPage ||
		    pageMan._currentDisplayConetentLayer is CoopLobbyNavPage) {
			// 清空組隊
			OnClick_PageMain();
		}
		yield return StartCoroutine (ReconnectNodeJs ());
	}

	/// <summary>
	/// Tears down the socket, waits 0.5 s and then reruns the connect-and-register sequence.
	/// </summary>
	public IEnumerator ReconnectNodeJs() {
		GlobalSocket.Instance.SelfDestroy();

		yield return new WaitForSeconds (0.5f);
		yield return StartCoroutine (ConnnectNodeJs ());
	}
	#endregion
}
