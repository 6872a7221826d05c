/*
 * Page controller for the friend screen, switching among three child panels (friend list,
 * search/suggest and requests) as tabs. Start sizes the content, copies the nav bar's new-request
 * badge state and selects the friends tab. Each tab switch highlights its button, shows only its
 * panel and animates the nav title. Background and parallax textures load in willAppear and unload
 * in didDisappear, and on each appearance after the first, both list panels are flagged to reload
 * and the visible one is refreshed.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;

public class FriendPagePanel : PageControllerBase
{
	public enum FriendPageTab
	{
		FPT_Friends = 0,
		FPT_Suggest = 1,
		FPT_Request	= 2,
	}
	
	public ImageFromFile bgLoader;
	public ImageFromFile topLoader;
	public ImageFromFile[] parallax;
	
	public GameObject FdListBtnObj;
	public GameObject SearchFdBtnObj;
	public GameObject FdRequestBtnObj;

	[SerializeField]
	protected GameObject _fdListPanelObj;
	[SerializeField]
	protected GameObject _searchFdPanelObj;
	[SerializeField]
	protected GameObject _fdRequestPanelObj;
	[SerializeField]
	private UISprite		_newFdRequestIcon;
	public UI2DSprite friendPageBackground;

	/// <summary>
	/// Tracks which panel is visible, so didAppear refreshes only that one.
	/// </summary>
	private FriendPageTab _currentTab;

	private Coroutine coChangeTitle;

	/// <summary>
	/// Cleared by the first friends-tab selection, which Start performs; until then didAppear skips
	/// the forced reload.
	/// </summary>
	private bool	firstCreate	= true;

	public override void pageSignature()
	{
		signature = PageSignature.FriendPage;
	}

	public override void Start()
	{			
		base.Start ();
		resizeContentPanel(new RectOffset(-20, 20, 160, 120), contentFitType.fitHeight);

		Utility.Trace("FriendPagePanel Start");
		_newFdRequestIcon.gameObject.SetActive (NavBar.shardedNavBar.NewFdRequestIcon.gameObject.activeSelf);

		PageBtnDidTap(FdListBtnObj);
	}

	public override IEnumerator willAppear()
	{
		bgLoader.LoadTex();

		foreach (ImageFromFile image in parallax)
		{
			image.LoadTex();
		}

		return base.willAppear();
	}

	public override void didAppear()
	{
		if (!firstCreate) {
			FdListPanel.RELOAD_FRIEND_LIST = true;
			FdReuestPanel.RELOAD_REQUEST_LIST = true;



			// Only the visible panel refreshes now; the other, already flagged, reloads from its
			// OnEnable when its tab is next opened. The search tab has no case and is left as it
			// is.
			switch (_currentTab) {
				case FriendPageTab.FPT_Friends:
					_fdListPanelObj.GetComponent<FdListPanel> ().RefreshList ();
					break;
				case FriendPageTab.FPT_Request:
					_fdRequestPanelObj.GetComponent<FdReuestPanel> ().RefreshList ();
					break;
			}
		}
	}
		

	public override void didDisappear()
	{
		base.didDisappear ();
		bgLoader.Unload();

		foreach (ImageFromFile image in parallax)
		{
			image.Unload();
		}
	}

	public IEnumerator ChangeTitle(string title)
	{
		var titlebar = NavBar.shardedNavBar.navTitleBar;
		// The title text is swapped while the bar is moved out, and the right button is rebuilt
		// before it moves back in.
		yield return StartCoroutine(titlebar.MoveOut());
		titlebar.title.text = this.title =  title;
		TitleBarAfterIn ();
		yield return StartCoroutine(titlebar.MoveIn());
		
	}

	public void PageBtnDidTap(GameObject go) {
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		if (go == FdListBtnObj)
		{
			FdListBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Left_On";
			SearchFdBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Middle_Off";
			FdRequestBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Right_Off";

			// Disabling the current tab's button keeps it from being tapped again while it is
			// selected.
			FdListBtnObj.GetComponent<UIButton>().enabled = false;
			SearchFdBtnObj.GetComponent<UIButton>().enabled = true;
			FdRequestBtnObj.GetComponent<UIButton>().enabled = true;

			// Activating the panel runs its OnEnable refresh first, and that clears the flag. The
			// explicit RefreshList below then finds the flag clear, so one tap does not fetch
			// twice.
			_fdListPanelObj.SetActive(true);
			_searchFdPanelObj.SetActive(false);
			_fdRequestPanelObj.SetActive(false);

			// Stopping the previous title coroutine keeps two move-out/move-in sequences from
			// overlapping.
			if (coChangeTitle != null) {
				StopCoroutine (coChangeTitle);
			}

			if (firstCreate) {
				firstCreate = false;

			}

			_currentTab = FriendPageTab.FPT_Friends;
			coChangeTitle = StartCoroutine( ChangeTitle (Localization.Get("friendList")));
			this._fdListPanelObj.GetComponent<FdListPanel>().RefreshList();
		}
		else if (go == SearchFdBtnObj)
		{
			FdListBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Left_Off";
			SearchFdBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Middle_On";
			FdRequestBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Right_Off";

			FdListBtnObj.GetComponent<UIButton>().enabled = true;
			SearchFdBtnObj.GetComponent<UIButton>().enabled = false;
			FdRequestBtnObj.GetComponent<UIButton>().enabled = true;

			_fdListPanelObj.SetActive(false);
			_searchFdPanelObj.SetActive(true);
			_fdRequestPanelObj.SetActive(false);
			if (coChangeTitle != null) {
				StopCoroutine (coChangeTitle);
			}

			_currentTab = FriendPageTab.FPT_Suggest;
			coChangeTitle = StartCoroutine( ChangeTitle (Localization.Get("searchFrd")));
		}
		else if (go == FdRequestBtnObj)
		{
			// Opening the requests tab also hides the page's own new-request badge.
			_newFdRequestIcon.gameObject.SetActive(false);
			FdListBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Left_Off";
			SearchFdBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Middle_Off";
			FdRequestBtnObj.GetComponent<UIButton>().normalSprite = "Tap_3_Right_On";

			FdListBtnObj.GetComponent<UIButton>().enabled = true;
			SearchFdBtnObj.GetComponent<UIButton>().enabled = true;
			FdRequestBtnObj.GetComponent<UIButton>().enabled = false;

			_fdListPanelObj.SetActive(false);
			_searchFdPanelObj.SetActive(false);
			_fdRequestPanelObj.SetActive(true);
			if (coChangeTitle != null) {
				StopCoroutine (coChangeTitle);
			}

			_currentTab = FriendPageTab.FPT_Request;
			coChangeTitle = StartCoroutine( ChangeTitle (Localization.Get("requestResponse")));
			this._fdRequestPanelObj.GetComponent<FdReuestPanel>().RefreshList();
		}
	}

	public override void TitleBarAfterIn()
	{
		base.TitleBarAfterIn ();
		NavTitleBar navTitle = NavBar.shardedNavBar.navTitleBar;
		// Listeners are removed first, so repeated title changes do not stack several
		// ShowSystemInstruction handlers.
		navTitle.rightBtn.onClick.RemoveAllListeners();
		navTitle.rightBtn.shouldShow = true;
		navTitle.rightBtn.onClick.AddListener(ShowSystemInstruction);
		navTitle.rightBtn.btnLabel.text =  Localization.Get("systemInstruction");
		navTitle.rightBtn.button.gameObject.SetActive(true);
	}

	private void ShowSystemInstruction()
	{	
        Utility.ShowAlertMessageBox(Localization.Get("friendSystem"), Localization.Get("friendInstruction"), string.Empty, null, NGUIText.Alignment.Left);
	}
}
