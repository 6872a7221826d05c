/*
 * Drives the PvP arena page, which shows the player's own rank and points, the remaining
 * challenges, the season countdown, and up to three opponent slots that can be challenged. Start
 * sends the init, battle record and opponent list requests. Each response callback then fills in
 * its own part of the UI and the shared state: refresh count, refill cost, challenge cooldown and
 * cached records. Update counts down the challenge cooldown every frame and re-renders the season
 * countdown every sixty frames. Button handlers either open popups and team pages or call the
 * server and update local state from the reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using SimpleJSON;
using UnityEngine;

public class PVPBattlePage : MonoBehaviour
{
    private const int OPPONENT_STRONG = 0;
    private const int OPPONENT_NORMAL = 1;
    private const int OPPONENT_WEAK = 2;
    /// <summary>
    /// Number of opponent slots that SetOpponentList fills; m_OpponentList must hold at least this
    /// many elements.
    /// </summary>
    private const int OPPONENT_MAX = 3;

    private const int MAX_CHALLENGE_COUNT_PER_DAY = 5;

    /// <summary>
    /// Number of Update frames between two redraws of the season countdown label.
    /// </summary>
    private const int UPDATE_SEASON_END_TIME = 60;

    public PagesManager NavigationPageController;

    private string _opponentUserId;

    public UILabel refreshOpponentCostLabel;
    public UILabel challengeStatusLabel;
    public UILabel freeRefreshOpponentCountLabel;

    [SerializeField]
    protected UIButtonModule m_BtnReward;

    [SerializeField]
    protected UIButtonModule m_BtnBattleRecord;

    [SerializeField]
    protected UIButtonModule m_BtnDefTeam;

    [SerializeField]
    protected UIButton m_BtnRefresh;

    [SerializeField]
    protected UILabel m_LabelChallenge;

    [SerializeField]
    protected UILabel m_LabelChallengeRemain;

    [SerializeField]
    protected UIButton m_BtnRefillChallengeLimit;

    [SerializeField]
    protected UIProgressBar m_PointBar;

    [SerializeField]
    protected UILabel m_PointLabel;

    [SerializeField]
    protected RankIconModule m_ModRankIcon;

    [SerializeField]
    protected List<PvPPlayerElement> m_OpponentList;

    [SerializeField]
    protected GameObject m_RecordPopUpPref;

    [SerializeField]
    protected GameObject m_RewardPopUpPref;

    [SerializeField]
    protected UILabel m_SeasonCDTitle;

    [SerializeField]
    protected UILabel m_SeasonCD;

    public UIButton m_BtnCdReduce;

    /// <summary>
    /// Unix time in seconds of the last challenge, from the init response; the cooldown runs from
    /// this moment.
    /// </summary>
    private long lastChallengeTime;

    /// <summary>
    /// While false, Update counts down the cooldown, and each opponent element gets the same value
    /// so that its challenge button follows it.
    /// </summary>
    private bool canChallenge = true;

    /// <summary>
    /// Number of opponent refreshes already used, read from the server and raised by one after each
    /// successful refresh; UpdateRefreshLabel prices the next refresh from it.
    /// </summary>
    private int refreshOpponentCount;
    private int refreshOpponentCost = 0;
    /// <summary>
    /// Only ever moves later, because SetupSeasonEndTime keeps the larger of the stored and given
    /// dates.
    /// </summary>
    private DateTime _seasonEndDate;
    private int _curUpdateFrame;

    private GameObject m_RecordPopUpPage;

    /// <summary>
    /// Refill cost entries from the init response, keyed by the refill count the server reported.
    /// </summary>
    private Dictionary<int, RewardData> m_RefillCostData;

    /// <summary>
    /// Number of entries in the server's refill cost array; zero means no refill can be bought and
    /// shows the "no remaining" alert instead.
    /// </summary>
    private int _maxPvPRefillCount;
    private int coolDownReduceCost = 20;

    /// <summary>
    /// Cost captured when a refill is confirmed, so that the analytics call on success reports the
    /// amount that was shown to the player.
    /// </summary>
    private int useRefill;

    public GameObject recordAlert;

    /// <summary>
    /// Unix time at which battleRecord was fetched at Start; OnBtnBattleRecordClick reuses the
    /// cached record only within 30 seconds of it.
    /// </summary>
    public long viewTime;
    public JSONNode battleRecord;

    protected PlayerData currentTargetOpponent;

    /// <summary>
    /// Price of one challenge refill, read from the first stored refill cost entry; gives 0 when
    /// the server listed no refill costs.
    /// </summary>
    private int refillCost
    {
        get
        {
            if (_maxPvPRefillCount > 0)
            {
                return m_RefillCostData.FirstValue().Value;
            }
            return 0;
        }
    }

    /// <summary>
    /// Asks the server for the opponent list. The tutorial flag is 1 while the PVPBattle1 tutorial
    /// step is not done yet, so the server can tell a first visit from later ones.
    /// </summary>
    private void GetOpponentList()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        Hashtable args = new Hashtable();
        if(!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool())
        {
            args.Add("tutorial", 1);
        }
        else
        {
            args.Add("tutorial",0);
        }
        APIRequest.APICall(
            path: APIPath.PVP_OpponentList,
            method: NetworkHandler.HTTP_METHOD_POST,
            args: args,
            onSucceeded: delegate(JSONNode responseJSONNode)
            {
                Utility.hideHalfLoadingIndicator();
                SetOpponentList(responseJSONNode["pvp_meta_value"]["user_info"]);
            },
            onFailed: Utility.hideHalfLoadingIndicator
        );
    }

    /// <summary>
    /// Requests a new set of opponents; RefreshCallback counts the refresh and redraws the slots.
    /// </summary>
    private void RefreshOpponentList()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(
            path: APIPath.PVP_RefreshOpponent,
            method: NetworkHandler.HTTP_METHOD_GET,
            onSucceeded: RefreshCallback,
            onFailed: Utility.hideHalfLoadingIndicator
        );
    }

    private void RefreshCallback(JSONNode responseJSONNode)
    {
        Utility.hideHalfLoadingIndicator();
        refreshOpponentCount ++;
        UpdateRefreshLabel();
        // The label is updated even when the reply has no user_info, because the refresh has
        // already been counted.
        if (responseJSONNode["pvp_meta_value"]["user_info"] != null)
        {
            SetOpponentList(responseJSONNode["pvp_meta_value"]["user_info"]);
        }
    }

    /// <summary>
    /// Prices the next refresh: it is free while the count is below the free limit, then doubles
    /// with each refresh up to a cap. Example with limit 3, cap 4 and base cost 10: counts 0–2 are
    /// free and show "3/3", "2/3" and "1/3"; count 3 costs 10, 4 costs 20, 5 costs 40; from count 6
    /// on, 6+1 &gt;= 4+3 holds and the cost stays at 10*2^3 = 80.
    /// </summary>
    public void UpdateRefreshLabel()
    {
  
        if (refreshOpponentCount < ServerSettingManager.SharedManager.pvp_refresh_opponent_limit)
        {
            refreshOpponentCost = 0;
        }
        else if (refreshOpponentCount + 1 >= ServerSettingManager.SharedManager.pvp_refresh_cap + ServerSettingManager.SharedManager.pvp_refresh_opponent_limit)
        {
            refreshOpponentCost = (int)(ServerSettingManager.SharedManager.pvp_refresh_gem_cost * Math.Pow(2, ServerSettingManager.SharedManager.pvp_refresh_cap - 1));
        }
        else
        {
            refreshOpponentCost = (int)(ServerSettingManager.SharedManager.pvp_refresh_gem_cost * Math.Pow(2, refreshOpponentCount - ServerSettingManager.SharedManager.pvp_refresh_opponent_limit));
        }
        // Shows the container of either the gem cost label or the free count label, never both;
        // only the visible one gets new text.
        refreshOpponentCostLabel.transform.parent.gameObject.SetActive(refreshOpponentCost > 0);
        freeRefreshOpponentCountLabel.transform.parent.gameObject.SetActive(refreshOpponentCost == 0);
        if (refreshOpponentCost > 0)
        {
            refreshOpponentCostLabel.text = refreshOpponentCost.ToString();
        }
        else
        {
            freeRefreshOpponentCountLabel.text = (ServerSettingManager.SharedManager.pvp_refresh_opponent_limit - refreshOpponentCount) + "/" + ServerSettingManager.SharedManager.pvp_refresh_opponent_limit;
        }
    }

    /// <summary>
    /// Caches the battle record for OnBtnBattleRecordClick and sets the new-record alert. The last
    /// seen defense time comes from PlayerPrefs in the fixed format, or 1970-01-01 if nothing is
    /// stored.
    /// </summary>
    public void RecordUpdateCallBack(JSONNode node)
    {
        battleRecord = node;
        viewTime = Utility.CurrentUnixTime();
        string format = "yyyy-MM-dd HH:mm:ss";
        string lastTime = PlayerPrefs.GetString("lastDefBattleTime");
        if (lastTime!= null && lastTime != string.Empty)
        {
            MainGameController.RunningGame.playerInfo.PvPInfo.lastDefBattleTime = DateTime.SpecifyKind(DateTime.ParseExact(lastTime, format, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local);
        }
        else
        {
            MainGameController.RunningGame.playerInfo.PvPInfo.lastDefBattleTime = new DateTime(1970, 1, 1, 0, 0,0);
        }
        // Only the first defend record that has pvp_data decides the alert; the loop stops right
        // after it.
        foreach(JSONNode record in node["defend_records"].AsArray)
        {
            if(record["pvp_data"] != null)
            {
                PvPRecord r = new PvPRecord(record);
                recordAlert.SetActive(r.BattleTime > MainGameController.RunningGame.playerInfo.PvPInfo.lastDefBattleTime);
                break;
            }
        }
    }

    /// <summary>
    /// Handles the init response in order: stores the PvP info on the player and redraws it,
    /// extends the season end, rebuilds the refill cost data, sets the refresh price, and then
    /// decides from the last challenge time whether the cooldown is still running.
    /// </summary>
    private void RefreshPvPInfoCallback(JSONNode responseJSONNode)
    {
        Utility.hideHalfLoadingIndicator();
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        playerData.SetPvPInfo(responseJSONNode);
        SetPvPInfoSelf(playerData);
        // Falls back to the server's current time when the response has no quarter_end_time;
        // SetupSeasonEndTime keeps the later date anyway.
        DateTime endTime = Utility.GetServerNow();
        if (responseJSONNode["quarter_end_time"] != null)
        {
            string endTimeString = responseJSONNode["quarter_end_time"].Value;
            endTime = Convert.ToDateTime(endTimeString);
        }
        SetupSeasonEndTime(endTime);

        m_RefillCostData = new Dictionary<int, RewardData>();

        JSONNode pvp_battle_refill = responseJSONNode["pvp_battle_refill"];

        int refill_count = pvp_battle_refill["refill_count"].AsInt;
        JSONArray refill_cost = pvp_battle_refill["refill_cost"].AsArray;
        foreach (JSONNode node in refill_cost)
        {
            m_RefillCostData[refill_count] = new RewardData(node);
        }

        refreshOpponentCount = responseJSONNode["refresh_opponent"].AsInt;
        UpdateRefreshLabel();
        
        _maxPvPRefillCount = refill_cost.Count;
        lastChallengeTime = responseJSONNode["pvp_last_used_time"].AsLong;
        // Still in cooldown: opponents are locked and the gem button to skip the cooldown is
        // shown; Update then counts down and unlocks them.
        if(Utility.CurrentUnixTime() < lastChallengeTime + ServerSettingManager.SharedManager.pvp_challenge_cooldown)
        {
            canChallenge = false;
            foreach (PvPPlayerElement element in m_OpponentList)
            {
                element.canChallenge = canChallenge;
            }
            m_BtnCdReduce.gameObject.SetActive(true);
        }
        else
        {
            canChallenge = true;
            challengeStatusLabel.text = Localization.Get("canChallenge");
            m_BtnCdReduce.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The opponent slots stay hidden until SetOpponentList shows them. SetPvPInfoSelf first draws
    /// the player info that is already cached, and RefreshPvPInfoCallback redraws it when the init
    /// reply arrives.
    /// </summary>
    void Start()
    {
        refreshMyPVPInfo();

        m_BtnReward.LabelString = Localization.Get("pvpRewardPreview");
        m_BtnBattleRecord.LabelString = Localization.Get("pvpRecord");
        m_BtnDefTeam.LabelString = Localization.Get("pvpDefTeam");
        m_LabelChallenge.text = Localization.Get("challengeRemain") + ":";
        m_SeasonCDTitle.text = Localization.Get("seasonCountdownTitle") + " :";

        foreach (PvPPlayerElement element in m_OpponentList)
        {
            // Routes each slot's battle button to onBattleBtnClicked, which gets the clicked
            // element.
            element.OnPVPBattleBtnClicked = onBattleBtnClicked;
            element.gameObject.SetActive(false);
        }
        APIRequest.APICall(APIPath.PVP_battle_record, NetworkHandler.HTTP_METHOD_GET, null, RecordUpdateCallBack, null);
        GetOpponentList();
        SetPvPInfoSelf(MainGameController.RunningGame.playerInfo);
    }

    /// <summary>
    /// Records that the first PvP guide text has been shown, so that later TutorialCheck calls move
    /// on to the second one.
    /// </summary>
    bool isStep2 = false;
    /// <summary>
    /// Returns true while the PVPBattle1 tutorial step is unfinished. The first call shows a guide
    /// text and then points the finger at the defense team button; each later call shows the next
    /// guide text and points at the first opponent's challenge button.
    /// </summary>
    public bool TutorialCheck()
    {
        if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool())
        {
            if(!isStep2)
            {
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["904.2"], GuideDialogPosition.Center, () => {
                    GuideDialog.DismissGuideText();
                    PagesManager pm = MainGameController.RunningGame.pageManager;
                    pm.TutorialControl.ShowFingerOnTarget(m_BtnDefTeam.Btn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null, false, null);
                });
                isStep2 = true;
            }
            else
            {             
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["904.3"], GuideDialogPosition.Center, () => {
                    GuideDialog.DismissGuideText();
                    PagesManager pm = MainGameController.RunningGame.pageManager;
                    pm.TutorialControl.ShowFingerOnTarget(m_OpponentList[0].BtnChallenge.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null, false, null);
                });
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The cooldown check runs only while challenges are locked. Once the current time reaches
    /// lastChallengeTime plus the server cooldown, it unlocks every opponent and hides the cooldown
    /// skip button.
    /// </summary>
    void Update()
    {
        if(!canChallenge)
        {
            long now = Utility.CurrentUnixTime();
            long cdTime = lastChallengeTime + ServerSettingManager.SharedManager.pvp_challenge_cooldown;
            if(now < cdTime)
            {
                challengeStatusLabel.text = Localization.Get("challengeCoolDown") + ":[FF2B00]"
                    + Utility.TimeString(cdTime, now, true) + "[-]";
            }
            else
            {
                canChallenge = true;
                challengeStatusLabel.text = Localization.Get("canChallenge");
                m_BtnCdReduce.gameObject.SetActive(false);
                foreach (PvPPlayerElement element in m_OpponentList)
                {
                    element.canChallenge = canChallenge;
                }
            }
        }

        _curUpdateFrame++;
        // Passing the server's current time never moves the stored season end earlier, so this
        // mostly just redraws the countdown.
        if (_curUpdateFrame >= UPDATE_SEASON_END_TIME)
        {
            _curUpdateFrame = 0;
            SetupSeasonEndTime(Utility.GetServerNow());
        }
    }

    public void refreshMyPVPInfo()
    {
        APIRequest.APICall(
            path: APIPath.PVP_Init,
            method: NetworkHandler.HTTP_METHOD_GET,
            onSucceeded: RefreshPvPInfoCallback,
            onFailed: null
        );
    }

    /// <summary>
    /// Prepares the PvP battle against the opponent whose id onBattleBtnClicked stored in
    /// _opponentUserId just before the call. It then switches the player to attack mode and opens
    /// the attack team arrangement page, which returns to the PvP page afterwards.
    /// </summary>
    public void pushToPVPATKPage(PlayerData opponentData)
    {
        BattleManager.PrepareBattle(new BattleObject
        {
            BattleName = "競技場戰鬥",
            BattleId = Config.PVPBattleNumber,
            OpponentUserId = _opponentUserId,
            BattleNumber = Config.PVPBattleNumber,
            Meta = {
                OpponentData = opponentData
            }
        }, RestorePageId.PVP);
        MainGameController.RunningGame.playerInfo.currentBattleMode = PlayerData.PlayerBattleMode.PVP_ATK;
		currentTargetOpponent = opponentData;
        TeamArrangementPage pvpAtkPage = TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.PVP_attack, true);
    }

    /// <summary>
    /// Fills the three opponent slots from the server array. A slot is shown and set up only if
    /// that opponent has at least one pet. Slots without a matching array entry are hidden, and
    /// entries beyond the third are ignored.
    /// </summary>
    public void SetOpponentList(JSONNode userListNode)
    {
        if (userListNode != null)
        {
            JSONArray jsonUserArray = userListNode.AsArray;
            for (int i = 0; i < OPPONENT_MAX; i++)
            {
                if (jsonUserArray.Count > i)
                {
                    m_OpponentList[i].gameObject.SetActive(jsonUserArray[i]["pet_serial"].AsArray.Count > 0);
                    if(jsonUserArray[i]["pet_serial"].AsArray.Count > 0)
                    {
                        PlayerData opponentData = new PlayerData(null);
                        opponentData.SetPlayerInfo(jsonUserArray[i]);
                        opponentData.SetPetList(jsonUserArray[i]["pet_serial"].AsArray);
                        opponentData.SetGodPetList(jsonUserArray[i]["pet_god_serial"].AsArray);

                        m_OpponentList[i].SetupPvPData(opponentData);
						
                        // New slots take the current cooldown state, so opponents loaded during a
                        // cooldown still start out locked.
                        m_OpponentList[i].canChallenge = canChallenge;
                    }
                }
                else
                {
                    m_OpponentList[i].gameObject.SetActive(false);
                } 
            }
        }
        else
        {
            Utility.Trace("[Warnning] " + name + " -- Unity setup error {No fdSelecionBasePerfab}");
        }
    }

    /// <summary>
    /// Sets the bar to score/maxScore as a fraction; for example 150 of 300 gives 0.5 and the label
    /// "150/300".
    /// </summary>
    public void AdjustPointBar(int score, int maxScore)
    {
        m_PointBar.value = ((float)score) / maxScore;
        m_PointLabel.text = score + "/" + maxScore;
    }

    public void AdjustRankIcon(PvPData.ERank rank)
    {
        m_ModRankIcon.Rank = rank;
    }

    public void AdjustChallengeRemain(int RemainCount, int Total)
    {
        m_LabelChallengeRemain.text = "[B1FF00]" + RemainCount + "[-]" + "/" + Total;
        // The refill button is shown only while some challenges have been used up; for example it
        // is visible at 3/5 and hidden at 5/5, and also hidden by the 0/0 placeholder.
        m_BtnRefillChallengeLimit.gameObject.SetActive(!(RemainCount == Total));
    }

    /// <summary>
    /// Draws placeholder values first (an empty bar, rank D, 0/0), so a null player still leaves
    /// the widgets in a defined state. Otherwise it derives the rank from the ELO score, and the
    /// bar's maximum from that rank.
    /// </summary>
    public void SetPvPInfoSelf(PlayerData selfData)
    {
        AdjustPointBar(0, 1);
        AdjustRankIcon(PvPData.ERank.D);
        AdjustChallengeRemain(0, 0);
        if (selfData != null)
        {
            PvPData.ERank rank = Converter.EloScoreToRank(selfData.PvPInfo.ELOScore);
            AdjustPointBar(Mathf.FloorToInt((float)selfData.PvPInfo.ELOScore), Converter.GetRankMaxPoint(rank));
            AdjustRankIcon(rank);

            AdjustChallengeRemain(selfData.PvPInfo.ChallengeRemain, selfData.PvPInfo.ChallengeLimit);
        }
    }

    /// <summary>
    /// Shows the time left in days and hours, skipping a unit that is zero; for example 2 days 0
    /// hours shows only the day part. Under one hour left, the label is empty; once the date has
    /// passed, it shows the ended text.
    /// </summary>
    public void SetupSeasonEndTime(DateTime endTime)
    {
        if (endTime > _seasonEndDate)
        {
            _seasonEndDate = endTime;
        }

        if (_seasonEndDate > DateTime.Now)
        {
            TimeSpan distance = _seasonEndDate - DateTime.Now;

            string timeRemainString = string.Empty;
            if (distance.Days > 0)
            {
                timeRemainString += distance.Days.ToString() + Localization.Get("day");
            }

            if (distance.Hours > 0)
            {
                timeRemainString += distance.Hours.ToString() + Localization.Get("hour");
            }

            m_SeasonCD.text = timeRemainString;
        }
        else
        {
            m_SeasonCD.text = Localization.Get("ended");
        }
    }

    #region OnClickEvent

    public void OnBtnRewardClick()
    {
        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        CommonMethod.ShowPopUpPage(m_RewardPopUpPref);
        GA.View("PVP_Reward");
    }
    private void onBattleRecordReceived(JSONNode node)
    {
        battleRecord = node;
        recordAlert.SetActive(false);
        Utility.hideHalfLoadingIndicator();
        m_RecordPopUpPage = CommonMethod.ShowPopUpPage(m_RecordPopUpPref);
        m_RecordPopUpPage.GetComponent<PvPRecordPopup>().initPage();
        m_RecordPopUpPage.GetComponent<PvPRecordPopup>().SetupRecordData(node);
        GA.View("PVP_Replay");
    }
    /// <summary>
    /// Reuses battleRecord if it was fetched less than 30 seconds after viewTime; otherwise it
    /// fetches the record again with the loading indicator shown.
    /// </summary>
    public void OnBtnBattleRecordClick()
    {
        //減少無謂的NetWork 由於這個Record很少跳動
        if (battleRecord != null && Utility.CurrentUnixTime() - viewTime < 30)
        {
            onBattleRecordReceived(this.battleRecord);
        }
        else
        {
            Utility.showLoadingIndicator(false, 0.5f);
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            APIRequest.APICall(APIPath.PVP_battle_record, NetworkHandler.HTTP_METHOD_GET, null, onBattleRecordReceived, Utility.hideHalfLoadingIndicator);
        }
    }

    public void OnBtnDefTeamClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        MainGameController.RunningGame.playerInfo.currentBattleMode = PlayerData.PlayerBattleMode.PVP_DEF;
        TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.PVP_deff, false);
        GA.View("PVP_DefTeam");
    }

    /// <summary>
    /// Sends the refresh request directly; the gem price shown by UpdateRefreshLabel is not checked
    /// here.
    /// </summary>
    public void OnBtnRefreshClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        RefreshOpponentList();
    }
    
    /// <summary>
    /// Offers a refill at refillCost gems when the server listed any refill cost, otherwise it only
    /// alerts that no refill remains.
    /// </summary>
    public void OnBtnRefillClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        Utility.Trace("OnBtnRefillClick");
        if (_maxPvPRefillCount > 0)
        {
            Utility.ShowConfirmPurchaseDialog(
                title: Localization.Get("reset") + Localization.Get("challengeRemain"),
                actionString: Localization.Get("reset"),
                rewardType: RewardType.Gem,
                cost: refillCost,
                confirmCallback: OnConfirmRefillCLick
            );
        }
        else
        {
            Utility.ShowAlertMessageBox(
                title: Localization.Get("reset") + Localization.Get("challengeRemain"),
                message: Localization.Get("challengeNoRemain")
            );
        }
    }

    private void OnConfirmRefillCLick()
    {
        useRefill = refillCost;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        APIRequest.APICall(
            path: APIPath.PVP_Refill,
            method: NetworkHandler.HTTP_METHOD_GET,
            onSucceeded: OnSuccessRefill,
            onFailed: Utility.hideHalfLoadingIndicator
        );
    }

    /// <summary>
    /// Restores the remaining challenges to the limit locally, without reading the response body,
    /// and redraws the counter.
    /// </summary>
    private void OnSuccessRefill(JSONNode responseNode)
    {
        MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeRemain = MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeLimit;
        AdjustChallengeRemain(
            RemainCount: MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeRemain,
            Total: MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeLimit
        );

        GA.RefillPVP(useRefill);
        PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("purchase"), 2.0f, "FFFFFFFF", 10002);
    }

    /// <summary>
    /// Starting a challenge needs a non-empty defense team, a set NavigationPageController and at
    /// least one remaining challenge. Without a defense team, an alert offers to open the defense
    /// team editor through OnBtnDefTeamClick.
    /// </summary>
    private void onBattleBtnClicked(PvPPlayerElement ele)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        if (playerData.battleTeams[playerData.localSetting.PVP_DEF_TeamID].PetList.Count > 0)
        {
            // PVPBattlePage itself not pop-up page
            if (NavigationPageController != null)
            {
                if (playerData.PvPInfo.ChallengeRemain > 0)
                {
                    // Must be set before pushToPVPATKPage, which reads it when building the
                    // battle.
                    _opponentUserId = ele.playerData.UserID;
                    pushToPVPATKPage(ele.playerData);
                }
                else
                {
                    PopupAlert.ShowAlertMessage(Localization.Get("challengeRemain") + Localization.Get("notEnough"), 2.0f, "ff0000", 10002);
                }
            }
        }
        else
        {
            Utility.ShowAlertWithCancel(
                title: "防守隊編輯",
                message: "請先編輯防守隊伍再進行挑戰!",
                onConfirm: () => {
                    OnBtnDefTeamClick();
                }
            );
        }
    }
    #endregion


    /// <summary>
    /// Loads the reward popup prefab under the object named "Camera", with unit scale and centered;
    /// does nothing if that object cannot be found.
    /// </summary>
    public void OnClaimBtnClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        GameObject cameraObj = GameObject.Find("Camera");
        if (cameraObj != null)
        {
            
            GameObject pvpRewardPopupPage = Instantiate(Resources.Load("Prefabs/Pages UI/PVP/PVPRewardPopupPage") as GameObject);
            pvpRewardPopupPage.transform.parent = cameraObj.transform;
            pvpRewardPopupPage.transform.localScale = Vector3.one;
            pvpRewardPopupPage.transform.localPosition = Vector3.zero;
        }
    }

    public void OnSeasonRewardListBtnClicked()
    {

    }

    /// <summary>
    /// Checks the gem balance against coolDownReduceCost before asking for confirmation; with too
    /// few gems it returns without a dialog.
    /// </summary>
    public void OnChallengeCDReduceButtonClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(RewardType.Gem, string.Empty, coolDownReduceCost))
        {
            return;
        }
        Utility.ShowConfirmPurchaseDialog(
            title: Localization.Get("reset") + Localization.Get("challengeCoolDown"),
            actionString: Localization.Get("reset"),
            rewardType: RewardType.Gem,
            cost: coolDownReduceCost,
            confirmCallback:() => {
                ChallengeCDReduce();
            }
        );
    }

    public void ChallengeCDReduce()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        APIRequest.APICall(
            path: APIPath.PVP_CDReduce,
            method: NetworkHandler.HTTP_METHOD_GET,
            onSucceeded: ChallengeCDReduceCallBack,
            onFailed: Utility.hideHalfLoadingIndicator
        );
    }

    /// <summary>
    /// Zeroing the last challenge time makes the next Update see the cooldown as expired. It then
    /// unlocks the opponents and hides the skip button, as long as challenges are still locked.
    /// </summary>
    public void ChallengeCDReduceCallBack(JSONNode node)
    {
        
        lastChallengeTime = 0;
    }
}
