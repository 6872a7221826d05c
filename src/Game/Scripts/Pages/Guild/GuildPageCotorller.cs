/*
 * Drives the guild home page. Each time the page appears it either fetches the guild's details
 * from the server or, when the cached GuildData still matches the player's guild, refreshes the
 * counts, rank and exp bar from that cache. The button handlers create prefab pages (altar, shop,
 * building, lobby, boss) and push them through the page manager, or open a text editor popup that
 * posts bulletin or description changes. _guildData, filled by getGuildDetail, is read by nearly
 * every handler, so those handlers expect a successful detail load first. The quit flow runs
 * OnQuiteBtnClicked, then DisbandGuildConfirm, then OnDisbandGuildResponse.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System;

public class GuildPageCotorller : PageControllerBase
{
	/*-------------------------
	 * Member variables
	 *------------------------*/
	public static GuildPageCotorller instance;

	// labels
	[SerializeField]
	protected UILabel _rankLabel		= null;
	[SerializeField]
	protected UILabel _nameLabel 		= null;
	[SerializeField]
	protected UILabel _bulletinLabel 	= null;
	[SerializeField]
	protected UILabel _memberCountLabel = null;

	// assets
	[SerializeField]
	protected UISprite _ratingSprite	= null;
	[SerializeField]
	protected UISprite _newApplySprite	= null;
	[SerializeField]
	protected UI2DSprite _iconSprite	= null;

	// others
	[SerializeField]
	protected GameObject _presidentControlObj	= null;

	[SerializeField]
	protected UIScrollView _bulletinScrollView = null;

	/// <summary>
	/// Filled only by a successful guild detail response; this page and the lobby panels read it
	/// afterwards.
	/// </summary>
	protected GuildData _guildData				= null;

	// GameObject
	[SerializeField]
	protected GameObject _guildLobbyPrefab		= null;
	/// <summary>
	/// Created on the first lobby click and reused after that, so PreDestroy and GuildLobbyPage can
	/// reach it later.
	/// </summary>
	protected GameObject _guildLobbyGO			= null;

	[SerializeField]
	protected GameObject _guildBossPrefab		= null;
	[SerializeField]
	protected GameObject _guildBuildingPrefab	= null;
	[SerializeField]
	protected GameObject _textEditorPrefab		= null;

	[SerializeField]
	protected GameObject _guildAltarPrefab		= null;

	[SerializeField]
	protected GameObject _guildShopPrefab		= null;

	[SerializeField]
	protected UILabel _guildExpLabel = null;
	[SerializeField]
	protected UIProgressBar m_ExpProgressBar = null;

	public GameObject donateRewardIcon;

	/// <summary>
	/// Cached donation reward response; it survives trips into guild sub pages and is cleared on
	/// any other exit, which forces a new fetch on the next detail load.
	/// </summary>
	public JSONNode donateNode;

	public UISprite lockGuildWar;
	public UISprite lockGuildBoss;

	/*-------------------------
	 * Member functions
	 *------------------------*/
	public override void pageSignature()
	{
		signature = PageSignature.GuildPageCotorller;
	}

	public GuildData guildData
	{
		get
		{
			return _guildData;
		}
	}

	protected void Awake()
	{
		base.Awake();

		// Static handle to the most recently awakened page; it is overwritten if another instance
		// awakes.
		instance = this;
	}

	// Use this for initialization
	protected void Start ()
	{
		base.Start();

		// RectOffset takes left, right, top, bottom, so the content panel gets a 120 margin at the
		// top and 90 at the bottom and fits the width.
		resizeContentPanel(new RectOffset(0, 0, 120, 90), PageControllerBase.contentFitType.fitWidth);

		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
		startupUIMode = NavBar.NavBarMode._0Normal;
		
		// Registers this page's GameObject with the scene controller.
		MainSceneController.Instance.pageGuild = gameObject;
	}
	
	// Update is called once per frame
	protected void Update ()
	{
		base.Update();
	}

	/// <summary>
	/// Reopens the sub page named by the pending restore action, then marks that action finished.
	/// Any other page id is left alone, and RestorePageActionEnd is not called for it.
	/// </summary>
	public override void restorePageActionImplementation ()
	{
		// guild boss
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildBoss)
		{
			OnGuildBossClicked();
			MainGameController.RunningGame.RestorePageActionEnd();
		}
		// guild building
		else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildBuilding)
		{
			OnGuildBuildingClicked();
			MainGameController.RunningGame.RestorePageActionEnd();
		}
		// guild shop
		else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildShop)
		{
			OnGuildShopClicked();
			MainGameController.RunningGame.RestorePageActionEnd();
		}
	}

	public override void PreDestroy()
	{
		// The lobby page exists only if the lobby was opened at least once.
		if(_guildLobbyGO != null)
		{
			_guildLobbyGO.GetComponent<GuildLobbyNavPage>().PreDestroy();
		}
		NavBar.shardedNavBar.ShowChatButton(false, true);
	}

	public override void TitleBarAfterIn ()
	{
		base.TitleBarAfterIn ();
		NavTitleBar navBar = NavBar.shardedNavBar.navTitleBar;
		// Earlier listeners are removed first, so repeated title bar entries do not stack several
		// ShowSystemInstruction handlers on the right button.
		navBar.rightBtn.onClick.RemoveAllListeners();
		navBar.rightBtn.onClick.AddListener(ShowSystemInstruction);
		navBar.rightBtn.btnLabel.text = Localization.Get("systemInstruction");
		navBar.rightBtn.button.gameObject.SetActive(true);
	}

	public override void TitleBarBeforeIn ()
	{
		base.TitleBarBeforeIn ();
		NavTitleBar navBar = NavBar.shardedNavBar.navTitleBar;
		navBar.leftBtn.button.gameObject.SetActive(false);
		navBar.sortBtn.button.gameObject.SetActive(false);
		navBar.title.text = title;
	}

	public override void didAppear()
	{
		Title = Localization.Get("guild");
		
		// Add "Chat Room" in status bar
		NavBar.shardedNavBar.ShowChatButton(true, true);

		// A fresh load happens when nothing is cached or the player's guild id differs from the
		// cached one, for example after switching guilds. Otherwise only the local display is
		// refreshed.
		if(_guildData == null || MainGameController.RunningGame.playerInfo.guildData.GuildId != _guildData.GuildId)
			getGuildDetail();
		else
		{
			checkNewApply();
			updateMemberCount();
			updateGuildRankProgress();
		}
	}

	public override void willDisappear (bool isPageIn = false, PageControllerBase nextPage = null)
	{
		// Staying inside a GuildSubPage keeps donateNode, so returning to this page reuses it
		// instead of calling the server again.
		if(nextPage is GuildSubPage == false){
			donateNode = null;
		}
		base.willDisappear (isPageIn, nextPage);
	}

	private void getGuildDetail()
	{
		// Starts the detail request and the donation reward request together; the reward request
		// is skipped when donateNode is still cached.
		Utility.showLoadingIndicator(false, 0.5f);

		APIRequest request = new APIRequest(APIPath.GetGuildDetail, NetworkHandler.HTTP_METHOD_GET);
		APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode => 
		{
			Utility.hideHalfLoadingIndicator();

			// A response without a "guild" node changes nothing except hiding the loading
			// indicator.
			if(responseJSONNode["guild"] != null)
			{
				// update player Guild data
				MainGameController.RunningGame.playerGuildData = _guildData = GuildDataManager.Manager.ImportGuildData(responseJSONNode["guild"]);
				
				// guild name
				_nameLabel.text = _guildData.GuildName;
				
				// guild bulletin
				_bulletinLabel.text = _guildData.GuildBulletin;
				_bulletinScrollView.ResetPosition();
				
				// member count
				_memberCountLabel.text = _guildData.MemberCount + "/" + _guildData.MemberLimit;

				// update guild lobby building exp
				ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID].EXP = _guildData.GuildExp;

				updateMemberCount();
				updateGuildRankProgress();
				
				// President status is decided by comparing the president's name with the player's
				// name; only the president loads the pending request list.
				if(_guildData.PresidentName == MainGameController.RunningGame.playerInfo.PlayerName)
				{
					_presidentControlObj.SetActive(true);
					// Update request list
					getRequestList();
				}
				else
				{
					_presidentControlObj.SetActive(false);
				}
			}
		},
		delegate(WWW www, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
		});

		if(donateNode == null) {
			APIRequest.APICall(APIPath.GuildDonateReward, NetworkHandler.HTTP_METHOD_GET, null, node => {
				donateNode = node;
				UpdateDonateRewardIcon();
			});
		} else {
			UpdateDonateRewardIcon();
		}
	}

	/// <summary>
	/// Turns the badge on when any entry in guild_altar_reward_settings has a nonzero "available"
	/// and a zero "received". For example, entries with available 1/received 1 and available
	/// 1/received 0 turn it on, while a null donateNode or an empty list turns it off.
	/// oblationPoint is read but does not affect the result.
	/// </summary>
	private void UpdateDonateRewardIcon () {
		bool hasRewardAvailable = false;
		// Check if there is reward available for the user
		if(donateNode != null) {
			int oblationPoint = donateNode["oblation_point"].AsInt;
			JSONNode rewardList = donateNode["guild_altar_reward_settings"];
			if(rewardList != null) {
				for(int i = 0; i < rewardList.Count; i++) {
					JSONNode item = rewardList[i];
					if(item != null && item["available"].AsInt != 0 && item["received"].AsInt == 0) {
						hasRewardAvailable = true;
						break;
					}
				}
			}
		}
		donateRewardIcon.SetActive(hasRewardAvailable);
	}

	/// <summary>
	/// Called only from a successful detail load for the president, so _guildData is already set
	/// when the callback writes NewApplyCount.
	/// </summary>
	private void getRequestList()
	{
		APIRequest request = new APIRequest(APIPath.ApplyingList, NetworkHandler.HTTP_METHOD_GET);
		APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode => 
		{
			Utility.hideHalfLoadingIndicator();
			
			if(responseJSONNode["request_list"] != null)
			{
				// The apply count is the number of entries in request_list; a response without
				// that node leaves the previous count unchanged.
				_guildData.NewApplyCount = responseJSONNode["request_list"].Count;
				checkNewApply();
			}
		},
		delegate(WWW www, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
		});
	}

	private void checkNewApply()
	{
		if(_newApplySprite != null && MainGameController.RunningGame.playerInfo.DataGuildMember != null)
		{
			// The new-apply sprite shows only when the player's position allows inviting and at
			// least one application is pending. The nav bar sign check below runs in every case.
			if(GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember.Position) && _guildData.NewApplyCount > 0)
			{
				_newApplySprite.gameObject.SetActive(true);
			}
			else
			{
				_newApplySprite.gameObject.SetActive(false);
			}
		}
		
		NavBar.shardedNavBar.CheckGuildRequestSign();
	}

	public void OnGuildAltarClicked()
	{
		GameObject newObj = GameObject.Instantiate(_guildAltarPrefab) as GameObject;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GuildAltar guildAltar = newObj.GetComponent<GuildAltar>();
		GA.View("GuildAlter_View");
		// The altar page is pushed under this page's parent transform, and the other sub page
		// handlers do the same.
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(guildAltar, gameObject.transform.parent);
	}

	public void OnChangeGuildBulletin()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_guild_editor);
		GameObject newObj = GameObject.Instantiate(_textEditorPrefab) as GameObject;
		
		// attach
		newObj.transform.parent = gameObject.transform.parent;
		newObj.transform.localPosition = Vector3.zero;
		newObj.transform.localScale = Vector3.one;
		
		// text
		TextEditorPopup textEditor = newObj.GetComponent<TextEditorPopup>();
		textEditor.TitleLabel.text = Localization.Get("editBulletin");
		textEditor.DefaultText = _guildData.GuildBulletin;
		// The label and scroll view change at once, but the cached GuildBulletin changes only
		// after the server accepts the post. Until then the editor's next default text is the old
		// bulletin.
		textEditor.OnTextUpdated = delegate(string text)
		{
			_bulletinLabel.text = text;
			_bulletinScrollView.ResetPosition();

			// do update
			Hashtable paraData = new Hashtable();
			paraData.Add("guild_bulletin", text);
			
			APIRequest request = new APIRequest(APIPath.GuildUpdateBulletin, NetworkHandler.HTTP_METHOD_POST, paraData);
			APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode => 
			{
				_guildData.GuildBulletin = text;
			},
			delegate(WWW www, APIError apiError)
			{
				
			});
		};
	}

	public void OnGuildShopClicked()
	{
		GameObject newObj = GameObject.Instantiate(_guildShopPrefab) as GameObject;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GuildShopNavPage guildShop = newObj.GetComponent<GuildShopNavPage>();
		GA.View("GuildShop_View");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(guildShop, gameObject.transform.parent);
	}
	
	public void OnChangeGuildDesc()
	{
		GameObject newObj = GameObject.Instantiate(_textEditorPrefab) as GameObject;
		
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_guild_editor);
		// attach
		newObj.transform.parent = gameObject.transform.parent;
		newObj.transform.localPosition = Vector3.zero;
		newObj.transform.localScale = Vector3.one;
		
		// text
		TextEditorPopup textEditor = newObj.GetComponent<TextEditorPopup>();
		textEditor.TitleLabel.text = Localization.Get("editDesc");
		textEditor.DefaultText = _guildData.GuildDesc;
		// Unlike the bulletin, no label here shows the description; only the cached GuildDesc
		// changes, and only after the server accepts the post.
		textEditor.OnTextUpdated = delegate(string text)
		{
			// do update
			Hashtable paraData = new Hashtable();
			paraData.Add("guild_description", text);
			
			APIRequest request = new APIRequest(APIPath.GuildUpdateDesc, NetworkHandler.HTTP_METHOD_POST, paraData);
			APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode => 
			{
				_guildData.GuildDesc = text;
			},
			delegate(WWW www, APIError apiError)
			{
				
			});
		};
	}

	public void OnGuildBuildingClicked()
	{
		GameObject newObj = GameObject.Instantiate(_guildBuildingPrefab) as GameObject;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GuildBuildingNavPage guildBuildingPage = newObj.GetComponent<GuildBuildingNavPage>();
		GA.View("GuildBuild_View");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(guildBuildingPage, gameObject.transform.parent);
	}

	public void OnGuildLobbyClicked()
	{
		if(_guildLobbyGO == null)
		{
			// Instantiated once; later clicks reuse the same object and pass it the current
			// _guildData again.
			_guildLobbyGO = GameObject.Instantiate(_guildLobbyPrefab) as GameObject;
		}
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GuildLobbyNavPage guildLobbyPage = _guildLobbyGO.GetComponent<GuildLobbyNavPage>();
		guildLobbyPage.guildPage = this;
		guildLobbyPage.MembersPanel.GuildaData = _guildData;
		guildLobbyPage.ManagePanel.GuildaData = _guildData;
		
		GA.View("GuildLobby_View");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(guildLobbyPage, gameObject.transform.parent);

	}

	/// <summary>
	/// Returns null until the lobby has been opened once.
	/// </summary>
	public GuildLobbyNavPage GuildLobbyPage
	{
		get{
			if(_guildLobbyGO != null)
			{
				return _guildLobbyGO.GetComponent<GuildLobbyNavPage>();
			}
				return null;			
		}
	}

	public void OnGuildBossClicked()
	{
		// When boss battles are closed, no request is sent and the boss lock sprite is shown.
		if(Config.bossBattleOpened)
		{
			Utility.showLoadingIndicator(false, 0.5f);
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			
			APIRequest request = new APIRequest(APIPath.GetGuildBossBattle, NetworkHandler.HTTP_METHOD_GET);
			APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode => 
			{
				Utility.hideHalfLoadingIndicator();
				
				// The boss page opens only when the response lists at least one coop battle. The
				// whole response is stored in ServerSettingManager's guildRaidNode before the page
				// is instantiated.
				if (responseJSONNode["coop_battle_list"].Count > 0) {
                    ServerSettingManager.SharedManager.guildRaidNode = responseJSONNode;

					GameObject newObj = GameObject.Instantiate(_guildBossPrefab) as GameObject;

					GuildBossNavPage_V2 guildBossPage = newObj.GetComponent<GuildBossNavPage_V2>();
					GA.View("GuildBoss_View");
					MainGameController.RunningGame.pageManager.PushNewNavPageLayer(guildBossPage, gameObject.transform.parent);
				} else {
					PopupAlert.ShowAlertMessage("BOSS副本尚未開啟", 2, "ff0000", 10002);
				}
			},
			delegate(WWW www, APIError apiError)
			{
				Utility.hideHalfLoadingIndicator();
			});
			
		}else{		//not open			
			NotYetOpen();
			lockGuildBoss.gameObject.SetActive(true);
		}
	}
	
	public void OnQuiteBtnClicked()
	{
		// A leader may quit only as the last member, and that case is phrased as disbanding. A
		// leader with other members only gets an alert. Non-leaders confirm and then send the same
		// quit request.
		if (MainGameController.RunningGame.playerInfo.DataGuildMember.Position == GuildMemberData.GuildPos.Leader)
		{
			if (_guildData.MemberCount == 1)
			{
				Utility.ShowConfirmDialog(Localization.Get("notice"),
				                          Localization.Get("confirmQuitAlert") +"\n"+Localization.Get("disbandAlert"),
				                          DisbandGuildConfirm);
			}
			else
				// Leader cannot quit if more than 1 member
				Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("leaderCannotQuit"), string.Empty, null, NGUIText.Alignment.Center);
		}
		else
		{
			// confirm quit
			Utility.ShowAlertWithCancel(Localization.Get("notice"), 
			                            Localization.Get("confirmQuitAlert"),
			                            delegate() {
												DisbandGuildConfirm();
											}
			                           );
		}
	}

	private void DisbandGuildConfirm()
	{
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		// The guild and user ids are captured before the request, so the success callback removes
		// the entry for the ids that were current at the time of the click.
		string guildId = playerInfo.GuildId;
		string userId = playerInfo.UserID;

		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		
		Utility.showLoadingIndicator(false, 0.5f);
		
		APIRequest request = new APIRequest(APIPath.QuiteGuild, NetworkHandler.HTTP_METHOD_GET);
		APIRequester.Instance.SendAPIRequestWithResponse(request,
		                                                 delegate(JSONNode jsonNode)
		                                                 {
															FdDetailPage.RemoveGuild(guildId, userId);
															NavBar.shardedNavBar.ShowChatButton(false, true);
															OnDisbandGuildResponse(jsonNode);
														}, 
														delegate(WWW www, APIError apiError)
														{
															Utility.hideHalfLoadingIndicator();
															
															// On failure the server's error message is shown and
															// the page stays as it was.
															PopupAlert.ShowAlertMessage(apiError.message, 2, "ff0000", 10002);
						  								});
	}
	
	private void OnDisbandGuildResponse(JSONNode node)
	{
		// Marks the page to be destroyed when it is popped, before the scene controller's guild
		// page handler runs.
		destroyWhenPop = true;
		Utility.hideHalfLoadingIndicator();
		
		PopupAlert.ShowAlertMessage(Localization.Get("guildQuited"), 2, "ff0000", 10002);
		MainSceneController.Instance.OnClick_PageGuild(true);
	}

	public void OnGuildWarClicked()
	{
		NotYetOpen();
	}

	private void NotYetOpen()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
		PopupAlert.ShowAlertMessage("敬請期待!!", 2.0f, "eb3b1e", 10002);
	}

	/// <summary>
	/// Uses the lobby building's level, or the guild rank when that level is 0, and the building's
	/// EXP, or the guild exp when that EXP is 0. The bar covers only the span between the base exp
	/// of the previous level and that of the current level. For example, if the base exp is 1000
	/// for level 2 and 2500 for level 3, a level 3 building with 1600 EXP shows "600/1500" and a
	/// bar value of 0.4.
	/// </summary>
	private void updateGuildRankProgress(){
		GuildBuildingItem building = ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID];
		int level = building.Level == 0 ? _guildData.GuildRank : building.Level;
		_rankLabel.text = level.ToString ();
		long minExp = Converter.GetGuildBuildingBaseExp(building.MaxEXP, level - 1, building.MaxLevel);
		long totalExp = Converter.GetGuildBuildingBaseExp (building.MaxEXP, level, building.MaxLevel) - minExp;
		float currExp = (building.EXP == 0 ? _guildData.GuildExp : building.EXP) - minExp;
		_guildExpLabel.text = currExp + "/" + totalExp;
		// currExp is a float, so this is a fractional division rather than an integer one.
		m_ExpProgressBar.value = 1f *currExp / totalExp;
	}

	private void updateMemberCount() {
		_memberCountLabel.text = _guildData.MemberCount + "/" + _guildData.MemberLimit;
	}

	private void ShowSystemInstruction()
	{
		// Opened from the title bar's right button, which TitleBarAfterIn wires up.
		Utility.ShowAlertMessageBox(Localization.Get("guildLobby"), Localization.Get("guildInstruction"), string.Empty, null, NGUIText.Alignment.Left);
	}
}
