/*
 * Runs the stage-selection map for one chapter. It fetches the chapter from the server, caching
 * the first response per chapter id. It then maps the chapter's stages onto a fixed list of stage
 * icons, marking each one cleared, current or locked, and totals crowns per stage and for the
 * chapter. The first stage beyond the icon list can become the clock tower event point. Taps open
 * the shared stage-selection layer or the clock tower page, while arrows and the map button move
 * between chapters or to the world map once the tutorial allows. On appear it chains unlock
 * popups, a fragment-summon tip and tutorial fingers, first waiting for any post-battle story to
 * finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SimpleJSON;

public class ChapterMap:PageControllerBase
{
	public bool appear;
	/// <summary>
	/// Used as a key into dict_Chapters and the player's battle_mission data, inserted into the
	/// chapter API path, and parsed with int.Parse in didAppear and ChangeMap, so it must hold a
	/// plain decimal number.
	/// </summary>
	public string ChapterId;
	public UIPanel _stageSelectionPanel;
	public UIScrollView _scrollView;
	public GameObject _eventPoint, _tapFinger;
	/// <summary>
	/// Icon i shows stage i of the chapter; stages past the end of this list are candidates for the
	/// clock tower event point.
	/// </summary>
	public List<StageSelectionIcon> _stageIcons = new List<StageSelectionIcon>();
	public UIButton _worldMapBtn;

	[SerializeField]
	private GameObject _worldMapPrefab;
	
	/// <summary>
	/// Set by updateMapContent when the completed-stage count reaches the number of icons.
	/// </summary>
	private bool _isChapterTrunkCleared = false;

	public UIPanel blackMask;
	
	public static bool gameplayBackToMenu = false;

	public Dictionary<string, JSONNode> cacheStage = new Dictionary<string, JSONNode>();
	
	public GameObject prefabArrow;
	public GameObject prefabStageSelect;
	/// <summary>
	/// Single stage-selection layer made in Awake and reused by every showStageSelectionLayer call.
	/// </summary>
	public GameObject stageSelect;
	public GameObject prefabClockTower;

	private JSONNode mapDataNode;
	public GameObject prefabFriendSelect;
	public GameObject friendSelect;

	public override void pageSignature()
	{
		signature = PageSignature.ChapterMap;
	}

	/// <summary>
	/// Anchors this panel's top and bottom to the UI root with zero offset, so the map spans the
	/// root vertically.
	/// </summary>
	public override void Awake()
	{
		base.Awake ();
		isRootPage = true;
		startupUIMode = NavBar.NavBarMode._0Normal;

		_scrollView.enabled = false;

		if (MainSceneController.Instance != null)
		{
			UIPanel a = MainSceneController.Instance.uiRoot.GetComponent<UIPanel>();
			UIPanel b = this.gameObject.GetComponent<UIPanel>();
			b.topAnchor.target = a.transform;
			b.topAnchor.absolute = 0;
			b.bottomAnchor.target = a.transform;
			b.bottomAnchor.absolute = 0;
		}

		if (_worldMapBtn != null)
		{
			// The world map button appears only when the player's current_chapter_id is above
			// zero.
			_worldMapBtn.gameObject.SetActive(MainGameController.RunningGame.playerInfo.MetaNode["current_chapter_id"].AsInt > 0);
		}
		// Must exist before any stage is opened, because showStageSelectionLayer takes its
		// StageSelectionLayer component without a null check.
		stageSelect = (GameObject)Object.Instantiate(prefabStageSelect);
		stageSelect.transform.parent = this.transform;
		stageSelect.transform.Reset();
		
		if (m_ArrowController != null)
		{
			m_ArrowController.OnArrowClickedDelegate = ChangeMap;
		}
    }

	/// <summary>
	/// Resumes a pending restore action for the Story page. With a stage and a battle it checks AP
	/// and moves on to friend selection. With only a stage it reopens the stage layer. Without
	/// either, it replays the post-battle story if one is set.
	/// </summary>
	public override void restorePageActionImplementation()
	{
		RestorePageAction ra = MainGameController.RunningGame.RestorePageAction;
		if(ra.PageId == RestorePageId.Story && ra.Info.Contains("stage") == true)
		{
			if(ra.Info.Contains("battle") == true)
			{
				if(MainSceneController.Instance != null)
				{
					Hashtable hash = new Hashtable();
					hash.Add("stage",MainGameController.RunningGame.RestorePageAction.Info["stage"]);
					GameEngine_Battle.BattleObject battle = (GameEngine_Battle.BattleObject)MainGameController.RunningGame.RestorePageAction.Info["battle"];
					// Records whether the battle was already cleared, so the prepared battle
					// carries that flag.
					hash.Add("complete",MainGameController.RunningGame.playerInfo.IsCompleteBattle(battle.BattleId));

					int needAP = battle.Meta.ApCost;
					CheckAPBeforeBattle cb = MainSceneController.Instance.gameObject.AddMissingComponent<CheckAPBeforeBattle>();
					// AP is compared again inside the callback, so the battle is prepared only
					// when the player now has enough. RestorePageActionEnd runs either way, so the
					// restore action is always closed.
					cb.CheckAP(needAP, delegate (){
						PlayerData player = MainGameController.RunningGame.playerInfo;
						if (player.APAmount >= needAP) {
							GameEngine_Battle.BattleManager.PrepareBattle(battle,RestorePageId.Story,hash);
							FriendSelectionPage friendPage = FriendSelectionPage.PushPage(battle);
							friendPage.SetBotList(battle.BotList);
						}
						MainGameController.RunningGame.RestorePageActionEnd();
					});
				}
			}
			else
			{
				showStageSelectionLayer((StageObject)MainGameController.RunningGame.RestorePageAction.Info["stage"]);
				MainGameController.RunningGame.RestorePageActionEnd();
			}
		}
		else if (MainGameController.postBattleStory != null) {
			MainSceneController.Instance.storyPlayer.Show (MainGameController.postBattleStory);
		}
	}

	/// <summary>
	/// Coroutine that requests the chapter, with errors kept silent, and polls a flag every end of
	/// frame until the success or error callback clears it. The loading indicator is hidden after
	/// either outcome.
	/// </summary>
	public IEnumerator AskChapterData() {

		Utility.showLoadingIndicator(false);
		WaitForEndOfFrame eof = new WaitForEndOfFrame ();
		bool wait = true;
		string api = APIPath.Chapter.Replace("%CHAPTER_ID%", ChapterId);
		APIRequest apiRequest = new APIRequest(api, NetworkHandler.HTTP_METHOD_GET);
		apiRequest.dontShowError = true;
		
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest
		                                                 , (responseJSONNode) => 
		{
			// The first response cached for a chapter id is kept. Later fetches still refresh the
			// map but do not replace the stored ChapterData.
			if (!MainGameController.RunningGame.dict_Chapters.ContainsKey(ChapterId))
			{
				MainGameController.RunningGame.dict_Chapters.Add(ChapterId, new ChapterData(responseJSONNode));
			}
			updateMapContent();
			wait = false;

		}, (www, apiError) => {
			wait = false;
			// Hiding the arrows on failure also makes didAppear skip setting their page numbers,
			// since it checks activeInHierarchy.
			m_ArrowController.gameObject.SetActive(false);
		});
		
		while (wait) {
			yield return eof;
		}
		Utility.hideHalfLoadingIndicator();
	}
	
	private void OnDestroy() {
		mapLoader.Unload();
	}

	/// <summary>
	/// Starts the map texture load before the base loading sequence; didDisappear and OnDestroy
	/// unload it.
	/// </summary>
	protected override IEnumerator loading() {
		mapLoader.LoadTex();
		
		return base.loading();
	}

	public override void didAppear()
	{
		base.didAppear();

		if (m_ArrowController != null && m_ArrowController.gameObject.activeInHierarchy)
		{
			// Pages run from the player's current chapter id. For example, ChapterId "3" with
			// current_chapter_id 5 shows page 3 of 5.
			m_ArrowController.TotalPages = MainGameController.RunningGame.playerInfo.MetaNode["current_chapter_id"].AsInt;
			m_ArrowController.CurrentPage = int.Parse(ChapterId);
		}
		
		if (chapterCrownProgress != null) {
			chapterCrownProgress.DidAppear ();		
		}

		appear = true;
		// Chooses which finger check runs after the fragment tip closes. It is the bottom-bar
		// check during the pet draw or level-up steps, or while the guild intro is pending after
		// the named tutorial battle; otherwise tutorialCheck runs.
		bool requiresMainSceneCheck = false;
		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep ();
		if (step == TutorialStepID.DrawPet || step == TutorialStepID.PetLevelUp) {
			requiresMainSceneCheck = true;
		} else if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.GuildIntro).AsBool() && MainGameController.RunningGame.playerInfo.IsCompleteBattle(ETutorial.TUTORIAL_MAP_1_POINT_10_BATTLE_2_ID)) {
			requiresMainSceneCheck = true;
		}

		if (storyPlayer == null) {
			storyPlayer = MainSceneController.Instance.storyPlayer;
		}

		// ShowCursor runs 0.5 s later through Invoke, so the CancelInvoke in willDisappear drops
		// it if the page leaves first. Each unlock popup that starts shows the fragment tip from
		// its close callback instead of directly. The Kizuna popup has no callback, so on its own
		// no fragment tip follows.
		System.Action showPopup = delegate() {
			Invoke ("ShowCursor", 0.5f);
			bool showFragmentPopup = true;
			if (TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPIntro).AsBool() && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.UnlockPvP).AsBool()) {
				TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.UnlockPvP);
                StartCoroutine(SystemUnlockedPopup.ShowUnlockPopup(GameSystem.PvP, delegate() {
					ShowCanFragmentSummonTipsPopUp(requiresMainSceneCheck);
				}));
				showFragmentPopup = false;
			}
			// Set by updateMapContent when the clock tower unlocked while this object was inactive
			// and the popup could not start then.
			if (_showUnlockClockTowerPopup) {
				_showUnlockClockTowerPopup = false;
				TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.UnlockClockTower);
                StartCoroutine(SystemUnlockedPopup.ShowUnlockPopup(GameSystem.ClockTower, delegate() {
					ShowCanFragmentSummonTipsPopUp(requiresMainSceneCheck);
				}));
				showFragmentPopup = false;
			} else if (KizunaManager.Opened && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.UnlockKizuna).AsBool()) {
				TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.UnlockKizuna);
				StartCoroutine(SystemUnlockedPopup.ShowUnlockPopup(GameSystem.Kizuna));
				showFragmentPopup = false;
			}

			if(showFragmentPopup == true)
			{
				ShowCanFragmentSummonTipsPopUp(requiresMainSceneCheck);
			}
		};

		// push popup after story play complete
		if (MainSceneController.Instance.storyPlayer != null && MainGameController.postBattleStory != null) {
			// Clearing postBattleStory stops restorePageActionImplementation from showing the same
			// story again; the popups then wait a further 0.5 s.
			MainSceneController.Instance.storyPlayer.SetAfter(() => {
				MainGameController.postBattleStory = null;
				DelayAction(0.5f, showPopup);
			});
		} else {
			showPopup();
		}
		
		Utility.ResetRenderOrder(_eventPoint, 3, true);
	}

	public override void didDisappear()
	{
		// Releases the map texture whenever the page leaves; loading() loads it again the next
		// time.
		mapLoader.Unload();
		base.didDisappear();
	}

	/// <summary>
	/// A null action is ignored. The delay runs as a coroutine on this component, so it stops if
	/// the object is disabled or destroyed.
	/// </summary>
	public void DelayAction(float time, System.Action action)
	{
		if (action != null) 
		{
			StartCoroutine(DelayActionProcess(time, action));
		}
	}

	public IEnumerator DelayActionProcess(float time, System.Action action)
	{
		yield return new WaitForSeconds(time);
		action();
	}

	/// <summary>
	/// Whichever path runs, the tutorial follow-up action runs once: directly, or when the tip
	/// popup closes. The tip is considered only after returning from gameplay, and that flag is
	/// cleared afterwards in both branches.
	/// </summary>
	public void ShowCanFragmentSummonTipsPopUp(bool requiresMainSceneCheck) {
					
		FragmentSummonTipsPopup.OnPageCloseDelegate action = delegate() {
				if (requiresMainSceneCheck) {
					MainSceneController.CheckTutorialFingerBottomBar ();
				} else {
					tutorialCheck ();
				}
		};
		
		if (MainGameController.RunningGame.gameplayBackToMenu) {
			string petBaseId = "1055";
			GameEngine_Pet.CharacterBaseInfo_v2 pet = ServerSettingManager.SharedManager.dict_AllPetBaseInfo [petBaseId];
			if (!PlayerPrefs.HasKey ("HadShowFgTips")
			    && pet.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings[pet.rarity][pet.SerialPetData != null && ServerSettingManager.SharedManager.dict_AllPetRaritySettings[pet.rarity].ContainsKey(pet.SerialPetData.starData.ID) ? pet.SerialPetData.starData.ID : -1].PetSpiritNeeded
			    && pet.SerialPetData != null && pet.SerialPetData.starData.ID == -1) {
					// The PlayerPrefs key makes the tip show at most once per device.
					PlayerPrefs.SetInt ("HadShowFgTips", 1);
					PlayerPrefs.Save ();
					GameObject fst = Object.Instantiate (Resources.Load ("Prefabs/Other/FragmentSummonTipsPopup")) as GameObject;
					fst.transform.parent = gameObject.transform;
					fst.transform.localPosition = new Vector3 (0f, 0f, -100f);
					fst.transform.localScale = Vector3.one;
					fst.GetComponent<FragmentSummonTipsPopup> ().Setup ();
					fst.GetComponent<FragmentSummonTipsPopup> ().OnPageClose += action;
					SoundManger.PlaySound (SoundManger.SoundEffectType.battle_acc_rank_up);
			} else {
				action();
			}
			MainGameController.RunningGame.gameplayBackToMenu = false;
		} else {
			action();
		}
	}
	
	/// <summary>
	/// Hides every stage cursor and cancels pending Invoke calls (ShowCursor) so nothing appears
	/// over the next page.
	/// </summary>
	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
		base.willDisappear (isPageIn, nextPage);
		HideCursor ();
		CancelInvoke ();
		if (_eventPoint != null) {
			_eventPoint.SetActive (false);
		}
	}

	public override void WillBeBack()
	{
		base.WillBeBack();
		if (_eventPoint != null) {
			// Restores the event point's visibility from shouldShowClockTower, undoing the hide in
			// willDisappear.
			_eventPoint.SetActive (shouldShowClockTower);
		}
	}

	/// <summary>
	/// Called by name through Invoke from didAppear; only icons that updateMapContent gave a cursor
	/// object are affected.
	/// </summary>
	private void ShowCursor() {
		for (int i = 0; i < _stageIcons.Count; i++) {
			if (_stageIcons[i]._currentStageCursorObj != null) {
				_stageIcons[i]._currentStageCursorObj.SetActive(true);
				Utility.ResetRenderOrder(_stageIcons[i]._currentStageCursorObj, 5, true);
			}
		}
	}

	private void HideCursor() {
		for (int i = 0; i < _stageIcons.Count; i++) {
			if (_stageIcons[i]._currentStageCursorObj != null) {
				_stageIcons[i]._currentStageCursorObj.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Starts the god-pet unlock popup and ends at once; the popup's close callback continues in
	/// OnCollectPetGodConfirm.
	/// </summary>
	private IEnumerator showPetPopUp() {
        StartCoroutine(SystemUnlockedPopup.ShowUnlockPopup(GameSystem.God, delegate() {
			OnCollectPetGodConfirm();
		}));
		yield break;
	}


	private void OnCollectPetGodConfirm() {
		Utility.showLoadingIndicator(false);

		// The step is saved as the string form of true. The indicator is hidden and the bottom bar
		// checked whether or not the save succeeded.
		TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.ReceiveGodPet, true.ToString(), delegate (bool success) {
			Utility.hideHalfLoadingIndicator();
			MainSceneController.CheckTutorialFingerBottomBar();
		});
	}

	/// <summary>
	/// For the first three stage-battle steps, the finger points at icons 0, 1 or 2, so the icon
	/// list must hold at least that many. The elite and god-pet steps show guide text first. In
	/// other steps the bottom-bar finger shows only when PvP is not blocked and the guild intro is
	/// not done.
	/// </summary>
	private void tutorialCheck()
	{
		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		PagesManager pages = MainGameController.RunningGame.pageManager;
		switch (step) {
			case TutorialStepID.Stage1Battle1:
			{
				_stageIcons[0].ChangeIconSprite("Button_MapPoint");
				pages.TutorialControl.ShowFingerOnTarget(_stageIcons[0].GetComponent<UIWidget>());
				break;
			}
			case TutorialStepID.Stage2Battle1:
			{
				_stageIcons[1].ChangeIconSprite("Button_MapPoint");
				pages.TutorialControl.ShowFingerOnTarget(_stageIcons[1].GetComponent<UIWidget>());
				break;
			}
			case TutorialStepID.Stage3EliteBattle:
			{
				GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["3.03.1"], GuideDialogPosition.Bottom, delegate() {
					GuideDialog.DismissGuideText();
					_stageIcons[2].ChangeIconSprite("Button_MapPoint");
					pages.TutorialControl.ShowFingerOnTarget(_stageIcons[2].GetComponent<UIWidget>());
				});
				break;
			}
			case TutorialStepID.ReceiveGodPet:
			{
				GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["7.03.1"], GuideDialogPosition.Bottom, delegate() {
					GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["7.03.2"], GuideDialogPosition.Bottom, delegate() {
						GuideDialog.DismissGuideText();
						StartCoroutine(showPetPopUp());
					});
				});
				break;
			}
			case TutorialStepID.GodPetSummon: {
				break;
			}
			default:
			{
				if(!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
				{
					if(!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.GuildIntro).AsBool())
					{
						MainSceneController.CheckTutorialFingerBottomBar();
					}
				}
				break;
			}
		}
	}
	
	public void BackFromPagesBackButton() {
		updateMapContent();
	}

	/// <summary>
	/// Does nothing until the chapter is cached. Otherwise it refreshes every icon from the cached
	/// ChapterData and the player's per-battle mission progress, then sets the current stage and
	/// updates the chapter crown bar.
	/// </summary>
	public void updateMapContent() 
	{
		if (!MainGameController.RunningGame.dict_Chapters.ContainsKey(ChapterId))
		{
			return;
		}

		chapterData = MainGameController.RunningGame.dict_Chapters[ChapterId];
		PlayerData player = MainGameController.RunningGame.playerInfo;
		JSONNode chapterBattleMission = null;
		foreach (KeyValuePair<string, JSONNode> kvp in player.MetaNode["battle_mission"].JSONDict) 
		{
			if (kvp.Key == ChapterId) {
				chapterBattleMission = kvp.Value;
				break;
			}
		}

		// Counts completed stages; the icon at that index becomes the current stage. For example,
		// with stages 0 and 1 completed and stage 2 not, index 2 is current.
		int currentIndex = 0;
		int allCrowns = 0;
		int completedCrowns = 0;
			
		if (chapterData != null)
		{
			title = chapterData.title;
			_eventPoint.SetActive(shouldShowClockTower);
			for (int i = 0, max = chapterData.StageList.Count; i < max; i++)
			{
				StageObject s = chapterData.StageList[i];
				if (s != null)
				{
					if (i < _stageIcons.Count) {
						_stageIcons[i].gameObject.SetActive(true);
						_stageIcons[i].StageObj = s;
						bool isCompleted = s.Completed;
						List<string> currentBattleIds = new List<string>();
						if (_stageIcons[i].missionTab != null) {
							// Crowns are counted only for icons with a mission tab. Each battle id
							// adds the length of its completed-mission array. For example,
							// totalCrowns 3 and battles with 1 and 2 entries give 3/3 and
							// Crown_On, with the completed count wrapped in an NGUI color tag.
							int max1 = s.totalCrowns;
							int completed1 = 0;
							allCrowns += max1;
							foreach(string ss in s.battleId)
							{
								currentBattleIds.Add(ss);
								if (chapterBattleMission != null) {
									foreach (KeyValuePair<string, JSONNode> kvp in chapterBattleMission.JSONDict) {
										if (kvp.Key == ss) {
											JSONArray done = kvp.Value.AsArray;
											completed1 += done.Count;
											completedCrowns += done.Count;
										}
									}
								}
							}
							_stageIcons[i].missionCount.text = string.Format("[BFFF00]{0}[-]/{1}", completed1, max1);
							_stageIcons[i].missionCrown.spriteName = completed1 >= max1 ? "Crown_On" : "Crown_Off";
							_stageIcons[i].missionTab.SetActive (max1 > 0);
						}

						if (s.Completed)
						{
							_stageIcons[i].Status = StageSelectionStatus.StatusCleared;
							currentIndex++;
							if (_stageIcons[i].unlockTips != null) {
								_stageIcons[i].unlockTips.SetActive(false);
							}
						}
						else
						{
							// Stage 0 is always playable. A later uncompleted stage is locked but
							// enabled when the previous icon, already set earlier in this loop, is
							// cleared.
							if (i == 0) 
							{
								_stageIcons[i].Status = StageSelectionStatus.StatusCurrent;
								_stageIcons[i].StageObj.Enabled = true;
							}
							else 
							{
								_stageIcons[i].Status = StageSelectionStatus.StatusLocked;
								if (_stageIcons[i-1].Status == StageSelectionStatus.StatusCleared) {
									_stageIcons[i].StageObj.Enabled = true;
								}
							}
							if (_stageIcons[i].unlockTips != null) {
								_stageIcons[i].unlockTips.SetActive(true);
							}
						}
						
						// Locked icons lose their collider, so taps on them never reach
						// OnStageIconSelected.
						_stageIcons[i].GetComponent<BoxCollider>().enabled = _stageIcons[i].Status != StageSelectionStatus.StatusLocked;
						
						if (_stageIcons[i].Status != StageSelectionStatus.StatusLocked) {
							if (_stageIcons[i].dropTips != null) {
								// currentBattleIds is filled only inside the mission-tab branch,
								// so an icon without a mission tab asks for rewards with an empty
								// id array.
								List<BattleReward> rewards = new List<BattleReward>(RedirectSetting.SharedSetting.GetBattleReward(currentBattleIds.ToArray()));
								bool showTips = rewards.Count > 0;
								StageDropTips dropTips = _stageIcons[i].dropTips;
								dropTips.gameObject.SetActive(showTips);
								if (showTips) {
									dropTips.Set(rewards);
								}
							}
						}
					}
					else if (_eventPoint != null && _eventPoint.activeInHierarchy == false && !MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower)) {
						shouldShowClockTower = true;
						StageSelectionIconBase stageBase = _eventPoint.AddComponent<StageSelectionIconBase>();
						stageBase.StageObj = s;
						_eventPoint.SetActive (true);
						_eventPoint.transform.localPosition = new Vector3(_eventPoint.transform.localPosition.x, _eventPoint.transform.localPosition.y, -1f);
						if (!TutorialManager.CurrentTutorial.GetTutorialStep (TutorialStepID.UnlockClockTower).AsBool()) {
							// StartCoroutine cannot start on an inactive object, so the popup is
							// deferred to the showPopup step in didAppear through
							// _showUnlockClockTowerPopup.
							if(isActiveAndEnabled) {
								TutorialManager.CurrentTutorial.UpdateTutorialStep (TutorialStepID.UnlockClockTower);
                                StartCoroutine(SystemUnlockedPopup.ShowUnlockPopup(GameSystem.ClockTower));
							} else {
								_showUnlockClockTowerPopup = true;
							}
						}
					}
				}
			}
		}
		
		Utility.Log("currentStageIndex=" + currentIndex);
		// The current icon gets a cursor object only once; it stays hidden until ShowCursor runs.
		if (currentIndex < _stageIcons.Count && currentIndex < chapterData.StageList.Count && _stageIcons[currentIndex].StageObj.Enabled) {
			_stageIcons[currentIndex].Status = StageSelectionStatus.StatusCurrent;

			if (_stageIcons[currentIndex]._currentStageCursorObj == null)
			{			
				GameObject po = InsTeamLeader();
				po.transform.parent = _stageIcons[currentIndex].gameObject.transform;
				po.transform.localScale = Vector3.one * 0.85f;
				po.transform.localPosition = (Vector2)new Vector2(0,40);
				po.SetActive(false);
				_stageIcons[currentIndex]._currentStageCursorObj = po;
			}
		} else if (currentIndex >= _stageIcons.Count) {
			_isChapterTrunkCleared = true;
		}

		if (chapterCrownProgress == null) {
			// The crown progress bar is created once, placed 370 units up, and then updated on
			// every refresh.
			chapterCrownProgress = ((GameObject)Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/CrownProgressContainer"))).GetComponent<ChapterCrownProgress>();
			chapterCrownProgress.transform.parent = transform;
			chapterCrownProgress.transform.localPosition = new Vector3(0,370,0);
		}

		if (chapterCrownProgress != null) {
			chapterCrownProgress.SetRewardBoxData(chapterData, ChapterId, completedCrowns, allCrowns);		
		}
	}

	/// <summary>
	/// Builds the object placed over the current stage. ChapterMap_UserGuide prefers the fixed pet
	/// id if the player owns it; otherwise the leader pet is used. po is set only if the pet panel
	/// callback has run by the time CreatePetPanelObject returns; otherwise the arrow prefab is
	/// used.
	/// </summary>
	protected GameObject InsTeamLeader() {
		GameObject po = null;
		PlayerData player = MainGameController.RunningGame.playerInfo;
		GameEngine_Pet.PetSerializedData_v2 leaderPetSerialData = null;
		if(this is ChapterMap_UserGuide && player.PetList.ContainsKey("1006")) {
			leaderPetSerialData = player.PetList["1006"];
		}
		if (leaderPetSerialData == null) {
			leaderPetSerialData = player.LeaderPetData;
		}
		if (leaderPetSerialData != null) {
			AssetsManager.CreatePetPanelObject(leaderPetSerialData, true, gameObject, delegate (PetPanel panel) {
				po = panel._petObject;
				var pet = panel.PetObj;
				pet.IdlePlay();
			});
		}
		if (po == null) {
			po = (GameObject)Instantiate(prefabArrow);
		}
		return po;
	}

	public ChapterCrownProgress chapterCrownProgress;

	private bool isWorldMapEnabled()
	{
        // Depends on the order of TutorialStepID values: every step from Stage6EliteBattle onward
        // enables the world map and chapter switching.
        return TutorialManager.CurrentTutorial.CurrentTutorialStep() >= TutorialStepID.Stage6EliteBattle;
	}


	public void OnMapTapped() {
		if(!isWorldMapEnabled())
		{
			// Before the tutorial reaches that step, tapping the map only shows this alert.
			PopupAlert.ShowAlertMessage("通關第一章後開放");
		}
		else
		{
			GameObject go = (GameObject)Instantiate(_worldMapPrefab);
			WorldMap worldMap = go.GetComponent<WorldMap>();
			worldMap.SetMapOpenProgress(MainGameController.RunningGame.playerInfo.MetaNode["current_chapter_id"].AsInt);
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(worldMap, transform.parent);
			willDisappear();
		}
		
	}
	
	public void OnStageIconSelected(GameObject _g) {
		
		PagesManager.RecycleFinger();
		// In tutorial 1, tapping the first icon moves the local tutorial id to 2 and hides the
		// tutorial overlay.
		if (MainGameController.RunningGame.playerInfo.localSetting.CurrentTutorialID == 1) {
			if (_g == _stageIcons[0].gameObject) {
				MainGameController.RunningGame.playerInfo.localSetting.CurrentTutorialID = 2;
				PagesManager pages = MainGameController.RunningGame.pageManager;
				pages.TutorialControl.Hide ();
			}
		}
		
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		// The event point opens the clock tower page inside the main scene's controller container;
		// any other icon opens the stage layer for the stage it holds.
		if (_g == _eventPoint) {
            MainSceneController main = MainSceneController.Instance;
            if (main) {
                Transform target = main._controllerContainer.transform;

                GA.View("ClockTower_View");
                GameObject ct = (GameObject)Object.Instantiate(prefabClockTower);
                ClockTowerChapter clocktower_chapter = ct.GetComponent<ClockTowerChapter>();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer (clocktower_chapter, target);
            }
            else
            {
                Utility.Log("MainSceneController not found.");
            }			
		} else {
			showStageSelectionLayer(_g.GetComponent<StageSelectionIconBase>().StageObj);
		}
	}
	
	/// <summary>
	/// Loads the neighboring chapter: left subtracts one, right adds one. For example, ChapterId
	/// "4" gives "3" or "5".
	/// </summary>
	public void ChangeMap(bool left = true)
	{
		if(isWorldMapEnabled())
		{
			willDisappear();
			int chapterNumber = int.Parse(ChapterId);
			MainSceneController.LoadChapterMap(left?(chapterNumber-1).ToString():(chapterNumber+1).ToString(),PagesManagerLayerMaskColor.Black);
		}
	}
	
	public void showStageSelectionLayer(StageObject stageObj) {
		MainSceneController main = MainSceneController.Instance;
		if(main) {
			StageSelectionLayer stageLayer = stageSelect.GetComponent<StageSelectionLayer>();
			stageLayer.map = this;
			stageLayer.StageObj = stageObj;
			stageLayer.Visible(true);
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(stageLayer);
		}
		else 
		{
			Utility.Log("MainSceneController not found.");
		}
	}
	
	public ImageFromFile mapLoader;
	public ChapterData chapterData;
	private bool _showUnlockClockTowerPopup;
	public bool shouldShowClockTower = false;

	public void FadeInMask() {
		StartCoroutine(FadeMask(0, 1, 0.2f));
	}
	
	public void FadeOutMask() {
		StartCoroutine(FadeMask(1, 0, 0.2f));
	}
	
	/// <summary>
	/// Lerps the black mask's alpha from a to b over dur seconds, once per end of frame. t is
	/// clamped to 1, so the last frame sets exactly b. For example, 0.1 s into a 0.2 s fade from 0
	/// to 1 gives alpha 0.5.
	/// </summary>
	public IEnumerator FadeMask(float a, float b, float dur = 0.2f) {
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		float start = Time.time;
		float t = 0;
		while (t.CompareTo(1f) < 0) {
			t = Mathf.Clamp01((Time.time - start) / dur);
			blackMask.alpha = Mathf.Lerp(a, b, t);
			yield return eof;
		}
	}

	public ArrowController m_ArrowController;
	
	public StoryPlayer storyPlayer;

	
	static System.Action<bool> aiy;
}
