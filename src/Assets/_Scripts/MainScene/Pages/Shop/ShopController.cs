/*
 * Shop page whose content container slides horizontally between a shop menu at x 0 and the gem
 * shop at x -640, with a carousel of buyable packages above. willAppear puts the container back at
 * the menu, greys out the guild and PvP buttons when those features are locked, and rebuilds the
 * banners. Button handlers either push the package, guild shop or PvP page through the page
 * manager, or show an alert when the feature is blocked. Start wires the back button to
 * MoveToShopMenu, so going back from the gem shop slides to the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class ShopController : PageControllerBase
{
	public LoopCarouselSlider carouselSlide;

	[SerializeField]
	protected CarouselSlider m_CarouselSlide;

	[SerializeField]
	protected UIGrid m_Grid;

	public GameObject contentContainer;

	public UIButton guildShopButton;

	public UIButton pvpShopButton;

	[SerializeField]
	protected List<GemShopElement> m_ShopElements;

	public GemShopPage gemShop;

	public UITexture carouselSliderBg;

	public Coroutine coSwap;

	public override void pageSignature ()
	{
		signature = PageSignature.GemShopController;
	}

	protected void Awake ()
	{
		base.Awake ();
	}

	void UpdateBundleCellFunction (GameObject go, object data)
	{
		GemShopElement be = go.GetComponent<GemShopElement> ();
		be.SetupEleData ((GemShopBundleData)data);
	}

	// Use this for initialization
	protected void Start ()
	{
		base.Start ();
		title = Localization.Get ("gemShop");
		carouselSlide.ScrollForce=0.0005f;
		gemShop.Setup ();
		backButtonHandler = MoveToShopMenu;
	}

	public override IEnumerator willAppear ()
	{
		contentContainer.transform.localPosition = new Vector3 (0, -247, 0);
		List<BannerData> bannerdata = new List<BannerData> ();
		Color c = new Color (0.5f, 0.5f, 0.5f, 1.0f);

		// Half-grey when the guild is locked or the player has no guild; these are the same
		// conditions under which GuildShopOnClick refuses.
		guildShopButton.GetComponent<UISprite> ().color = MainSceneController.Instance.lockGuild != null || MainGameController.RunningGame.playerInfo.guildData == null ? c : Color.white;
		pvpShopButton.GetComponent<UISprite> ().color = MainPageController.instance.PVPBlocker != null ? c : Color.white;
		SetPackageBanner ();
		return base.willAppear ();
	}

	public void SetPackageBanner () {
		// Rebuilds the banners from the packages the player can currently buy. The background is
		// darkened when more than one banner is shown.
		List<object> bannerdata = new List<object>(); 
		foreach (var package in MainGameController.GetCanBuyPackage()) {
			bannerdata.Add(package);
		}
		if (bannerdata.Count > 1)
			carouselSliderBg.color = new Color (0.1f, 0.1f, 0.1f, 1.0f);
		else
			carouselSliderBg.color = Color.white;
		// Resets the carousel's x to 0 while keeping the scroll view's current y.
		carouselSlide.ReSet (new Vector3 (0, carouselSlide.scrollView.transform.localPosition.y, 0));
		carouselSlide.Setup (bannerdata, UpdatePackageBanner);
		carouselSlide.OnCenterUpdate();
	}

	public void UpdatePackageBanner (GameObject go, object data) {
		PackageBanner script = go.GetComponent<PackageBanner>();
		// Each banner gets SetPackageBanner as a callback, so a banner can trigger a rebuild of
		// the whole carousel.
		script.Setup ((MallPackageSetting)data, SetPackageBanner, true);
	}

	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
		NavBar.shardedNavBar.navBackButton.Visible(false, true);
		base.willDisappear(isPageIn, nextPage);
	}

	protected void Update ()
	{
		base.Update ();
	}

	public void MoveToShopMenu ()
	{
		coSwap = StartCoroutine (AreaMoveTo (-640, 0, -1));
		NavBar.shardedNavBar.navBackButton.Visible(false, true);
	}

	public void MoveToGemShop ()
	{
		coSwap = StartCoroutine (AreaMoveTo (0,-640, 1));
		NavBar.shardedNavBar.navBackButton.Visible(true, true);
		MainGameController.RunningGame.pageManager.ForceSetBackButton();
	}

	/// <summary>
	/// Slides the container from one x to another over 0.3 seconds. The nav bar blocker stays on
	/// until the slide finishes.
	/// </summary>
	IEnumerator AreaMoveTo (float from, float to, int which)
	{
		NavBar.shardedNavBar.EnableBlocker ();
		WaitForEndOfFrame eof = new WaitForEndOfFrame ();
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_changeTeam);
		
		// Progress starts from the container's current x, so a slide that is already partway
		// continues with only the remaining time. For example, going from 0 to -640 while at x
		// -320 gives p 0.5 and tm 0.15, leaving 0.15 seconds.
		float p = Mathf.InverseLerp(from, to, contentContainer.transform.localPosition.x);
		float tm = Mathf.Clamp01(Mathf.Lerp(0, 0.3f, p));
		float last = Time.time;
		
		// Each frame adds the real elapsed time to tm and maps it to progress, until progress
		// reaches 1.
		while (p.CompareTo(1) < 0)
		{
			yield return eof;
			tm += Time.time - last;
			last = Time.time;
			p = Mathf.Clamp01(Mathf.InverseLerp(0, 0.3f, tm));
			
			float x = Mathf.Lerp(from, to, p);
			
			contentContainer.transform.localPosition = new Vector3(x, -247, 0);
		}
		
		// Snaps to the exact target after the loop.
		contentContainer.transform.localPosition = new Vector3(to, -247, 0);
		
		yield return eof;
		// Only a slide back to the menu (which == -1) resets the gem shop list's vertical scroll
		// bar value to 0.
		if (which == 1) {
		} else if (which == -1) {
			gemShop.shopCellGroup.scrollModule._scrollView.verticalScrollBar.value = 0;
		}
		yield return eof;
		// coSwap is cleared and the blocker released only after two more frames have passed.
		coSwap = null;
		NavBar.shardedNavBar.DisableBlocker ();
	}

	public override void WillBeBack ()
	{
		base.WillBeBack ();
	}

	public void SetupShopData (JSONNode node)
	{
	}

	public void OnBtnPrevillageClicked ()
	{
		PopupAlert.ShowAlertMessage (Localization.Get ("functionInactivate"), 2f, "FFFFFFFF", 10002, false);
	}

	public void GemShopOnClick ()
	{
		SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter );
		MoveToGemShop();
	}

	public GameObject guildShopPrefab;
	public GameObject pvpMainPanelPrefab;
	public GameObject packageListPagePrefab;

	public void PackageShopOnClick () {
		SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter );

		GameObject packageObj = Instantiate (packageListPagePrefab) as GameObject;
		PackageListPage packagePage = packageObj.GetComponent<PackageListPage>();
		// The package page is pushed under this page's parent transform.
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(packagePage, gameObject.transform.parent, true);
	}

	public void GuildShopOnClick ()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		// When the guild is locked, its tip is shown instead of the no-guild message.
		if (MainSceneController.Instance.lockGuild != null || MainGameController.RunningGame.playerInfo.guildData == null ) {
			string str;

			if (MainSceneController.Instance.lockGuild != null)
				str = MainSceneController.Instance.lockGuild.Tips;
			else
				str = Localization.Get ("noGuild");
			
			PopupAlert.ShowAlertMessage (str, 2f, "eb3b1e", 10002, false);
			return;
		}

		GameObject packageObj = Instantiate (guildShopPrefab) as GameObject;
		GuildShopNavPage packagePage = packageObj.GetComponent<GuildShopNavPage>();

		GA.View ("GuildShop_View");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(packagePage, gameObject.transform.parent, true);
	}

	public void PvPShopOnClick ()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		if (MainPageController.instance.PVPBlocker != null) {
			PopupAlert.ShowAlertMessage (MainPageController.instance.PVPBlocker.Tips, 2f, "eb3b1e", 10002, false);
			return;
		}
		
		// The PvP page is pushed into the scene controller's container rather than this page's
		// parent. If that container is null, the click does nothing beyond the sound.
		GameObject parent = MainSceneController.Instance._controllerContainer;
		if (parent != null) {
			Transform parentPanelTransform = parent.transform;

			GameObject packageObj = Instantiate(pvpMainPanelPrefab) as GameObject;
			PVPMainNavPage packagePage = packageObj.GetComponent<PVPMainNavPage>();
			packagePage.UpdateStartIndex(2);
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(packagePage, parentPanelTransform, true);
			GA.View ("PVP_View");
			GA.PVPTab (2);
		}
	}
}
