/*
 * Shows the daily quest activity track: a progress bar, a point label and a row of reward boxes
 * built from the server's activity settings and the running game's activity data. SetRewardBoxData
 * sets each box's id, threshold label, click handler and state, and sets the bar's maximum to the
 * highest threshold. It then stores the current score, animating the difference on every call
 * after the first. Clicking a box opens a reward popup; its claim callback marks that box opened
 * and asks the quest manager to refresh activity, and the mission page's notification signs are
 * updated after that.
 */
using UnityEngine;

using System.Collections;
using SimpleJSON;

public class DailyActivityProgress : MonoBehaviour
{
    [SerializeField] protected UIProgressBar m_ProgressBar;
    [SerializeField] protected UILabel       m_Title;
    [SerializeField] protected UILabel       m_CurrentDonatePoint;

    public System.Collections.Generic.List<RewardBoxModule> m_BoxList;
    [SerializeField] protected GameObject    m_PopupPref;
    [SerializeField] protected HUDText       m_FloatingText;

    /// <summary>
    /// Both limits are overwritten on each SetRewardBoxData call: the stage count becomes the
    /// settings list size and the score becomes the largest target score.
    /// </summary>
    private int                              MAX_ACTIVITY_REWARD_STAGE = 4;           
    private int                              MAX_ACTIVITY_SCORE = 120;
    private int                              _currentDonation;

    private JSONNode                         _rewardData;
    public JSONNode                          rewardData
    {
        get { return _rewardData; }
    }

    /// <summary>
    /// Received wins over available, so a claimed box shows Opened even when the score also reaches
    /// it; neither flag gives Closed.
    /// </summary>
    private RewardBoxModule.RewardBoxState getState(bool available, bool received)
    {
        RewardBoxModule.RewardBoxState state = RewardBoxModule.RewardBoxState.Closed;
        if (received)
        {
            state = RewardBoxModule.RewardBoxState.Opened;
        }
        else if (available)
        {
            state = RewardBoxModule.RewardBoxState.Reached;
        }
        return state;
    }

    private void Awake()
    {

    }

    /// <summary>
    /// Each call adds to the current sorting orders instead of setting them, so calling it twice
    /// raises them twice. It reads m_BoxList[0], so the list must not be empty.
    /// </summary>
    public void DidAppear()
    {
        ((UIPanel)transform.parent.GetComponent<UIPanel>()).sortingOrder++;
        ((UIPanel)m_BoxList[0].transform.parent.GetComponent<UIPanel>()).sortingOrder+=2;
        for(int a = 0 ; a < m_BoxList.Count; a++)
        {
            ((ParticleSystemRenderer)m_BoxList[a].m_Particle.GetComponent<ParticleSystemRenderer>()).sortingOrder += 2;
        }
    }

    public int CurrentActivityPoint
    {
        get { return _currentDonation; }
        set {_currentDonation = value;
            SetProgressBar(_currentDonation);
            m_CurrentDonatePoint.text = _currentDonation + string.Empty; }
    }

    public void SetProgressBar(int value)
    {
        m_ProgressBar.value = 1.0f*value / MAX_ACTIVITY_SCORE;
    }

    bool isFirstSetup = true;
    public void SetRewardBoxData()
    {
        // The loop below indexes m_BoxList by this count, so the list must hold at least as many
        // boxes as there are settings.
        MAX_ACTIVITY_REWARD_STAGE = ServerSettingManager.SharedManager.dailyQuestActivitySettingList.Count;
        // Reset to 0 so the loop leaves the largest target score here, e.g. targets 20, 60 and 120
        // give 120.
        MAX_ACTIVITY_SCORE = 0;

        DailyQuestActivityData dailyQuestActivityData = MainGameController.RunningGame.dailyQuestActivityData;

        if (MAX_ACTIVITY_REWARD_STAGE > 0)
        {
            for (int i = 0; i < MAX_ACTIVITY_REWARD_STAGE; i++)
            {
                DailyQuestActivitySetting setting = ServerSettingManager.SharedManager.dailyQuestActivitySettingList[i];

                m_BoxList[i].ID = setting.id;
                m_BoxList[i].LabelString =setting.targetScore.ToString();
                m_BoxList[i].onRewardBoxDelegateClicked = OnRewardBoxClicked;
                // Bit (ID - 1) of claimedStage is that box's claimed flag: claimedStage 5 (binary
                // 101) marks ids 1 and 3 claimed and id 2 not.
                m_BoxList[i].BoxState = getState(dailyQuestActivityData.currentScore >= setting.targetScore,
                    ((( dailyQuestActivityData.claimedStage >> (m_BoxList[i].ID -1) ) & 1) == 1));

                m_BoxList[i].isLast = (i + 1 == MAX_ACTIVITY_REWARD_STAGE);

                if (setting.targetScore > MAX_ACTIVITY_SCORE)
                {
                    MAX_ACTIVITY_SCORE = setting.targetScore;
                }
            }
        }
        else
        {
            // With no settings every box is blanked and closed, and MAX_ACTIVITY_SCORE stays 0.
            for (int i = 0; i < m_BoxList.Count; i++)
            {
                m_BoxList[i].ID = 0;
                m_BoxList[i].LabelString = string.Empty;
                m_BoxList[i].BoxState = getState(false, false);
            }
        }

        // The first call only stores the score; later calls animate the change, e.g. 40 stored and
        // 55 from the server shows 15.
        if (!isFirstSetup && CurrentActivityPoint != dailyQuestActivityData.currentScore)
        {
            PointIncreaseAnimation(dailyQuestActivityData.currentScore - CurrentActivityPoint);
        }

        CurrentActivityPoint = dailyQuestActivityData.currentScore;
        isFirstSetup = false;
    }

    public void PointIncreaseAnimation(int points)
    {
        StartCoroutine(ActivityAnimation(points));
    }

    /// <summary>
    /// Spawns the level-up effect at the floating text's position, plays it once and destroys it
    /// after four seconds, then after 0.2 seconds shows the point change as floating text in the
    /// point label's colour.
    /// </summary>
    private IEnumerator ActivityAnimation(int points)
    {
		GameObject           _animationObj = (GameObject) Instantiate(Resources.Load("Prefabs/Other/LvUp"));
		  _animationObj.transform.parent = m_FloatingText.transform.parent;
		_animationObj.transform.localScale = Vector3.one;
		_animationObj.transform.localPosition = m_FloatingText.transform.localPosition;
		Utility.ResetRenderOrder(_animationObj, 400);
		SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();
            if(skeAnim != null)
		{

			skeAnim.state.SetAnimation(0, "play", false);
			Destroy(_animationObj, 4.0f);
        }
		yield return new WaitForSeconds(0.2f);

        m_FloatingText.Add(points, m_CurrentDonatePoint.color, 0f);
    }

    /// <summary>
    /// Finds the clicked box and its setting by id and opens the reward popup, telling it whether
    /// the box is already opened. If no setting has this id, no popup opens.
    /// </summary>
    private void OnRewardBoxClicked(int boxID)
    {
        RewardBoxModule targetBox = null;

        foreach (RewardBoxModule rewardBox in m_BoxList)
        {
            if (rewardBox.ID == boxID)
            {
                targetBox = rewardBox;
                break;
            }
        }

        foreach (DailyQuestActivitySetting item in ServerSettingManager.SharedManager.dailyQuestActivitySettingList)
        {
            if (item.id == boxID)
            {
                GameObject popup = CommonMethod.ShowPopUpPage(m_PopupPref, false);
                popup.GetComponent<DailyQuestActivityRewardPopup>().OnGuildDonateRewardClaimed = OnRewardClaimed;
                popup.GetComponent<DailyQuestActivityRewardPopup>().SetupPageDetail(item.id, targetBox.BoxState == RewardBoxModule.RewardBoxState.Opened);
                break;
            }
        }
    }

    /// <summary>
    /// Marks the matching box Opened locally right away, then asks the quest manager to refresh
    /// activity data and afterwards updates the mission page's notification signs.
    /// </summary>
    private void OnRewardClaimed(int settingID)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getOnce);
        foreach (RewardBoxModule rewardBox in m_BoxList)
        {
            if (rewardBox.ID == settingID)
            {
                rewardBox.BoxState = getState(false, true);
                break;
            }
        }
        ManagerQuest.Instance.UpdateDailyQuestActivity(() => { MissionMainPage.instance.UpdateAllNotificationSign(); });
    }
}
