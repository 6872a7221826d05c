/*
 * Lets the player pick and arrange a battle team, shows that team's seven combat stats as numbers
 * that count toward new values, and can start a battle from the page. PushPage reuses one page
 * instance, sets its mode and pushes it onto the navigation stack. Visible then runs setupMode and
 * the tutorial checks. Once the page transition ends, Update starts the stat animation. The team
 * controller reports each team change through onChangeTeam, which moves currentCombat and animates
 * displayCombat toward it. Team reorders are posted to the server when the page leaves, and before
 * a battle starts. TeamCombatPower holds the seven stat values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Pet;
using LitJson;
using SimpleJSON;
using GameEngine_Battle;

public class TeamArrangementPage : PageControllerBase
{
    /// <summary>
    /// Only UnSet is numbered; the others take 1 to 6 in order. setupMode sets no title for UnSet
    /// or Explore, and GoBattle does nothing in those modes.
    /// </summary>
    public enum TeamPageMode : int
    {
        UnSet = 0,
        TeamEditor,
        BattleWithTeamate,
        PVP_attack,
        PVP_deff,
        BattleWithoutTeamate,
        Explore
    }

    /// <summary>
    /// Receives the selected team index. When it returns true, GoBattle stops before its own checks
    /// and starts no battle. willDisappear also calls it but ignores the result.
    /// </summary>
    public delegate bool ShouldOverrideConfirmActionDelegate(int selectedTeamId);

    /// <summary>
    /// Matches the 0.25-second span that caculateDisplayPower uses for the stat count animation.
    /// </summary>
    protected const float textAnimateDuration = 0.25f;

    public TeamArrangementPage.ShouldOverrideConfirmActionDelegate ShouldOverrideConfirmAction;

    public TeamSelectionController teamController;

    [SerializeField]
    private UILabel lb_property1;

    [SerializeField]
    private UILabel lb_property2;

    [SerializeField]
    private UILabel lb_property3;

    [SerializeField]
    private UILabel lb_property4;

    [SerializeField]
    private UILabel lb_property5;

    [SerializeField]
    private UILabel lb_hp;

    [SerializeField]
    private UILabel lb_rhp;

    /// <summary>
    /// The values the labels show right now. During an animation this is stepped toward
    /// currentCombat, so it lags the real team stats.
    /// </summary>
    protected TeamCombatPower displayCombat;

    /// <summary>
    /// The stats of the team the controller last reported through onChangeTeam. This is the target
    /// of each count animation.
    /// </summary>
    protected TeamCombatPower currentCombat;

    /// <summary>
    /// Handle to the running count animation, kept so onChangeTeam can stop it before starting
    /// another. caculateDisplayPower clears it when it finishes.
    /// </summary>
    private Coroutine textAnimate;

    [SerializeField]
    protected UISprite btn_battle;

    [SerializeField]
    protected UILabel lb_battle;

    /// <summary>
    /// Set while GoBattle runs, so repeated taps on the battle button start only one battle flow.
    /// </summary>
    public bool isGoingBattle;

    public UIPanel bgPanel;

    public UIWidget Container;

    /// <summary>
    /// The mode the page acts in now. PushPage and WillBeBack overwrite it, from their argument and
    /// from modeOrigin.
    /// </summary>
    public TeamArrangementPage.TeamPageMode mode = TeamArrangementPage.TeamPageMode.BattleWithTeamate;

    /// <summary>
    /// True from a push or return until Update sees the page transition finish. While true,
    /// onChangeTeam changes no labels through animation.
    /// </summary>
    public bool waitPageMoveIn = true;

    public string loadedLeader = string.Empty;

    /// <summary>
    /// The mode given to PushPage. WillBeBack restores mode from it when the page becomes visible
    /// again.
    /// </summary>
    public TeamArrangementPage.TeamPageMode modeOrigin = TeamArrangementPage.TeamPageMode.BattleWithoutTeamate;

    /// <summary>
    /// Makes the god-pet tutorial popup show at most once per page instance; it is set only when
    /// that popup closes.
    /// </summary>
    private bool _petGodTutorialChecked;

    /// <summary>
    /// Record of the mode and teammate leader that loading used when it imported team data.
    /// </summary>
    public TeamArrangementPage.TeamPageMode loadedMode;

    /// <summary>
    /// Index into playerInfo.battleTeams of the team shown first. setupMode sets it from the mode
    /// and the battle mode; loading may force it to 0.
    /// </summary>
    private int defaultTeamID;

    /// <summary>
    /// The battle flag last given to setupMode. Visible reuses it when the page returns or hides.
    /// </summary>
    public bool isToBattle;

    public override void pageSignature()
    {
        signature = PageSignature.TeamArrangementPage;
    }

    public UILabel ConfirmBtnLabel
    {
        get
        {
            return lb_battle;
        }
    }

    /// <summary>
    /// Shows or hides the container. Showing reconfigures the page for the current mode and reruns
    /// the tutorial checks. Hiding reparents the page under the main scene's controller container,
    /// where it waits to be reused.
    /// </summary>
    public void Visible(bool show = true, bool battle = false)
    {
        Container.gameObject.SetActive(show);
        if (show)
        {
            setupMode(mode, battle);
            turorialCheck();
        }
        else
        {
            transform.parent = MainSceneController.Instance._controllerContainer.transform;
        }
    }

    /// <summary>
    /// Reuses the team editor component held by MainSceneController rather than creating a page.
    /// The override delegate is reset to null, so a caller that wants one must set it on the
    /// returned page after this call. mode and modeOrigin are set before Visible, because setupMode
    /// reads mode.
    /// </summary>
    internal static TeamArrangementPage PushPage(TeamPageMode mode, bool battle = false)
    {
        MainSceneController instance = MainSceneController.Instance;
        TeamArrangementPage component = instance.GetTeamEditor().GetComponent<TeamArrangementPage>();

        component.enabled = true;
        component.StartupUIMode = NavBar.NavBarMode._0Normal;
        component.ShouldOverrideConfirmAction = null;
        component.waitPageMoveIn = true;
        component.modeOrigin = mode;
        component.mode = mode;
        component.Visible(true, battle);
        component.teamController.onScreen = true;
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(component, null, true);
        return component;
    }

    /// <summary>
    /// destroyWhenPop is false so the same instance survives popping and PushPage can reuse it.
    /// Hooking onTeamChanged here routes every team change from the controller into the stat
    /// display.
    /// </summary>
    private void Start()
    {
        base.Start();
        destroyWhenPop = false;
        resizeContentPanel(new RectOffset(), PageControllerBase.contentFitType.full);
        teamController.onTeamChanged = onChangeTeam;
        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        startupUIMode = NavBar.NavBarMode._0Normal;
    }

    /// <summary>
    /// Fires once per appearance. It waits until the container is active and the page manager's
    /// touch blocker is inactive, meaning the page move-in has finished. Then it tells the
    /// controller the page appeared and animates the stats; clearing waitPageMoveIn keeps this from
    /// repeating each frame.
    /// </summary>
    private void Update()
    {
        if (waitPageMoveIn && Container.gameObject.activeInHierarchy)
        {
            PagesManager pageManager = MainGameController.RunningGame.pageManager;

            if (!(pageManager == null) && !pageManager._touchBlocker.activeInHierarchy)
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
        NavTitleBar navTitleBar = NavBar.shardedNavBar.navTitleBar;
        navTitleBar.leftBtn.button.gameObject.SetActive(false);
        navTitleBar.sortBtn.button.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs when the page comes back to the top of the stack. It restores the original mode, shows
    /// the page again, and reimports every god banner and pet icon. waitPageMoveIn is set true
    /// before the icon loop, so each icon's Reimport gets false.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        mode = modeOrigin;
        Visible(true, isToBattle);
        waitPageMoveIn = true;

        foreach (GodBannerController current in teamController.CurrentTeamInfoContainer.GodBannerList)
        {
            current.Reimport();
        }

        foreach (TeamPetIconController current2 in teamController.CurrentTeamInfoContainer.PetIconList)
        {
            current2.Reimport(!waitPageMoveIn);
        }

        NavBar.shardedNavBar.navTitleBar.sortBtn.button.gameObject.SetActive(false);
    }

    /// <summary>
    /// Lowers the render order by 10, the amount added around didAppear, and then hides the
    /// container.
    /// </summary>
    public override void didDisappear()
    {
        base.didDisappear();
        Utility.AddRenderOrder(gameObject, -10, true);
        Visible(false, isToBattle);
    }

    /// <summary>
    /// Swap saving is disabled before leaving. Reordered teams are sent without waiting: one
    /// UpdateTeam request per swapped team.
    /// </summary>
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        teamController.willDisappear();
        teamController.tempDisableSwap = true;
        base.willDisappear(nextPage, null);

        if (teamController.IsSwaped)
        {
            Utility.showLoadingIndicator(false, 0.5f);
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            int num = 0;

            foreach (int index in teamController.swapedTeamList)
            {
                Hashtable hashtable = new Hashtable();
                // Teams are indexed from 0 on the client, but the request sends index plus one;
                // index 0 is sent as team_id 1.
                hashtable.Add("team_id", index + 1);
                List<string> arr = new List<string>();

                foreach (PetSerializedData_v2 petSerializedData_v in playerInfo.battleTeams[index].PetList)
                {
                    // Empty slots are skipped, so the list holds only the serial IDs of pets
                    // actually present.
                    if (petSerializedData_v != null)
                    {
                        arr.Add(petSerializedData_v.SerialId);
                    }
                }

                hashtable.Add("pet_team", arr);
                APIRequest request = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, hashtable);

                APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
                {
                    // mode is read when the response arrives, not when the request was sent.
                    if (mode == TeamArrangementPage.TeamPageMode.PVP_deff)
                    {
                        GA.View("PVP_DefChange");
                        PlayerData.UploadPvpDefKizuna();
                    }
                    Utility.hideHalfLoadingIndicator();
                }, delegate(WWW www, APIError apiError)
                {
                    Utility.Trace("Update team fail!!!!!");
                    Utility.hideHalfLoadingIndicator();
                }, 15f, 30);
                num++;
            }
        }
        // With an override delegate in this mode, leaving the page also saves the shown team as
        // the selected and normal team and reports it to the delegate.
        if (mode == TeamPageMode.BattleWithoutTeamate && ShouldOverrideConfirmAction != null)
        {
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            playerInfo.SelectedTeamIndex = teamController.CurrentTeamID;
            playerInfo.localSetting.NormalTeamID = teamController.CurrentTeamID;
            ShouldOverrideConfirmAction(teamController.CurrentTeamID);
        }
    }

    public override void didAppear()
    {
        base.didAppear();
        // The offset depends on the panel's current depth. The background panel is reset to 9,
        // separately from the page.
        Utility.AddRenderOrder(gameObject, 10 - GetComponent<UIPanel>().depth, true);
        Utility.ResetRenderOrder(bgPanel.gameObject, 9, true);
    }


    /// <summary>
    /// Moves every shown stat linearly from its value at start to currentCombat over 0.25 seconds
    /// of Time.time, and updates the labels at the end of each frame. For example, a stat going
    /// from 100 to 200 reads 140 when 0.1 s has passed, since the percent is 0.4. After the loop
    /// all stats snap to the exact target, so a last frame landing short of 1.0 leaves no gap.
    /// </summary>
    private IEnumerator caculateDisplayPower()
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        float start = Time.time;
        float pass = 0f;
        float percent = 0f;
        // A snapshot of the starting values, so each frame blends from the same origin rather than
        // from the last frame's result.
        float[] initial = new float[]
		{
			displayCombat.Property1,
			displayCombat.Property2,
			displayCombat.Property3,
			displayCombat.Property4,
			displayCombat.Property5,
			displayCombat.HP,
			displayCombat.RHP
		};
        while (pass.CompareTo(0.25f) < 0)
        {
            pass = Time.time - start;
            percent = Mathf.Clamp01(Mathf.InverseLerp(0f, 0.25f, pass));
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

    /// <summary>
    /// Resets the shown stats to zero, then has the team controller import the player's teams,
    /// starting at defaultTeamID.
    /// </summary>
    protected override IEnumerator loading()
    {
        NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._0HiddenAllFunButton, null, string.Empty, true);
        displayCombat = TeamCombatPower.Zero;
        updateCombatPower();
        PlayerData player = MainGameController.RunningGame.playerInfo;

        if (player != null)
        {
            // In the clock tower tutorial battle, before its step is done, an empty default team
            // is replaced by team 0.
            if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.StageClockTowerBattle1).AsBool()
                && BattleManager.GetCurrentBattle() != null
                && BattleManager.GetCurrentBattle().BattleId == ETutorial.TUTORIAL_CLOCK_TOWER_ID
                && player.battleTeams[this.defaultTeamID].PetList.Count == 0)
            {
                this.defaultTeamID = 0;
            }

            // Teammate data is passed only in BattleWithTeamate; every other mode imports without
            // it.
            TeamateData selectedFriend = (mode == TeamPageMode.BattleWithTeamate) ? player.selectedTeamateData : null;

            loadedMode = mode;
            loadedLeader = (selectedFriend != null) ? selectedFriend.LeaderPetData.SerialId : string.Empty;
            teamController.first = true;

            yield return StartCoroutine(teamController.importTeamData(player.battleTeams, defaultTeamID, mode, (mode == TeamPageMode.BattleWithTeamate) ? player.selectedTeamateData : null));

            // At tutorial step 0 the battle button gets a forced pointer and team dragging is
            // turned off.
            if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == 0)
            {
                PagesManager pageManager = MainGameController.RunningGame.pageManager;
                pageManager.TutorialControl.ShowFingerOnTarget(btn_battle.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null, false, null);

                if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.DifficultModeIntro)
                {
                    TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.DifficultModeIntro, true.ToString(), null);
                }
                teamController.setCanDrap(false);
                yield break;
            }
        }
    }

    /// <summary>
    /// Sets the title from the mode, shows the battle button only when battle is true, and allows
    /// swapping teams outside both PVP modes. For the three battle modes, defaultTeamID then comes
    /// from the player's current battle mode. For example, PVP_attack with PVP_ATK uses
    /// localSetting.PVP_ATK_TeamID. A battle mode this switch does not list keeps the previous
    /// defaultTeamID.
    /// </summary>
    public void setupMode(TeamArrangementPage.TeamPageMode mode, bool battle = false)
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;

        if (player != null)
        {
            switch (mode)
            {
                case TeamPageMode.BattleWithoutTeamate:
                    title = Localization.Get("selectTeam");
                    break;
                case TeamPageMode.BattleWithTeamate:
                    title = Localization.Get("selectTeam");
                    break;
                case TeamPageMode.TeamEditor:
                    title = Localization.Get("editTeam");
                    defaultTeamID = player.SelectedTeamIndex;
                    break;
                case TeamPageMode.PVP_attack:
                    title = Localization.Get("editAttackTeam");
                    break;
                case TeamPageMode.PVP_deff:
                    title = Localization.Get("editDefTeam");
                    defaultTeamID = player.localSetting.PVP_DEF_TeamID;
                    break;
            }
            isToBattle = battle;
            btn_battle.gameObject.SetActive(battle);
            teamController.couldSwap = (mode != TeamPageMode.PVP_deff && mode != TeamPageMode.PVP_attack);
            if (mode == TeamPageMode.BattleWithoutTeamate || mode == TeamPageMode.BattleWithTeamate || mode == TeamPageMode.PVP_attack)
            {
                switch (player.currentBattleMode)
                {
                    case PlayerData.PlayerBattleMode.Story:
                    case PlayerData.PlayerBattleMode.FreeMisson:
                        defaultTeamID = player.localSetting.NormalTeamID;
                        break;
                    case PlayerData.PlayerBattleMode.PVP_ATK:
                        defaultTeamID = player.localSetting.PVP_ATK_TeamID;
                        break;
                    case PlayerData.PlayerBattleMode.PVP_DEF:
                        defaultTeamID = player.localSetting.PVP_DEF_TeamID;
                        break;
                    case PlayerData.PlayerBattleMode.SevenDayMisson:
                        defaultTeamID = player.localSetting.SevenDayTeamID;
                        break;

                }
            }
        }
        // mode is stored even when playerInfo is null, so later checks still see the requested
        // mode.
        this.mode = mode;
    }

    /// <summary>
    /// Creates zero stats when either value is missing, then writes each shown stat rounded up. For
    /// example, 140.2 is shown as 141.
    /// </summary>
    public void updateCombatPower()
    {
        if (displayCombat == null)
        {
            // Zero returns a new instance on each call, so the two fields never share one object.
            displayCombat = TeamCombatPower.Zero;
        }
        if (currentCombat == null)
        {
            currentCombat = TeamCombatPower.Zero;
        }
        lb_property1.text = Mathf.CeilToInt(displayCombat.Property1).ToString();
        lb_property2.text = Mathf.CeilToInt(displayCombat.Property2).ToString();
        lb_property3.text = Mathf.CeilToInt(displayCombat.Property3).ToString();
        lb_property4.text = Mathf.CeilToInt(displayCombat.Property4).ToString();
        lb_property5.text = Mathf.CeilToInt(displayCombat.Property5).ToString();
        lb_hp.text = Mathf.CeilToInt(displayCombat.HP).ToString();
        lb_rhp.text = Mathf.CeilToInt(displayCombat.RHP).ToString();
    }

    /// <summary>
    /// Uses the value comparison of TeamCombatPower, so a new object with identical stats counts as
    /// no change and does nothing.
    /// </summary>
    protected void onChangeTeam(TeamCombatPower combat)
    {
        if (combat != currentCombat)
        {
            currentCombat = combat;
            // The NGUI colour markup shows the battle label white when the team has pets and grey
            // when it is empty.
            if (teamController.currentTeamData.PetList.Count > 0)
            {
                btn_battle.GetComponent<UIButton>().isEnabled = true;
                lb_battle.text = "[FFFFFFFF]戰鬥[-]";
            }
            else
            {
                btn_battle.GetComponent<UIButton>().isEnabled = false;
                lb_battle.text = "[7F7F7FFF]沒有隊員[-]";
            }
            PlayerData player = MainGameController.RunningGame.playerInfo;
            // In PVP_deff the button state depends on the saved defence team slot, not on the team
            // shown, and overrides the result above.
            if (mode == TeamPageMode.PVP_deff && player.battleTeams[player.localSetting.PVP_DEF_TeamID].PetList.Count == 0)
            {
                btn_battle.GetComponent<UIButton>().isEnabled = false;
                lb_battle.text = "[7F7F7FFF]沒有防守隊員[-]";
            }
            // Before the move-in finishes, only currentCombat is updated; Update starts the
            // animation later. Otherwise, any running animation is stopped and restarted from the
            // current shown values.
            if (!waitPageMoveIn)
            {
                if (textAnimate != null)
                {
                    StopCoroutine(textAnimate);
                }
                if (gameObject.activeSelf)
                {
                    textAnimate = StartCoroutine(caculateDisplayPower());
                }
            }
        }
    }

    public void btnBattleClicked()
    {
        if (!isGoingBattle)
        {
            isGoingBattle = true;
            StartCoroutine(GoBattleAndRelease());
        }
    }

    /// <summary>
    /// Clears isGoingBattle only after the whole battle flow, including any wait on team uploads,
    /// has returned.
    /// </summary>
    private IEnumerator GoBattleAndRelease()
    {
        yield return StartCoroutine(GoBattle());
        isGoingBattle = false;
    }

    /// <summary>
    /// For the two story battle modes, it needs a non-empty shown team and enough AP for the
    /// current battle. It saves the selection, waits for reordered teams to upload, logs analytics
    /// by battle type, and loads the battle scene.
    /// </summary>
    public IEnumerator GoBattle()
    {
        PlayerData me = MainGameController.RunningGame.playerInfo;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);

        if (mode == TeamPageMode.BattleWithTeamate || mode == TeamPageMode.BattleWithoutTeamate)
        {
            if (ShouldOverrideConfirmAction != null && ShouldOverrideConfirmAction(teamController.CurrentTeamID))
            {
                yield break;
            }
            if (teamController.currentTeamData.PetList.Count > 0)
            {
                BattleObject battle = BattleManager.GetCurrentBattle();

                // When AP is short, an alert appears and the selection is not saved.
                if (me.APAmount >= battle.Meta.ApCost)
                {
                    bool pass = true;
                    me.SelectedTeamIndex = teamController.CurrentTeamID;
                    me.localSetting.NormalTeamID = teamController.CurrentTeamID;
                    if (pass)
                    {
                        yield return StartCoroutine(UpdateTeam());

                        if (battle.IsGuildBoss)
                        {
                            GA.GuildBossBattle(battle);
                        }

                        else if (battle.SType == StageType.Event)
                        {
                            GA.ClockBattle(battle);
                        }

                        MainGameController.initBattleScene();
                    }
                }
                else
                {
                    PopupAlert.ShowAlertMessage("AP 不足", 2f, "ff0000", 10002, false);
                }
            }
            else
            {
                // With an empty team the selection is set to -1 and no battle starts.
                MainGameController.RunningGame.playerInfo.SelectedTeamIndex = -1;
                Utility.Trace("Empty team, please form up the team");
            }
        }
        else if (mode == TeamPageMode.PVP_attack)
        {
            // PVP attack checks the team saved as the attack team in local settings, not the team
            // the controller shows.
            PlayerBattleTeam pvpTeam = me.battleTeams[me.localSetting.PVP_ATK_TeamID];
            if (pvpTeam.PetList.Count > 0)
            {
                yield return StartCoroutine(UpdateTeam());

                BattleObject battle = BattleManager.GetCurrentBattle();
                GA.PVPBattle(battle);
                MainGameController.initBattleScene();
            }
            else
            {
                PopupAlert.ShowAlertMessage("請編輯攻擊隊伍", 2f, "ff0000", 10002, false);
            }
        }
    }

    /// <summary>
    /// Builds the same per-team payload as willDisappear, but yields every frame until a success or
    /// failure callback clears the shared wait flag. Only then is the loading indicator hidden. It
    /// does nothing when no team was swapped.
    /// </summary>
    IEnumerator UpdateTeam()
    {
        PlayerData me = MainGameController.RunningGame.playerInfo;
        if (teamController.IsSwaped)
        {
            Utility.showLoadingIndicator(false, 0.5f);
            bool wait = true;

            foreach (int current2 in teamController.swapedTeamList)
            {
                Hashtable hashtable = new Hashtable();
                hashtable.Add("team_id", current2 + 1);
                List<string> arr = new List<string>();

                using (List<PetSerializedData_v2>.Enumerator enumerator2 = me.battleTeams[current2].PetList.GetEnumerator())

                    while (enumerator2.MoveNext())
                    {
                        PetSerializedData_v2 current3 = enumerator2.Current;
                        if (current3 != null)
                        {
                            arr.Add(current3.SerialId);
                        }
                    }
                hashtable.Add("pet_team", arr);
                APIRequest request = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, hashtable);

                APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
                {
                    wait = false;
                }, delegate(WWW www, APIError apiError)
                {
                    Utility.Trace("Update team fail!!!!!");
                    wait = false;
                }, 15f, 30);
            }

            while (wait)
            {
                yield return null;
            }
            Utility.hideHalfLoadingIndicator();
        }
    }

    /// <summary>
    /// Team dragging is allowed except at step 0 and at the TeamEdit step. The steps below can turn
    /// it off again.
    /// </summary>
    protected void turorialCheck()
    {
        PagesManager pageManager = MainGameController.RunningGame.pageManager;
        TutorialStepID currentTutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();

        if (currentTutorialStep != 0 && currentTutorialStep != TutorialStepID.TeamEdit)
        {
            teamController.setCanDrap(true);
        }


        // The TeamEdit step disables the next-team button's collider, clears the fourth pet slot
        // (index 3) and forces a pointer onto it. The next-team button is passed to
        // ShowFingerOnTarget in a list. When the pointer completes, the slot leaves tutorial mode
        // and its render order rises by 10.
        if (currentTutorialStep == TutorialStepID.TeamEdit)
        {
            List<GameObject> list = new List<GameObject>();
            list.Add(teamController.btn_nextTeam.gameObject);
            teamController.btn_nextTeam.GetComponent<BoxCollider>().enabled = false;
            TeamPetIconController iconController = teamController.CurrentTeamInfoContainer.PetIconList[3];
            iconController.setupIcon(null, null, true);
            iconController.isTutorial = true;
            BlockPageController tutorialControl = pageManager.TutorialControl;

            tutorialControl.ShowFingerOnTarget(teamController.CurrentTeamInfoContainer.PetIconList[3].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate
            {
                teamController.CurrentTeamInfoContainer.PetIconList[3].isTutorial = false;
                Utility.AddRenderOrder(teamController.CurrentTeamInfoContainer.PetIconList[3].gameObject, 10, true);
            }, false, list);

            teamController.setCanDrap(false);
        }
        else if (!_petGodTutorialChecked && currentTutorialStep == TutorialStepID.GodPetAddTeam)
        {
            // The god tutorial popup locks both dragging and swapping. Its close handler points at
            // the first god banner and marks this check done.
            GameObject original = Resources.Load("Prefabs/Other/GodTutorialTipsPopup") as GameObject;
            GameObject gameObject = CommonMethod.ShowPopUpPage(original, false);
            teamController.setCanDrap(false);
            teamController.couldSwap = false;

            gameObject.GetComponent<PopupPageContainer>().onCloseDelegate = delegate
            {
                pageManager.TutorialControl.ShowFingerOnTarget(teamController.CurrentTeamInfoContainer.GodBannerList[0].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null, false, null);
                _petGodTutorialChecked = true;
            };
        }

        // Both forced pointers mark their tutorial step done in their completion callback, so they
        // stop appearing once finished.
        if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.StageClockTowerBattle1).AsBool()
            && BattleManager.GetCurrentBattle() != null
            && BattleManager.GetCurrentBattle().BattleId == ETutorial.TUTORIAL_CLOCK_TOWER_ID)
        {
            MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(btn_battle.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate
            {
                TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.StageClockTowerBattle1, true.ToString(), null);
            }, false, null);
        }

        if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool()
            && mode == TeamPageMode.PVP_attack)
        {
            MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(btn_battle.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate
            {
                TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PVPBattle1, true.ToString(), null);
            }, false, null);
        }
    }

    /// <summary>
    /// Until the PVP battle tutorial step is done, leaving the defence editor with an empty shown
    /// team shows a message box and refuses to close; otherwise the page can always close.
    /// </summary>
    public override bool canCloseThisPage()
    {
        if (mode == TeamPageMode.PVP_deff && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool())
        {
            if (teamController.currentTeamData.PetList.Count > 0)
            {
                return true;
            }
            else
            {
                Utility.ShowAlertMessageBox("防守隊編輯", "請先編輯防守隊伍!", string.Empty, null, NGUIText.Alignment.Center);
                return false;
            }
        }
        return true;
    }
}
/// <summary>
/// A mutable set of seven stats: five properties plus HP and RHP. It supports field-wise addition,
/// subtraction and comparison.
/// </summary>
public class TeamCombatPower
{
    protected float property1;

    protected float property2;

    protected float property3;

    protected float property4;

    protected float property5;

    protected float hp;

    protected float rhp;

    public float Property1
    {
        get
        {
            return property1;
        }
        set
        {
            property1 = value;
        }
    }

    public float Property2
    {
        get
        {
            return property2;
        }
        set
        {
            property2 = value;
        }
    }

    public float Property3
    {
        get
        {
            return property3;
        }
        set
        {
            property3 = value;
        }
    }

    public float Property4
    {
        get
        {
            return property4;
        }
        set
        {
            property4 = value;
        }
    }

    public float Property5
    {
        get
        {
            return property5;
        }
        set
        {
            property5 = value;
        }
    }

    public float HP
    {
        get
        {
            return hp;
        }
        set
        {
            hp = value;
        }
    }

    public float RHP
    {
        get
        {
            return rhp;
        }
        set
        {
            rhp = value;
        }
    }

    /// <summary>
    /// Keys 1 to 5 fill Property1 to Property5, and other keys are ignored. A property with no key
    /// keeps its old value, while HP and RHP are always overwritten. For example, keys 1 and 3 with
    /// values 120 and 40, on a fresh instance, give 120, 0, 40, 0, 0.
    /// </summary>
    public void importData(Dictionary<int, int> ATK, int HP, int RHP)
    {
        foreach (KeyValuePair<int, int> current in ATK)
        {
            switch (current.Key)
            {
                case 1:
                    property1 = (float)current.Value;
                    break;
                case 2:
                    property2 = (float)current.Value;
                    break;
                case 3:
                    property3 = (float)current.Value;
                    break;
                case 4:
                    property4 = (float)current.Value;
                    break;
                case 5:
                    property5 = (float)current.Value;
                    break;
            }
        }
        hp = (float)HP;
        rhp = (float)RHP;
    }

    /// <summary>
    /// Builds a new all-zero instance on each access, so callers can change the result without
    /// affecting others.
    /// </summary>
    public static TeamCombatPower Zero
    {
        get
        {
            return new TeamCombatPower();
        }
    }

    /// <summary>
    /// Formats all seven values in one bracketed string, each with its own label.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[火={0}, 水={1}, 木={2}, 雷={3}, 虛無={4}, 血量={5}, 回復={6}]", new object[]
		{
			this.property1,
			this.property2,
			this.property3,
			this.property4,
			this.property5,
			this.hp,
			this.rhp
		});
    }

    /// <summary>
    /// Each field is computed separately into a new instance, and neither operand is changed. For
    /// example, HP 500 minus HP 320 gives HP 180.
    /// </summary>
    public static TeamCombatPower operator -(TeamCombatPower cb1, TeamCombatPower cb2)
    {
        return new TeamCombatPower
        {
            Property1 = cb1.Property1 - cb2.Property1,
            Property2 = cb1.Property2 - cb2.Property2,
            Property3 = cb1.Property3 - cb2.Property3,
            Property4 = cb1.Property4 - cb2.Property4,
            Property5 = cb1.Property5 - cb2.Property5,
            HP = cb1.HP - cb2.HP,
            RHP = cb1.RHP - cb2.RHP
        };
    }

    /// <summary>
    /// Adds each field into a new instance; for example, Property1 values 30 and 45 give 75.
    /// </summary>
    public static TeamCombatPower operator +(TeamCombatPower cb1, TeamCombatPower cb2)
    {
        return new TeamCombatPower
        {
            Property1 = cb1.Property1 + cb2.Property1,
            Property2 = cb1.Property2 + cb2.Property2,
            Property3 = cb1.Property3 + cb2.Property3,
            Property4 = cb1.Property4 + cb2.Property4,
            Property5 = cb1.Property5 + cb2.Property5,
            HP = cb1.HP + cb2.HP,
            RHP = cb1.RHP + cb2.RHP
        };
    }

    /// <summary>
    /// Two nulls are equal and a single null is unequal. Otherwise all seven floats must match
    /// exactly, with no tolerance, so 10.0 and 10.0001 differ.
    /// </summary>
    public static bool operator ==(TeamCombatPower cb1, TeamCombatPower cb2)
    {
        bool flag = object.ReferenceEquals(cb1, null);
        bool flag2 = object.ReferenceEquals(cb2, null);

        if (flag && flag2)
        {
            return true;
        }

        if ((flag && !flag2) || (!flag && flag2))
        {
            return false;
        }
        return cb1.Property1 == cb2.Property1 && cb1.Property2 == cb2.Property2 && cb1.Property3 == cb2.Property3 && cb1.Property4 == cb2.Property4 && cb1.Property5 == cb2.Property5 && cb1.HP == cb2.HP && cb1.RHP == cb2.RHP;
    }

    /// <summary>
    /// The exact negation of ==: it returns true when exactly one side is null or any of the seven
    /// floats differs.
    /// </summary>
    public static bool operator !=(TeamCombatPower cb1, TeamCombatPower cb2)
    {
        bool flag = object.ReferenceEquals(cb1, null);

        bool flag2 = object.ReferenceEquals(cb2, null);

        if (flag && flag2)
        {
            return false;
        }

        if ((flag && !flag2) || (!flag && flag2))
        {
            return true;
        }
        return cb1.Property1 != cb2.Property1 || cb1.Property2 != cb2.Property2 || cb1.Property3 != cb2.Property3 || cb1.Property4 != cb2.Property4 || cb1.Property5 != cb2.Property5 || cb1.HP != cb2.HP || cb1.RHP != cb2.RHP;
    }
}
