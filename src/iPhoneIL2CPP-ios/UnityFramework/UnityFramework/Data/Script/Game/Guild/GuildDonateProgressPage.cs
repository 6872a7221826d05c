/*
 * Drives the guild donation progress panel: a progress bar, a point label, four reward boxes and
 * floating point text. GuildAltar pushes the point total through CurrentDonationPoint and the
 * per-stage reward JSON through SetRewardBoxData. Clicking a box opens a popup for that stage, and
 * the popup's claim callback marks the stage as received both in the box and in the cached JSON.
 * That cached JSON is exposed through rewardData, so GuildAltar can pass the locally edited state
 * on when the page closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class DonateProgressPage : MonoBehaviour
{
    private const int MAX_DONATE_REWARD_STAGE = 4; // 鼓舞獎勵階段
    /// <summary>
    /// The point total at which the bar is full. SetProgressBar divides by it, so 40 points fill a
    /// quarter of the bar and totals above 160 give a ratio above 1.
    /// </summary>
    private const int MAX_DONATE_SCORE = 160;
    
    [SerializeField]
    protected UIProgressBar m_ProgressBar;
    [SerializeField]
    protected UILabel m_Title; // 目前鼓舞進度
    [SerializeField]
    protected UILabel m_CurrentDonatePoint; // 目前鼓舞點數
    [SerializeField]
    protected List<RewardBoxModule> m_BoxList; // 鼓舞獎勵
    [SerializeField]
    protected GameObject m_PopupPref;
    [SerializeField]
    protected HUDText m_FloatingText;  // 鼓舞增加的點數

    private int _currentDonation = 0;
    private JSONNode _rewardData;

    public JSONNode rewardData{
        get{ return _rewardData; }
    }

    /// <summary>
    /// Received takes priority over available, so a claimed box shows Opened even if available is
    /// still set. With neither flag set, the box is Closed.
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

    void Awake()
    {
    }

    // called by GuildAltar didAppear
    public void DidAppear()
    {
        // Both orders are raised from their current values: the panel holding the boxes goes up by
        // 2 and each box's particle renderer by 1.
        UIPanel parent = m_BoxList[0].transform.parent.GetComponent<UIPanel>();
        parent.sortingOrder += 2;

        for (int i = 0; i < m_BoxList.Count; i++)
        {
            Renderer render = m_BoxList[i].m_Particle.GetComponent<ParticleSystemRenderer>();
            render.sortingOrder += 1;
        }
    }

    void Start()
    {   
        m_Title.text = Localization.Get("currentDonateProgress");
    }

    public int CurrentDonationPoint
    {
        get { return _currentDonation; }
        set {
            _currentDonation = value;
            SetProgressBar(_currentDonation);
            m_CurrentDonatePoint.text = _currentDonation + string.Empty;
        }
    }

    public void SetProgressBar(int value){
        // Multiplying by 1f makes this float division; integer division would give 0 for every
        // value below 160.
        m_ProgressBar.value = (float)(1f * value / MAX_DONATE_SCORE);
    }

    /// <summary>
    /// 設置鼓舞目前的點數
    /// 設置 進度條的刻度以及狀態
    /// </summary>
    public void SetRewardBoxData(JSONNode nodeData)
    {
        _rewardData = nodeData;

        if (nodeData != null)
        {
            // reward min : item order 0
            for (int i = 0; i < MAX_DONATE_REWARD_STAGE; i++)
            {
                m_BoxList[i].ID = _rewardData[i]["id"].AsInt;
                m_BoxList[i].LabelString = _rewardData[i]["oblation_point_need"];
                m_BoxList[i].onRewardBoxDelegateClicked = this.OnRewardBoxClicked;
                m_BoxList[i].BoxState = getState(_rewardData[i]["available"].AsInt != 0, _rewardData[i]["received"].AsInt != 0);
                m_BoxList[i].isLast = (i + 1) == MAX_DONATE_REWARD_STAGE;
            }
        }
        else
        {            
            // A null node resets every box to id 0, an empty label and Closed, and assigns no
            // click handler.
            for (int i = 0; i < MAX_DONATE_REWARD_STAGE; i++)
            {
                m_BoxList[i].ID = 0;
                m_BoxList[i].LabelString = string.Empty;
                m_BoxList[i].BoxState = getState(false, false);
            }
        }
    }

    public void PointIncreaseAnimation(int points)
    {
        StartCoroutine(DonateAnimation(points));
    }

    IEnumerator DonateAnimation(int points){

        /// 產生播放動畫物件
        GameObject _animationObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        _animationObj.transform.parent = m_FloatingText.transform.parent;
        _animationObj.transform.localScale = Vector3.one;
        _animationObj.transform.localPosition = m_FloatingText.transform.localPosition;

        Utility.ResetRenderOrder(_animationObj, 400, true);

        SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();
        if (skeAnim != null)
        {
            skeAnim.state.SetAnimation(0, "play", false);
            Destroy(_animationObj, 4.0f);
        }

        yield return new WaitForSeconds(0.2f);

        m_FloatingText.Add(points, m_CurrentDonatePoint.color, 0f);
    }

    void OnRewardBoxClicked(int boxID)
    {
        if(_rewardData != null)
        {
            // Box ids are 1-based, so box id 3 reads element 2 of the cached data.
            JSONNode detailRewardData = _rewardData[boxID-1];
            if (_rewardData != null && detailRewardData != null)
            {
                GameObject instantiateObj = CommonMethod.ShowPopUpPage(m_PopupPref, false);
                instantiateObj.GetComponent<GuildDonateRewardPopup>().OnGuildDonateRewardClaimed = OnRewardClaimed;
                instantiateObj.GetComponent<GuildDonateRewardPopup>().SetupPageDetail(detailRewardData);
            }
        }
    }
    
    void OnRewardClaimed(int rewardID)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getOnce);

        if(_rewardData != null)
        {
            // The flags are written as strings so that later AsInt reads of the cache give 0 and
            // 1, matching what SetRewardBoxData expects.
            int index = rewardID - 1;
            _rewardData[index]["available"] = "0";
            _rewardData[index]["received"] = "1";
            m_BoxList[index].BoxState = getState(false, true);
        }
    }
}
