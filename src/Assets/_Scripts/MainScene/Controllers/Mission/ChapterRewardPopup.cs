/*
 * Popup that lists one chapter reward's items and lets the player claim it. The owner calls
 * SetupPageDetail to fill the icon grid and set the claim button. OnBtnClaimClicked then posts the
 * setting ID to the server. On success the page marks itself claimed, plays an effect, and invokes
 * OnGuildDonateRewardClaimed so the owner can update its box.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using UnityEngine.UI;

public class ChapterRewardPopup : PopupPageContainer
{
    private enum RecordTab
    {
        Offence,
        Defence,
    }

    [SerializeField]
    protected UILabel _LabelClose;
    [SerializeField]
    protected UILabel _LabelClaim;
    [SerializeField]
    protected UIButton m_BtnClaim;
    //整個框格
    public UISprite board;
    public UIGrid rewardGird;

    private int _settingId;
    private DailyQuestActivitySetting _setting;


	/// <summary>
	/// Receives the setting ID of the reward that was just claimed.
	/// </summary>
	public delegate void GuildDonateRewardClaim(int settingId);
	public GuildDonateRewardClaim OnGuildDonateRewardClaimed;

	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		TitleLabel.text = Localization.Get("claim") + Localization.Get("reward");
	}

	/// <summary>
	/// isclaim means the reward has already been claimed. currentPoint is compared against this
	/// reward's crown threshold.
	/// </summary>
	public void SetupPageDetail(ChapterRewardDataSetting setting,int currentPoint,bool isclaim)
	{
		_settingId = setting.settingId;

		for(int i =0 ; i <setting.rewards.Count;i++)
		{
			RewardIconController icon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
			icon.SetupRewardData(setting.rewards [i]);
			icon.gameObject.transform.parent = rewardGird.transform;
			icon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
			icon.name = "RewardIcon_" + i;
		}

		// Board height is 160 plus 100 per row of three icons, rounded up. Four rewards give 2
		// rows and a height of 360; three rewards give 1 row and 260.
		board.SetDimensions(984, 160 + (setting.rewards.Count / 3 + (setting.rewards.Count % 3 == 0 ? 0 : 1)) * 100);

		// crownReward is a 1-based stage number and is used to index the chapter's rewardRequests
		// thresholds.
		bool cliamable = currentPoint >= MainGameController.RunningGame.dict_Chapters[setting.chapterId].rewardRequests[setting.crownReward-1];
		// There are three states. Already claimed: the button is disabled and shows
		// "claimedAlready". Threshold reached: the button is enabled. Otherwise: the button is
		// disabled but keeps the claim text.
		if(isclaim){
			m_BtnClaim.isEnabled = false;
			_LabelClaim.text = Localization.Get("claimedAlready");
		}else if(cliamable)
		{
			m_BtnClaim.isEnabled = true;
			_LabelClaim.text = Localization.Get("claim");
		}else if(!isclaim && !cliamable){
			m_BtnClaim.isEnabled = false;
			_LabelClaim.text = Localization.Get("claim");
		}
	}

	public void OnBtnClaimClicked ()
	{
		// _settingId stays 0 until SetupPageDetail stores one, so before that a click sends
		// nothing.
		if(_settingId!= 0){
			Utility.showLoadingIndicator(false,0.5f);


			Hashtable postVars = new Hashtable();
			postVars.Add("setting_id", _settingId);
			// On failure the callback only hides the loading indicator, leaving the button as it
			// was.
			APIRequest.APICall(
				APIPath.ClaimChapterReward,
				NetworkHandler.HTTP_METHOD_POST,
				postVars,
				OnSuccessClaim,
				Utility.hideHalfLoadingIndicator
				);
		}
	}

	public void OnSuccessClaim(JSONNode node)
	{
		Utility.hideHalfLoadingIndicator();
		m_BtnClaim.isEnabled = false;
		_LabelClaim.text = Localization.Get("claimedAlready");
		   MainGameController.UpdatePlayerChapterRewardStatus();
		   GameObject lvUP = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
		string animationName = "play";
		SoundManger.PlaySound (SoundManger.SoundEffectType.func_guild_buildingEXP);

		lvUP.transform.parent = this.transform;
		lvUP.transform.localScale = new Vector3 (3.0f, 3.0f, 1.0f);
		lvUP.transform.localPosition = Vector3.zero;
		
		Utility.ResetRenderOrder (lvUP, 1000, true);
		
		SkeletonAnimation skeleton = lvUP.GetComponentInChildren<SkeletonAnimation>();
		// The effect object is destroyed after 4 seconds only when a SkeletonAnimation is found in
		// it.
		if (skeleton != null) {
			skeleton.state.SetAnimation(0, animationName, false);
			Destroy (lvUP, 4f);
		}

		// The owner is told the settingId after the local button and label have been updated.
		if(OnGuildDonateRewardClaimed != null)
		{
			OnGuildDonateRewardClaimed(_settingId );
		}
	}


	public override void OnClose ()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_cancel);
		base.OnClose ();
	}
}
