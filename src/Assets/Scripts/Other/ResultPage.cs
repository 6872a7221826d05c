/*
 * Drives the post-battle result screen. A host fills the public fields (rewards, exp, coin and PvP
 * deltas, the rank-up JSON node, newly completed mission ids and the callbacks) and IsWin, and
 * these must be set before Start runs because Start reads them. Start fills the labels and picks
 * either a PvP layout or a mission checklist, then begins a coroutine chain that runs in a fixed
 * order. The chain stamps newly completed missions, animates the player exp bar and spawns reward
 * icons; a rank-up popup, a friend-request prompt and fragment tips may then appear before the
 * confirm buttons are shown. The clickedConfirm and clickedRetry flags let each button act once
 * until showConfirmButton resets them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SimpleJSON;

public class ResultPage : MonoBehaviour {
	[SerializeField] private GameObject addExpObj;
	[SerializeField] private GameObject addCoinsObj;
	[SerializeField] private GameObject addPVPScoreObj;
	[SerializeField] private GameObject addPVPRankingObj;
	[SerializeField] private GameObject _pvpRankObj;
	
	/// <summary>
	/// PvP rank bar and its "score/max" text, both set by AdjustPointBar.
	/// </summary>
	[SerializeField] protected UIProgressBar m_PointBar;
	[SerializeField] protected UILabel m_PointLabel;


	/// <summary>
	/// Set to the same rank as addScoreRankIcon in AdjustRankIcon.
	/// </summary>
	[SerializeField] protected RankIconModule m_ModRankIcon;
	
	[SerializeField] private UILabel addExpLabel;
	[SerializeField] private GameObject _rewardsObj;
    [SerializeField]
	private GameObject _suggestionObj;
	public RankIconModule addScoreRankIcon;
	
	[SerializeField] private UILabel addCoinsLabel;
	[SerializeField] private UILabel addPVPScoreLabel;
	[SerializeField] private UILabel addPVPRankingLabel;
	[SerializeField] private UILabel levelLabel;
	/// <summary>
	/// During _expBarProgressAnimation, _currentExpLabel counts up to the exp total and
	/// _addExpLabel counts up to the exp gained in this battle.
	/// </summary>
	[SerializeField] private NumberLabel _currentExpLabel, _addExpLabel;
	[SerializeField] private UILabel _nextLevelExpLabel;
	[SerializeField] private UILabel _retryAPCostLabel;
	[SerializeField] private AnimatedProgressBar _expBar;
	
	[SerializeField] private UIGrid _rewardGrid;
	/// <summary>
	/// _missionResultsGrid is hidden on a loss and in PvP.
	/// </summary>
	[SerializeField] private UIGrid _petsGrid, _missionResultsGrid, _btnsGrid;
	/// <summary>
	/// Cells are matched to the battle's missions by position; missions beyond the list's count get
	/// no cell.
	/// </summary>
	[SerializeField] private List<MissionResultCell> _missionResults;
	
	[SerializeField] GameObject _itemIconPrefab;
	[SerializeField] GameObject _missonResultCellPrefab;
	[SerializeField] GameObject _fragmentCollectTipsPrefab;
	
	/// <summary>
	/// Read by showReward; entries whose RewardType is NONE get no icon.
	/// </summary>
	public List<RewardData> rewards = new List<RewardData>();
	public List<GameEngine_Pet.PetSerializedData_v2> teamPets = new List<GameEngine_Pet.PetSerializedData_v2>();
	/// <summary>
	/// Keys are mission ids completed in this battle. Only the presence of a key is checked here;
	/// the int values are not read.
	/// </summary>
	public Dictionary<string, int> NewCompletedMissionIds = new Dictionary<string, int>();

	private List<PetIconController_v2> _petLevelUpIcons = new List<PetIconController_v2>();
    /// <summary>
    /// showConfirmButton activates only one of these: button2, with the retry AP cost, for eligible
    /// normal battles, and button1 otherwise.
    /// </summary>
    public UIWidget button1,
        button2;
    public GameObject _confirmBtn, _retryBtn;
    public bool clickedConfirm;
    public bool clickedRetry;
    public UILabel StageNameLabel, StageNumberLabel;
    /// <summary>
    /// OnConfirmed fires from OnConfirmClicked. OnRetry fires once from OnRetryClicked and is then
    /// cleared.
    /// </summary>
    public delegate void OnResultPageConfirmed();
    public OnResultPageConfirmed OnConfirmed;
    public OnResultPageConfirmed OnRetry;

    public UIButton btnSuggestSummon;
    public UIButton btnSuggestPowerUp;
    public UI2DSprite eventPointIcon;
    public UILabel eventPointLabel;
    public UIGrid currencyGrid;
    /// <summary>
    /// The setter also switches panels: a win shows rewards, and a loss shows suggestions and hides
    /// the mission grid. The serialized objects must therefore be assigned before IsWin is set.
    /// </summary>
    public bool IsWin
    {
        get
        {
            return _isWin;
        }

        set
        {
            _isWin = value;
            if(value)
            {
                _rewardsObj.SetActive(true);
                _suggestionObj.SetActive(false);
            }
            else
            {
                _rewardsObj.SetActive(false);
                _suggestionObj.SetActive(true);
                _missionResultsGrid.gameObject.SetActive(false);
            }
        }
    }
	/// <summary>
	/// Added to the player's cached ELO score in Start when the battle is PvP.
	/// </summary>
	public int AddPVPScoreValue;
	public int AddRankingValue;
	public int AddExpValue;
    public int AddPetExpValue;
	public int AddCoinValue;
    public int addEventPoint;
    public string stageID;

	/// <summary>
	/// Shape as read in this class: "old" and "new" hold "lv" and "exp", and "base" is an array of
	/// [levelBaseExp, expSpan] pairs, one per level touched, so Count - 1 is the number of
	/// level-ups. When this is null, the exp bar is filled from playerInfo and no exp animation
	/// runs.
	/// </summary>
	public SimpleJSON.JSONNode UserRankUpNode;

    /// <summary>
    /// Set only when "base" holds more than one entry; showReward uses it to choose between the
    /// rank-up popup and checkAddFriend.
    /// </summary>
    private bool _hasLevelUp;
    /// <summary>
    /// Sets the visual state and also turns the BoxCollider on or off, so a disabled button stops
    /// receiving clicks as well as turning grey. A null button is ignored.
    /// </summary>
    public void ButtonEnable(UIButton btn, bool isEnable)
    {
        if(btn != null)
        {
            Color newColor = isEnable ? Color.white : Color.gray;
            btn.defaultColor = Color.white;


            btn.disabledColor = Color.gray;
            if(isEnable)
            {
                btn.SetState(UIButtonColor.State.Normal, false);
            }
            else
            {
                btn.SetState(UIButtonColor.State.Disabled, false);
            }
            BoxCollider col = btn.GetComponent<BoxCollider>();
            if(col != null)
            {
                col.enabled = isEnable;
            }
        }
    }
	// Use this for initialization
	void Start ()
	{
        // text fields
        if (UserRankUpNode != null)
        {
            // Example: base [[1000, 500]] with old exp 1200 gives a next-level label of 1500 and a
            // bar at (1200 - 1000) / 500 = 0.4. Here the current label shows the absolute exp
            // total.
            levelLabel.text = UserRankUpNode["old"]["lv"].Value;
            _currentExpLabel.setNumber(Mathf.Max(0, UserRankUpNode["old"]["exp"].AsInt));         
            _nextLevelExpLabel.text = Mathf.Max(0, UserRankUpNode["base"][0][1].AsInt + UserRankUpNode["base"][0][0].AsInt).ToString();

           
            _expBar.setProgress(Mathf.Clamp01((UserRankUpNode["old"]["exp"].AsFloat - UserRankUpNode["base"][0][0].AsFloat) / UserRankUpNode["base"][0][1].AsFloat), 0);
        }
        else
        {
            // Fallback path: the labels show exp within the current level. Example: level base
            // 1000, next base 1500 and exp 1200 give a label of 200, a next label of 500 and a bar
            // at 0.4. Clamp01 keeps the bar within 0..1.
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            levelLabel.text = playerInfo.Level.ToString();
            _currentExpLabel.setNumber(Mathf.Max(0, (int)(playerInfo.ExpAmount - playerInfo.CurrentLevelBaseExp)));
            _nextLevelExpLabel.text = Mathf.Max(0, playerInfo.NextLevelBaseExp - playerInfo.CurrentLevelBaseExp).ToString();
            _expBar.setProgress(Mathf.Clamp01((float)(playerInfo.ExpAmount - playerInfo.CurrentLevelBaseExp) / (playerInfo.NextLevelBaseExp - playerInfo.CurrentLevelBaseExp)), 0);
        }
        // The event-point icon is looked up from stageID only when no sprite was assigned in
        // advance.
        if (addEventPoint > 0)
        {
            eventPointLabel.text = addEventPoint.ToString();
            if(eventPointIcon.sprite2D == null)
            {
                eventPointIcon.sprite2D = Converter.GetEventPointIcon(stageID);
            }
        }
        else
        {
            // With no event points, the icon's container is hidden and moved directly under this
            // page before currencyGrid.Reposition lays out the grid.
            eventPointIcon.transform.parent.gameObject.SetActive(false);

            eventPointIcon.transform.parent.parent = this.transform;
        }
        currencyGrid.Reposition();
        // PVP Score
		// PvP Rank
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
        if (battle != null)
        {
            // The PvP layout hides the exp, coin and mission rows. The score label starts fully
            // transparent so that _expBarProgressAnimation can fade it in.
            if (battle.IsPVPBattle)
            {
                _missionResultsGrid.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                addExpObj.SetActive(false);
                addCoinsObj.SetActive(false);
                addPVPScoreObj.SetActive(true);

				_pvpRankObj.SetActive(true);

				addPVPScoreLabel.alpha = 0.0f;
                // Example: -15 is shown as "- 15" in red, and 15 as "+ 15".
                if (AddPVPScoreValue >= 0)
                {
                    addPVPScoreLabel.text = "+ " + AddPVPScoreValue;
                }
                else
                {
                    addPVPScoreLabel.text = "- " + Mathf.Abs(AddPVPScoreValue);
                    addPVPScoreLabel.color = Color.red;
                }
				// Add ranking count
				if (AddRankingValue >= 0) 
				{
					addPVPRankingLabel.text = "+ " + AddRankingValue;
				} 
				else 
				{
					addPVPRankingLabel.text = "- " + Mathf.Abs(AddRankingValue);
					addPVPRankingLabel.color = Color.red;
				}
                PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
                if (playerInfo != null)
                {
                    // Updates the cached ELO locally, then derives rank and bar from the new
                    // value. Example: 1480 + 25 = 1505, shown against that rank's maximum point.
                    playerInfo.PvPInfo.ELOScore += AddPVPScoreValue;
                    PvPData.ERank rank = Converter.EloScoreToRank(playerInfo.PvPInfo.ELOScore);
                    AdjustPointBar((int)playerInfo.PvPInfo.ELOScore, Converter.GetRankMaxPoint(rank));
                    AdjustRankIcon(rank);
                }

            }
            else
            {
                int index = 0;
                PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
                // A battle with no missions hides every mission cell.
                if (battle.Meta.Missions.Count == 0)
                {
                    foreach (MissionResultCell _missionResult in _missionResults)
                        _missionResult.gameObject.SetActive(false);
                }
                else
                {
                    // Walks the player's battle_mission meta as chapter, then battle, then an
                    // array of cleared mission serial ids. The result stays null if this battle
                    // has no record.
                    JSONArray clearMissionsArray = null;
                    foreach (KeyValuePair<string, JSONNode> dic in playerInfo.MetaNode["battle_mission"].JSONDict)
                    {
                        if (dic.Key == battle.ChapterId)
                        {
                            foreach (KeyValuePair<string, JSONNode> dic2 in dic.Value.JSONDict)
                            {
                                if (dic2.Key == battle.BattleId)
                                {
                                    clearMissionsArray = dic2.Value.AsArray;
                                }
                            }
                        }
                    }
                    // A mission already in the cleared array is marked Got unless it appears in
                    // NewCompletedMissionIds. Those missions are left for
                    // missionCompletionAnimation to mark Just_Get.
                    foreach (GameEngine_Battle.BattleMission mission in battle.Meta.Missions)
                    {
                        if (index < _missionResults.Count)
                        {
                            _missionResults[index].ImportMission(mission);
                            bool completeBefore = false;
                            if (clearMissionsArray != null)
                            {
                                foreach (var md in clearMissionsArray)
                                {
                                    if (md.Value == mission.SerialId && !NewCompletedMissionIds.ContainsKey(mission.MissionId))
                                    {
                                        completeBefore = true;
                                        break;
                                    }
                                }
                            }
                            if(completeBefore)
                            {
                                _missionResults[index].Status = MissionResultCell.MissionStatus.Got;
                            }
                        }
                        else
                        {
                            break;
                        }
                        index++;
                    }
                }
            }
        }
        addExpLabel.text = "+ " + AddExpValue;
        // AddMissingComponent adds a NumberLabel when none exists, so the coin amount normally
        // counts up from 0. The plain text fallback is used only if no component comes back.
        NumberLabel cLabel = addCoinsLabel.gameObject.AddMissingComponent<NumberLabel>();
        if(cLabel != null)
        {
            cLabel.setNumber(0);
            cLabel.setNumberTo(AddCoinValue, SoundManger.SoundEffectType.None);
        }
        else
        {
            addCoinsLabel.text = "+ " + AddCoinValue;
        }
        // Before the tutorial reaches RetryOrConfirm, the suggestion buttons are greyed out;
        // OnSuggestPetEnhance and OnSuggestSummon also return early in that case.
        if(TutorialManager.CurrentTutorial.CurrentTutorialStep() < TutorialStepID.RetryOrConfirm)
        {
            ButtonEnable(btnSuggestPowerUp, false);
            ButtonEnable(btnSuggestSummon, false);
        }


        StartCoroutine(missionCompletionAnimation());
	}

	// Update is called once per frame
	void Update ()
	{

	}

	// Public method
    public void AdjustPointBar(int score, int maxScore)
    {
        // Multiplying by 1f forces float division. Example: 1505 and 2000 give a value of 0.7525
        // and the label "1505/2000".
        m_PointBar.value = (1f * score) / maxScore;
        m_PointLabel.text = score + "/" + maxScore;
    }
    public void AdjustRankIcon(PvPData.ERank rank)
    {
        m_ModRankIcon.Rank = rank;
		addScoreRankIcon.Rank = rank;
    }
	/// <summary>
	/// After 0.1 s, sets each newly completed mission's cell to Just_Get, pausing 0.3 s after each
	/// one, using the same position matching as Start. It then continues with the exp animation
	/// when a rank-up node exists, or goes straight to petExpAnimation.
	/// </summary>
	private IEnumerator missionCompletionAnimation()
	{
		yield return new WaitForSeconds(0.1f);
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		if (battle != null) 
		{
			int index = 0;
			foreach (GameEngine_Battle.BattleMission mission in battle.Meta.Missions)
			{
                if (index < _missionResults.Count)
                {
                    if(NewCompletedMissionIds.ContainsKey(mission.MissionId))
                    {
                        _missionResults[index].Status = MissionResultCell.MissionStatus.Just_Get;
                        yield return new WaitForSeconds(0.3f);
                    }
                }
                else
                {
                    break;
                }
                index++;
			}
		}

        if (UserRankUpNode != null)
            StartCoroutine(_expBarProgressAnimation());
        else
            StartCoroutine(petExpAnimation());

		yield break;
	}
    /// <summary>
    /// In PvP, which is detected by the active score object, this only fades the score label in
    /// over 0.5 s. Otherwise each "base" entry except the last is a finished level, and the last
    /// entry gives the final partial fill.
    /// </summary>
    private IEnumerator _expBarProgressAnimation()
    {
        if(addPVPScoreObj.gameObject.activeSelf)
        {
            TweenAlpha.Begin(addPVPScoreLabel.gameObject, 0.5f, 1);
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(petExpAnimation());
        }
        else
        {
            float animationTime = 1.5f;
            if (UserRankUpNode["base"].Count > 1)
            {
                // base's count is level-ups
                int levelUp = 0;
                // Example: old lv 5, exp 1200, base [[1000,500],[1500,600]]. One pass fills the
                // bar to 1, counts the current label to 1500 and the gained label to 300, waits
                // 0.9 s, shows level 6 and resets the bar.
                for (levelUp = 0; levelUp < UserRankUpNode["base"].Count - 1; ++levelUp)
                {
                    _expBar.setProgress(1, animationTime * 0.5f);
                    _currentExpLabel.setNumberTo(Mathf.Max(0, UserRankUpNode["base"][levelUp][0].AsInt + UserRankUpNode["base"][levelUp][1].AsInt), SoundManger.SoundEffectType.battle_result_add_exp);
                    _addExpLabel.setNumberTo(Mathf.Max(0, UserRankUpNode["base"][levelUp][0].AsInt + UserRankUpNode["base"][levelUp][1].AsInt - UserRankUpNode["old"]["exp"].AsInt), SoundManger.SoundEffectType.None);
                    _nextLevelExpLabel.text = Mathf.Max(0, UserRankUpNode["base"][levelUp][0].AsInt + UserRankUpNode["base"][levelUp][1].AsInt).ToString();

                    // The 0.9 s wait outlasts the 0.75 s fill, so the bar completes before it is
                    // reset.
                    yield return new WaitForSeconds(animationTime * 0.6f);
                    levelLabel.text = (UserRankUpNode["old"]["lv"].AsInt + levelUp + 1).ToString();
                    _expBar.setProgress(0, 0);
                }
                levelUp = UserRankUpNode["base"].Count - 1;
                // Continuing the example with new exp 1800: progress is (1800 - 1500) / 600 = 0.5,
                // so the fill takes 0.75 s, the labels end at 1800 and 600, and the next-level
                // label shows 2100.
                float progress = Mathf.Clamp01((float)(UserRankUpNode["new"]["exp"].AsInt - UserRankUpNode["base"][levelUp][0].AsInt) / (float)UserRankUpNode["base"][levelUp][1].AsInt);
                _expBar.setProgress(progress, animationTime * progress);
                _currentExpLabel.setNumberTo(Mathf.Max(0, UserRankUpNode["new"]["exp"].AsInt), SoundManger.SoundEffectType.battle_result_add_exp);
                _addExpLabel.setNumberTo(Mathf.Max(0, UserRankUpNode["new"]["exp"].AsInt - UserRankUpNode["old"]["exp"].AsInt), SoundManger.SoundEffectType.None);
                _nextLevelExpLabel.text = Mathf.Max(0, UserRankUpNode["base"][levelUp][0].AsInt + UserRankUpNode["base"][levelUp][1].AsInt).ToString();
                _hasLevelUp = true;

                yield return new WaitForSeconds(animationTime * progress);
                StartCoroutine(petExpAnimation());
            }
            else
            {
                // Without a level-up, the bar fills once in a time scaled by its progress, and the
                // chain waits the full 1.5 s before continuing.
                float toProgress = Mathf.Clamp01((float)(UserRankUpNode["new"]["exp"].AsInt - UserRankUpNode["base"][0][0].AsInt) / (float)UserRankUpNode["base"][0][1].AsInt);
                _expBar.setProgress(toProgress, animationTime * toProgress);
                _currentExpLabel.setNumberTo(Mathf.Max(0, UserRankUpNode["new"]["exp"].AsInt), SoundManger.SoundEffectType.battle_result_add_exp);
                _addExpLabel.setNumberTo(Mathf.Max(0, UserRankUpNode["new"]["exp"].AsInt - UserRankUpNode["old"]["exp"].AsInt), SoundManger.SoundEffectType.None);

                yield return new WaitForSeconds(animationTime);
                _nextLevelExpLabel.text = Mathf.Max(0, UserRankUpNode["base"][0][0].AsInt + UserRankUpNode["base"][0][1].AsInt).ToString();
                StartCoroutine(petExpAnimation());
            }
        }
    }
	/// <summary>
	/// Only waits 0.2 s before starting showReward; no pet exp is animated here.
	/// </summary>
	private IEnumerator petExpAnimation()
	{
        yield return new WaitForSeconds(0.2f);
		StartCoroutine(showReward());
		yield break;
	}

    private IEnumerator showReward()
    {
        for(int i = 0; i < rewards.Count;++i)
        {
            var reward = rewards[i];
            if(reward.RewardType != RewardType.NONE)
            {
                // Each icon is parented under the reward grid at z -10. Reposition runs once,
                // after all icons are added.
                GameObject petIconObj = Instantiate(_itemIconPrefab) as GameObject;
                petIconObj.transform.parent = _rewardGrid.transform;
                petIconObj.transform.localPosition = new Vector3(0, 0, -10f);
                petIconObj.transform.localScale = Vector3.one;

                var rewardCtrl = petIconObj.GetComponent<RewardIconController>();
                rewardCtrl.SetupRewardData(reward);
            }
        }
        _rewardGrid.Reposition();


        yield return new WaitForSeconds(0.5f);
		// A level-up opens the rank-up popup, whose close callback resumes the chain at
		// checkAddFriend.
		if (_hasLevelUp) {
			showLevelUp ();
        } else {
			checkAddFriend ();
        }
        yield return null;
    }

    /// <summary>
    /// The popup is parented to this page's parent rather than to the page, and placed at z -100.
    /// </summary>
    private void showLevelUp()
    {
        GameObject rankUpInst = GameObject.Instantiate(Resources.Load("Prefabs/Other/RankUp") as GameObject) as GameObject;
        rankUpInst.transform.parent = gameObject.transform.parent;
        rankUpInst.transform.localPosition = new Vector3(0, 0, -100);
        rankUpInst.transform.localScale = Vector3.one;
        rankUpInst.GetComponent<RankUp>().UserAddExpNode = UserRankUpNode;
        rankUpInst.GetComponent<RankUp>().rankupClosed = checkAddFriend;
        SoundManger.PlaySound(SoundManger.SoundEffectType.battle_acc_rank_up);
    }

    /// <summary>
    /// Offers a friend request only after a win with no bots and with a selected teammate who is
    /// not a friend and has no pending request. With the popup, ShowFragmentCollectTips is
    /// scheduled from the popup's callback; the other paths schedule it directly. Invoke finds
    /// methods by name string, so renaming them would break these calls.
    /// </summary>
    private void checkAddFriend()
    {
        if (IsWin
         && GameEngine_Battle.BattleManager.GetCurrentBattle().BotList == null)
        {
            TeamateData checkVal = MainGameController.RunningGame.playerInfo.selectedTeamateData;

            if (checkVal != null
                && checkVal.playerType == PlayerData.PlayerDataType.NotFriend
                && checkVal.FdStatus != TeamateData.FriendRequestStatus.PENDING)
            {
                GameObject confirmPopup = GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/Result/AddFDConfirmPopup") as GameObject) as GameObject;
                confirmPopup.transform.parent = gameObject.transform.parent;
                confirmPopup.transform.localPosition = new Vector3(0, 0, -100);
                confirmPopup.transform.localScale = Vector3.one;
                AddFDPopup interactive = confirmPopup.GetComponent<AddFDPopup>();
                if(interactive != null)
                {
                    interactive.importPlayerData(checkVal, addFD, delegate() {
                        Invoke("ShowFragmentCollectTips", 0.5f);
                    });
                }
            }
            else
            {
                Invoke("ShowFragmentCollectTips", 0.5f);
            }
        }
        else
        {
            Invoke("ShowFragmentCollectTips", 0.5f);
        }
    }

    /// <summary>
    /// Sends the friend request as a GET with user_id. On success the teammate is marked PENDING,
    /// so checkAddFriend will not prompt for it again. A failure only hides the loading indicator.
    /// </summary>
    private void addFD(TeamateData sender)
    {
        Hashtable json = new Hashtable();
        json.Add("user_id", sender.UserID);
        APIRequest request = new APIRequest(APIPath.AddFdRequest, NetworkHandler.HTTP_METHOD_GET, json);
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequester apiRequester = APIRequester.Instance;
        apiRequester.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode) {
            Utility.hideHalfLoadingIndicator();
            sender.FdStatus = TeamateData.FriendRequestStatus.PENDING;
        }, delegate (WWW www, APIError apiError){
            Utility.hideHalfLoadingIndicator();
        });
    }

    private void ShowFragmentCollectTips()
    {
        const string baseID = "1055";
        GameEngine_Battle.BattleObject currBattle = GameEngine_Battle.BattleManager.GetCurrentBattle();
        GameEngine_Pet.CharacterBaseInfo_v2 petBaseInfo = ServerSettingManager.SharedManager.dict_AllPetBaseInfo[baseID];
        // Tips are shown only in chapter "1", while the pet with id baseID has no serial data or a
        // star ID of -1, and while its starSoul is below the spirit its rarity setting needs at
        // star -1. In every other case the chain goes straight to showConfirmButton.
        if (currBattle.ChapterId == "1"
        && (petBaseInfo.SerialPetData == null || petBaseInfo.SerialPetData.starData.ID == -1)
        && petBaseInfo.starSoul < ServerSettingManager.SharedManager.dict_AllPetRaritySettings[petBaseInfo.rarity][petBaseInfo.SerialPetData != null ? petBaseInfo.SerialPetData.starData.ID : -1].PetSpiritNeeded)
        {
            // Do nothing
        }
        else
        {
            showConfirmButton();
            return;
        }
        int fgCount = 0;
        // Adds up fragment rewards for that pet, counting only missions marked Just_Get in this
        // battle.
        foreach (MissionResultCell missionCell in _missionResults)
        {
            if(missionCell != null
            && missionCell.Status == MissionResultCell.MissionStatus.Just_Get
            && missionCell.RewardData.RewardType == RewardType.PetFragment
            && missionCell.RewardData.AssetId == baseID)
            {
                fgCount += missionCell.RewardData.Value;
            }
        }
        if (fgCount == 0)
        {
            showConfirmButton();
            return;
        }
        // The tips panel is a child of this page. Its next-step button confirms the result, and
        // the confirm button is still scheduled 0.5 s later either way.
        GameObject fgTipsInst = GameObject.Instantiate(_fragmentCollectTipsPrefab) as GameObject;
        fgTipsInst.transform.SetParent(transform);
        fgTipsInst.transform.localPosition = Vector3.zero;
        fgTipsInst.transform.localScale = Vector3.one;
        FragmentCollectTips fgCollectTips = fgTipsInst.GetComponent<FragmentCollectTips>();
        fgCollectTips.Setup(petBaseInfo, fgCount, () => {
            OnConfirmClicked(fgCollectTips.m_NextStepBtnModule.Btn);
        });
        Invoke("showConfirmButton", 0.5f);
    }

    private void showConfirmButton()
    {
        GameEngine_Battle.BattleObject battleObj = GameEngine_Battle.BattleManager.GetCurrentBattle();

        // Retry is offered only for normal, non-explore battles outside clock-tower chapters, and
        // only after the tutorial has ended.
        if (battleObj != null && battleObj.IsNormalBattle && !battleObj.IsExplore
        && TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.Ended
        && !CoreGameHelper.IsClockTowerChaper(battleObj.ChapterId))
        {
            _retryAPCostLabel.text = battleObj.Meta.ApCost.ToString();
            button2.gameObject.SetActive(true);
        }
        else
        {
            button1.gameObject.SetActive(true);
        }
        // Resetting both flags here is what lets the confirm and retry buttons respond once.
        clickedConfirm = false;
        clickedRetry = false;
        MainGameController.RunningGame.gameplayBackToMenu = true;
        _confirmBtn.SetActive(true);
    }


    bool _isWin;

    private static APIRequester.OnAPIFailedResponse agd;

    public void OnConfirmClicked(UIButton sender)
    {
		// The flag is set even when OnConfirmed is null. In that case the click is used up, and
		// later clicks are ignored until showConfirmButton resets the flag.
		if (!clickedConfirm) {
			clickedConfirm = true;
			if (OnConfirmed != null)
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

                TutorialStepID currStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
                // Only the first matching tutorial branch runs. Some branches show a guide text
                // and call OnConfirmed when it is dismissed; the GodPetSummon and clock-tower
                // branches do not call OnConfirmed at all.
                if (IsWin && currStep == TutorialStepID.AchievementReard)
                {
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["6.01.0"], GuideDialogPosition.Bottom, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        OnConfirmed();
                    });
                }
                else if (IsWin && currStep == TutorialStepID.GodPetSummon)
                {
                    // Do nothing
                }
                else if (IsWin && currStep == TutorialStepID.DifficultModeIntro)
                {
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["8.00.0"], GuideDialogPosition.Bottom, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        OnConfirmed();
                    });
                }
                else if(IsWin && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.GuildIntro).AsBool()
                && GameEngine_Battle.BattleManager.GetCurrentBattle().BattleId == ETutorial.TUTORIAL_MAP_1_POINT_10_BATTLE_2_ID)
                {
                    // Guild intro Tut
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["10.00.0"], GuideDialogPosition.Bottom, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        OnConfirmed();
                    });
                }
                else if(IsWin && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPIntro).AsBool()
                    && GameEngine_Battle.BattleManager.GetCurrentBattle().BattleId == ETutorial.TUTORIAL_MAP_2_POINT_3_BATTLE_2_ID)
                {
                    // The PVPIntro step is saved first; the guide text and OnConfirmed follow in
                    // that step's completion callback.
                    TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PVPIntro, true.ToString(), delegate (bool success)
                    {
                        GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["904.1"], GuideDialogPosition.Bottom, delegate ()
                        {
                            GuideDialog.DismissGuideText();
                            OnConfirmed();
                        });
                    });
                }
                else if(IsWin && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.StageClockTowerBattle1).AsBool()
                        && GameEngine_Battle.BattleManager.GetCurrentBattle().BattleId == ETutorial.TUTORIAL_CLOCK_TOWER_ID)
                {
                    // Do nothing
                }
                else if (IsWin && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.DifficultModeBattleResult).AsBool()
                        && GameEngine_Battle.BattleManager.GetCurrentBattle().BattleId == "15")
                {
                    // After the text is dismissed, the step is saved behind a loading indicator,
                    // and OnConfirmed runs only once the save callback returns.
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["8.01.0"], GuideDialogPosition.Bottom, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        Utility.showLoadingIndicator(false, 0.5f);
                        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.DifficultModeBattleResult, true.ToString(), delegate (bool success)
                        {
                            Utility.hideHalfLoadingIndicator();
                            OnConfirmed();
                        });
                    });
                }
                else
                {
                    OnConfirmed();
                }
			}
		}
    }

    public void OnRetryClicked(UIButton sender)
    {
        if (!clickedRetry)
        {
            clickedRetry = true;
            // The sender is disabled, and OnRetry is nulled after it is invoked, so a retry cannot
            // fire twice even after showConfirmButton resets the flag.
            sender.isEnabled = false;
            if (OnRetry != null)
            {
                MainGameController.postBattleStory = null;
                SoundManger.PlaySound(SoundManger.SoundEffectType.battle_retry_btn_click);
                OnRetry();
                OnRetry = null;
            }
        }
	}


    /// <summary>
    /// Records the page to restore, then goes through OnConfirmClicked so that the same tutorial
    /// routing and OnConfirmed callback apply.
    /// </summary>
    public void OnSuggestPetEnhance()
    {
        if(TutorialManager.CurrentTutorial.CurrentTutorialStep() < TutorialStepID.RetryOrConfirm)
        {
            return;
        }
        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PetDetail_Summoned;
        OnConfirmClicked(_confirmBtn.GetComponent<UIButton>());
    }

    public void OnSuggestSummon()
    {
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() < TutorialStepID.RetryOrConfirm)
        {
            return ;
        }
        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.Summon;
        OnConfirmClicked(_confirmBtn.GetComponent<UIButton>());
    }
}
