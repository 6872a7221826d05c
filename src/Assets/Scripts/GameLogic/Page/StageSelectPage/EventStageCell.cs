/*
 * Shows one stage entry in a stage list: its banner, name, end time, unlock progress and key cost,
 * taken from the StageObject and the player's time-slot and event-stage data. A stage outside its
 * time slot is greyed and its collider disabled, so it can't be tapped. Selecting the cell pushes
 * a clock tower stage page when event shop content exists for the stage, and a stage selection
 * layer otherwise. Tapping the lock confirms a key cost and posts an unlock request, and the
 * callback updates the cell locally.
 */
using System.Collections;
using UnityEngine;
using SimpleJSON;

public class EventStageCell : MonoBehaviour
{
    public ClockTowerChapter clockTower;
    public UISprite board;
    public UI2DSprite BannerSprite;
    public UITexture BannerImage;
    public UILabel StageTimeLeftLabel;
    public UILabel StageNameLabel;
    public UILabel UnlockRemainLabel;
    public UILabel stageMessage;
    public UISprite m_LockSprite;
    public UISprite m_KeySprite;
    public UILabel m_KeyLabel;
    public UIDragScrollView dragOnBoard;
    public UIDragScrollView dragOnLock;

    public UISprite newBadge;

    private StageObject _stageObj;
    private ClockTowerChapterType _stageType;
    /// <summary>
    /// The player's event-stage record for this stage. It stays null when the stage needs no unlock
    /// or has no record, and the unlock checks treat null as zero unlocks and locked.
    /// </summary>
    private DataEventStage _dEStage;
    /// <summary>
    /// Tint for the banner of a stage that is out of its time slot.
    /// </summary>
    readonly UnityEngine.Color grey = new Color32 (70, 70, 70, 255);

    public StageObject StageObj { get { return _stageObj; } }
    public ClockTowerChapterType StageType
    {
        get { return _stageType; }
        set
        {
            _stageType = value;
            // DailyStage hides the time, unlock and lock widgets, and EventStage shows the time
            // and unlock labels. ImportStage also sets these, so whichever call runs last decides
            // what shows.
            if (_stageType == ClockTowerChapterType.DailyStage)
            {
                StageTimeLeftLabel.gameObject.SetActive(false);
                UnlockRemainLabel.gameObject.SetActive(false);
                m_LockSprite.gameObject.SetActive(false);
            }
            else if (_stageType == ClockTowerChapterType.EventStage)
            {
                StageTimeLeftLabel.gameObject.SetActive(true);
                UnlockRemainLabel.gameObject.SetActive(true);
                m_LockSprite.gameObject.SetActive(false);
            }
        }
    }

    public void ImportStage(StageObject stageObj)
    {
        _stageObj = stageObj;
        // The record is cleared so that a cell reused for another stage keeps none of the previous
        // stage's unlock data.
        _dEStage = null;

		// Banners come from the clock tower's cache; a path that isn't cached leaves the banner
		// empty.
		if(clockTower.bannerDict.ContainsKey(stageObj.BannerFilePath))
		{
			BannerImage.mainTexture = clockTower.bannerDict[stageObj.BannerFilePath];
		}
		else
			BannerImage.mainTexture = null;

        StageNameLabel.text = stageObj.Name;

        // Determine whether the stage timeslot has inside
        bool isOutOfTime = false;

        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

        StageTimeLeftLabel.gameObject.SetActive(false);
        // A stage with no time-slot entry counts as in time, and its end-time label stays hidden.
        if(playerInfo.stageTimeslots.ContainsKey(_stageObj.StageId)){
            PlayerData.Timeslot _ts = playerInfo.stageTimeslots[_stageObj.StageId];

            isOutOfTime = !_ts.inTime();
            PlayerData.Timeslot.Period p = _ts.GetNext();
            if (p != null) {
                // The end time is taken from the next period's end, and the label shows only when
                // such a period exists.
                StageTimeLeftLabel.text = Localization.Get("endTime") + ": " + Converter.ColorString(Utility.TimeLeftStringByDateTime (p.to), EColor.LIGHT_GREEN);
                StageTimeLeftLabel.gameObject.SetActive(true);
            }
        }
			
        board.GetComponent<BoxCollider>().enabled = !isOutOfTime;
        BannerImage.color = isOutOfTime ? grey : Color.white;

        newBadge.gameObject.SetActive(false);
        UnlockRemainLabel.gameObject.SetActive(stageObj.NeedUnlock);
        if (stageObj.NeedUnlock)
        {
            if (MainGameController.RunningGame.playerInfo.DataEventStageList.ContainsKey(stageObj.StageId))
            {
                _dEStage = MainGameController.RunningGame.playerInfo.DataEventStageList[stageObj.StageId];
            }
            // Remaining unlocks are the required amount minus the count done: an amount of 3 with
            // 1 done shows "2/3", and with no record it shows "3/3".
            UnlockRemainLabel.text = Localization.Get("unlockRemain") + ": " + Converter.ColorString((stageObj.UnlockAmount - (_dEStage != null ? _dEStage.UnlockCount : 0)) + "/" + stageObj.UnlockAmount, EColor.LIGHT_GREEN);
            // The lock shows when there is no record or the record says the stage is locked.
            m_LockSprite.gameObject.SetActive(_dEStage != null ? _dEStage.IsLocked : true);

            // The key sprite name is built from the key type plus one, so a key type of 0 gives
            // "key1".
            m_KeySprite.spriteName = "key" + ((int)stageObj.KeyType + 1);
            m_KeyLabel.text = "x " + stageObj.KeyAmount;
        }

        bool hasExtraInfo = false;
        // activeInHierarchy is false while any parent is inactive, so a cell imported while hidden
        // gets the short board.
        hasExtraInfo |= stageMessage.gameObject.activeInHierarchy;
        hasExtraInfo |= UnlockRemainLabel.gameObject.activeInHierarchy;
        hasExtraInfo |= StageTimeLeftLabel.gameObject.activeInHierarchy;
        if (!hasExtraInfo)
        {
            // The board is short when no extra line shows and taller when at least one does.
            board.height = 360;
        }
        else
        {
            board.height = 460;
        }
    }

    public void OnSelected()
    {
        if (MainSceneController.Instance != null)
        {
            Transform container = MainSceneController.Instance._controllerContainer.transform;
            // The stage id picks the page: stages with event shop content open the clock tower
            // page.
            if (ServerSettingManager.SharedManager.dict_EventShopContentSetting.ContainsKey(_stageObj.StageId))
            {
                GameObject go = Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/ClockTowerStagePagePanel")) as GameObject;
                ClockTowerStagePage ctsp = go.GetComponent<ClockTowerStagePage>();
                ctsp.SetStage(_stageObj);
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(ctsp, container, true);
            }
            else
            {
                GameObject go = Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/StageSelectionLayer")) as GameObject;
                StageSelectionLayer stageSelectionLayer = go.GetComponent<StageSelectionLayer>();
                stageSelectionLayer.StageObj = _stageObj;
                stageSelectionLayer.Visible(true);
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(stageSelectionLayer, container, true);
            }
        }
        else
        {
            Utility.Log("MainSceneController not found.");
        }
    }

    public void OnLockScreenClicked()
    {
        // The limit alert shows only when a record exists and its unlock count has reached the
        // required amount. Otherwise the key cost is shown for confirmation.
        if (_stageObj.NeedUnlock && _dEStage != null && _dEStage.UnlockCount >= _stageObj.UnlockAmount)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("unlockRemain")  + Localization.Get("limitReached"), 2, "FFFFFFFF", ErrorLevel.ShowIgnoreWhilePage, false);
        }
        else
        {
            RewardData unlockKeyCost = new RewardData();
            unlockKeyCost.RewardType = RewardType.Item;
            unlockKeyCost.AssetId = _stageObj.KeyID;
            unlockKeyCost.Value = _stageObj.KeyAmount;
        
            Utility.ShowConfirmUnlockDialog(Localization.Get("unlockMsg"), Localization.Get("unlock"), unlockKeyCost, OnConfirmUnlockClicked);
        }
    }

    private void OnConfirmUnlockClicked()
    {
        Hashtable data = new Hashtable();
        data.Add("stage_id", _stageObj.StageId);
        APIRequest.APICall(APIPath.UnlockStage, NetworkHandler.HTTP_METHOD_POST, data, OnUnlockStageCallback);
    }

    private void OnUnlockStageCallback(JSONNode response)
    {
        // The response is not read. The remaining count is worked out from the stored record plus
        // this one unlock: an amount of 3 with 1 done shows "1/3", and with no record it shows
        // "2/3".
        UnlockRemainLabel.text = Localization.Get("unlockRemain") + ": " + Converter.ColorString((_stageObj.UnlockAmount - (_dEStage != null ? _dEStage.UnlockCount + 1 : 1)) + "/" + _stageObj.UnlockAmount, EColor.LIGHT_GREEN);
        m_LockSprite.gameObject.SetActive(false);
        // The spent keys are taken from the local player data to match the server-side unlock.
        MainGameController.RunningGame.playerInfo.ReduceAsset(RewardType.Item, _stageObj.KeyID, _stageObj.KeyAmount);
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
        StartCoroutine(AnimationManager.PlayLevelUpAnimation(gameObject.transform, 0.1f, Vector3.zero, 2000));
        
        // While the tutorial step isn't done, a forced finger points at this cell and hides when
        // the player taps.
        if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.StageClockTowerBattle1).AsBool())
        {
            PagesManager pageManager = MainGameController.RunningGame.pageManager;
            pageManager.TutorialControl.ShowFingerOnTarget(GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () =>
            {
                pageManager.TutorialControl.Hide();
            });
        }
    }
}
