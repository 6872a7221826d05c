/*
 * A list row behind friend, teammate, guild, PVP and coop screens. importTeamateData stores a
 * player's TeamateData and fills only the widgets that the row's SelectionType uses.
 * FriendComparer later reads that data to order the rows. Taps run through a 0.2 s coroutine
 * guarded by the global Utility.IS_CLICKED flag, so only one row selection at a time reaches
 * _FDClicked. The action buttons (add friend, accept or deny a guild request, give AP) send API
 * requests and update the row or remove it on success.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using GameEngine_Pet;

public class FriendSelectionBase : MonoBehaviour {

	private const int LINE_BREAK_SHORT 	= 275;
	private const int LINE_BREAK_LONG	= 448;
	private const int RANK_X_POS_1 = 190;
	private const int RANK_X_POS_2 = 52;

	public delegate void FDClickedDelegate(FriendSelectionBase sender);
	/// <summary>
	/// Called with this row once DelayFriendSelected has waited and taken the global click lock.
	/// </summary>
	public FDClickedDelegate _FDClicked;

	private TeamateData _teamateData;
	[SerializeField] protected GameObject _teamateInfoObj;
	[SerializeField] protected GameObject _friendInfoObj;
	[SerializeField] protected GameObject _skillInfoObj;
	[SerializeField] protected UISprite _linebreak;
	[SerializeField] protected UISprite _rankSprite;

	public enum PlayerSelectionType
	{
		TeamateSelection = 0,
		FriendManage,
		PVPBattle,
		PVPRanking,
		GuildMember,
		GuildBossMemberRanking,
		GuildManage,
		CoopResult
	};
	/// <summary>
	/// Picks which branch of importTeamateData fills the labels. SetDisplayMode only acts on
	/// TeamateSelection rows.
	/// </summary>
	public PlayerSelectionType SelectionType;
	public UISprite sp_bg;
	public UILabel lb_petName;
	public UILabel lb_lv;
	public UILabel lb_ATK;
	public UILabel lb_HP;
	public UILabel lb_RHP;
	public UILabel m_TitleAttack;
	public UILabel m_TitleHP;
	public UILabel m_TitleRecovery;
	public UILabel lb_lastLogin;
	public UILabel lbLLTag;
	public UIButton AddFriendBtn;
	public UISprite m_IconFriend;
	public UISprite m_IconGuildMate;
	public UIButtonModule m_BtnGiveAP;
	public HUDText m_FloatingText;
	public UILabel m_LabelSkillName;
	public UILabel m_TitleCD;
	public UILabel m_LabelCD;
	public UILabel m_SkillDesc1;
	public GuildData GuildData;

	//For Guild
	public UILabel lb_manpower;
	public UISprite guildIcon;
	public UILabel lb_guildName;
	public UILabel lb_guildLvl;
	public UIButton AcceptBtn;
	public UIButton DenyBtn;
	public UISprite m_GuildRank;
	public UILabel m_LabelGuildRank;
	public UILabel m_LabelBuildPoint;
	public UILabel m_LabelDonatePoint;
	public UISprite RatingSprite;
	public UISprite PositionBGSprite;
	
	//For PVP Battle
	public UILabel PVPRaningLabel;
	public UILabel PVPPointsLabel;
	public UISprite PVPRankingIcon;

	/// <summary>
	/// Called by OnButtonClicked with this row, if a handler is set.
	/// </summary>
	public FDClickedDelegate OnPVPBattleBtnClicked;

	
	// Coop Result
	public UILabel CoopDamageLabel;
	public UILabel CoopContributionLabel;

	/// <summary>
	/// Read-only outside this class. It is set only by importTeamateData and may be null before
	/// that call.
	/// </summary>
	public TeamateData teamateData{
		get
		{
			return _teamateData;
		}
	}
	public PetIconController_v2 FdPetIcon;

	/// <summary>
	/// With string.Format this format gives the value's text unchanged.
	/// </summary>
	private readonly string titleFormat = "{0}";


	private const int SEND_AP_COIN_REWARD = 100;

	/// <summary>
	/// Hides the add, accept and deny buttons, whatever status is passed in.
	/// </summary>
	private void SwitchButtonMode(TeamateData.FriendRequestStatus RequestStatus)
	{
		AddFriendBtn.gameObject.SetActive(false);
		AcceptBtn.gameObject.SetActive(false);
		DenyBtn.gameObject.SetActive(false);
	}
	
	// Use this for initialization
	void Start () 
	{
		// The icon is not selectable, starts unselected and is drawn at depth 20.
		if(FdPetIcon != null)
		{
			FdPetIcon.unlockSelectMode(false);
			FdPetIcon.IsSelected = false;
			FdPetIcon.setDepth(20);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void FriendSelected()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		// The sound plays at once. The selection callback runs only after the coroutine's delay,
		// and only if no other click is pending.
		StartCoroutine (DelayFriendSelected());
	}

	/// <summary>
	/// True only while this row holds the global Utility.IS_CLICKED flag, so OnDisable clears only
	/// a lock that this row took.
	/// </summary>
	private bool _ownsClick;

	void OnDisable()
	{
		// If the row is disabled while it holds the lock, for example during the 0.2 s wait, this
		// releases the global flag so other rows can be clicked again.
		if (_ownsClick)
		{
			_ownsClick = false;
			Utility.IS_CLICKED = false;
		}
	}

	public IEnumerator DelayFriendSelected(){
		// The flag is shared by every row. A tap while any selection is pending is dropped.
		if (Utility.IS_CLICKED)
			yield break;

		Utility.IS_CLICKED = true;
		_ownsClick = true;
		yield return new WaitForSeconds (0.2f);
		// The finally block releases the lock even if the callback throws.
		try
		{
			if(_FDClicked != null)
			{
				_FDClicked(this);
			}
		}
		finally
		{
			_ownsClick = false;
			Utility.IS_CLICKED = false;
		}
	}

	public void OnButtonClicked (){
		if ( OnPVPBattleBtnClicked != null) {

			OnPVPBattleBtnClicked ( this );

		}
	}
	
	/// <summary>
	/// Sends a GET with user_id. On success the add button is disabled and the local status becomes
	/// PENDING. On failure only the loading indicator is hidden.
	/// </summary>
	public void OnAddFdClicked()
	{
		Hashtable postData = new Hashtable();
		postData.Add("user_id", _teamateData.UserID);
		
		APIRequest request = new APIRequest(APIPath.AddFdRequest, NetworkHandler.HTTP_METHOD_GET, postData);

		//show indicator
		Utility.showLoadingIndicator(false, 0.5f);
		
		APIRequester.Instance.SendAPIRequestWithResponse(request,
		                                                 delegate(JSONNode responseJSONNode) {
			                                                //hide indicator
			Utility.hideHalfLoadingIndicator();
			AddFriendBtn.isEnabled = false;
			_teamateData.FdStatus = TeamateData.FriendRequestStatus.PENDING;
			
		}, delegate(WWW www, APIError apiError) {
			//hide indicator
			Utility.hideHalfLoadingIndicator();
		}, 15f, 30);
	}

	/// <summary>
	/// Sends a POST with request_user_id. On success it loads the returned "guild" node into
	/// GuildData and removes this row. Failure only hides the indicator.
	/// </summary>
	public void OnAcceptGuildRequest()
	{
		Hashtable postData = new Hashtable();
		postData.Add("request_user_id", _teamateData.UserID);
		APIRequest request = new APIRequest(APIPath.AcceptGuildRequest, NetworkHandler.HTTP_METHOD_POST, postData);
		//show indicator
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(request,	delegate(JSONNode responseJSONNode) {
			//hide indicator
			Utility.hideHalfLoadingIndicator();
			GuildData.ImportData(responseJSONNode["guild"]);
			// Destroy only takes effect at the end of the frame, so the row is first detached from
			// its parent.
			gameObject.transform.parent = null;
			Destroy(gameObject);
			// The grid is looked up on this row's own transform, and it is repositioned only if
			// one is found there.
			UIGrid grid = transform.gameObject.GetComponent<UIGrid>();
			if(grid != null) {
				grid.enabled = true;
				grid.Reposition();
			}
		}, 
		delegate(WWW www, APIError apiError) {
			//hide indicator
			Utility.hideHalfLoadingIndicator();
		},	15f, 30);
	}

	/// <summary>
	/// Same flow as OnAcceptGuildRequest without importing guild data. On success the row is
	/// detached and destroyed.
	/// </summary>
	public void OnDenyGuildRequest()
	{
		Hashtable postData = new Hashtable();
		postData.Add("request_user_id", _teamateData.UserID);
		APIRequest request = new APIRequest(APIPath.DenyGuildRequest, NetworkHandler.HTTP_METHOD_POST, postData);
		
		//show indicator
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(request,	delegate(JSONNode responseJSONNode) {
			//hide indicator
			Utility.hideHalfLoadingIndicator();

			gameObject.transform.parent = null;
			Destroy(gameObject);
			UIGrid grid = transform.gameObject.GetComponent<UIGrid>();
			if(grid != null) {
				grid.enabled = true;
				grid.Reposition();
			}
		}, 
		delegate(WWW www, APIError apiError) {
			//hide indicator
			Utility.hideHalfLoadingIndicator();
		},	15f, 30);
	}

	// Called by pet icon in FriendSelectionBase for now
	private void iconClicked(PetIconController_v2 petIcon)
	{
		FriendSelected();
	}

	public void onBtnSendAPClicked()
	{
		// Only friends can receive AP. A friendship not yet 24 hours old shows an alert and sends
		// nothing.
		if(_teamateData.playerType == PlayerData.PlayerDataType.Friend)
		{
			if (!teamateData.isCreateOver24Hr) {
				Utility.ShowAlertMessageBox (Localization.Get("notice"), Localization.Get("cannotSendAP24"), Localization.Get("close"), null, NGUIText.Alignment.Center);
				return;
			}
			// Nothing is sent once CanGiveAP is false. onSuccessAPSent sets it false, so AP is
			// sent at most once per row per load.
			if(_teamateData.CanGiveAP)
			{
				Utility.showLoadingIndicator(false, 0.5f);
				Hashtable postData = new Hashtable();
				postData.Add("fd_user_id", _teamateData.UserID);
				APIRequest.APICall( APIPath.GiveFriendAP,
				                   NetworkHandler.HTTP_METHOD_POST, postData, onSuccessAPSent,
				                   Utility.hideHalfLoadingIndicator);
			}
		}
	}

	private void onSuccessAPSent(JSONNode responseNode)
	{
		Utility.hideHalfLoadingIndicator();
		// Cleared before updateGiveAPBtn so the button is refreshed into its disabled state.
		_teamateData.CanGiveAP = false;
		updateGiveAPBtn();
		PopupAlert.ShowAlertMessage( Localization.Get("giftAP").Replace("@amount", SEND_AP_COIN_REWARD.ToString()), 2f,"08FC1C",10002);
	}

	private void updateGiveAPBtn()
	{
		// Clickable only while CanGiveAP holds. It keeps the Normal look when CanGiveAP is true,
		// or when the friendship is under 24 hours. It shows Disabled only when AP was already
		// given and the friendship is older than 24 hours.
		m_BtnGiveAP.Btn.enabled = teamateData.CanGiveAP;
		m_BtnGiveAP.Btn.SetState((teamateData.CanGiveAP || !teamateData.isCreateOver24Hr) ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
	}

	/// <summary>
	/// Data is stored even when it is null, but widgets are filled only when both the data and its
	/// LeaderPetData are non-null. Otherwise only the login tag text changes.
	/// </summary>
	public void importTeamateData(TeamateData teamateDate)
	{
		if(lbLLTag != null)
		{
			lbLLTag.text = Localization.Get("login") + ": ";
		}

		_teamateData = teamateDate;
		if( teamateDate != null) {
			// Initialize Pet Icon
			if(teamateData.LeaderPetData != null)
			{
				FdPetIcon.setupIcon( teamateData.LeaderPetData, PetIconController_v2.Mode.Normal, false, true );
				// Taps on the pet icon go through iconClicked into the same delayed selection path
				// as the row.
				FdPetIcon._iconClicked = this.iconClicked;
				lb_petName.text = string.Format(titleFormat, teamateData.PlayerName);
				lb_petName.gameObject.SetActive(true);
				if(_rankSprite != null)
					_rankSprite.gameObject.SetActive(true);
				if(_skillInfoObj != null)
					_skillInfoObj.SetActive(false);

				
				if(lb_lv != null)
				{
					lb_lv.text = string.Format( titleFormat, teamateData.Level.ToString() );
				}
				
				if(lb_guildName != null)
				{
					lb_guildName.text = teamateData.GuildName; 
				}
				else if(guildIcon != null) {
				}
				if(lb_guildLvl != null) {
					// Left blank when there is no guild data or its GuildRank is 0.
					lb_guildLvl.text = ( teamateData.guildData!=null && teamateData.guildData.GuildRank != 0 )? teamateData.guildData.GuildRank.ToString() : string.Empty;
				}
				if( PVPPointsLabel != null)
				{
					PVPPointsLabel.text = ((int)teamateDate.PvPInfo.ELOScore).ToString();
				}

				// Coop, PVP battle, PVP ranking and guild boss rows fill their own labels and skip
				// the button and info-panel setup in the final else.
				if( SelectionType== PlayerSelectionType.CoopResult)
				{
					CoopDamageLabel.text = teamateData.CoopDamageScore.ToString("N0");
					CoopContributionLabel.text = teamateData.CoopContribution.ToString("N0");

				}
				else if(SelectionType == PlayerSelectionType.PVPBattle)
				{
					PVPRaningLabel.text = string.Format(titleFormat, teamateData.PvPInfo.PVPRanking.ToString());
					PVPPointsLabel.text = string.Format(titleFormat, ((int)teamateData.PvPInfo.ELOScore).ToString());
				}
				else if( SelectionType== PlayerSelectionType.PVPRanking)
				{
					// Rankings above 3 show as text. For 1 to 3 a medal sprite is shown instead,
					// so ranking 2 gives "UI_LeaderBoard_2nd". A value of 3 or less outside 1 to 3
					// leaves the sprite name as it was.
					if( teamateData.PvPInfo.PVPRanking > 3)
					{
						PVPRaningLabel.text = string.Format(titleFormat, teamateData.PvPInfo.PVPRanking.ToString());
						PVPRaningLabel.gameObject.SetActive(true);
						PVPRankingIcon.gameObject.SetActive(false);
					}
					else
					{
						PVPRaningLabel.gameObject.SetActive(false);
						PVPRankingIcon.gameObject.SetActive(true);
						 
						switch( teamateData.PvPInfo.PVPRanking )
						{
							case 1:
							{
								PVPRankingIcon.spriteName = "UI_LeaderBoard_1st";
								break;
							}
							case 2:
							{
								PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd";
								break;
							}
							case 3:
							{
								PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd";
								break;
							}
							
						}
					}
					PVPPointsLabel.text = string.Format(titleFormat, ((int)teamateData.PvPInfo.ELOScore).ToString());

				}
				else if( SelectionType == PlayerSelectionType.GuildBossMemberRanking)
				{
					CoopContributionLabel.text = teamateData.GuildContribution.ToString();
					// The rating sprite name comes from CoopContribution, while the label above
					// shows GuildContribution.
					RatingSprite.spriteName = GuildCoopBattleObject.SpriteNameFromContribution(teamateData.CoopContribution);
				}
				else
				{
					// friend add status setting (Added)
					if( teamateDate.playerType == PlayerData.PlayerDataType.Friend)
					{
						// Friends are marked ACCEPTED in the shared TeamateData object, which
						// overwrites any earlier status.
						teamateData.FdStatus = TeamateData.FriendRequestStatus.ACCEPTED;
					}
					
					// init add friend button
					SwitchButtonMode(teamateData.FdStatus);
					
					
					// Teammate rows show the leader pet's stats and first active skill and hide
					// the friend info panel.
					if(SelectionType == PlayerSelectionType.TeamateSelection)
					{
						_teamateInfoObj.SetActive(true);
						_friendInfoObj.SetActive(false);
						
						m_IconFriend.gameObject.SetActive(teamateData.playerType == PlayerData.PlayerDataType.Friend);
						// The guild mate icon needs a non-empty GuildId equal to the local
						// player's GuildId.
						m_IconGuildMate.gameObject.SetActive(teamateData.GuildId != string.Empty && teamateData.GuildId == MainGameController.RunningGame.playerInfo.GuildId );

						lb_ATK.text = teamateData.LeaderPetData.Attack.ToString();
						lb_HP.text = teamateData.LeaderPetData.FullHP.ToString();
						lb_RHP.text = teamateData.LeaderPetData.RecoveryHP.ToString();

						m_TitleCD.text = Localization.Get("cooldown")+ " :";
						// Cooldown, name and description come from the first active skill, or
						// "N/A" when the pet has none.
						m_LabelCD.text = teamateData.LeaderPetData.ActiveSkills.Count > 0 ? teamateData.LeaderPetData.ActiveSkills[0].cd.ToString() : "N/A";
						m_LabelSkillName.text = teamateData.LeaderPetData.ActiveSkills.Count > 0 ? teamateData.LeaderPetData.ActiveSkills[0].Name : "N/A";
						m_SkillDesc1.text = teamateData.LeaderPetData.ActiveSkills.Count > 0 ? teamateData.LeaderPetData.ActiveSkills[0].Description : "N/A";
					}
					else if (SelectionType == PlayerSelectionType.FriendManage || SelectionType == PlayerSelectionType.GuildMember || SelectionType == PlayerSelectionType.GuildManage) {
						_teamateInfoObj.SetActive(false);
						_friendInfoObj.SetActive(true);

						lb_lastLogin.text = teamateData.LastLoginLocalizedString();
						// Guild lists hide the guild name, guild icon and AP button and put the
						// level label at x 212. Friend lists put it at x 160 for friends and x 212
						// for others.
						if(SelectionType != PlayerSelectionType.FriendManage) {
							lb_guildName.gameObject.SetActive(false);
							guildIcon.gameObject.SetActive(false);
							m_BtnGiveAP.gameObject.SetActive(false);

							lb_lv.transform.localPosition = new Vector3(212, 2.4f, 0);
						} else {                                                                            
							m_BtnGiveAP.gameObject.SetActive(teamateData.playerType == PlayerData.PlayerDataType.Friend);

							lb_lv.transform.localPosition = teamateData.playerType == PlayerData.PlayerDataType.Friend ? new Vector3(160, 2.4f, 0) : new Vector3(212, 2.4f, 0);
							updateGiveAPBtn();
						}

						if(SelectionType == PlayerSelectionType.GuildMember){
							
							// The badge is shown only for Leader and CoLeader, with "Icon_CEO" or
							// "Icon_SubCEO". Other members keep it hidden.
							m_GuildRank.gameObject.SetActive(
								teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.Leader ||
								teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader);
							if(teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.Leader) {
								m_GuildRank.spriteName = "Icon_CEO";
							} else if(teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader) {
								m_GuildRank.spriteName = "Icon_SubCEO";
							}

							m_LabelBuildPoint.text = teamateData.DataGuildMember.BuildAmount.ToString();
							m_LabelDonatePoint.text = teamateData.DataGuildMember.DonateAmount.ToString();
							m_LabelGuildRank.text = Converter.GetGuildRankName(teamateData.DataGuildMember.Position);
						} else if(SelectionType == PlayerSelectionType.GuildManage) {
							m_GuildRank.gameObject.SetActive(false);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Only TeamateSelection rows change. Normal shows the name, rank sprite and stats panel. Any
	/// other mode hides those and shows the skill panel.
	/// </summary>
	public void SetDisplayMode(FriendSelectionPage.DisplayMode mode)
	{
		if(SelectionType == PlayerSelectionType.TeamateSelection)
		{
			if(mode ==FriendSelectionPage.DisplayMode.Normal)
			{
				lb_petName.gameObject.SetActive(true);
				_rankSprite.gameObject.SetActive(true);
				_teamateInfoObj.SetActive(true);
				_skillInfoObj.SetActive(false);
			}
			else
			{
				lb_petName.gameObject.SetActive(false);
				_rankSprite.gameObject.SetActive(false);
				_teamateInfoObj.SetActive(false);
				_skillInfoObj.SetActive(true);
			}
		}
	}
}
