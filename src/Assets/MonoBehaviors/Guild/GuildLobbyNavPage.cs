/*
 * Guild lobby page with two tabs: the member list and the application list. Awake stores the
 * instance in a static field so that GuildManagePage can reach MembersPanel. The loading coroutine
 * shows the new-application badge, wires the title bar's left button to quit and opens tab 0.
 * Switching tabs toggles the two panels and shows the title bar's left and sort buttons only on
 * the member tab, and only once the title bar has animated in. Opening the application tab links
 * ManagePanel's notifier to a member-panel refresh.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;
using GameEventManager;

public class GuildLobbyNavPage : GuildSubPage {
	/// <summary>
	/// Each Awake overwrites this reference; other pages null-check it before use.
	/// </summary>
	public static GuildLobbyNavPage innstance;
	
	public TabBar TabBar;
	public UILabel _tabBarLabel1,_tabBarLabel2;
	public GuildPageCotorller guildPage;
	public GuildMemberPage MembersPanel;
	public GuildManagePage ManagePanel;
	/// <summary>
	/// Last selected tab (0 members, 1 applications); TitleBarAfterIn reads it to decide which
	/// buttons to show.
	/// </summary>
	public int whichPage;
	
	[SerializeField]
	private UISprite _newApplySprite;

	/// <summary>
	/// False until TitleBarAfterIn runs; it stops OnTabbarClicked from showing title-bar buttons
	/// before the bar has come in.
	/// </summary>
	private bool isTitleBarIn;
	
	public GuildLobbyNavPage() : base(){
	}
	
    public override void pageSignature () {
        signature = PageSignature.GuildLobbyNavPage;
    }

	public void Awake(){
        base.Awake ();
		innstance=this;
		TabBar.OnTabBarSelected = OnTabbarClicked;
		_tabBarLabel1.text = Localization.Get ("guildMember");
		_tabBarLabel2.text = Localization.Get ("guildApply");
		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
		startupUIMode = NavBar.NavBarMode._0Normal; 
	}


	protected override IEnumerator loading() {
        // Reads the pending count from MembersPanel.GuildaData, so that data must be set before
        // loading runs.
        _newApplySprite.gameObject.SetActive((MembersPanel.GuildaData.NewApplyCount > 0));
		startupTitleUIMode = NavBar.TtileBarUIMode.LeftBtn;

		var titleBar = NavBar.shardedNavBar.navTitleBar;
		// Listeners are cleared before one is added so that repeated loads do not stack quit
		// handlers.
		titleBar.leftBtn.onClick.RemoveAllListeners();
		titleBar.leftBtn.onClick.AddListener(guildPage.OnQuiteBtnClicked);

		OnTabbarClicked (0);
        yield break;
	}
	
	private void OnTabbarClicked(int index){	
		var titleBar = NavBar.shardedNavBar.navTitleBar;
		if (index == 0) {
			Title= Localization.Get("guildMember");
			MembersPanel.gameObject.SetActive(true);
			ManagePanel.gameObject.SetActive(false);
			if (isTitleBarIn) {
				titleBar.leftBtn.button.gameObject.SetActive (true);
				titleBar.sortBtn.button.gameObject.SetActive(true);
			}
		}else if(index == 1){
            // Opening the application tab clears the badge.
            _newApplySprite.gameObject.SetActive(false);
			Title = Localization.Get("guildApply");
            MembersPanel.gameObject.SetActive(false);
			ManagePanel.gameObject.SetActive(true);
            // After an accept on the application tab, the member list refreshes through
            // RefreshLists.
            ManagePanel.NotifyController = RefreshLists;

			if (isTitleBarIn) {
				titleBar.leftBtn.button.gameObject.SetActive (false);
                titleBar.sortBtn.button.gameObject.SetActive(false);
			}
		}
		whichPage = index;
	}
    
    public override void TitleBarAfterIn() {
		base.TitleBarAfterIn();
		var titleBar = NavBar.shardedNavBar.navTitleBar;
		titleBar.leftBtn.btnLabel.text = Localization.Get("quitGuild");

		if(whichPage == 0){
			titleBar.leftBtn.button.gameObject.SetActive(true);
			titleBar.sortBtn.button.gameObject.SetActive(true);
            
			// Defaults to JoinDate when no sort key is set, so index 0 below always exists.
			var showSortSummonPetList = MembersPanel.current_sortList;
			if(showSortSummonPetList.Count<=0){
				showSortSummonPetList.Add(SummonedPetFilterPopup.SortingEnum.JoinDate);
			}
			string sortText =  SummonedPetFilterPopup.StringBySortingEnum(showSortSummonPetList[0]);
			// The coroutine runs on the title bar and shows the current sort key's text.
			titleBar.StartCoroutine(titleBar.playSortFilter(sortText,true));
			
		}else if(whichPage == 1){
			titleBar.leftBtn.button.gameObject.SetActive(false);
			titleBar.sortBtn.button.gameObject.SetActive(false);
		}

        // Cleared first so that repeated entries keep a single instruction handler.
        titleBar.instructionBtn.onClick.RemoveAllListeners();
        titleBar.instructionBtn.onClick.AddListener(ShowSystemInstruction);
        titleBar.instructionBtn.button.gameObject.SetActive(true);

		isTitleBarIn = true;
	}
	
	public override void TitleBarAfterOut(){
		base.TitleBarAfterOut();
		NavTitleBar titleBar = NavBar.shardedNavBar.navTitleBar;
		titleBar.leftBtn.button.gameObject.SetActive(false);
		titleBar.sortBtn.button.gameObject.SetActive(false);
	}

    private void RefreshLists() {
        MembersPanel.RefreshUI();
    }

    private void ShowSystemInstruction() {
        Utility.ShowAlertMessageBox(Localization.Get("guild"), Localization.Get("guildLobbyInstruction"), string.Empty);
    }
}
