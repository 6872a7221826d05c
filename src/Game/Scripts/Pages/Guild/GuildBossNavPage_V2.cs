/*
 * Runs the guild raid screen, which has three tabs: the boss stage, members' damage contribution
 * ranking, and the previous raid ranking. The TabBar calls onTabbarClicked with the tab index. Tab
 * 0 switches panels at once. Tabs 1 and 2 first request JSON from the server and switch panels
 * only when it arrives, handing the response to the chosen panel's Setup. The title bar's right
 * button opens the rules popup. isTitleBarIn, set and cleared by the title bar callbacks, decides
 * whether a tab switch shows that button again, and didDisappear hides it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class GuildBossNavPage_V2 : GuildSubPage
{
	public TabBar TabBar;
	public UIPanel topMenuPanel;
	public GuildPageCotorller guildPage;
	
	public GuildBossStagePage stagePanel;
	public GuildBossRankingPage rankingPanel;
	public LastGuildRaidRankingPage lastGuildRankingPanel;
	
	[SerializeField]
	private UISprite _newApplySprite	= null;

	/// <summary>
	/// Index last passed to onTabbarClicked; it is set before any server response, so it can name a
	/// tab whose panel is not yet visible.
	/// </summary>
	public int whichPage;

	/// <summary>
	/// True between TitleBarAfterIn and TitleBarAfterOut, so the right button is only re-shown once
	/// it has been wired to RulePopUp.
	/// </summary>
	private bool isTitleBarIn = false;

	public override void pageSignature()
	{
		signature = PageSignature.GuildBossNavPage;
	}

		
	/*-------------------------
	 * Member functions
	 *------------------------*/
	public void Awake()
	{
		base.Awake();
		Title = Localization.Get("guildRaid");
		// The TabBar passes the selected tab index, 0 to 2, to onTabbarClicked.
		TabBar.OnTabBarSelected = onTabbarClicked;
	}

	protected override IEnumerator loading()
	{
		startupTitleUIMode = NavBar.TtileBarUIMode.RightBtn;
		yield break;
	}
	
	public override void didAppear()
	{	
		base.didAppear ();
		stagePanel.DidApper ();
		// Every appearance resets to the stage tab, even if another tab was open before.
		onTabbarClicked (0);
		// Adds 5 to the current sorting order rather than setting a fixed value, so each call
		// raises it further.
		topMenuPanel.sortingOrder += 5;
	}

    public void RulePopUp() {
		Utility.ShowAlertMessageBox(Localization.Get("guildRaid"), Localization.Get("guildRaidInstruction"), string.Empty, null, NGUIText.Alignment.Left);
	}

	// tabbar clicked
	private void onTabbarClicked(int index)
	{
		// Switches the visible panel to match index; indexes outside 0 to 2 only update whichPage
		// and the button.
		NavTitleBar navBar = NavBar.shardedNavBar.navTitleBar;

		switch(index)
		{
			case 0: // boss stage
				stagePanel.gameObject.SetActive (true);
				rankingPanel.gameObject.SetActive (false);
				lastGuildRankingPanel.gameObject.SetActive (false);
				break;
			
			case 1: // ranking
				Utility.showLoadingIndicator(false, 0.5f);
				APIRequest guildBossContributionRankingRequest = new APIRequest (APIPath.GetGuildMemberBossDamageRanking, NetworkHandler.HTTP_METHOD_GET);
				// Panels switch only in the success callback; on error just the loading indicator
				// is hidden and the previously visible panel stays.
				APIRequester.Instance.SendAPIRequestWithResponse (guildBossContributionRankingRequest, responseJSONNode => {
					
					Utility.hideHalfLoadingIndicator();
					
					rankingPanel.Setup (responseJSONNode);
					stagePanel.gameObject.SetActive (false);
					rankingPanel.gameObject.SetActive (true);
					lastGuildRankingPanel.gameObject.SetActive (false);
					
				}, 
					delegate(WWW www, APIError apiError) {
					Utility.hideHalfLoadingIndicator();
				});
				break;
			case 2:
				APIRequest lastGuildBossContributionRankingRequest = new APIRequest (APIPath.GetGuildBossRanking, NetworkHandler.HTTP_METHOD_GET);
				APIRequester.Instance.SendAPIRequestWithResponse (lastGuildBossContributionRankingRequest, responseJSONNode => {
					
					Utility.hideHalfLoadingIndicator();
					lastGuildRankingPanel.Setup(responseJSONNode);
					stagePanel.gameObject.SetActive (false);
					rankingPanel.gameObject.SetActive (false);
					lastGuildRankingPanel.gameObject.SetActive (true);
					
				}, 
					delegate(WWW www, APIError apiError) {
					Utility.hideHalfLoadingIndicator();
				});
				break;
		}
		
			// The nav bar is shared, so the button is only re-shown once this page's title bar has
			// come in.
			if(isTitleBarIn == true) 
				navBar.rightBtn.button.gameObject.SetActive(true);			
		
		whichPage = index;
	}


	
	public override void didDisappear ()
	{
		base.didDisappear ();
		NavTitleBar navBar = NavBar.shardedNavBar.navTitleBar;
		// The right button belongs to the shared nav bar, so it is hidden here to keep it from
		// lingering on the next page.
		navBar.rightBtn.button.gameObject.SetActive(false );	
	}


	public override void TitleBarAfterIn ()
	{
		base.TitleBarAfterIn ();
		NavTitleBar navBar = NavBar.shardedNavBar.navTitleBar;
		NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode.RightBtn, null, Localization.Get("ruleDescription"), true);
		// Clearing listeners first makes a click run only RulePopUp, with no handler left by
		// another page and no duplicate from repeated entries.
		navBar.rightBtn.onClick.RemoveAllListeners();
		navBar.rightBtn.onClick.AddListener(RulePopUp);
		isTitleBarIn = true;
	}

	public override void TitleBarAfterOut ()
	{
		base.TitleBarAfterOut ();
		isTitleBarIn = false;
	}
}
