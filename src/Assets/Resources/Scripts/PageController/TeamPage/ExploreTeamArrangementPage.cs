/*
 * Drives the page where the player forms a team for an exploration quest, shows the team's stats
 * and an estimated success percentage, and starts, cancels, speeds up or collects the quest
 * through server requests. Visible is the hub: it builds the embedded quest cell once, rebuilds
 * exploreTeam from quest data, and sets the buttons from the cell's status, and most actions end
 * by calling it again. PushPage reuses the scene's page instance and pushes it. Update then waits
 * for the page transition to end before it calls didAppear on the team controller and animates the
 * stat labels. Team edits arrive through onChangeTeam into currentCombat, and caculateDisplayPower
 * eases displayCombat toward it. AutoSetTeam ranks free pets with SortPetList against the quest's
 * criterion and fills the team up to the quest's pet size.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExploreTeamArrangementPage : PageControllerBase
{
	/// <summary>
	/// PushPage sets this to the page component found on the scene's explore team editor.
	/// </summary>
	public static ExploreTeamArrangementPage instance;
	/// <summary>
	/// GoBattle checks this first; if it returns true for the current team id, the battle does not
	/// start. PushPage resets it to null on every push.
	/// </summary>
	public ShouldOverrideConfirmActionDelegate ShouldOverrideConfirmAction;
	
	[SerializeField] private TeamSelectionController teamController;
	
	/// <summary>
	/// updateCombatPower fills these from displayCombat, rounding each value up with CeilToInt.
	/// </summary>
	[SerializeField] private UILabel lb_property1, lb_property2, lb_property3, lb_property4, lb_property5;
	[SerializeField] private UILabel lb_hp, lb_rhp;
	
	/// <summary>
	/// Seconds taken by caculateDisplayPower to count the shown stats from their old values to the
	/// new ones.
	/// </summary>
	protected const float textAnimateDuration = 0.25f;

	/// <summary>
	/// displayCombat holds what the labels show and currentCombat holds the target from the last
	/// team change. The animation moves the first toward the second.
	/// </summary>
	protected TeamCombatPower displayCombat, currentCombat;
	/// <summary>
	/// Holds the running stat animation so onChangeTeam can stop it before starting another.
	/// caculateDisplayPower sets it back to null when it finishes.
	/// </summary>
	private Coroutine textAnimate;

	public delegate bool ShouldOverrideConfirmActionDelegate(int selectedTeamId);
	
	[SerializeField]
	protected UILabel lb_battle;
	public UILabel ConfirmBtnLabel { get { return lb_battle; } }
   
	/// <summary>
	/// Grows by one dot per update tick while exploring and goes back to empty after three dots, so
	/// it cycles through "", ".", "..", "...".
	/// </summary>
	private string dotStr = string.Empty;
	public UILabel exploringLabel;
	public GameObject teamBlocker;
	public UIPanel exploreContentPanel;
	public UILabel succesPercentLabel;
	public UIButton exploreBtn; //提交隊伍
    public UIButton giveUpBtn; //放棄探險
	public UIButton boostBtn; //快速完成
	public UIButton getResultBtn; //領取獎勵
	/// <summary>
	/// btnBattleClicked sets this and GoBattleAndRelease clears it, so repeated taps cannot run
	/// GoBattle twice at once.
	/// </summary>
	public bool isGoingBattle;
	public UIPanel bgPanel;
	public UIWidget Container;

	/// <summary>
	/// The quest shown now. Visible replaces it whenever it receives non-null data. SortPetList,
	/// SetSuccessPercentLabelText, Explore and GiveUp read its settings and id.
	/// </summary>
	private ExploreQuestData _questData;

    public override void pageSignature() {
        signature = PageSignature.ExploreTeamArrangementPage;
    }
	
	/**
	 * Setup page visibility, show = false to hide page (default setting is show page)
	 */
	public void Visible(ExploreQuestData questData, bool show = true, bool isGiveUp = false)
	{
		// A null questData keeps the current quest and team and only refreshes the buttons and
		// percentage. WillBeBack and AutoSetTeam rely on this.
		Container.gameObject.SetActive(show);

		// The quest cell is created on the first call and kept for all later calls.
		if(exploreQuestCell == null)
		{
			exploreQuestCell = (Instantiate(exploreQuestCellPrefab) as GameObject).GetComponent<ExploreQuestCell>();
			exploreQuestCell.transform.parent = exploreContentPanel.transform;
			exploreQuestCell.transform.localPosition = new Vector3(0, 315, 0);
			exploreQuestCell.transform.localScale = Vector3.one;

			// The cell's own boost button is removed because the page's boostBtn calls Boost
			// instead.
			Destroy(exploreQuestCell.boostBtn.gameObject);

			// When the cell's timer runs out it passes updated quest data back in here, which
			// moves the buttons to the end state.
			exploreQuestCell.exploreTimeUpCallBack = delegate(ExploreQuestData newQuestData){
				Visible(newQuestData, true);
			};
		}
		if(questData != null)
		{
			this._questData = questData;
			exploreQuestCell.Setup(this._questData, this.gameObject);
			
			PlayerData data = MainGameController.RunningGame.playerInfo;
			// When giving up, the old team's pets lose their team link before the team object is
			// replaced, so they stop pointing at a team that is being thrown away.
			if(isGiveUp && exploreTeam != null){
				foreach (GameEngine_Pet.PetSerializedData_v2 selected in exploreTeam.PetList)
				{
					selected.TeamData = null;
				}
			}
			// The team is rebuilt from the quest's pet and god nodes, resolved against the
			// player's own pet and god lists.
			exploreTeam = new PlayerBattleTeam(this._questData.petsNode, this._questData.godsNode, data.PetList, data.GodPetList);
		}
		
		// Explore can only be pressed when the team has at least one pet.
		if(exploreTeam != null && exploreTeam.PetList.Count > 0)
		{
			exploreBtn.isEnabled = true;
			exploreBtn.SetState(UIButtonColor.State.Normal, true);
		}
		else
		{
			exploreBtn.isEnabled = false;
			exploreBtn.SetState(UIButtonColor.State.Disabled, true);
		}
		// The cell's status picks the buttons. NoExplore shows Explore. Exploring shows give-up,
		// boost and the animated label. ExploreEnd or Finsih shows the reward button. Once a quest
		// has started, the blocker covers the team.
		teamController.CurrentTeamInfoContainer.isExploring = exploreQuestCell.status != ExploreQuestCell.Status.NoExplore;
		exploreBtn.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.NoExplore);
		giveUpBtn.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.Exploring);
		boostBtn.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.Exploring);
		getResultBtn.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.ExploreEnd || exploreQuestCell.status == ExploreQuestCell.Status.Finsih);
		exploringLabel.transform.parent.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.Exploring);
		teamBlocker.SetActive(exploreQuestCell.status != ExploreQuestCell.Status.NoExplore);
		
		// Dragging is turned off here. PushPage turns it back on through selector right after this
		// call returns.
		teamController.setCanDrap(false);

		// This reads _questData.questSetting, so a quest must have been set at least once before
		// Visible(null) is called.
		SetSuccessPercentLabelText();

		// A hidden page is moved under the scene's controller container.
		if(show)
			this.setupMode();
		else
			base.transform.parent = MainSceneController.Instance._controllerContainer.transform;
	}

	/// <summary>
	/// Reuses the page component on the editor object rather than creating a new one. It resets the
	/// override hook, shows the quest, then pushes the page onto the navigation stack.
	/// </summary>
	internal static ExploreTeamArrangementPage PushPage(ExploreQuestData questData)
	{
		MainSceneController mainSceneControllerOfScene = MainSceneController.Instance;
		ExploreTeamArrangementPage pageOfScene = mainSceneControllerOfScene.GetExploreTeamEditor().GetComponent<ExploreTeamArrangementPage>();
		
		instance = pageOfScene;
	
		pageOfScene.enabled = true;
		pageOfScene.ShouldOverrideConfirmAction = null;
		
		// While this flag is set, Update holds back didAppear and the stat animation until the
		// push transition's touch blocker is gone.
		pageOfScene.waitPageMoveIn = true;
		pageOfScene.Visible(questData);
		pageOfScene.selector.setCanDrap(true);
		pageOfScene.selector.onScreen = true;

        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pageOfScene, null);
		return pageOfScene;
	}

	private void Start()
	{
		base.Start();

		// The page is kept after it is popped so PushPage can reuse it.
		destroyWhenPop = false;

		title = Localization.Get("explore") + Localization.Get("selectTeam");
		resizeContentPanel(new RectOffset(), contentFitType.full);
	
		// Team edits in the selection controller report their new combat power through
		// onChangeTeam.
		teamController.onTeamChanged = onChangeTeam;
	
		startupTitleUIMode = NavBar.TtileBarUIMode.RightBtn;
		
		NavTitleBar nav = NavBar.shardedNavBar.navTitleBar;
	}

	public bool waitPageMoveIn = true;
	private float labelUpdateTime;
	/// <summary>
	/// Runs two jobs each frame: it animates the exploring label about once a second, and after
	/// each push or return it waits for the transition to end before running the appear logic.
	/// </summary>
	private void Update()
	{
		if(exploreQuestCell != null && exploreQuestCell.status == ExploreQuestCell.Status.Exploring)
		{
			// Elapsed time is summed, so the label changes about once per second at any frame
			// rate. The text is set before the dot is added, so the label shows the previous dot
			// count.
			labelUpdateTime += Time.deltaTime;
			if(labelUpdateTime > 1.0f)
			{
				exploringLabel.text = Localization.Get("exploring") + dotStr;
				dotStr = dotStr + ".";
				if(dotStr.Length > 3)
					dotStr = string.Empty;
				labelUpdateTime = 0;
			}
		}

		// Runs only once per appearance. The flag is cleared here, and PushPage and WillBeBack set
		// it again.
		if(waitPageMoveIn && this.Container.gameObject.activeInHierarchy)
		{
			PagesManager _pm = MainGameController.RunningGame.pageManager;
			if(_pm != null && !_pm._touchBlocker.activeInHierarchy)
			{
				teamController.didAppear();
				StartCoroutine(caculateDisplayPower());
				waitPageMoveIn = false;
			}
		}
	}
	
	public override void TitleBarBeforeIn()
	{
		base.TitleBarBeforeIn();
		
		NavTitleBar nav = NavBar.shardedNavBar.navTitleBar;
		
		NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode.RightBtn, null, Localization.Get("autoSetTeam"));

		// Old listeners are removed first so repeated title bar entries do not stack several
		// AutoSetTeam calls.
		nav.rightBtn.onClick.RemoveAllListeners();
		nav.rightBtn.onClick.AddListener(AutoSetTeam);
	
		// Auto-set is offered only before the quest has started.
		nav.rightBtn.shouldShow = exploreQuestCell.status == ExploreQuestCell.Status.NoExplore;
	}
	
	public override void TitleBarAfterOut()
	{
		base.TitleBarAfterOut();
		
		NavTitleBar nav = NavBar.shardedNavBar.navTitleBar;
	}
	
	public override void WillBeBack()
	{
		base.WillBeBack();
		
		// When the page is returned to, this refreshes the buttons from the stored quest and
		// re-arms the delayed appear logic in Update.
		Visible(null);
		waitPageMoveIn = true;

		foreach(GodBannerController banner in teamController.CurrentTeamInfoContainer.GodBannerList)
		{
			banner.Reimport();
		}
		// waitPageMoveIn was just set to true, so Reimport always receives false here.
		foreach(TeamPetIconController teamIcon in teamController.CurrentTeamInfoContainer.PetIconList)
		{
			teamIcon.Reimport(!waitPageMoveIn);
		}
		
		NavBar.shardedNavBar.navTitleBar.sortBtn.button.gameObject.SetActive(false);
	
		SetSuccessPercentLabelText();
	}
	
	public override void didDisappear()
	{
		base.didDisappear();
		
		// Lowers the page's sorting order by 10 and the content panel's by 2 when the page leaves.
		// didAppear raises them again.
		Utility.AddRenderOrder(gameObject, -10,true);
		Utility.AddRenderOrder(exploreContentPanel.gameObject, -2,true);
	}
	
	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
		teamController.willDisappear();
		teamController.tempDisableSwap = true;
		
		// The base class is told a page is coming in only when nextPage is given; the caller's
		// isPageIn is not passed on.
		base.willDisappear(nextPage != null);
		
		// Swaps made on this page go to the server as one UpdateTeam request per changed team. The
		// page does not wait for the replies, and each reply hides the loading indicator.
		if(teamController.IsSwaped)
		{
			Utility.showLoadingIndicator(false, 0.5f);
			PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
			
			int count = 0;
			foreach(int changedTeamID in teamController.swapedTeamList)
			{
				Hashtable param = new Hashtable();
				// Team ids are zero-based here but sent one-based, so local team 0 is sent as
				// team_id 1.
				param.Add("team_id", changedTeamID + 1);
				
				// Only non-null pets are sent, each by its serial id.
				List<string> jsonArray = new List<string>();
				foreach(GameEngine_Pet.PetSerializedData_v2 petData in playerInfo.battleTeams[changedTeamID].PetList)
				{
					if (petData != null )
						jsonArray.Add( petData.SerialId );	
				}
				param.Add("pet_team", jsonArray );
				
				APIRequest apiRequest = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, param);
				APIRequester.Instance.SendAPIRequestWithResponse(
					apiRequest,
					delegate(SimpleJSON.JSONNode responseJSONNode)
					{
						Utility.hideHalfLoadingIndicator();
					},
					delegate(WWW www, APIError apiError)
					{
						Utility.Trace("Update team fail!!!!!");
						Utility.hideHalfLoadingIndicator();
					}, 15F, 30);
				
				count++;
			}
		}
	}
	
	public override void didAppear()
	{
		base.didAppear();
		
		// Raises the page so its panel depth ends at 10; for example, a depth of 3 gets +7. The
		// background is reset to 9 below it, and the exploring label's panel is fixed at 15 above
		// the content.
		Utility.AddRenderOrder(gameObject, 10 - GetComponent<UIPanel>().depth,true);
		Utility.ResetRenderOrder(bgPanel.gameObject, 9,true);
		
		Utility.AddRenderOrder(exploreContentPanel.gameObject, 2, true);
		exploringLabel.transform.parent.GetComponent<UIPanel>().sortingOrder = 15;

		TurorialCheck();
	}

	/// <summary>
	/// Eases each shown stat linearly from its starting value to currentCombat over
	/// textAnimateDuration, refreshing the labels at the end of each frame. For example, HP going
	/// from 100 to 200 shows 150 after 0.125 seconds.
	/// </summary>
	IEnumerator caculateDisplayPower()
	{
		var eof = new WaitForEndOfFrame();
		float start = Time.time;
		float pass = 0;
		float percent = 0;
		// The starting values are captured once, so every frame interpolates from the same origin
		// instead of from the previous frame's value.
		float[] initial = new float[]{displayCombat.Property1,
									  displayCombat.Property2,
									  displayCombat.Property3,
									  displayCombat.Property4,
									  displayCombat.Property5,
									  displayCombat.HP,
									  displayCombat.RHP};
		while(pass.CompareTo(textAnimateDuration) < 0)
		{
			pass = Time.time - start;
			percent = Mathf.Clamp01(Mathf.InverseLerp(0f, textAnimateDuration, pass));
			
			displayCombat.Property1 = Mathf.Lerp(initial[0], currentCombat.Property1, percent);
			displayCombat.Property2 = Mathf.Lerp(initial[1], currentCombat.Property2, percent);
			displayCombat.Property3 = Mathf.Lerp(initial[2], currentCombat.Property3, percent);
			displayCombat.Property4 = Mathf.Lerp(initial[3], currentCombat.Property4, percent);
			displayCombat.Property5 = Mathf.Lerp(initial[4], currentCombat.Property5, percent);
			displayCombat.HP = Mathf.Lerp(initial[5], currentCombat.HP, percent);
			displayCombat.RHP = Mathf.Lerp(initial[6], currentCombat.RHP, percent);
		
			updateCombatPower();
			yield return eof;
		}
	
		// After the loop the target values are copied exactly, so a short final frame cannot leave
		// the labels slightly off.
		displayCombat.Property1 = currentCombat.Property1;
		displayCombat.Property2 = currentCombat.Property2;
		displayCombat.Property3 = currentCombat.Property3;
		displayCombat.Property4 = currentCombat.Property4;
		displayCombat.Property5 = currentCombat.Property5;
		displayCombat.HP = currentCombat.HP;
		displayCombat.RHP = currentCombat.RHP;
		updateCombatPower();
	
		textAnimate = null;
	}

	protected override IEnumerator loading()
	{
		NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode.RightBtn, null, string.Empty);
		// The labels start from zero on each load, so the first animation counts up from 0.
		displayCombat = TeamCombatPower.Zero;
		updateCombatPower();
		
		// Imports the single explore team into the controller as slot 0 in Explore mode. Loading
		// ends when that import ends.
		yield return StartCoroutine(
			teamController.importTeamData(
				new List<PlayerBattleTeam>{exploreTeam}, 0, TeamArrangementPage.TeamPageMode.Explore, null));
	}
    
	public void setupMode()
	{
		// Explore teams cannot be swapped with other teams.
		selector.couldSwap = false;
	}

	public void updateCombatPower()
	{
		// Missing stats fall back to zero, so the labels show 0.
		if( displayCombat == null )
			displayCombat = TeamCombatPower.Zero;
		if( currentCombat == null )
			currentCombat = TeamCombatPower.Zero;
		
		lb_property1.text = Mathf.CeilToInt( displayCombat.Property1 ).ToString();
		lb_property2.text = Mathf.CeilToInt( displayCombat.Property2 ).ToString();
		lb_property3.text = Mathf.CeilToInt( displayCombat.Property3 ).ToString();
		lb_property4.text = Mathf.CeilToInt( displayCombat.Property4 ).ToString();
		lb_property5.text = Mathf.CeilToInt( displayCombat.Property5 ).ToString();
		
		lb_hp.text = Mathf.CeilToInt( displayCombat.HP ).ToString();
		lb_rhp.text = Mathf.CeilToInt( displayCombat.RHP ).ToString();
	}
   
	protected void onChangeTeam(TeamCombatPower combat)
	{
		// This compares references: the same object reported twice does nothing.
		if(combat == currentCombat)
			return;
		currentCombat = combat;
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		

		// While the page is still moving in, only the target is stored, and Update starts the
		// animation later. Otherwise any running animation is stopped and restarted from the
		// values shown now.
		if(!waitPageMoveIn)
		{
			if(textAnimate != null)
				StopCoroutine(textAnimate);
		
			// StartCoroutine needs an active object, so an inactive page only keeps the new
			// target.
			if(gameObject.activeSelf)
				textAnimate = StartCoroutine(caculateDisplayPower());
		}
	}
	
	public void btnBattleClicked()
	{
		if(!isGoingBattle)
		{
			isGoingBattle = true;
			StartCoroutine(GoBattleAndRelease());
		}
	}

	private IEnumerator GoBattleAndRelease()
	{
		// The guard is cleared only after GoBattle has finished, including its early exits.
		yield return StartCoroutine(GoBattle());
		isGoingBattle = false;
	}

	public IEnumerator GoBattle()
	{
		// Checks run in order: the override hook, then a non-empty team, then the player's AP
		// against the current battle's cost. After that it saves the selection, syncs swaps, logs
		// analytics for guild boss or event stages, and loads the battle scene.
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);
		if (ShouldOverrideConfirmAction != null) 
	    {
	        if (ShouldOverrideConfirmAction(teamController.CurrentTeamID) == true)
	        {
	            yield break;
	        }
	    }

		if(teamController.currentTeamData.PetList.Count > 0)
		{
			GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
			if( playerInfo.APAmount >= battle.Meta.ApCost )
			{
				bool pass = true;
				
				// The chosen team is stored on the player and in the local settings before the
				// scene changes.
				playerInfo.SelectedTeamIndex = teamController.CurrentTeamID;
				// save local team setting
				playerInfo.localSetting.NormalTeamID = teamController.CurrentTeamID;
				yield return StartCoroutine( UpdateTeam() );
				
					if( battle.IsGuildBoss )
					{
						GA.GuildBossBattle(battle);
					}
					else if(battle.SType == GameEngine_Battle.StageType.Event)
					{
						GA.ClockBattle(battle);
					}
					MainGameController.initBattleScene();
			}
			else
			{
				PopupAlert.ShowAlertMessage("AP 不足", 2.0f, "ff0000", 10002);
			}
		}
		else
		{
			// An empty team clears the selection to -1 and no battle starts.
			MainGameController.RunningGame.playerInfo.SelectedTeamIndex = -1;
			Utility.Trace("Empty team, please form up the team");
		}
	}
	
	IEnumerator UpdateTeam()
	{
		// Sends the same per-team request as willDisappear, but yields every frame until a reply
		// clears wait, then hides the indicator. Any reply clears the one shared flag, whether it
		// succeeded or failed.
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		
		if( teamController.IsSwaped )
		{
			Utility.showLoadingIndicator(false, 0.5f);
			bool wait = true;
			
			foreach(int changedTeamID in teamController.swapedTeamList)
			{
				Hashtable param = new Hashtable();
				param.Add("team_id", changedTeamID + 1);
				
				List<string> jsonArray = new List<string>();
				foreach(GameEngine_Pet.PetSerializedData_v2 petData in playerInfo.battleTeams[changedTeamID].PetList)
				{
					if (petData != null )
						jsonArray.Add( petData.SerialId );	
				}
				param.Add("pet_team", jsonArray );
				
				APIRequest apiRequest = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, param);
				APIRequester.Instance.SendAPIRequestWithResponse(
					apiRequest,
					delegate(SimpleJSON.JSONNode responseJSONNode)
					{
						wait = false;
					},
					delegate(WWW www, APIError apiError)
					{
						Utility.Trace("Update team fail!!!!!");
						wait = false;
					}, 15F, 30);
			}
			while (wait)
			{
				yield return null;
			}
			Utility.hideHalfLoadingIndicator();
		}
	}
	
	public TeamSelectionController selector;

	private int defaultTeamID = 0;
	/// <summary>
	/// TurorialCheck sets this when the page appears, and AutoSetTeam reads it to continue the
	/// explore tutorial.
	/// </summary>
	private TutorialStepID _currentTutorialStep;
	
	/// <summary>
	/// 自動配置最強的Pet
	/// </summary>
	public void AutoSetTeam()
	{
		// Candidates are the pets whose starData.ID is not -1 and that are not marked as team
		// pets. SortPetList orders them so the best fit for the quest comes first.
		List<GameEngine_Pet.PetSerializedData_v2> bestPetList = new List<GameEngine_Pet.PetSerializedData_v2>();
		foreach(GameEngine_Pet.PetSerializedData_v2 petData in MainGameController.RunningGame.playerInfo.PetList.Values.ToList())
		{
			//不能是掛,也不能是在隊伍中
			if(petData.starData.ID != -1 && petData.IsTeamPet == false)
				bestPetList.Add(petData); 
		}
		bestPetList.Sort(SortPetList);
		
		// Pets in the current explore team lose their team link before the list is replaced.
		if(exploreTeam != null)
		{
			foreach(GameEngine_Pet.PetSerializedData_v2 selected in exploreTeam.PetList)
			{
				selected.TeamData = null;
			}
		}
		
		// exploreTeam must already exist here, because its list is replaced without a null check.
		exploreTeam.PetList = new List<GameEngine_Pet.PetSerializedData_v2>();
		foreach(GameEngine_Pet.PetSerializedData_v2 petData in bestPetList)
		{
			exploreTeam.PetList.Add(petData);
			// Filling stops once petSize pets are in. With fewer candidates the team stays
			// smaller.
			if(exploreTeam.PetList.Count == _questData.questSetting.petSize)
				break;
		}
		
		// The team view is refreshed in the background. Visible(null) then re-enables Explore and
		// recomputes the percentage for the new list.
		StartCoroutine(teamController.CurrentTeamInfoContainer.importTeamInfo(0, exploreTeam, TeamArrangementPage.TeamPageMode.Explore,null,false,false));

        Visible(null);
        PagesManager pageMgr = MainGameController.RunningGame.pageManager;
        
        //教學
        if (_currentTutorialStep == TutorialStepID.ExploreIntro)
        {
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["907.6"], GuideDialogPosition.Bottom, delegate()
            {
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["907.7"], GuideDialogPosition.Bottom, delegate()
                {
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["907.8"], GuideDialogPosition.Bottom, delegate()
                    {
                        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.ExploreIntro);
                        GuideDialog.DismissGuideText();
                    });
                });
            });
        }
	}
	
	int SortPetList(object first, object second)
	{
		// Comparison for List.Sort. It compares first by the quest criterion score, then by higher
		// starData.ID, higher level, then higher quality id. For example, with a Clan requirement,
		// a pet with two matching clans scores 2 and is placed before a pet scoring 1.
		ExploreQuestSetting setting = _questData.questSetting;
		var clam1 = (GameEngine_Pet.PetSerializedData_v2)first;
		var clam2 = (GameEngine_Pet.PetSerializedData_v2)second;
		
		var value1 = 0;
		var value2 = 0;

		switch(setting.criteriaType)
		{
		case ExploreQuestSetting.CriteriaType.Clan:
			value1 = ValueByClam(clam1);
			value2 = ValueByClam(clam2);
			break;
		case ExploreQuestSetting.CriteriaType.Property:
			value1 = ValueByProperty(clam1);
			value2 = ValueByProperty(clam2);
			break;
		case ExploreQuestSetting.CriteriaType.Quality:
			value1 = clam1.QualityData.Id;
			value2 = clam2.QualityData.Id;
			break;
		case ExploreQuestSetting.CriteriaType.MatchRarity:
			value1 = ValueByMatchRarity(clam1);
			value2 = ValueByMatchRarity(clam2);
			break;
		case ExploreQuestSetting.CriteriaType.TotalRarity:
			value1 = (int)clam1.rarity;
			value2 = (int)clam2.rarity;
			break;
		}

		// For MatchRarity the score is a distance, so the smaller one sorts first. For every other
		// criterion the larger one does. A negative return puts the first pet ahead.
		if(setting.criteriaType == ExploreQuestSetting.CriteriaType.MatchRarity)
		{
			if( value1 > value2 ) return 1;
			else if( value1 < value2 ) return -1;
		}
		else
		{
			if( value1 > value2 ) return -1;
			else if( value1 < value2 ) return 1;
		}

		if( clam1.starData.ID != clam2.starData.ID ) return clam1.starData.ID > clam2.starData.ID ? -1 : 1;
		else if( clam1.currentLv != clam2.currentLv ) return clam1.currentLv > clam2.currentLv ? -1 : 1;
		else if( clam1.QualityData.Id != clam2.QualityData.Id ) return clam1.QualityData.Id > clam2.QualityData.Id ? -1 : 1;
		else return 0;
	}

	int ValueByClam(GameEngine_Pet.PetSerializedData_v2 petData)
	{
		// Counts the pet's clans whose ID equals the requirement. Repeated matching entries each
		// add one.
		ExploreQuestSetting setting = _questData.questSetting;
		var value = 0;

		foreach(GameEngine_Pet.PetClan clan in petData.ClanList)
		{
			if (clan.ID == setting.requirement)
			{
				value++;
			}
		}

		return value;
	}

	int ValueByProperty(GameEngine_Pet.PetSerializedData_v2 petData)
	{
		// Counts the pet's properties whose ID equals the requirement.
		ExploreQuestSetting setting = _questData.questSetting;
		var value = 0;
		foreach (GameEngine_Pet.CharacterProperty property in petData.PropertyList)
		{
			if (property.ID == setting.requirement)
			{
				value++;
			}
		}
		return value;
	}

	int ValueByMatchRarity(GameEngine_Pet.PetSerializedData_v2 petData)
	{
		// Distance between the pet's rarity as an int and the requirement. For example, rarity 2
		// against requirement 4 gives 2, and so does rarity 6.
		ExploreQuestSetting setting = _questData.questSetting;
		int rarity = Mathf.Abs((int)petData.rarity - setting.requirement);
		return rarity;
	}

	public void SetSuccessPercentLabelText()
	{
		// Adds up rates for the team according to the criterion, caps the sum at 80, and puts it
		// in place of @percent in the localized text. It reads _questData before the null check on
		// the team, so a quest is required.
		ExploreQuestSetting setting = _questData.questSetting;
		
		var successPercent = 0;
		
		if(exploreTeam == null)
		{
			succesPercentLabel.text = Localization.Get("successPercent").Replace("@percent", "[FACC2E]0%[-]");
			return;
		}
		
		switch(setting.criteriaType)
		{
		// Each clan of each pet adds ratePerCorrect if it matches and ratePerMiss if not. For
		// example, a pet with two clans, one matching, with rates 20 and 5, adds 25.
		case ExploreQuestSetting.CriteriaType.Clan:
	
			foreach(GameEngine_Pet.PetSerializedData_v2 petData in exploreTeam.PetList)
			{
				foreach(GameEngine_Pet.PetClan clan in petData.ClanList)
				{
					if (clan.ID == setting.requirement)
					{
						successPercent += setting.ratePerCorrect;
					}
					else
					{
						successPercent += setting.ratePerMiss;
					}
				}
			}
			break;
		// Same rule as Clan, applied to each property of each pet.
		case ExploreQuestSetting.CriteriaType.Property:

			foreach(GameEngine_Pet.PetSerializedData_v2 petData in exploreTeam.PetList)
			{
				foreach (GameEngine_Pet.CharacterProperty property in petData.PropertyList)
				{
					if (property.ID == setting.requirement)
					{
						successPercent += setting.ratePerCorrect;
					}
					else
					{
						successPercent += setting.ratePerMiss;
					}
				}
			}
			break;
		// ratePerCorrect is multiplied by the quality id. For example, a rate of 5 and an id of 3
		// add 15.
		case ExploreQuestSetting.CriteriaType.Quality:

			foreach(GameEngine_Pet.PetSerializedData_v2 petData in exploreTeam.PetList)
			{
				successPercent += setting.ratePerCorrect * petData.QualityData.Id;
			}
			break;
		// An exact rarity match adds ratePerCorrect. For requirement 4 or 1, a distance of 1 adds
		// 15 and a distance of 2 adds 10. For any other requirement, a distance of 1 adds 10.
		// Every other distance adds ratePerMiss.
		case ExploreQuestSetting.CriteriaType.MatchRarity:

			foreach(GameEngine_Pet.PetSerializedData_v2 petData in exploreTeam.PetList)
			{
				var diff = Math.Abs((int)(petData.rarity) - setting.requirement);
				
				if(setting.requirement == 4 || setting.requirement == 1)
				{
					if(diff == 0)
						successPercent += setting.ratePerCorrect;
					else if(diff == 1)
						successPercent += 15;
					else if(diff == 2)
						successPercent += 10;
					else
						successPercent += setting.ratePerMiss;
				}
				else
				{
					if(diff == 0)
						successPercent += setting.ratePerCorrect;
					else if(diff == 1)
						successPercent += 10;
					else
						successPercent += setting.ratePerMiss;
				}
				
			}
			break;
		// SSR adds ratePerCorrect, SR adds 15, R adds 10 and N adds ratePerMiss. Any other rarity
		// adds nothing.
		case ExploreQuestSetting.CriteriaType.TotalRarity:

			foreach(GameEngine_Pet.PetSerializedData_v2 petData in exploreTeam.PetList)
			{
				if(petData.rarity == GameEngine_Pet.Rarity.SSR)
					successPercent += setting.ratePerCorrect;
				else if(petData.rarity == GameEngine_Pet.Rarity.SR)
					successPercent += 15;
				else if(petData.rarity == GameEngine_Pet.Rarity.R)
					successPercent += 10;
				else if(petData.rarity == GameEngine_Pet.Rarity.N)
					successPercent += setting.ratePerMiss;
			}
			break;
		}

		// Only an upper cap is applied; the sum is not clamped from below.
		if (successPercent > 80)
			successPercent = 80;
		
		succesPercentLabel.text = Localization.Get("successPercent").Replace("@percent", "[FACC2E]" +  successPercent + "%[-]");
	}

	public void ShowExploreBattlePopup()
	{
		// The popup goes under the controller container at z -100 and receives the quest and this
		// page's object.
		GameObject popup = Instantiate(exploreBattlePopupPrefab) as GameObject;
		popup.transform.parent = MainSceneController.Instance._controllerContainer.transform;
		popup.transform.localPosition = new Vector3(0, 0, -100);
		popup.transform.localScale = Vector3.one;
		
		popup.GetComponent<ExploreBattlePopup>().SetData(_questData, this.gameObject);
	}

	/// <summary>
	/// Visible creates this lazily from exploreQuestCellPrefab, and its status decides which
	/// buttons are shown.
	/// </summary>
	public ExploreQuestCell exploreQuestCell;

	public GameObject exploreQuestCellPrefab;
	public GameObject exploreBattlePopupPrefab;
	
	/// <summary>
	/// Visible builds this from quest data and AutoSetTeam refills it. Explore and the success
	/// percentage read it.
	/// </summary>
	public PlayerBattleTeam exploreTeam; //探險隊伍

	bool _petGodTutorialChecked;
	
	public void Explore()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		
		// Sends the quest id with the pets' serial ids and the gods' ids. A reply without
		// quest_data only hides the indicator.
		Hashtable param = new Hashtable();
		param.Add("quest_id", _questData.quest_id);
		
		List<string> petList = new List<string>();
		foreach(GameEngine_Pet.PetSerializedData_v2 petData in exploreTeam.PetList)
		{
			if (petData != null )
				petList.Add(petData.SerialId);	
		}
		param.Add("pet_serial_ids", petList);
	
		List<string> godPetList = new List<string>();
		foreach(GameEngine_Pet.GodSerializedData godData in exploreTeam.GodList)
		{
			if (godData != null )
				godPetList.Add(godData.pet_id);	
		}
		param.Add("pet_god_serial_ids", godPetList);
	
		APIRequest apiRequest = new APIRequest(APIPath.StartExploreQuest, NetworkHandler.HTTP_METHOD_POST, param);
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(
			apiRequest,
			delegate(SimpleJSON.JSONNode responseJSONNode)
			{
				if(responseJSONNode["quest_data"] != null)
				{
					ExploreQuestData questData = new ExploreQuestData(responseJSONNode["quest_data"]);
					
					// Adds empty teams until index 7 exists, because the started quest's pets are
					// kept in that eighth team slot.
					while(MainGameController.RunningGame.playerInfo.battleTeams.Count < 8)
					{
						MainGameController.RunningGame.playerInfo.battleTeams.Add(new PlayerBattleTeam());
					}
					// This local hides the field. this.exploreTeam below is the page's team,
					// merged into slot 7 without duplicates, with each newly added pet linked to
					// slot 7.
					var exploreTeam = MainGameController.RunningGame.playerInfo.battleTeams[7];
					
					foreach(GameEngine_Pet.PetSerializedData_v2 petData in this.exploreTeam.PetList)
					{
						if(!(exploreTeam.PetList.Contains(petData)))
						{
							exploreTeam.PetList.Add(petData);
							petData.TeamData = exploreTeam;
						}
					}
					foreach(GameEngine_Pet.GodSerializedData godData in this.exploreTeam.GodList)
					{
						if(!(exploreTeam.GodList.Contains(godData)))
							exploreTeam.GodList.Add(godData);	
					}
		
					// The cached quest is replaced only if it is already present; a new entry is
					// never added.
					if(MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(questData.quest_id))
						MainGameController.RunningGame.dict_PlayerExploreQuest[questData.quest_id] = questData;
					
					NavTitleBar nav = NavBar.shardedNavBar.navTitleBar;
					// The auto-set button is hidden once the quest has started.
					nav.rightBtn.button.gameObject.SetActive(false);
	
					Visible(questData);
				}
				
				Utility.hideHalfLoadingIndicator();
			},
			delegate(WWW www, APIError apiError)
			{
				Utility.hideHalfLoadingIndicator();
			}, 15F, 30);
	}

	public void GiveUp()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		
		// Cancels the quest on the server. The pet ids stored in the cached quest are read before
		// that entry is replaced. Those pets are removed from slot 7 and unlinked, and matching
		// gods are removed. The page then refreshes with isGiveUp so the page's team unlinks its
		// pets too.
		Hashtable param = new Hashtable();
		param.Add("quest_id", _questData.quest_id);
		
		APIRequest apiRequest = new APIRequest(APIPath.CancelExploreQuest, NetworkHandler.HTTP_METHOD_POST, param);
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(
			apiRequest,
			delegate(SimpleJSON.JSONNode responseJSONNode)
			{
				if(responseJSONNode["quest_data"] != null)
				{
					ExploreQuestData questData = new ExploreQuestData(responseJSONNode["quest_data"]);
					
					PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
					var exploreTeam = MainGameController.RunningGame.playerInfo.battleTeams[7];
					
					foreach(string petData_id in MainGameController.RunningGame.dict_PlayerExploreQuest[questData.quest_id].pet_id_list)
					{
						if(playerInfo.PetList.ContainsKey(petData_id))
						{
							if(exploreTeam.PetList.Contains(playerInfo.PetList[petData_id]))
								exploreTeam.PetList.Remove(playerInfo.PetList[petData_id]);
							playerInfo.PetList[petData_id].TeamData = null;
						}	
					}
					
					foreach(string godData_id in MainGameController.RunningGame.dict_PlayerExploreQuest[questData.quest_id].pet_id_list)
					{
						
						if(playerInfo.GodPetList.ContainsKey(godData_id) && exploreTeam.GodList.Contains(playerInfo.GodPetList[godData_id]))
							exploreTeam.GodList.Remove(playerInfo.GodPetList[godData_id]);	
					}
		
					
					if(MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(questData.quest_id))
						MainGameController.RunningGame.dict_PlayerExploreQuest[questData.quest_id] = questData;
						
					NavTitleBar nav = NavBar.shardedNavBar.navTitleBar;
					// Shows the right title bar button again, which Explore hid.
					nav.rightBtn.button.gameObject.SetActive(true);
	
					Visible(questData, true, true);
				}

				Utility.hideHalfLoadingIndicator();
			},
			delegate(WWW www, APIError apiError)
			{
				Utility.hideHalfLoadingIndicator();
			}, 15F, 30);
	}

	public void Boost()
	{
		// The callback is set on every call, so a finished boost refreshes the page with the quest
		// data it returns. A boost only runs while the quest is exploring.
		exploreQuestCell.boostCallBack = delegate(ExploreQuestData QuestData){
           	Visible(QuestData, true);
        };
		
		if(exploreQuestCell.status == ExploreQuestCell.Status.Exploring)
			exploreQuestCell.Boost();
	}
    
	public void GetResult()
	{
		// The reward is claimed through the cell, and only in the ExploreEnd or Finsih state.
		if(exploreQuestCell.status == ExploreQuestCell.Status.ExploreEnd || exploreQuestCell.status == ExploreQuestCell.Status.Finsih)
			exploreQuestCell.OnClick2();
	}
	
	
	public override bool canCloseThisPage()
	{
		// The page can always be closed.
		return true;
	}
	
	/// <summary>
	/// 教學
	/// </summary>
    protected void TurorialCheck()
    {
    	// Called from didAppear. In the ExploreIntro step it shows two guide texts, then forces a
    	// finger onto the auto-set button. That button runs AutoSetTeam, which continues the
    	// tutorial.
    	PagesManager pagesManager = MainGameController.RunningGame.pageManager;
    	
    	_currentTutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
    	
		//教學
        if(_currentTutorialStep == TutorialStepID.ExploreIntro)
        {
        	GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["907.4"], GuideDialogPosition.Bottom, delegate(){
        		//教學
        		GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["907.5"], GuideDialogPosition.Bottom, delegate(){
        			GuideDialog.DismissGuideText();
        			pagesManager.TutorialControl.ShowFingerOnTarget(NavBar.shardedNavBar.navTitleBar.rightBtn.button.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null);
        		});
        	});
        }
    }

}
