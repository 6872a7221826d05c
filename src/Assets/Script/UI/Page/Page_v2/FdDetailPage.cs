/*
 * Shows another player's profile in a popup and builds a column of action buttons for friend and
 * guild operations that fits the situation. importTeamateData stores the player record and the
 * mode, fills the labels, and calls updateMenus. updateMenus destroys every button under the grid
 * and, after a 0.1 second coroutine delay, re-adds the buttons that match the current mode and
 * relationship. Each button is created lazily by a property getter, and its click handler goes
 * through sendRequetToAPI. On a successful response that method applies the action's state change,
 * rebuilds the menus and raises OnTeamdateChanged; some actions also emit socket events through
 * the static helpers at the end.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

/// <summary>
/// Derives from PopupPageContainer, whose Start, ContentContainer and OnClose are used here. The
/// page leaves the page manager either through Exit, which keeps the object alive, or through
/// HideUI, which also destroys it.
/// </summary>
public class FdDetailPage : PopupPageContainer
{
	/// <summary>
    /// Called when [on teamdate changed].
    /// </summary>
	public OnTeamdateChangedDelegate OnTeamdateChanged;
	public PetIconController_v2 PetIconC;							// Pet icon
	public UILabel NameLabel;										// Player name
	public UILabel RankLabel;										// Player level
	public UILabel GuildLabel; 										// Guild name
	public UILabel LastLoginLabel; 									// Last login time
	public UILabel GuildLvlLabel;									// Guild level
	public UILabel m_TagLastLogin;									// Login tag
	public RankIconModule m_RankIcon;								// PvP rank icon
	public UILabel m_RankPoint;										// PvP point
	public UISprite m_BottomFrame;									// Bottom menu frame
	public UISprite m_Board;										// Upper background board
	public UISprite m_GuildRank;									// Guild rank icon
	public UILabel m_LabelGuildRank;								// Guild rank text


	
	/// <summary>
	/// Parent of all action buttons; when it is null, updateMenus does nothing and no menu is
	/// built.
	/// </summary>
	[SerializeField]
	private UIGrid _menuGrid;
	/// <summary>
	/// Both action prefabs must carry an FdDetailAction component and the message prefab a UILabel,
	/// because the getters fetch these with GetComponent and use them without a null check.
	/// </summary>
	[SerializeField]
	private GameObject _fdActionPrefab;
	[SerializeField]
	private GameObject _guildActionPrefab;
	[SerializeField]
	private GameObject _messagePrefab;


	/// <summary>
	/// Set in importTeamateData. Only GuildRequest and GuildControl change which buttons appear, so
	/// Friend and GuildMember produce the same friend menu.
	/// </summary>
	private DetailPageMode _currentMode;
	
	/// <summary>
	/// Shared by every click handler and success callback. Its fields are changed in place, so the
	/// caller that passed it in sees the new friend status, player type and guild position.
	/// </summary>
	private TeamateData _teamateData;

	GameObject _addFamilyMenu;
	GameObject _delFamilyMenu;

	/// <summary>
	/// Stays empty until a guild action succeeds, then holds AcceptGuildRequest,
	/// RejectGuildRequest, adjustPosition, promoteLeader or KickMember; friend actions leave it
	/// unchanged.
	/// </summary>
	string _lastAction = string.Empty;

	#region Popup Menu
	//Top level menu
	//===============================================================================
	GameObject _petDetailMenu;
	/// <summary>
	/// Lazily built button that opens the pet detail page in OtherPlayersPet mode for the
	/// teammate's leader pet, pushed as a new navigation layer above this page's transform.
	/// </summary>
	protected GameObject PetDetailMenu
	{
		get
		{
			// This null check, repeated in every getter below, is also true for a destroyed Unity
			// object, so a button that updateMenus has destroyed is rebuilt the next time it is
			// read.
			if (_petDetailMenu == null)
			{
				_petDetailMenu = GameObject.Instantiate(_fdActionPrefab) as GameObject;
				FdDetailAction fdAction = _petDetailMenu.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("petdetail");
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					GameObject obj = MainSceneController.Instance.GetPetDetail();

					// Get a new PetDetailPage and set it up before pushing on the screen
					PetDetailPage_v2 detail = obj.GetComponent<PetDetailPage_v2>();
					detail.changeMode(PetDetailPage_v2.DisplayMode.OtherPlayersPet);
					detail.importData(_teamateData.LeaderPetData, true);

					// Push it on the screen
					MainGameController.RunningGame.pageManager.PushNewNavPageLayer(detail, this.transform, true);

				};
			}
			return _petDetailMenu;
		}
	}

	public TeamateData GetTeamateData => _teamateData;

	/// <summary>
	/// Read by OnTeamdateChanged listeners to tell which guild action just completed.
	/// </summary>
	public string LastAction => _lastAction;

	//Top level menu
	//===============================================================================
	GameObject _messageObj;
	/// <summary>
	/// Returns the label of one cached message object. Callers then reach _messageObj directly to
	/// parent it, so this getter must be read first to create that object.
	/// </summary>
	protected UILabel MessageLabel
	{
		get
		{
			if (_messageObj == null)
			{
				_messageObj = GameObject.Instantiate(_messagePrefab) as GameObject;
			}
			return _messageObj.GetComponent<UILabel>();
		}
	}

	//Top level menu
	//===============================================================================
	GameObject _closeBtn;
	/// <summary>
	/// Appended last in addMenusAfterDelay in every mode, so each menu layout ends with Close.
	/// </summary>
	protected GameObject CloseBtn
	{
		get
		{
			if (_closeBtn == null)
			{
				_closeBtn = GameObject.Instantiate(_fdActionPrefab) as GameObject;
				FdDetailAction fdAction = _closeBtn.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("close");
				fdAction.ActionType = FdDetailAction.FdActionType.Close;
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					OnClose();
				};
			}
			return _closeBtn;
		}
	}
	
	//Top level menu
	//===============================================================================
	/// <summary>
    /// Adds the fd menu.
    /// </summary>
    /// <value>The add fd menu.</value>
	GameObject _addFdMenu;
	/// <summary>
	/// Sends a friend request with the default user_id parameter. On success the status becomes
	/// PENDING, so the rebuilt menu shows Cancel Request in its place.
	/// </summary>
	protected GameObject AddFdMenu
	{
		get
		{
			if (_addFdMenu == null)
			{
				_addFdMenu = GameObject.Instantiate(_guildActionPrefab) as GameObject;
				FdDetailAction fdAction = _addFdMenu.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("addFrd");
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					// When the friend list is full, no request is sent and a 50 gem purchase
					// dialog is shown instead. Its message starts with the digit 5 because the int
					// 5 is concatenated ahead of the localized friend limit text.
					if(!MainGameController.RunningGame.playerInfo.FrdLimitReached)
					{
						sendRequetToAPI(APIPath.AddFdRequest, delegate()
						{
							_teamateData.FdStatus = TeamateData.FriendRequestStatus.PENDING;
						});
					}
					else
					{
						SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
						Utility.ShowConfirmPurchaseDialog(Localization.Get("purchase"), Localization.Get("purchase"), RewardType.Gem, 50,
						                                  OnConfirmFrdLimitPurchase, null, string.Empty, 5+Localization.Get("friendLimit")+"\n("+
						                                  Localization.Get("friend")+Localization.Get("limitReached")+")", false);
					}
				};
			}
			return _addFdMenu;
		}
	}
	
	/// <summary>
	/// Confirm handler of the purchase dialog. If the player holds at least 50 gems it calls
	/// AddFriendLimit with GET and passes the response to AddFrdLimitCallback; otherwise an
	/// insufficient-gems alert appears after 0.2 seconds.
	/// </summary>
	public void OnConfirmFrdLimitPurchase()
	{
		#region [[ Buy 5 more friend ]]
		// Spend 50 gems for 5 more friend spot
		if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(RewardType.Gem, string.Empty, 50))
		{
			Utility.showLoadingIndicator(false, 0.5f);
			// The error callback only hides the loading indicator, so a failed purchase leaves
			// FriendLimit unchanged.
			APIRequest.APICall(APIPath.AddFriendLimit, NetworkHandler.HTTP_METHOD_GET, null,
			                   AddFrdLimitCallback, Utility.hideHalfLoadingIndicator);
		}
		else
		{
			StartCoroutine(Utility.ShowAlertMessageBoxAfterDelay(Localization.Get("notice"), Converter.GetAssetName(RewardType.Gem, string.Empty) +
									Localization.Get("insufficient"), null, 0.2f));
		}
		#endregion
	}
	
	/// <summary>
	/// Stores the server's fd_limit as the player's FriendLimit and hides the indicator shown by
	/// OnConfirmFrdLimitPurchase; the menu is not rebuilt here.
	/// </summary>
	public void AddFrdLimitCallback(JSONNode responseNode)
	{
		MainGameController.RunningGame.playerInfo.FriendLimit = responseNode["fd_limit"].AsInt;
		Utility.hideHalfLoadingIndicator();
	}
	
	//Top level menu
	//===============================================================================
	/// <summary>
    /// Accpet menu
    /// </summary>
    /// <value>The accpet menu.</value>
	GameObject _accpetMenu;
	/// <summary>
	/// Accepts an incoming friend request. On success it emits add_friend, closes the page and
	/// marks the teammate as Friend; this runs before OnTeamdateChanged fires, so listeners see the
	/// new type.
	/// </summary>
	protected GameObject AccpetMenu
	{
		get
		{
			if (_accpetMenu == null)
			{
				_accpetMenu = GameObject.Instantiate(_fdActionPrefab) as GameObject;
				FdDetailAction fdAction = _accpetMenu.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("acceptFrd");
				fdAction.ActionType = FdDetailAction.FdActionType.Request;
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					// Same friend limit gate and purchase offer as AddFdMenu; addMenusAfterDelay
					// also greys this button out while the limit is reached.
					if(!MainGameController.RunningGame.playerInfo.FrdLimitReached)
					{
						sendRequetToAPI(APIPath.AcceptFdRequest, delegate()
						{
							AcceptFriend(_teamateData.UserID);
							HideUI();
							_teamateData.playerType = PlayerData.PlayerDataType.Friend;
						});
					}
					else
					{
						SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
						Utility.ShowConfirmPurchaseDialog(Localization.Get("purchase"), Localization.Get("purchase"), RewardType.Gem, 50,
						                                  OnConfirmFrdLimitPurchase, null, string.Empty, 5+Localization.Get("friendLimit")+"\n("+
						                                  Localization.Get("friend")+Localization.Get("limitReached")+")", false);
					}
				};
			}
			return _accpetMenu;
		}
	}

	//Top level menu
	//===============================================================================
	GameObject _kickMember;
	/// <summary>
	/// The user and guild ids are captured when the button is built, so they belong to the teammate
	/// shown at that moment. A click closes this page first and then asks for confirmation;
	/// KickMemberConfirm runs only if the player confirms.
	/// </summary>
	protected GameObject KickMember
	{
		get
		{
			if (_kickMember == null)
			{
				string userId = _teamateData.UserID;
				string guildId = MainGameController.RunningGame.playerInfo.GuildId;
				Hashtable param = new Hashtable();
				param.Add("guild_id", guildId);
				param.Add("request_user_id", userId);

				_kickMember = GameObject.Instantiate(_guildActionPrefab) as GameObject;
				FdDetailAction fdAction = _kickMember.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("removeMember");
				fdAction.ActionType = FdDetailAction.FdActionType.GuildReject;
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					HideUI();
					Utility.ShowConfirmDialog(Localization.Get("removeMember"), Localization.Get("confirm")+Localization.Get("removeMember")
                                              						+": "+_teamateData.PlayerName, delegate()
				    {
						// If accepted, then send request
						KickMemberConfirm(userId, guildId);
                    }, null);
				};
			}
			return _kickMember;
		}
	}
	
	//Top level menu
	//===============================================================================
	GameObject _acceptGuildRequest;
	/// <summary>
	/// Approves a join request to the viewer's guild. The click checks again through
	/// GuildHelper.CanInviteMember that the viewer's position allows it and shows a no-authority
	/// alert if not; on success it emits add_guild, records AcceptGuildRequest and closes the page.
	/// </summary>
	protected GameObject AcceptGuildRequest
	{
		get
		{
			if ( _acceptGuildRequest == null )
			{
				string guildId = MainGameController.RunningGame.playerInfo.GuildId;
				string userId = _teamateData.UserID;
                // Sent as guild_id and request_user_id, replacing the default user_id parameter of
                // sendRequetToAPI.
                Hashtable param = new Hashtable();
                param.Add("guild_id", guildId);
                param.Add("request_user_id", userId);

                _acceptGuildRequest = GameObject.Instantiate(_guildActionPrefab) as GameObject;
                FdDetailAction fdAction = _acceptGuildRequest.GetComponent<FdDetailAction>();
                fdAction.TextLabel.text = Localization.Get("accept");
                fdAction.ActionType = FdDetailAction.FdActionType.GuildRequest;
                fdAction.OnClicked = delegate(FdDetailAction sender)
                {
                    if (GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember.Position))
                    {
                        sendRequetToAPI(APIPath.AcceptGuildRequest, delegate()
                        {
                            AcceptGuild(guildId, userId);
                            HideUI();
                            _lastAction = "AcceptGuildRequest";
                        }, param, NetworkHandler.HTTP_METHOD_POST);
                    }
                    else
                    {
                        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("noAuthority"),
                                                    string.Empty, null, NGUIText.Alignment.Center);
                    }
                };
			}
			return _acceptGuildRequest;
		}
	}
	
	//Top level menu
	//===============================================================================
	GameObject _rejectGuildRequest;
	/// <summary>
	/// Declines the same join request through DenyGuildRequest, with the same permission check; no
	/// socket event is sent.
	/// </summary>
	protected GameObject RejectGuildInvite
	{
		get
		{
			if ( _rejectGuildRequest == null )
			{
				Hashtable param = new Hashtable();
				param.Add("guild_id", MainGameController.RunningGame.playerInfo.GuildId);
				param.Add("request_user_id", _teamateData.UserID);
				
				_rejectGuildRequest = GameObject.Instantiate(_guildActionPrefab) as GameObject;
				FdDetailAction fdAction = _rejectGuildRequest.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("reject");
				fdAction.ActionType = FdDetailAction.FdActionType.GuildReject;
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					if (GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember.Position))
					{
						sendRequetToAPI(APIPath.DenyGuildRequest, delegate()
						                {
							_lastAction = "RejectGuildRequest";
							HideUI();
						}, param, NetworkHandler.HTTP_METHOD_POST);
					}
					else
					{
						Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("noAuthority"),
						                            string.Empty, null, NGUIText.Alignment.Center);
					}
				};
			}
			return _rejectGuildRequest;
		}
	}
	
	//Top level menu
	//===============================================================================
	GameObject _demoteMember;
	/// <summary>
	/// The target position comes from GuildMemberData.GetNextPosition with false and is computed
	/// once, when the button is built. If it is MAX, no click handler is attached.
	/// addMenusAfterDelay adds this button only for a CoLeader, and success lowers the guild's
	/// co-leader count by one.
	/// </summary>
	protected GameObject DemoteMember
	{
		get
		{
			if ( _demoteMember == null )
			{
				_demoteMember = GameObject.Instantiate(_guildActionPrefab) as GameObject;
				FdDetailAction fdAction = _demoteMember.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("demote");
				fdAction.ActionType = FdDetailAction.FdActionType.GuildRequest;
				Hashtable param = new Hashtable();
				GuildMemberData.GuildPos nextPos = GuildMemberData.GetNextPosition(_teamateData.DataGuildMember.Position, false);
				param.Add("user_id", _teamateData.UserID);
				// The position's integer value is sent as text, so a position whose value is 3 is
				// posted as "3".
				param.Add("position_id", (int)nextPos+string.Empty);

				if (nextPos != GuildMemberData.GuildPos.MAX)
				{
					fdAction.OnClicked = delegate(FdDetailAction sender)
					{
						sendRequetToAPI(APIPath.GuildMemberPosition, delegate()
						{
							_lastAction = "adjustPosition";
							_teamateData.DataGuildMember.Position = nextPos;
						    --_teamateData.guildData.NumberOfCoLeader;							
							HideUI();
						},
						param, NetworkHandler.HTTP_METHOD_POST);
					};
				}
			}
			return _demoteMember;
		}
	}
	
	//Top level menu
	//===============================================================================
	GameObject _promoteMember;
	/// <summary>
	/// The label reads give-away-leader when the teammate is already CoLeader. nextPos comes from
	/// GetNextPosition with true, and MAX leaves the button without a handler.
	/// </summary>
	protected GameObject PromoteMember
	{
		get
		{
			if ( _promoteMember == null )
			{
				_promoteMember = GameObject.Instantiate(_guildActionPrefab) as GameObject;
				FdDetailAction fdAction = _promoteMember.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = (_teamateData.DataGuildMember.Position==GuildMemberData.GuildPos.CoLeader) ? Localization.Get("giveAwayLeader") : Localization.Get("promote");
				fdAction.ActionType = FdDetailAction.FdActionType.GuildRequest;

				Hashtable param = new Hashtable();
				GuildMemberData.GuildPos nextPos = GuildMemberData.GetNextPosition(_teamateData.DataGuildMember.Position, true);
				param.Add("user_id", _teamateData.UserID);
				param.Add("position_id", (int)nextPos+string.Empty);

				if (nextPos != GuildMemberData.GuildPos.MAX)
				{
					fdAction.OnClicked = delegate(FdDetailAction sender)
					{
						// Handing over leadership needs confirmation and goes through
						// PromoteLeaderConfirm. Any other promotion is checked against
						// EGuild.MAX_GUILD_CO_LEADER using the locally kept count: with a cap of 2
						// and 2 co-leaders the alert is shown and nothing is sent.
						if (nextPos == GuildMemberData.GuildPos.Leader)
						{
							Utility.ShowConfirmDialog(Localization.Get("passLeader"), Localization.Get("confirm")+Localization.Get("passLeader")
	                                                  						+": "+_teamateData.PlayerName, PromoteLeaderConfirm, null);
	                    }
	                    else
	                    {
	                        if (_teamateData.guildData.NumberOfCoLeader < EGuild.MAX_GUILD_CO_LEADER)
	                        {
	                            sendRequetToAPI(APIPath.GuildMemberPosition, delegate()
	                            {
	                                _lastAction = "adjustPosition";
	                                _teamateData.DataGuildMember.Position = nextPos;
	                                // Keeps the local co-leader count in step with the server, so
	                                // the next promotion check counts this new co-leader.
	                                ++_teamateData.guildData.NumberOfCoLeader;								
	                                HideUI();
	                            }, param, NetworkHandler.HTTP_METHOD_POST);
	                        }
	                        else
	                        {
	                            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("coLeader")+Localization.Get("limitReached"),
	                                                        string.Empty, null, NGUIText.Alignment.Center);
	                        }
	                    }
					};
				}
			}
			return _promoteMember;
		}
	}

	/// <summary>
	/// Posts a fixed position_id of 1 for the teammate. On success the teammate becomes Leader and
	/// the viewer becomes Member, both in playerInfo and in the viewer's cached guild member entry
	/// from GuildDataManager when that entry exists.
	/// </summary>
	private void PromoteLeaderConfirm()
	{
		Hashtable param = new Hashtable();
		param.Add("user_id", _teamateData.UserID);
		param.Add("position_id", 1 + string.Empty);
		sendRequetToAPI(APIPath.GuildMemberPosition, delegate()
		                {
			_lastAction = "promoteLeader";
			_teamateData.DataGuildMember.Position = GuildMemberData.GuildPos.Leader;
			MainGameController.RunningGame.playerInfo.DataGuildMember.Position = GuildMemberData.GuildPos.Member;

			TeamateData playerTeammateData = GuildDataManager.Manager.GetGuildMember(_teamateData.GuildId, MainGameController.RunningGame.playerInfo.UserID);
			if (playerTeammateData != null){
				playerTeammateData.DataGuildMember.Position = GuildMemberData.GuildPos.Member;
			}
			HideUI();
		}, 
		param, NetworkHandler.HTTP_METHOD_POST);
	}
	
	//Top level menu
	//===============================================================================
	GameObject _msgMenu;
	protected GameObject MsgMenu
	{
		get
		{
			if (_msgMenu == null)
			{
				_msgMenu = GameObject.Instantiate(_fdActionPrefab) as GameObject;
				FdDetailAction fdAction = _msgMenu.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("leaveMessage");
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
				};
			}
			return _msgMenu;
		}
	}
	
	//Top level menu
	//===============================================================================
	GameObject _delFdMenu;
	/// <summary>
	/// Deletes the friend. On success it emits remove_friend and resets the teammate to NotFriend
	/// with status NONE, so the rebuilt menu offers Add Friend again.
	/// </summary>
	protected GameObject DelFdMenu
	{
		get
		{
			if (_delFdMenu == null)
			{
				_delFdMenu = GameObject.Instantiate(_fdActionPrefab) as GameObject;
				FdDetailAction fdAction = _delFdMenu.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("deleteFrd");
				fdAction.ActionType = FdDetailAction.FdActionType.Desctruction;
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					sendRequetToAPI(APIPath.DeleteFd, delegate()
					{
						RemoveFriend(_teamateData.UserID);
						_teamateData.playerType = PlayerData.PlayerDataType.NotFriend;
						_teamateData.FdStatus = TeamateData.FriendRequestStatus.NONE;
					});
				};
			}
			return _delFdMenu;
		}
	}
	
	
	//Top level menu
	//===============================================================================
	GameObject _denyMenu;
	/// <summary>
	/// Rejects an incoming request through the same CancelFdrequest path as CancelRequestMenu; only
	/// the local result differs, REJECTED here and NONE there, and this one also closes the page.
	/// </summary>
	protected GameObject DenyMenu
	{
		get
		{
			if (_denyMenu == null)
			{
				_denyMenu = GameObject.Instantiate(_fdActionPrefab) as GameObject;
				FdDetailAction fdAction = _denyMenu.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("rejectRequest");
				fdAction.ActionType = FdDetailAction.FdActionType.Desctruction;
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					sendRequetToAPI(APIPath.CancelFdrequest, delegate()
					{
						HideUI();
						_teamateData.FdStatus = TeamateData.FriendRequestStatus.REJECTED;
					});
				};
			}
			return _denyMenu;
		}
	}
	
	//Top level menu
	//===============================================================================
	GameObject _cancelRequestMenu;
	/// <summary>
	/// Withdraws the viewer's own pending request; status NONE makes the rebuilt menu offer Add
	/// Friend again.
	/// </summary>
	protected GameObject CancelRequestMenu
	{
		get
		{
			if (_cancelRequestMenu == null)
			{
				_cancelRequestMenu = GameObject.Instantiate(_fdActionPrefab) as GameObject;
				FdDetailAction fdAction = _cancelRequestMenu.GetComponent<FdDetailAction>();
				fdAction.TextLabel.text = Localization.Get("cancelRequest");
				fdAction.ActionType = FdDetailAction.FdActionType.Desctruction;
				fdAction.OnClicked = delegate(FdDetailAction sender)
				{
					sendRequetToAPI(APIPath.CancelFdrequest, delegate()
					{
						_teamateData.FdStatus = TeamateData.FriendRequestStatus.NONE;
					});
				};
			}
			return _cancelRequestMenu;
		}
	}
	
	/// <summary>
    /// Kicks the member confirm.
    /// </summary>
    /// <param name="userId">User identifier.</param>
    /// <param name="guildId">Guild identifier.</param>
	private void KickMemberConfirm(string userId, string guildId)
	{
		// Posts the kick with the ids captured by KickMember, then emits remove_guild and records
		// KickMember. HideUI is not called because the page was closed before the confirmation
		// dialog opened.
		Hashtable param = new Hashtable();
		param.Add("guild_id", guildId);
		param.Add("request_user_id", userId);

		sendRequetToAPI(APIPath.GuildMemberKick, delegate()
		{
			RemoveGuild(guildId, userId);
			_lastAction = "KickMember";
		},
		param, NetworkHandler.HTTP_METHOD_POST);
	}
	#endregion
	
	// Use this for initialization
	void Start ()
	{
		// Runs the PopupPageContainer setup before setting the login tag text.
		base.Start();
		m_TagLastLogin.text = Localization.Get("login")+":";
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void Exit()
	{
		// Removes the page from the page manager without destroying its GameObject, unlike HideUI.
		MainGameController.RunningGame.pageManager.removePopupPage(this);
	}
	
	public void importTeamateData(TeamateData teamateData, DetailPageMode mode = DetailPageMode.Friend)
	{
		// The record and mode are stored even when the record is null. Labels, icons and menus are
		// refreshed only when both the record and its leader pet exist; otherwise the previous
		// display stays as it was.
		_teamateData = teamateData;
		_currentMode = mode;
		
		if (teamateData != null && teamateData.LeaderPetData != null)
		{
			// The pet icon is created from the common prefab on first use and reused on later
			// imports. It sits at (-225, 25) inside ContentContainer and is drawn 4 depth steps
			// above it.
			if (PetIconC == null)
			{
				PetIconC = (GameObject.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab") as GameObject) as GameObject).
										GetComponent<PetIconController_v2>();
				PetIconC.transform.parent = ContentContainer.transform;
				PetIconC.transform.localPosition = new Vector3(-225.0f, 25.0f, 0.0f);
				PetIconC.transform.localScale = Vector3.one;
				PetIconC.setDepth(ContentContainer.depth+4);
			}
			
			PetIconC.setupIcon(teamateData.LeaderPetData, PetIconController_v2.Mode.Normal, false, true);
			NameLabel.text = teamateData.PlayerName;
			RankLabel.text = teamateData.Level.ToString();
			GuildLabel.text = teamateData.GuildName;
			// The guild level label is left empty when the teammate has no guild data.
			GuildLvlLabel.text = teamateData.guildData != null ? teamateData.guildData.GuildRank.ToString() : string.Empty;
			LastLoginLabel.text = teamateData.LastLoginLocalizedString();

			// The rank icon comes from the ELO score, and the point label shows that score
			// truncated to an int, so 1532.8 shows as 1532.
			m_RankIcon.Rank = Converter.EloScoreToRank(teamateData.PvPInfo.ELOScore);
			m_RankPoint.text = ((int)teamateData.PvPInfo.ELOScore).ToString();

			if (teamateData.DataGuildMember != null)
			{
				// The guild rank icon is visible only for Leader or CoLeader, with the CEO or
				// SubCEO sprite; the rank name label is set for every position.
				m_GuildRank.gameObject.SetActive(teamateData.DataGuildMember.Position==GuildMemberData.GuildPos.Leader
				                                 ||teamateData.DataGuildMember.Position==GuildMemberData.GuildPos.CoLeader);
				if (teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.Leader)
				{
					m_GuildRank.spriteName = "Icon_CEO";
				}
				else if (teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader)
				{
					m_GuildRank.spriteName = "Icon_SubCEO";
				}
				
				m_LabelGuildRank.text = Converter.GetGuildRankName(teamateData.DataGuildMember.Position);
			}
			else
			{
				m_GuildRank.gameObject.SetActive(false);
			}
			updateMenus();
		}
	}

	/// <summary>
    /// Sends the requet to API.
    /// </summary>
    /// <param name="api">Api.</param>
    /// <param name="onSuccessCallBack">On success call back.</param>
    /// <param name="param">Parameter.</param>
    /// <param name="postMethod">Post method.</param>
	private void sendRequetToAPI(string api, System.Action onSuccessCallBack, Hashtable param = null, string postMethod = "")
	{
		// Wraps every server action. With no param it sends the teammate's user_id, an empty
		// method means GET, and a loading indicator covers the call. On success it hides the
		// indicator, runs the action's callback, rebuilds the menus and raises OnTeamdateChanged,
		// in that order, so listeners see updated data and LastAction. On failure it only hides
		// the indicator, and no state changes or event follow.
		if (param == null)
		{
			param = new Hashtable();
			param.Add("user_id", _teamateData.UserID);
		}
		APIRequest apiRequest = new APIRequest(api, postMethod == string.Empty ? NetworkHandler.HTTP_METHOD_GET : postMethod, param);
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate(JSONNode responseNode)
		                                                 {
			Utility.hideHalfLoadingIndicator();
			if (onSuccessCallBack != null)
			{
				onSuccessCallBack();
			}
			updateMenus();
			//call delegate
			if (OnTeamdateChanged!=null){
				OnTeamdateChanged(this);
			}
		}, delegate(WWW obj, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
		});		
	}
	
	/// <summary>
    /// Updates the menus.
    /// </summary>
	void updateMenus()
	{
		// Destroys every child of the grid, including the cached buttons and the message, and
		// rebuilds after 0.1 seconds. Unity destroys objects at the end of the frame, so in the
		// same frame the old children would still be in the child list; after the delay the
		// getters see them as null and create new ones.
		if (_menuGrid != null)
		{
			//Remove old menu
			foreach (Transform child in _menuGrid.GetChildList())
			{
				GameObject obj = child.gameObject;
				GameObject.Destroy(obj);
			}
			StartCoroutine(addMenusAfterDelay(0.1f));
		}	
	}
	
	public void HideUI()
	{
		// Destroy takes effect only at the end of the frame, so the removePopupPage call that
		// follows still receives a live page.
		GameObject.Destroy(gameObject);
		MainGameController.RunningGame.pageManager.removePopupPage(this);
	}
	
	/// <summary>
    /// Adds the menus after delay.
    /// </summary>
    /// <returns>The menus after delay.</returns>
    /// <param name="delay">Delay.</param>
	IEnumerator addMenusAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		// In GuildRequest mode, only a viewer whose own guild position is not plain Member gets
		// the prompt with Accept and Reject. In other modes one friend action is chosen in this
		// order: Delete for a friend, Cancel for a pending request, Accept and Deny for a received
		// request, and otherwise Add unless the teammate is the viewer.
		if (_currentMode == DetailPageMode.GuildRequest)
		{
			if (MainGameController.RunningGame.playerInfo.DataGuildMember.Position != GuildMemberData.GuildPos.Member)
			{
				MessageLabel.text = Localization.Get("acceptGuildRequest")+"?";
				_messageObj.transform.parent = _menuGrid.gameObject.transform;
				_messageObj.transform.localScale = Vector3.one;
				AcceptGuildRequest.transform.parent = _menuGrid.gameObject.transform;
				AcceptGuildRequest.transform.localScale = Vector3.one;
				RejectGuildInvite.transform.parent = _menuGrid.gameObject.transform;
				RejectGuildInvite.transform.localScale = Vector3.one;
			}
		}
		else
		{
			if (_teamateData.playerType == PlayerData.PlayerDataType.Friend)
			{
				DelFdMenu.transform.parent = _menuGrid.gameObject.transform;
				DelFdMenu.transform.localScale = Vector3.one;
			}
			else if (_teamateData.FdStatus == TeamateData.FriendRequestStatus.PENDING)
			{
				CancelRequestMenu.transform.parent = _menuGrid.gameObject.transform;
				CancelRequestMenu.transform.localScale = Vector3.one;
			}
			else if (_teamateData.FdStatus == TeamateData.FriendRequestStatus.RESPONSE)
			{
				MessageLabel.text = Localization.Get("acceptFrdRequest")+"?";
				_messageObj.transform.parent = _menuGrid.gameObject.transform;
				_messageObj.transform.localScale = Vector3.one;
				AccpetMenu.transform.parent = _menuGrid.gameObject.transform;
				AccpetMenu.transform.localScale = Vector3.one;
				if(MainGameController.RunningGame.playerInfo.FrdLimitReached)
				{
					// The Accept button is still shown but is disabled while the friend list is
					// full.
					AccpetMenu.GetComponent<UIButton>().isEnabled = false;
					AccpetMenu.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
				}
				DenyMenu.transform.parent = _menuGrid.gameObject.transform;
				DenyMenu.transform.localScale = Vector3.one;
			}
			else if (_teamateData.UserID != MainGameController.RunningGame.playerInfo.UserID)
			{
				AddFdMenu.transform.parent = _menuGrid.gameObject.transform;
				AddFdMenu.transform.localScale = Vector3.one;
			}
			// GuildControl mode adds guild management after the friend action: Promote unless the
			// teammate is Leader, Demote only for a CoLeader, and Kick only when the viewer is
			// Leader and the teammate is not.
			if (_currentMode == DetailPageMode.GuildControl)
			{
				if (_teamateData.DataGuildMember.Position != GuildMemberData.GuildPos.Leader)
				{
					PromoteMember.transform.parent = _menuGrid.gameObject.transform;
					PromoteMember.transform.localScale = Vector3.one;
				}
				if (_teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader)
				{
					DemoteMember.transform.parent = _menuGrid.gameObject.transform;
					DemoteMember.transform.localScale = Vector3.one;
				}
				if (MainGameController.RunningGame.playerInfo.DataGuildMember.Position == GuildMemberData.GuildPos.Leader &&
					_teamateData.DataGuildMember.Position != GuildMemberData.GuildPos.Leader)
				{
					KickMember.transform.parent = _menuGrid.gameObject.transform;
					KickMember.transform.localScale = Vector3.one;
				}
			}
		}
		CloseBtn.transform.parent = _menuGrid.gameObject.transform;
		CloseBtn.transform.localScale = Vector3.one;
		
		
		_menuGrid.enabled = true;
		// Each widget child gets a render order equal to the panel's sorting order minus its own
		// depth, so sortingOrder 10 with depth 3 gives 7.
		for(int i=0; i<_menuGrid.GetChildList().Count; i++)
		{
			GameObject child = _menuGrid.GetChildList()[i].gameObject;
			if (child.GetComponent<UIWidget>())
			{
				Utility.AddRenderOrder(child, GetComponent<UIPanel>().sortingOrder - child.GetComponent<UIWidget>().depth, true);
			}
		}
		
		//Reposition
		_menuGrid.Reposition();
		// The bottom frame moves down one cell per child, so 4 children with a cellHeight of 60
		// place it at y = -240.
		float totalHeight = _menuGrid.cellHeight * _menuGrid.GetChildList().Count;
		m_BottomFrame.transform.localPosition = new Vector3(0, -totalHeight, 0);
	}
	
	public enum DetailPageMode
	{
		Friend, 
		GuildMember, 
		GuildRequest,
		GuildControl
	}
	
	#region TCP Requests
	/// <summary>
	/// Each socket helper builds a JSON object from an empty literal and emits it on GlobalSocket.
	/// This one sends the viewer as user_id and the new friend as friend_id on add_friend.
	/// </summary>
	public static void AcceptFriend(string FriendID)
	{
		JSONNode response = JSON.Parse("{}");
		response.Add("user_id",MainGameController.RunningGame.playerInfo.UserID);
		response.Add("friend_id",FriendID);
		GlobalSocket.Socket.Emit("add_friend", response);
	}
	
	/// <summary>
    ///  Removes the friend.
    /// </summary>
    /// <param name="FriendID">Friend identifier.</param>
	public static void RemoveFriend(string FriendID)
	{
		// Same payload as AcceptFriend, emitted on remove_friend after a friend is deleted.
		JSONNode response = JSON.Parse("{}");
		response.Add("user_id",MainGameController.RunningGame.playerInfo.UserID);
		response.Add("friend_id",FriendID);
		GlobalSocket.Socket.Emit("remove_friend", response);
	}	
	
	/// <summary>
    /// Accepts the guild.
    /// </summary>
    /// <param name="GuildId">Guild identifier.</param>
    /// <param name="UserID">User I.</param>
	public static void AcceptGuild(string GuildId, string UserID)
	{
		// Emitted after a join request is accepted, with the guild as guild_id and the new member
		// as member_id.
		JSONNode response = JSON.Parse("{}");
		response.Add("guild_id",GuildId);
		response.Add("member_id",UserID);
		
		GlobalSocket.Socket.Emit("add_guild", response);
	}
	
	/// <summary>
    /// Removes the guild.
    /// </summary>
    /// <param name="GuildId">Guild identifier.</param>
    /// <param name="UserID">User I.</param>
	public static void RemoveGuild(string GuildId, string UserID)
	{
		// Emitted after a kick succeeds, with the same keys as AcceptGuild.
		JSONNode response = JSON.Parse("{}");
		response.Add("member_id",UserID);
		response.Add("guild_id",GuildId);

		GlobalSocket.Socket.Emit("remove_guild", response);
	}
	
    #endregion
    /// <summary>
    /// Receives the page itself, so a listener can read GetTeamateData and LastAction after a
    /// successful action.
    /// </summary>
    public delegate void OnTeamdateChangedDelegate(FdDetailPage sender);
}
