/*
 * Shows the battles of one stage as a scrolling list and routes a chosen battle into play. loading
 * rebuilds the cells only when the stage changed or a coop switch was flagged, then asks the game
 * controller for the battle list. SetUpBattleObject lays out one cell per battle that is in its
 * time slot and wires each cell's callbacks back here. BattleDidSelect hands coop battles to
 * StageBattleMode and sends the rest through enterBattle, which checks the time slot and AP before
 * preparing the battle. didAppear and SwitchDisplayMode point tutorial fingers at Cells[0], so
 * they expect at least one cell.
 */
using System.Collections;

using System.Collections.Generic;

using System.Linq;

using GameEngine_Battle;

using SocketIO;

using UnityEngine;

public class StageSelectionLayer : PageControllerBase
{

	public ChapterMap map;

	public StageObject StageObj;

	public UITable BattlesTable;

	public UIGrid BattlesGrid;

	public UI2DSprite BannerSprite;

	public UITexture BannerTex;

	public UITexture eventBannerTex;

	public UILabel raidTicketLabel;

	[SerializeField]
	GameObject _loadingCoverPrefab;

	[SerializeField]
	GameObject _battleCellPrefab;

	[SerializeField]
	GameObject _fdSelectionPrefab;

	[SerializeField]
	UIScrollView _scrollView;

	[SerializeField]
	UILabel _stageNameLabel;

	[SerializeField]
	GameObject _fingerObj;

	[SerializeField]
	UIButton _switchDisplayModeBtn;

	public List<BattleObject> Battles = new List<BattleObject>();

	/// <summary>
	/// Filled by SetUpBattleObject in list order; loading destroys and clears these before each
	/// rebuild.
	/// </summary>
	List<BattleSelectionCell> Cells = new List<BattleSelectionCell>();

	public GameObject coopBattleCellPrefab;

	public GameObject eventBattleCellPrefab;

	public UI2DSprite eventPointIcon;

	public UILabel eventPointLabel;

	public StageBattleMode battleMode;

	public UI2DSprite ticketSprite;

	/// <summary>
	/// Stage the cells were last built for; loading compares it with StageObj to skip rebuilding an
	/// unchanged stage.
	/// </summary>
	public string stageId = string.Empty;

	public UIWidget key1;
	public UIWidget key2;
	public UILabel key1Owned;
	public UILabel key2Owned;

	public UIWidget Container;

	/// <summary>
	/// Set on a coop selection so the next loading rebuilds even for the same stage;
	/// SetUpBattleObject clears it.
	/// </summary>
	public bool switchToCoop;

	/// <summary>
	/// Whether the first tutorial switch press has already shown the guide; didAppear resets it.
	/// </summary>
	private bool endSwitchButtonTutor = false;

	public override void pageSignature()
	{
		signature = PageSignature.StageSelectionLayer;
	}

	public void Visible(bool show = true)
	{
		Container.gameObject.SetActive(show);
		if(show)
		{
			Title = StageObj.Name;
			startupUIMode = NavBar.NavBarMode._0Normal;
		}
	}

	public void SetEventPoint()
	{
		// Shows 0 when no stage is set or the stage has no points entry; the icon is fetched only
		// while its sprite is still empty.
		UserEventShopData eventShopData = MainGameController.RunningGame.userEventShopData;
		if(StageObj != null && eventShopData.eventPoints.ContainsKey(StageObj.StageId))
			eventPointLabel.text = eventShopData.eventPoints[StageObj.StageId].ToString();
		else
			eventPointLabel.text = "0";

		if(eventPointIcon != null)
		{
			eventPointIcon.gameObject.SetActive(true);
			if(eventPointIcon.sprite2D == null)
				eventPointIcon.sprite2D = Converter.GetEventPointIcon(StageObj.StageId);
		}
	}

	void Awake()
	{
		base.Awake();
		if(ticketSprite != null)
		{
			ticketSprite.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(ServerSettingManager.SharedManager.dict_AllItemBaseInfo["9004004"].ItemIconPath, true);
		}
	}

	void Start()
	{
		base.Start();
		if(Utility.isIpadOrTablet())
		{
			// RectOffset takes left, right, top, bottom, so phones reserve 115 at the top and 100
			// at the bottom, while tablets fit height with no inset.
			resizeContentPanel(new RectOffset(0, 0, 0, 0), contentFitType.fitHeight);
		}
		else
		{
			resizeContentPanel(new RectOffset(0, 0, 115, 100), contentFitType.full);
		}
	}

	public override void TitleBarBeforeIn()
	{
		base.TitleBarBeforeIn();
		NavTitleBar tb = NavBar.shardedNavBar.navTitleBar;
		tb.leftBtn.button.gameObject.SetActive(false);
		tb.sortBtn.button.gameObject.SetActive(false);
	}

	public override void WillBeBack()
	{
		base.WillBeBack();
		Visible(true);
	}

	public override void didDisappear()
	{
		base.didDisappear();
		Visible(false);
		// The destroyed popup stays in the field but compares equal to null, so StageBattleMode
		// loads a new one on the next create-room click.
		if(battleMode.createRoomPopup != null)
		{
			Destroy(battleMode.createRoomPopup.gameObject);
		}
	}

	void saveTutorialStep(TutorialStepID step)
	{
		Utility.showLoadingIndicator();
		// Hides the loading indicator once the save callback returns, whether or not the save
		// succeeded.
		TutorialManager.CurrentTutorial.SetTutorialStep(step, true.ToString(), delegate(bool success)
		{
			Utility.hideHalfLoadingIndicator();
		});
	}

	public override void didAppear()
	{
		base.didAppear();
		endSwitchButtonTutor = false;
		
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		TutorialStepID currentStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		switch(currentStep)
		{
		case TutorialStepID.Stage1Battle1:
			{
				pagesManager.TutorialControl.ShowFingerOnTarget(_switchDisplayModeBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
			}
			break;
		case TutorialStepID.Stage3EliteBattle:
			{
				// Two guide texts are chained through their dismiss callbacks before the finger
				// points at the first cell's battle button.
				GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["3.03.2"], GuideDialogPosition.Bottom, delegate
					{
						GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["3.03.3"], GuideDialogPosition.Bottom, delegate
						{
							GuideDialog.DismissGuideText();
							pagesManager.TutorialControl.ShowFingerOnTarget(Cells[0].battleButton.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
							() =>
							{
								pagesManager.TutorialControl.Hide();
							});
						});
					});

				}
				break;
			default:
				break;
		}

		// if not clock tower tutorial do not follow clock tower tutor
		if(TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.StageClockTowerBattle1).AsBool() == false)
		{
			//Find the clock tower battle id
			List<BattleSelectionCell> selectionCells = Cells.Where(key => key.BattleObj.BattleId == ETutorial.TUTORIAL_CLOCK_TOWER_ID).ToList();
			//If battle not found it is events battles
			if(selectionCells.Count == 0)
			{
				// With no matching battle, these two stage ids fall back to every cell, so the
				// finger targets the first battle listed.
				if(stageId == "997" || stageId == "998")
					selectionCells = Cells;
			}

			if(selectionCells.Count > 0)
			{
				DataEventBattle dataEventBattle = null;
				//Get event if from battle
				if(MainGameController.RunningGame.playerInfo.DataEventBattleList.ContainsKey(selectionCells[0].BattleObj.BattleId))
				{
					dataEventBattle = MainGameController.RunningGame.playerInfo.DataEventBattleList[selectionCells[0].BattleObj.BattleId];
				}

				// Points at the whole cell when the battle has no event entry or is locked,
				// otherwise at its battle button.
				if(dataEventBattle == null || (dataEventBattle != null && dataEventBattle.IsLocked))
				{
					pagesManager.TutorialControl.ShowFingerOnTarget(selectionCells[0].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () =>
					{
						pagesManager.TutorialControl.Hide();
					});
				}
				else
				{
					pagesManager.TutorialControl.ShowFingerOnTarget(selectionCells[0].battleButton.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () =>
					{
						pagesManager.TutorialControl.Hide();
					});
				}
			}
		}

	}

	public void Loading()
	{
		StartCoroutine(loading());
	}

	protected override IEnumerator loading()
	{
		if(key1 != null)
			key1.transform.parent.gameObject.SetActive(StageObj != null && StageObj.StageId == "998");
		// Rebuilds when StageObj names a different stage than the cells were built for, or after a
		// coop selection; otherwise only the loading indicator is hidden.
		if((StageObj != null && !stageId.Equals(StageObj.StageId)) || switchToCoop)
		{
			stageId = StageObj.StageId;
			_stageNameLabel.text = StageObj.Name;
			battleMode.Reset();
			ImageFromFile img = NGUITools.AddMissingComponent<ImageFromFile>(BannerTex.gameObject);
			// Chapters 997 and 998 get a fixed background dimmed to 25% grey, with the stage
			// banner on the event texture; other chapters show their banner in full colour.
			bool isStory = StageObj.ChapterId != "997" && StageObj.ChapterId != "998";
			img.ui1 = BannerTex;
			img.LoadTex(isStory ? StageObj.BannerFilePath : "/menu/UI_ClockTowerTopBG.png");
			BannerTex.aspectRatio = img.GetAspectRatio();
			BannerTex.color = isStory ? Color.white : new Color(0.25f, 0.25f, 0.25f, 1f);
			eventBannerTex.gameObject.SetActive(!isStory);
			if(!isStory)
			{
				img = NGUITools.AddMissingComponent<ImageFromFile>(eventBannerTex.gameObject);
				img.ui1 = eventBannerTex;
				img.LoadTex(StageObj.BannerFilePath);
				eventBannerTex.aspectRatio = img.GetAspectRatio();
			}
			// destroy previous data
			for(int i = 0; i < Cells.Count; i++)
			{
				// Each old cell leaves the grid before Destroy, which only takes effect at the end
				// of the frame, so it does not sit among the new cells.
				Cells[i].transform.parent = transform;
				GameObject.Destroy(Cells[i].gameObject);
			}
			Cells.Clear();

			// The list arrives later through SetUpBattleObject; this coroutine does not wait for
			// it.
			MainGameController.RunningGame.GetStageBattleList(StageObj, SetUpBattleObject);
		}
		else
		{
			Utility.hideHalfLoadingIndicator();
		}

		yield break;
	}

	public void SetUpBattleObject(List<BattleObject> battleList)
	{
		// Each cell is placed at the running sum of the previous cells' heights: a coop cell, then
		// a non-coop cell, then any cell sit at y 0, -200 and -460.
		int label_offset_y = 0;
		int offset = 0;
		bool hasPrivateBattle = false;
		if(battleList != null)
		{
			int i = 0;
			PlayerData me = MainGameController.RunningGame.playerInfo;
			foreach(BattleObject battle in battleList)
			{
				//Filter out battles that are outside their time slot
				if(me.battleTimeslots.ContainsKey(battle.BattleId) && !me.battleTimeslots[battle.BattleId].inTime())
					continue;
				GameObject battlePanel = null;

				label_offset_y += offset;
                // Coop battles, and every battle in chapters 997 and 998, use the coop prefab; any
                // other cell sets hasPrivateBattle, which shows the raid label's container.
                if (battle.IsCoopBattle || StageObj.ChapterId == "997" || StageObj.ChapterId == "998") {
                    battlePanel = GameObject.Instantiate(coopBattleCellPrefab) as GameObject;
                    offset = -200;
				}
				else
				{
					battlePanel = GameObject.Instantiate(_battleCellPrefab) as GameObject;
					offset = -260;
					hasPrivateBattle = true;
				}

				// i counts only placed cells, so names stay consecutive after skipped battles.
				battlePanel.name = "battle" + i;
				battlePanel.transform.parent = BattlesGrid.gameObject.transform;
				battlePanel.transform.localScale = Vector3.one;
				battlePanel.transform.localPosition = new Vector3(0f, label_offset_y, 0f);
				battlePanel.GetComponent<UIDragScrollView>().scrollView = _scrollView;
				
				BattleSelectionCell cell = battlePanel.GetComponent<BattleSelectionCell>();
				cell.updateRaidTicketDisplay = UpdateRaidTicketAmount;
				cell.OnSelected = BattleDidSelect;
				cell.updateKeyDisplay = UpdateKeyLabel;
				cell.BattleObj = battle;
				
				Cells.Add(cell as BattleSelectionCell);
				i++;
			}
			_scrollView.ResetPosition();
			raidTicketLabel.transform.parent.gameObject.SetActive(hasPrivateBattle);
			UpdateRaidTicketAmount();
		}

		// This also runs for a null list, so the coop flag and the loading indicator are cleared
		// in every case.
		switchToCoop = false;
		Utility.hideHalfLoadingIndicator();
	}

	public void UpdateRaidTicketAmount()
	{
		raidTicketLabel.text = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("9004004") ? MainGameController.RunningGame.playerInfo.itemDict["9004004"].ItemQTY.ToString() : "0";
	}

	void showGuideTextAfterDelay()
	{
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["5.00.0"], GuideDialogPosition.Bottom,
			() =>
			{
				GuideDialog.DismissGuideText();
				pagesManager.TutorialControl.ShowFingerOnTarget(_switchDisplayModeBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
			});
	}

	void OnDestroy()
	{

		// Ends a pending page restore when a battle is prepared but has not started.
		if(BattleManager.GetCurrentBattle() != null && !BattleManager.GetCurrentBattle().isStarted)
			MainGameController.RunningGame.RestorePageActionEnd();
	}

	public override void restorePageActionImplementation()
	{
		// Handles only story restores that carry a battle; it re-enters only when isRetry is
		// present and true, and it ends the restore either way.
		if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story && MainGameController.RunningGame.RestorePageAction.Info.Contains("battle"))
		{
			bool isRetry = false;
			if(MainGameController.RunningGame.RestorePageAction.Info.Contains("isRetry"))
			{
				isRetry = (bool)MainGameController.RunningGame.RestorePageAction.Info["isRetry"];
			}
			if(isRetry)
				enterBattle((BattleObject)MainGameController.RunningGame.RestorePageAction.Info["battle"]);
			MainGameController.RunningGame.RestorePageActionEnd();
		}
	}

	public void BattleDidSelect(GameObject _g)
	{
		BattleSelectionCell cell = _g.GetComponent<BattleSelectionCell>();
		BattleObject battle = cell.BattleObj;
		if(battle != null)
		{
			// Coop types open the mode panel instead of entering; the back button then closes that
			// panel.
			if(battle.ssType.StartsWith("coop"))
			{
				switchToCoop = true;
				battleMode.Toggle(_g, cell.BattleObj.JsonData);
				backButtonHandler = BackToDefaultSelectStage;
			}
			else
			{
				enterBattle(battle);
			}
		}
	}

	public void BackToDefaultSelectStage()
	{
		battleMode.MoveOut();
		backButtonHandler = null;
	}

	public void enterBattle(BattleObject battleObject)
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;
		// A battle outside its time slot shows a closed notice and stops before the AP check.
		if(me.battleTimeslots.ContainsKey(battleObject.BattleId) && !me.battleTimeslots[battleObject.BattleId].inTime())
		{
			Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("battleClosed"));
			return;
		}
		
		int needAP = battleObject.Meta.ApCost;
		CheckAPBeforeBattle checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
		// Player data is read again inside the callback; the hashtable passes the completion flag
		// and the stage to PrepareBattle.
		checkAP.CheckAP(needAP, delegate
		                {
			PlayerData current = MainGameController.RunningGame.playerInfo;
			if(current.APAmount >= needAP)
			{
				Hashtable ccb = new Hashtable();
				ccb.Add("complete", current.IsCompleteBattle(battleObject.BattleId));
				ccb.Add("stage", StageObj);
				
				ToolTip.hiddenToolTip();
				BattleManager.PrepareBattle(battleObject, RestorePageId.Story, ccb);
				FriendSelectionPage.PushPage(battleObject);
			}
		});

	}

	public void SwitchDisplayMode()
	{
		// The tutorial branch runs only while the current step equals the enum default: the first
		// press schedules the guide, and later presses point at the first cell's button.
		if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == default(TutorialStepID))
		{
			if(endSwitchButtonTutor == false)
			{
				MainGameController.RunningGame.pageManager.TutorialControl.Hide();
				// Delay 0.1 seconds to allow the tutorial hidden before the guide dialog open
				// Avoid the appearance of both:
				// 1. the highlight button for switch mode
				// 2. the guide dialog text speech bubble
				Invoke("showGuideTextAfterDelay", 0.1f);
				endSwitchButtonTutor = true;
			}
			else
			{
				PagesManager pagesManager = MainGameController.RunningGame.pageManager;
				pagesManager.TutorialControl.ShowFingerOnTarget(Cells[0].battleButton.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
			}
		}
					
		foreach(BattleSelectionCell cell in Cells)
			cell.SwitchDisplayMode();
	}

	public void UpdateKeyLabel()
	{
		// Only stage 998 shows keys; each count is 0 when the player lacks the item, and missing
		// labels are skipped.
		if(StageObj.StageId != "998")
			return;
		PlayerData me = MainGameController.RunningGame.playerInfo;
		int key1Amount = 0;
		int key2Amount = 0;
		if(me.itemDict.ContainsKey("9021004"))
			key1Amount = me.itemDict["9021004"].ItemQTY;
		if(me.itemDict.ContainsKey("9022004"))
			key2Amount = me.itemDict["9022004"].ItemQTY;
		if(key1Owned != null)
			key1Owned.text = key1Amount.ToString();
		if(key2Owned != null)
			key2Owned.text = key2Amount.ToString();
	}

	void loadSpriteTest()
	{
	}
}
