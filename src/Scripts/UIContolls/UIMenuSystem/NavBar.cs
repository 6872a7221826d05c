/*
 * Drives the shared navigation chrome: top bar, bottom bar, title bar, back button and chat
 * button, plus alert icons for friend requests, guild applications and unread guild chat. Awake
 * publishes the instance through a static accessor. Start launches three polling coroutines that
 * call the server and toggle the alert sprites. One guild icon is shared between application state
 * and chat state through hadGuildRequest and hadNewGuildChatMessage. SetUIMode turns a NavBarMode
 * into three visibility flags and hands them to the bar tweens, while setupTitleBarMode only
 * records which title button should show; changeTitle applies those flags while animating the
 * title bar out and back in.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;

public class NavBar : MonoBehaviour
{
	public NavTopBar navTopBar;
	public NavBottomBar navBottomBar;
	public NavTitleBar navTitleBar;
	public NavBackButton navBackButton;
	public NavChatButton navChatButton;
	public bool showTopBar;
	public bool showBotBar;
	public bool showTitle;

	private float _animationDuration = .15f;
	private float _upDownDuration = 0.2f;

	public UISprite messageAlert;
	public UISprite guildChatMessageAlert;
	[SerializeField]
	protected UILabel _lb_title;
	public UILabel TitleLabel { get { return _lb_title; } }
	[SerializeField]
	private UISprite _newFdRequestIcon;
	public UISprite NewFdRequestIcon { get { return _newFdRequestIcon; } }
	[SerializeField]
	private UISprite _newGuildRequestIcon;
	public UISprite NewGuildRequestIcon { get { return _newGuildRequestIcon; } }

	public GameObject chatRoomPrefab;
	public GameObject guildChatRoomPrefab;

	public UIButton LeftBarBtn;
	public UILabel LeftBarBtnTitle;
	public UIButton RightBarBtn;
	public UILabel RightBarBtnTitle;

	/// <summary>
	/// Receives an index naming the pressed button: 0 for the left bar button, 1 for the right bar
	/// button, 2 for the left confirm button.
	/// </summary>
	public delegate void OnBarButtonClickedDelegate(int index);
	public OnBarButtonClickedDelegate OnBarButtonClicked;

	public UIWidget pageFunctionContainer;
	[SerializeField]
	public SortFilterMenuButton sortFilterButton;
	public UISprite rightConfirmBtn;
	public UILabel lb_rightConfirmBtn;

	protected string saveKey;

	/// <summary>
	/// Several modes yield the same three flags in SetUIMode: 1 and 4 hide only the bottom bar, 2
	/// and 5 hide the top bar and title, 3 and 6 hide all three. The trailing names are aliases for
	/// values 0 and 1.
	/// </summary>
	public enum NavBarMode
	{
		_0Normal = 0,
		_1HiddenBottomBar = 1,
		_2HiddenTopBar = 2,
		_3HiddenAllBar = 3,
		_4HiddenChatWithButtomBar = 4,
		_5HiddenTitleWithTopBar = 5,
		_6FullScreen = 6,
		_7HiddenTitleOnly = 7,
		_8HiddenChatWithAllBars = 8,
		Normal = _0Normal, Single = _1HiddenBottomBar, _1LeaveGame = _1HiddenBottomBar,
	}

	/// <summary>
	/// Values run from 0 to 4; HiddenAllFunBtn aliases 0 and leaves every title button flag false
	/// in setupTitleBarMode.
	/// </summary>
	public enum TtileBarUIMode
	{
		_0HiddenAllFunButton = 0,
		_1SortFilterButton,
		_2RightConfirmBtn,
		LeftBtn,
		RightBtn,
		HiddenAllFunBtn = _0HiddenAllFunButton,
	}

	public enum NavigateMode
	{
		RootPage = 0,
		NavigationPage = 1,
	}

	private Coroutine coFriendRequest;
	private Coroutine coGuildRequest;

	/// <summary>
	/// Seconds between polls of the guild application list and the friend request list.
	/// </summary>
	private const int GET_GUILD_REQUEST_LIST_CD = 60;
	private const int GET_FRIEND_REQUEST_LIST_CD = 60;

	/// <summary>
	/// Together with hadNewGuildChatMessage this decides whether the shared _newGuildRequestIcon
	/// may be hidden; CheckGuildRequestSign and the chat poll each check the other flag before
	/// hiding it.
	/// </summary>
	private bool hadGuildRequest;
	private bool hadNewGuildChatMessage;

	public bool isGuildChatRoom = true;

	/// <summary>
	/// Set in Awake, so the last NavBar to wake is the one returned by shardedNavBar.
	/// </summary>
	private static NavBar myBar = null;
	public static NavBar shardedNavBar { get { return myBar; } }

	public UISprite blackMask;
	public GameObject blocker;

	protected NavBarMode _uiMode;
	public TtileBarUIMode _titleNextMode;
	protected TtileBarUIMode _titleBaseMode;
	protected NavigateMode _navigatorMode;
	public bool ShouldIgnoreTopBarHeight;
	void Awake()
	{
		myBar = this;
	}

	// Use this for initialization
	bool isChatAPILooping = false;
	void Start()
	{
		updateFdRequest();
		updateGuildRequest();

		navTopBar.Refresh();
		// Plain assignment replaces any handler already on OnUpdateInfo, so player data changes
		// call only navTopBar.Refresh.
		MainGameController.RunningGame.playerInfo.OnUpdateInfo = new PlayerData.OnUpdateInfoDelegate(navTopBar.Refresh);

		PlayerData player = MainGameController.RunningGame.playerInfo;
		// The key joins UserID, GuildId and "_chatID", so each guild membership keeps its own
		// last-read chat log ID; PlayerPrefs.GetInt yields 0 when the key is absent.
		saveKey = player.UserID + "_" + player.GuildId + "_chatID";
		currentChatID = PlayerPrefs.GetInt(saveKey);
			
		StartCoroutine(getNewMessageLoop());
	}

	// Update is called once per frame
	void Update()
	{
		
	}

	void FixedUpdate()
	{
		
	}

	private void updateFdRequest()
	{
		// Stopping the previous coroutine first keeps at most one friend poll running when this is
		// called again.
		if (coFriendRequest != null)
			StopCoroutine(coFriendRequest);

		coFriendRequest = StartCoroutine(getFrdRequest());
	}

	/// <summary>
	/// Polls the friend request list while the object is active in the hierarchy, sending only when
	/// logged in. The callbacks clear wait, and the loop yields one frame at a time until either
	/// one fires.
	/// </summary>
	private IEnumerator getFrdRequest()
	{
		WaitForSeconds wfs = new WaitForSeconds(GET_FRIEND_REQUEST_LIST_CD);
		bool wait = false;
		bool error = false;
		JSONNode node = null;
		APIRequest apiRequest = new APIRequest(APIPath.FdRequestList, NetworkHandler.HTTP_METHOD_GET);
		while (gameObject.activeInHierarchy)
		{
			if (MainGameController.RunningGame.isUserLogined())
			{
				wait = true;
				APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate (JSONNode responseJSONNode)
				{
					wait = false;
					node = responseJSONNode;
				}, delegate (WWW www, APIError apiError)
				{
					error = true;
					wait = false;
				});

				while (wait)
					yield return null;

				if (node != null && _newFdRequestIcon != null)
				{
					// The icon is hidden when request_fd_list is missing or the friend system is
					// listed in dict_blockSysGuide.
					if (node["request_fd_list"] != null && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Friend) == false)
					{
						if (node["request_fd_list"].AsArray.Count > 0)
						{
							// Only the first entry is examined because of the break; the icon
							// shows when its leader_pet create_time is later than the stored
							// lastFdRequestTime, and a missing create_time falls back to the Unix
							// epoch.
							foreach (JSONNode fdNode in node["request_fd_list"].AsArray)
							{
								DateTime requestTime = new DateTime(1970, 1, 1, 0, 0, 0);
								string formatString = "yyyy-MM-dd HH:mm:ss";
								if (fdNode["leader_pet"]["create_time"] != null)
								{
									requestTime = DateTime.SpecifyKind(DateTime.ParseExact(fdNode["leader_pet"]["create_time"].Value, formatString, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local);
								}

								// Reloaded from PlayerPrefs on every pass and copied into
								// playerInfo, falling back to the epoch when the saved string is
								// empty; ParseExact expects the yyyy-MM-dd HH:mm:ss form.
								string lastFdRequestTimeStr = PlayerPrefs.GetString("lastFdRequestTime");
								if (lastFdRequestTimeStr != null && lastFdRequestTimeStr != string.Empty)
								{
									MainGameController.RunningGame.playerInfo.lastFdRequestTime = DateTime.SpecifyKind(DateTime.ParseExact(lastFdRequestTimeStr, formatString, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local);
								}
								else
								{
									MainGameController.RunningGame.playerInfo.lastFdRequestTime = new DateTime(1970, 1, 1, 0, 0, 0);
								}
								_newFdRequestIcon.gameObject.SetActive(requestTime > MainGameController.RunningGame.playerInfo.lastFdRequestTime);
								break;
							}
						}
						else
						{
							_newFdRequestIcon.gameObject.SetActive(false);
						}
					}
					else
					{
						_newFdRequestIcon.gameObject.SetActive(false);
					}
				}
			}
			
			// After a failed request the 60-second wait is skipped, so the next request goes out
			// on the following pass; error is then reset for the next round.
			if (!error)
				yield return wfs;
			
			error = false;
		}
	}

	private void updateGuildRequest()
	{
		if (coGuildRequest != null)
			StopCoroutine(coGuildRequest);

		coGuildRequest = StartCoroutine(getGuildRequest());
	}

	/// <summary>
	/// Same polling shape as getFrdRequest, but a request goes out only when the player's guild
	/// member data passes GuildHelper.CanInviteMember, and replies go to onGuildRequestResponse.
	/// </summary>
	protected IEnumerator getGuildRequest()
	{		
		WaitForSeconds wfs = new WaitForSeconds(GET_GUILD_REQUEST_LIST_CD);
		bool wait = false;
		bool error = false;
		JSONNode node = null;
		APIRequest apiRequest = new APIRequest(APIPath.ApplyingList, NetworkHandler.HTTP_METHOD_GET);
		while (gameObject.activeInHierarchy)
		{
			if (MainGameController.RunningGame.isUserLogined() && GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember))
			{
				wait = true;
				APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate (JSONNode responseJSONNode)
				{
					wait = false;
					node = responseJSONNode;
				}, delegate (WWW www, APIError apiError)
				{
					error = true;
					wait = false;
				});

				while (wait)
					yield return null;

				if (node != null)
				{
					onGuildRequestResponse(node);
				}
			}

			if (!error)
				yield return wfs;
			
			error = false;
		}
	}

	/// <summary>
	/// Stores the number of entries in request_list as NewApplyCount, keeping the old count when
	/// the key is missing, then refreshes the icon.
	/// </summary>
	private void onGuildRequestResponse(JSONNode responseJSONNode)
	{
		if (responseJSONNode["request_list"] != null)
			MainGameController.RunningGame.playerInfo.guildData.NewApplyCount = responseJSONNode["request_list"].Count;

		CheckGuildRequestSign();
	}

	/// <summary>
	/// hadGuildRequest is true when the member may invite and NewApplyCount is above zero, or
	/// whenever guildFlag is set. Example: a count of 0 with guildFlag false gives false, and the
	/// icon is hidden only if no unread guild chat is pending; otherwise it stays as the chat poll
	/// left it.
	/// </summary>
	public void CheckGuildRequestSign()
	{
		hadGuildRequest = false;
		if (GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember.Position))
			hadGuildRequest = (MainGameController.RunningGame.playerInfo.guildData.NewApplyCount > 0);

		if (MainGameController.RunningGame.playerInfo.guildFlag)
			hadGuildRequest = true;

		if (hadGuildRequest)
			_newGuildRequestIcon.gameObject.SetActive(true);
		else if (hadNewGuildChatMessage == false)
			_newGuildRequestIcon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Setting runs SetUIMode with animation enabled.
	/// </summary>
	public NavBarMode UIMode
	{
		get
		{
			return _uiMode;
		}
		set
		{
			this.SetUIMode(value, true);
		}
	}

	/// <summary>
	/// Setting reuses the sort filter button's current prefab and label text as the button
	/// arguments.
	/// </summary>
	public TtileBarUIMode TitleBarMode
	{
		get
		{
			return _titleBaseMode;
		}
		set
		{
			this.setupTitleBarMode(value, sortFilterButton.connectPagePrefab, sortFilterButton.lb_text.text, true);
		}
	}

	/// <summary>
	/// Records the mode in both the base and next fields, clears all four shouldShow flags, then
	/// sets one flag and its label text for the chosen mode. No GameObject is activated here; the
	/// flags take effect when NavTitleBar.MoveIn or pro_ChangeTitleAnimation runs.
	/// </summary>
	public void setupTitleBarMode(TtileBarUIMode titleBarMode, GameObject connectedPrefab = null, string btnTitleText = "", bool showNow = true)
	{
		this._titleBaseMode = titleBarMode;
		this._titleNextMode = titleBarMode;
		navTitleBar.sortBtn.shouldShow = navTitleBar.confirmBtn.shouldShow = navTitleBar.leftBtn.shouldShow = navTitleBar.rightBtn.shouldShow = false;
		switch (titleBarMode)
		{
			case TtileBarUIMode._1SortFilterButton:
				{
					navTitleBar.sortFilter.connectPagePrefab = connectedPrefab;
                    navTitleBar.sortBtn.shouldShow = true;
                    navTitleBar.sortBtn.btnLabel.text = btnTitleText;
                }
				break;
			case TtileBarUIMode._2RightConfirmBtn:
				{
                    navTitleBar.confirmBtn.shouldShow = true;
                    navTitleBar.confirmBtn.btnLabel.text = btnTitleText;
                }
				break;
			case TtileBarUIMode.LeftBtn:
				{
                    navTitleBar.leftBtn.shouldShow = true;
                    navTitleBar.leftBtn.btnLabel.text = btnTitleText;
                }
				break;
			case TtileBarUIMode.RightBtn:
				{
                    navTitleBar.rightBtn.shouldShow = true;
                    navTitleBar.rightBtn.btnLabel.text = btnTitleText;
                }
				break;
		}
	}

	/// <summary>
	/// Waits 0.1 s, then slides the sort icon over 0.2 s to the label's x plus half its width while
	/// calling faldInOut on the label with 0. After another 0.3 s it swaps the text, slides the
	/// icon back to its saved position and calls faldInOut with 1.0, without waiting for that
	/// return tween.
	/// </summary>
	protected IEnumerator playChangeTextAnimation(string text)
	{
		float animationDurnation = .2f;
		yield return new WaitForSeconds(0.1f);
		Vector3 originPos = sortFilterButton.icon.transform.localPosition;
		Vector3 pos = sortFilterButton.icon.transform.localPosition;
		pos.x = sortFilterButton.lb_text.transform.localPosition.x + (sortFilterButton.lb_text.width / 2);
		CommonMethod.moveTo(sortFilterButton.icon.gameObject, pos, animationDurnation, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
		CommonMethod.faldInOut(sortFilterButton.lb_text.gameObject, 0, animationDurnation);
		yield return new WaitForSeconds(animationDurnation + 0.1f);
		sortFilterButton.lb_text.text = text;
		CommonMethod.moveTo(sortFilterButton.icon.gameObject, originPos, animationDurnation, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
		CommonMethod.faldInOut(sortFilterButton.lb_text.gameObject, 1.0f, animationDurnation);
	}

	public NavigateMode NavigatorMode
	{
		get
		{
			return this._navigatorMode;
		}

		set
		{
			// Back button visibility changes only when the mode actually changes, so assigning the
			// current mode again does nothing.
			if (this._navigatorMode != value)
			{
				this._navigatorMode = value;
				switch (value)
				{
				case NavigateMode.RootPage:
                    {
						navBackButton.Visible(false);
                    }
					break;
				case NavigateMode.NavigationPage:
                    {
						navBackButton.Visible(true);
                    }
					break;
				default:
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only the three show flags depend on the mode; the tween calls after the switch are shared.
	/// Example: _7HiddenTitleOnly gives bottom true, top true, title false.
	/// </summary>
	public void SetUIMode(NavBarMode value, bool withAnimation = true)
	{
		this._uiMode = value;
		switch (value)
		{
			case NavBarMode._0Normal:
				{
					this.showBotBar = true;
					this.showTopBar = true;
					this.showTitle = true;
				}
				break;
			case NavBarMode._1HiddenBottomBar:
				{
					this.showBotBar = false;
					this.showTopBar = true;
					this.showTitle = true;
				}
				break;
			case NavBarMode._2HiddenTopBar:
				{
					this.showBotBar = true;
					this.showTopBar = false;
					this.showTitle = false;
				}
				break;
			case NavBarMode._3HiddenAllBar:
				{
					this.showBotBar = false;
					this.showTopBar = false;
					this.showTitle = false;
				}
				break;
			case NavBarMode._4HiddenChatWithButtomBar:
				{
					this.showBotBar = false;
					this.showTopBar = true;
					this.showTitle = true;
				}
				break;
			case NavBarMode._5HiddenTitleWithTopBar:
				{
					this.showBotBar = true;
					this.showTopBar = false;
					this.showTitle = false;
				}
				break;
			case NavBarMode._6FullScreen:
				{
					this.showBotBar = false;
					this.showTopBar = false;
					this.showTitle = false;
				}
				break;
			case NavBarMode._7HiddenTitleOnly:
				{
					this.showBotBar = true;
					this.showTopBar = true;
					this.showTitle = false;
				}
				break;
		    case NavBarMode._8HiddenChatWithAllBars:
		        {
		            this.showBotBar = true;
		            this.showTopBar = false;
		            this.showTitle = true;
		        }
		        break;
		}

		// Read before Visible is called, so the comparison below sees the old bottom bar state.
		bool prevBottomBarIsVisible = navBottomBar.isShown;	


		navTopBar.Visible(showTopBar, withAnimation);
		navBottomBar.Visible(showBotBar, withAnimation);

		// The title docks to the screen top when the top bar is hidden, and the back and chat
		// buttons dock to the screen bottom when the bottom bar is hidden.
		navTitleBar.SetDock(!showTopBar);
		navTitleBar.Visible(showTitle, withAnimation);
		
		navBackButton.SetDock(!showBotBar);
		navChatButton.SetDock(!showBotBar);

		// Only buttons already shown are moved, and only when bottom bar visibility flipped, as
		// when going from _0Normal to _1HiddenBottomBar.
		if (prevBottomBarIsVisible != showBotBar)
		{
			if (navBackButton.isShown)
				navBackButton.StartCoroutine(navBackButton.MoveVertical());

			if (navChatButton.isShown)
				navChatButton.StartCoroutine(navChatButton.MoveVertical());
		}
	}

	public void OnLeftConfirmBtnClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		if (OnBarButtonClicked != null)
			OnBarButtonClicked.Invoke(2);
	}

	public void OnLeftBarBtnClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		if (OnBarButtonClicked != null)
			OnBarButtonClicked.Invoke(0);
	}

	public void OnRightBarBtnClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		if (OnBarButtonClicked != null)
			OnBarButtonClicked.Invoke(1);
	}
		
	/// <summary>
	/// Runs the out animation to completion before the in animation. In between, the title text and
	/// every title button flag are cleared, so flags set before this call are lost; a page must set
	/// them in TitleBarAfterOut or TitleBarBeforeIn.
	/// </summary>
	public IEnumerator changeTitle(PageControllerBase page, string title)
	{
		yield return StartCoroutine(pre_ChangeTitleAnimation(page));
		yield return StartCoroutine(pro_ChangeTitleAnimation(page,title));
	}

	/// <summary>
	/// Calls the page hooks around the slide out; buttons are deactivated and their flags cleared
	/// only after MoveOut finishes.
	/// </summary>
	public IEnumerator pre_ChangeTitleAnimation(PageControllerBase page)
	{
		UIRoot root = MainSceneController.Instance.uiRoot;
		page.TitleBarBeforeOut();
		yield return navTitleBar.StartCoroutine(navTitleBar.MoveOut());
		navTitleBar.leftBtn.button.gameObject.SetActive(false);
		navTitleBar.rightBtn.button.gameObject.SetActive(false);
		navTitleBar.confirmBtn.button.gameObject.SetActive(false);
		navTitleBar.sortBtn.button.gameObject.SetActive(false);

		navTitleBar.leftBtn.shouldShow = false;
		navTitleBar.rightBtn.shouldShow = false;
		navTitleBar.confirmBtn.shouldShow = false;
		navTitleBar.sortBtn.shouldShow = false;

		navTitleBar.title.text = string.Empty;
		page.TitleBarAfterOut();
	}

	/// <summary>
	/// Title text is set before TitleBarBeforeIn so the hook can read or replace it. The bar moves
	/// in only if it is not already shown and the current mode wants a title, docking to match the
	/// top bar's current state.
	/// </summary>
	public IEnumerator pro_ChangeTitleAnimation(PageControllerBase page , string title)
	{
		navTitleBar.title.text = title;
		page.TitleBarBeforeIn();
		navTitleBar.rightBtn.button.gameObject.SetActive(navTitleBar.rightBtn.shouldShow);
		navTitleBar.leftBtn.button.gameObject.SetActive(navTitleBar.leftBtn.shouldShow);
		navTitleBar.sortBtn.button.gameObject.SetActive(navTitleBar.sortBtn.shouldShow);
		navTitleBar.confirmBtn.button.gameObject.SetActive(navTitleBar.confirmBtn.shouldShow);
		if (!navTitleBar.isShown && showTitle)
		{
			navTitleBar.SetDock(!navTopBar.isShown);
        	yield return navTitleBar.StartCoroutine(navTitleBar.MoveIn());
		}
		page.TitleBarAfterIn();
	}

	/// <summary>
	/// Hide the chat button and show the chat room.
	/// </summary>
	public void chatButtonClicked()
	{
		// Hides the chat button and keeps the current room type.
		shardedNavBar.ShowChatButton(false, isGuildChatRoom);

		if (isGuildChatRoom)
		{
			GameObject rootPageGo = Instantiate(guildChatRoomPrefab);
			GuildChatRoomPage page = rootPageGo.GetComponent<GuildChatRoomPage>();
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);
			guildChatMessageAlert.gameObject.SetActive(false);
			hadNewGuildChatMessage = false;
			// Guild chat now counts as read, so the shared icon reflects only pending guild
			// applications.
			_newGuildRequestIcon.gameObject.SetActive(hadGuildRequest);
		}
		else
		{
			// Only this path marks the current content layer as a root page before pushing the
			// chat room.
			MainGameController.RunningGame.pageManager._currentDisplayConetentLayer.IsRootPage = true;

			GameObject rootPageGo = Instantiate(chatRoomPrefab);
			ChatRoomPage page = rootPageGo.GetComponent<ChatRoomPage>();
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);
			messageAlert.gameObject.SetActive(false);
			_newGuildRequestIcon.gameObject.SetActive(hadGuildRequest);
		}


	}

	/// <summary>
	/// Alerts are hidden by scaling to zero rather than deactivating, so the active state set by
	/// the chat poll survives a switch of room type.
	/// </summary>
	public void ShowChatButton(bool show, bool isGuildChatRoom = true)
	{
		if (navChatButton.isShown != show)
			navChatButton.Visible(show);

		this.isGuildChatRoom = isGuildChatRoom;
		guildChatMessageAlert.transform.localScale = isGuildChatRoom ? Vector3.one : Vector3.zero;
		messageAlert.transform.localScale = !isGuildChatRoom ? Vector3.one : Vector3.zero;
	}

	private int currentChatID = -1;
	/// <summary>
	/// Polls the unread guild chat count every 10 seconds while the player has a guild ID and guild
	/// data, and returns at once if another loop is already running. Rounds are skipped while
	/// SceneLoading shows its loading screen, but the 10-second wait still applies.
	/// </summary>
	public IEnumerator getNewMessageLoop()
	{
		if (!isChatAPILooping)
		{
			while (!string.IsNullOrEmpty(MainGameController.RunningGame.playerInfo.GuildId)
				&& MainGameController.RunningGame.playerInfo.guildData != null)
			{
				isChatAPILooping = true;
				bool skip = false;
				skip |= SceneLoading.isShowLoading;
				
				if (!skip)
				{
					bool isGetHistoryEnd = false;

					PlayerData player = MainGameController.RunningGame.playerInfo;

					// Read again each round, so a changed guild or a newly saved last-read ID is
					// used in the request.
					saveKey = player.UserID + "_" + player.GuildId + "_chatID";
					currentChatID = PlayerPrefs.GetInt(saveKey);

					Hashtable param = new Hashtable();
					param.Add("log_id", currentChatID);
					APIRequest apiRequest = new APIRequest(APIPath.GuildChatRoom_MessageCount, NetworkHandler.HTTP_METHOD_POST, param);
					apiRequest.printLog = false;
					APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate (JSONNode responseJSONNode)
					{
						int messageCount = responseJSONNode["count"].AsInt;
						// A count above zero shows both the chat alert and the shared guild icon;
						// a zero count hides the icon only when neither guildFlag nor
						// hadGuildRequest is set.
						hadNewGuildChatMessage = messageCount > 0;					
						if (hadNewGuildChatMessage)
						{
							guildChatMessageAlert.gameObject.SetActive(true);
							_newGuildRequestIcon.gameObject.SetActive(true);
						}
						else
						{						
							guildChatMessageAlert.gameObject.SetActive(false);
							if (!player.guildFlag && !hadGuildRequest)
								_newGuildRequestIcon.gameObject.SetActive(false);
						}

						isGetHistoryEnd = true;
					}, 

					delegate (WWW www, APIError apiError) 
					{
						// Failure also ends the wait, so the loop moves on to its next 10-second
						// round.
						Utility.Trace("Update chat room fail!!!!!");
						Utility.hideHalfLoadingIndicator();
						isGetHistoryEnd = true;
					});

					while (!isGetHistoryEnd)
					{
						yield return new WaitForEndOfFrame();
					}
				}

				yield return new WaitForSeconds(10);
			}

			// Reached once the guild ID is empty or guild data is null, letting a later call start
			// a new loop.
			isChatAPILooping = false;
		}

	}

	/// <summary>
	/// Activates the blocker object; DisableBlocker turns it off again.
	/// </summary>
	public void EnableBlocker()
	{
		blocker.SetActive(true);
	}

	public void DisableBlocker()
	{
		blocker.SetActive(false);
	}
}
