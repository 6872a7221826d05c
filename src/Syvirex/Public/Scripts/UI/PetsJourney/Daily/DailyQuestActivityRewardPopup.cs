/*
 * Popup that lists one daily activity stage's rewards and offers a claim button. SetupPageDetail
 * finds the setting by id, fills the grid with reward icons, sizes the board to the number of rows
 * and sets the button from the claimed flag and the current score. A claim sends the stage id to
 * the server. On success the button locks, an effect plays and OnGuildDonateRewardClaimed reports
 * the id back to the opener.
 */
using System.Collections;

using UnityEngine;

using SimpleJSON;

public class DailyQuestActivityRewardPopup : PopupPageContainer
{
    public delegate void GuildDonateRewardClaim(int settingId);
    public GuildDonateRewardClaim OnGuildDonateRewardClaimed;

    [SerializeField] protected UILabel _LabelClose;
    [SerializeField] protected UILabel _LabelClaim;
    [SerializeField] protected UIButton m_BtnClaim;
    public UISprite board;
    public UIGrid rewardGird;

    enum RecordTab 
    { 
        Offence, Defence 
    }

    private int _settingId;
    private DailyQuestActivitySetting _setting;

    protected new void Awake()
    {
        base.Awake();
    }

	protected new void Start ()
	{
        base.Start();
        TitleLabel.text = Localization.Get("claim") + Localization.Get("reward");
	}

    public void SetupPageDetail(int settingId , bool isclaim)
    {
        _settingId = settingId;
        foreach(DailyQuestActivitySetting setting in ServerSettingManager.SharedManager.dailyQuestActivitySettingList)
        {
            if(setting.id == settingId)
            {
                _setting = setting;
                for (int i = 0; i < setting.rewards.Count; i++)
                {
                    RewardIconController rewardIconController = ((GameObject)Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"))).GetComponent<RewardIconController>();
                    rewardIconController.SetupRewardData(setting.rewards[i]);
                    rewardIconController.transform.parent = rewardGird.transform;
                    rewardIconController.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                    rewardIconController.name = "RewardIcon_" + i;
                }
                // Board height is 160 plus 100 per row of three icons, rounded up: 4 rewards need
                // 2 rows, giving 360, and 3 rewards give 260.
                board.SetDimensions(984, 160+(setting.rewards.Count / 3 + ( (setting.rewards.Count % 3 == 0)?0:1) )* 100);

                DailyQuestActivityData dailyQuestActivityData = MainGameController.RunningGame.dailyQuestActivityData;

                bool isAvailable = (dailyQuestActivityData.currentScore >= setting.targetScore);

                // Being claimed wins over reaching the score; only an unclaimed stage whose score
                // is reached gets an active button.
                if (isclaim)
                {
                    m_BtnClaim.isEnabled = false;
                    _LabelClaim.text = Localization.Get("claimedAlready");
                }
                else if (isAvailable)
                {
                    m_BtnClaim.isEnabled = true;
                    _LabelClaim.text = Localization.Get("claim");
                }
                else if (!isclaim && !isAvailable)
                {
                    m_BtnClaim.isEnabled = false;
                    _LabelClaim.text = Localization.Get("claim");
                }
                break;
            }
        }
    }

    public void OnBtnClaimClicked()
    {
        // While _settingId is still 0, as it is before any SetupPageDetail call, nothing is sent.
        if(_settingId != 0)
        {
            Utility.showLoadingIndicator(false, 0.5f);

            Hashtable argv = new Hashtable();
            argv.Add("id", _settingId);
            ManagerQuest.Instance.UpdateActivity();
            APIRequest.APICall(APIPath.ClaimDailyQuestActivityReward, NetworkHandler.HTTP_METHOD_POST, argv,
                OnSuccessClaim, Utility.hideHalfLoadingIndicator
            );
        }
    }

    public void OnSuccessClaim(JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        // Locks the button at once so the same stage cannot be claimed again from this popup.
        m_BtnClaim.isEnabled = false;
        _LabelClaim.text = Localization.Get("claimedAlready");

        GameObject _animationObj = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        string             animName = "play";
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingEXP);
        _animationObj.transform.parent = transform;
        _animationObj.transform.localScale = new Vector3(3.0f , 3.0f , 1.0f);
        _animationObj.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(_animationObj, 1000);
        SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();

        if(skeAnim != null)
        {

            skeAnim.state.SetAnimation(0, animName, false);
            Destroy(_animationObj, 4.0f);
        }

        // In DailyActivityProgress this marks the box opened and refreshes the activity data.
        if (OnGuildDonateRewardClaimed != null)
        {
            OnGuildDonateRewardClaimed(_settingId);
        }
    }

    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }
}
