/*
 * Runs the UI page stack: one root page, navigation pages pushed over it, and popups layered above
 * both. Push and pop requests start coroutines that update the lists, set render order, slide
 * panels and drive the shared NavBar title animations, with a touch blocker up until each
 * transition ends. Once a root is set, _navPagesList holds it at index 0 and pushed pages after
 * it. layerList mixes page and popup objects in push order so the back button can close whichever
 * is on top, and popUpPageList tracks popups whose sort orders step by 10 above 200. Pages that
 * leave the stack are destroyed or parked in the scene's page store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PagesManager : MonoBehaviour
{
	private const int NAV_LIST_MAX_BUFFER_SIZE = 3;

	private const int NAV_LIST_REMOVE_INDEX = 1;

	protected const float _titleBarNextStepDelay = 0f;

	/// <summary>
	/// Starting sort order for popups; currentPopupPageSortOrder starts at this value and
	/// removeAllPopupPage resets it here.
	/// </summary>
	private const int PopupPageSortOrderBase = 200;

	public GameObject freezeLayer;

	private UIPanel freezeLayerPanel;

	public GameObject pageChangingBlackLayer;

	public PageControllerBase RootContentLayer;

	/// <summary>
	/// The page currently on top of the navigation stack; equals RootContentLayer when nothing is
	/// pushed over the root.
	/// </summary>
	public PageControllerBase _currentDisplayConetentLayer;

	/// <summary>
	/// Combined stack of pushed page and popup GameObjects in the order they were added;
	/// OnBackButtonTapped inspects its last entry to decide what to close.
	/// </summary>
	public List<GameObject> layerList = new List<GameObject>();

	private List<PageControllerBase> _navPagesList = new List<PageControllerBase>();

	private float _animationDuration = 0.1f;

	private NavBar.NavBarMode _previousNavBarMode = NavBar.NavBarMode._7HiddenTitleOnly;

	private string _previousTitle = string.Empty;

	public OnDismissNavPageController OnNavPageControllerDismissed;

	[SerializeField]
	private UISprite _maskSprite;

	[SerializeField]
	public GameObject _touchBlocker;

	[SerializeField]
	private FingerController _tutorialControl;

	public BlockPageController TutorialControl
	{
		get
		{
			return _pageBlocker;
		}
	}

	[SerializeField]
	private BlockPageController _pageBlocker;

	[SerializeField]
	private GameObject _pageBlocker2;

	public bool disableBackButton;

	/// <summary>
	/// Pass-through to the shared NavBar instance; this manager keeps no copy of the value.
	/// </summary>
	public bool ShouldIgnoreTopBarHeight
	{
		get
		{
			return NavBar.shardedNavBar.ShouldIgnoreTopBarHeight;
		}
		set
		{
			NavBar.shardedNavBar.ShouldIgnoreTopBarHeight = value;
		}
	}

	private UITweener _tweener;

	private EventDelegate _moveEndEventDelegate;

	private float _backBtnY;

	public List<PageControllerBase> navPagesList
	{
		get
		{
			return _navPagesList;
		}
	}

	/// <summary>
	/// Screen size in UI units, computed in Awake; pushed pages start at _screenWidth + 200 on x so
	/// they begin fully off screen to the right.
	/// </summary>
	private float _screenWidth;

	private float _screenHeight;

	/// <summary>
	/// Title bar mode captured in Start alongside the previous nav bar mode and title.
	/// </summary>
	private NavBar.TtileBarUIMode _previousTtileBarMode;

	private Coroutine titleCoroutine;

	/// <summary>
	/// Sort order of the topmost popup; it rises by 10 per added popup and falls by 10 per removed
	/// one.
	/// </summary>
	private int currentPopupPageSortOrder = 200;

	private List<PopupPageContainer> popUpPageList = new List<PopupPageContainer>();

	/// <summary>
	/// Each new popup sits 10 above the current top, so the first popup after a reset gets 210.
	/// </summary>
	public int NextPopupPageSortOrder
	{
		get
		{
			return currentPopupPageSortOrder + 10;
		}
	}

	public void Awake()
	{
		// Stretches this manager's panel to the UI Root panel and converts the screen size into UI
		// units. The scale is activeHeight / Screen.height; for example, activeHeight 640 on a
		// 720x1280 screen gives 0.5, so _screenWidth = 360 and _screenHeight = 640. Nothing is set
		// when no UI Root or UIRoot component is found.
		GameObject gameObject = GameObject.Find("UI Root");
		if (gameObject != null)
		{
			UIRoot component = gameObject.GetComponent<UIRoot>();
			if ((bool)component)
			{
				UIPanel component2 = component.GetComponent<UIPanel>();
				UIPanel uIPanel = base.gameObject.GetComponent<UIPanel>();
				uIPanel.topAnchor.target = component2.transform;
				uIPanel.topAnchor.absolute = 0;
				uIPanel.bottomAnchor.target = component2.transform;
				uIPanel.bottomAnchor.absolute = 0;
				float num = (float)component.activeHeight / (float)Screen.height;
				_screenWidth = Mathf.Ceil((float)Screen.width * num);
				_screenHeight = Mathf.Ceil((float)Screen.height * num);
			}
		}
	}

	private void Start()
	{
		// Remembers the nav bar's title and modes at startup so onDismissed can restore them
		// later.
		if (NavBar.shardedNavBar != null)
		{
			_previousTitle = NavBar.shardedNavBar.TitleLabel.text;
			_previousNavBarMode = NavBar.shardedNavBar.UIMode;
			_previousTtileBarMode = NavBar.shardedNavBar.TitleBarMode;
		}
	}

	/// <summary>
	/// Takes a page off screen: it notifies didDisappear, then destroys the page if destroyWhenPop
	/// is set, otherwise reparents it under the page store. It does not touch the lists; callers
	/// remove the page from _navPagesList and layerList themselves.
	/// </summary>
	private void StoreOrDestroy(PageControllerBase page)
	{
		if (page != null)
		{
			page.didDisappear();
			if (page.destroyWhenPop)
			{
				UnityEngine.Object.Destroy(page.gameObject);
			}
			else
			{
				page.transform.SetParent(MainSceneController.Instance.pageStore);
			}
		}
	}

	/// <summary>
	/// Pushes a non-root page and asks pushNewContentLayer to trim the stack to a few entries
	/// afterwards; root pages are ignored here. The page renders 2 above the root panel. It is
	/// parented to the root while the root is showing, otherwise beside the current page, and it
	/// starts off screen only when pageMoveIn is set.
	/// </summary>
	public void PushNewNavPageWithBuffer(PageControllerBase newPage)
	{
		if (!newPage.IsRootPage)
		{
			if (RootContentLayer != null)
			{
				Utility.ResetRenderOrder(newPage.gameObject, RootContentLayer.GetComponent<UIPanel>().sortingOrder + 2, true);
				Vector3 localPosition = new Vector3(_screenWidth + 200f, 0f, 0f);
				if (_currentDisplayConetentLayer == RootContentLayer)
				{
					newPage.gameObject.transform.parent = RootContentLayer.transform;
					newPage.gameObject.transform.localScale = Vector3.one;
					newPage.gameObject.transform.localPosition = ((!newPage.pageMoveIn) ? Vector3.zero : localPosition);
				}
				else
				{
					newPage.gameObject.transform.parent = _currentDisplayConetentLayer.transform.parent;
					newPage.gameObject.transform.localScale = Vector3.one;
					newPage.gameObject.transform.localPosition = ((!newPage.pageMoveIn) ? Vector3.zero : localPosition);
				}
				EventDelegate.Add(NavBar.shardedNavBar.navBackButton.eventTrigger.onClick, OnBackButtonTapped);
			}
			StartCoroutine(pushNewContentLayer(newPage, true));
		}
	}

	/// <summary>
	/// Main entry for showing a page. A root page replaces the whole stack through
	/// replaceRootContentLayer. Any other page is placed like in PushNewNavPageWithBuffer and
	/// pushed without trimming, though here the off-screen start also depends on
	/// isSkipPageAnimation.
	/// </summary>
	public void PushNewNavPageLayer(PageControllerBase newPage, Transform controllerContainerTran = null, bool showMask = true)
	{
		_pageBlocker2.SetActive(true);
		if (newPage.IsRootPage)
		{
			if (controllerContainerTran != null)
			{
				newPage.transform.parent = controllerContainerTran;
			}
			else
			{
				newPage.transform.parent = MainGameController.RunningGame.GetMainScene()._controllerContainer.transform;
			}
			newPage.transform.localPosition = Vector3.zero;
			newPage.transform.localScale = Vector3.one;
			// When the incoming root is the same type as the current one, the old root is raised
			// by 1, and the new one is then placed at this manager's order + 2 so it draws above
			// it.
			if (RootContentLayer != null && newPage.GetType() == RootContentLayer.GetType())
			{
				UIPanel component = RootContentLayer.GetComponent<UIPanel>();
				Utility.ResetRenderOrder(component.gameObject, component.sortingOrder + 1, true);
			}
			Utility.ResetRenderOrder(newPage.gameObject, base.GetComponent<UIPanel>().sortingOrder + 2, true);
			StartCoroutine(replaceRootContentLayer(newPage, showMask));
		}
		else
		{
			if (RootContentLayer != null)
			{
				Utility.ResetRenderOrder(newPage.gameObject, RootContentLayer.GetComponent<UIPanel>().sortingOrder + 2, true);
				Vector3 localPosition = new Vector3(_screenWidth + 200f, 0f, 0f);
				Vector3 localPosition2 = ((!newPage.isSkipPageAnimation) ? localPosition : Vector3.zero);
				if (_currentDisplayConetentLayer == RootContentLayer)
				{
					newPage.gameObject.transform.parent = RootContentLayer.transform;
					newPage.gameObject.transform.localPosition = localPosition2;
				}
				else
				{
					newPage.gameObject.transform.parent = _currentDisplayConetentLayer.transform.parent;
					newPage.gameObject.transform.localPosition = ((!newPage.pageMoveIn) ? Vector3.zero : localPosition2);
				}
				newPage.gameObject.transform.localScale = Vector3.one;
				EventDelegate.Add(NavBar.shardedNavBar.navBackButton.eventTrigger.onClick, OnBackButtonTapped);
			}
			StartCoroutine(pushNewContentLayer(newPage));
		}
	}

	/// <summary>
	/// Swaps in a new root. The new root is hidden (alpha 0) while the old pages animate out, then
	/// every entry of _navPagesList is stored or destroyed and the new root becomes the only entry.
	/// Because the previous root sat at index 0 of that list, it is cleaned up by the same loop.
	/// </summary>
	protected IEnumerator replaceRootContentLayer(PageControllerBase newRootContentLayer, bool showMask)
	{
		PageControllerBase oldRoot = null;
		if (RootContentLayer != null)
		{
			oldRoot = RootContentLayer;
		}
		RootContentLayer = newRootContentLayer;
		_currentDisplayConetentLayer = newRootContentLayer;
		foreach (PageControllerBase page in _navPagesList)
		{
			page.willDisappear(false, newRootContentLayer);
		}
		UIPanel panel = newRootContentLayer.GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.alpha = 0f;
		}
		newRootContentLayer.pageManager = this;
		// Popups belong to the outgoing stack, so all of them are destroyed before the new root
		// appears.
		removeAllPopupPage();
		setupTouchBlocker(true);
		NavBar.shardedNavBar.NavigatorMode = NavBar.NavigateMode.RootPage;
		yield return StartCoroutine(newRootContentLayer.willAppear());
		if (!NavBar.shardedNavBar.navTitleBar.isShown)
		{
			NavBar.shardedNavBar.navTitleBar.SetTitle(newRootContentLayer.Title);
		}
		// The title animation, sound, optional mask and fade run only when a previous root
		// existed; on the very first root the new page just appears.
		if (oldRoot != null)
		{
			UIPanel oldPanel = oldRoot.GetComponent<UIPanel>();
			yield return StartCoroutine(NavBar.shardedNavBar.pre_ChangeTitleAnimation(oldRoot));
			yield return new WaitForSeconds(0f);
			SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
			if (showMask)
			{
				// The mask colour comes from _currentDisplayConetentLayer, which already points at
				// the new root at this point.
				yield return StartCoroutine(setChangingBlackLayer(true));
			}
			oldPanel.alpha = 0f;
			StartCoroutine(setFreezeLayer(false));
			yield return new WaitForSeconds(0.2f);
		}
		NavBar.shardedNavBar.UIMode = newRootContentLayer.StartupUIMode;
		NavBar.shardedNavBar.TitleBarMode = newRootContentLayer.StartupTitleUIMode;
		foreach (PageControllerBase page2 in _navPagesList)
		{
			page2.didDisappear();
			layerList.Remove(page2.gameObject);
			StoreOrDestroy(page2);
		}
		_navPagesList.Clear();
		if (panel != null)
		{
			panel.alpha = 1f;
			yield return StartCoroutine(setChangingBlackLayer(false));
			newRootContentLayer.didAppear();
			yield return new WaitForSeconds(0f);
			// Main page roots skip the incoming title animation.
			if (!(newRootContentLayer is MainPageController))
			{
				StartCoroutine(NavBar.shardedNavBar.pro_ChangeTitleAnimation(newRootContentLayer, newRootContentLayer.Title));
			}
		}
		setupTouchBlocker(false);
		// Added only after the cleanup loop, so the new root is never stored or destroyed by it.
		_navPagesList.Add(newRootContentLayer);
		newRootContentLayer.restorePageActionImplementation();
		_pageBlocker2.SetActive(false);
	}

	[ContextMenu("Back Button")]
	public void ForceSetBackButton()
	{
		EventDelegate.Add(NavBar.shardedNavBar.navBackButton.eventTrigger.onClick, OnBackButtonTapped);
	}

	/// <summary>
	/// Handles back presses in priority order: ignored while a story is shown or the button is
	/// disabled; otherwise the current page's own handler wins. Failing that, the topmost entry of
	/// layerList is closed, either the top popup or the current page.
	/// </summary>
	public void OnBackButtonTapped()
	{
		if (StoryPlayer.isShow)
		{
			return;
		}
		if (disableBackButton)
		{
			return;
		}
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_back);
		if (_currentDisplayConetentLayer != null && _currentDisplayConetentLayer.backButtonHandler != null)
		{
			_currentDisplayConetentLayer.backButtonHandler();
			return;
		}
		if (layerList.Count > 0)
		{
			if (Extensions.Last<GameObject>(layerList, null).GetComponent<PopupPageContainer>() != null)
			{
				// Closes the last popup in popUpPageList, which removePopupPage treats as the top
				// of its range.
				removePopupPage(Extensions.Last<PopupPageContainer>(popUpPageList, null));
			}
			else if (Extensions.Last<GameObject>(layerList, null).GetComponent<PageControllerBase>() != null)
			{
				PopCurrentLayer();
			}
		}
	}

	public void PopAllToRoot()
	{
		StartCoroutine(popToRoot());
	}

	/// <summary>
	/// Static route for code outside the manager; it does nothing when the running game has no page
	/// manager.
	/// </summary>
	public static void TapBackButton()
	{
		PagesManager pageManager = MainGameController.RunningGame.pageManager;
		if (pageManager != null)
		{
			pageManager.OnBackButtonTapped();
		}
	}

	/// <summary>
	/// Animates a push. The page is added to both lists and made current before any waiting, so a
	/// back press during the animation already sees it. The old page then animates out differently
	/// depending on whether it is the root. When limitedBuffer is set, the stack is trimmed
	/// afterwards.
	/// </summary>
	protected IEnumerator pushNewContentLayer(PageControllerBase newPage, bool limitedBuffer = false)
	{
		if (!newPage.IsRootPage && RootContentLayer != null && _currentDisplayConetentLayer != null)
		{
			_currentDisplayConetentLayer.GetComponent<UIPanel>();
			UIPanel newPanel = newPage.GetComponent<UIPanel>();
			PageControllerBase oldPage = _currentDisplayConetentLayer;
			// Pushing the instance that is already on top is allowed; samePage keeps that page
			// from being deactivated below.
			bool samePage = newPage.GetInstanceID() == oldPage.GetInstanceID();
			newPage.pageManager = this;
			_navPagesList.Add(newPage);
			layerList.Add(newPage.gameObject);
			_currentDisplayConetentLayer = newPage;
			setupTouchBlocker(true);
			yield return StartCoroutine(newPage.willAppear());
			Vector3 outSidePos = new Vector3(_screenWidth + 200f, 0f, 0f);
			Vector3 newPagePos = ((!newPage.isSkipPageAnimation) ? outSidePos : Vector3.zero);
			if (oldPage.IsRootPage)
			{
				oldPage.willDisappear(true, newPage);
				EventDelegate.Add(NavBar.shardedNavBar.navBackButton.eventTrigger.onClick, OnBackButtonTapped);
				// A freeze layer fades in over the root when leaving it, except when going to the
				// world map.
				if (!(newPage is WorldMap))
				{
					StartCoroutine(setFreezeLayer(true));
				}
				yield return StartCoroutine(NavBar.shardedNavBar.pre_ChangeTitleAnimation(oldPage));
				NavBar.shardedNavBar.UIMode = newPage.StartupUIMode;
				NavBar.shardedNavBar.TitleBarMode = newPage.StartupTitleUIMode;
				bool mute = false;
				// Leaving a summon page after a summon took place suppresses the page-change
				// sound.
				if (oldPage is SummonPageController)
				{
					SummonPageController sumPage = oldPage as SummonPageController;
					if (sumPage != null && sumPage.hadSummon)
					{
						mute = true;
					}
				}
				if (!mute)
				{
					SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
				}
			}
			else
			{
				oldPage.willDisappear(true, newPage);
				yield return StartCoroutine(NavBar.shardedNavBar.pre_ChangeTitleAnimation(oldPage));
				NavBar.shardedNavBar.UIMode = newPage.StartupUIMode;
				NavBar.shardedNavBar.TitleBarMode = newPage.StartupTitleUIMode;
				yield return new WaitForSeconds(0f);
				SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
				if (oldPage.pageMoveIn)
				{
					CommonMethod.moveTo(oldPage.gameObject, (!oldPage.isSkipPageAnimation) ? outSidePos : Vector3.zero, _animationDuration, 0f);
					yield return new WaitForSeconds(_animationDuration);
				}
				oldPage.didDisappear();
				// Pages left below the new one are deactivated, not destroyed; popContentLayer
				// reactivates the one it returns to.
				if (!samePage)
				{
					oldPage.gameObject.SetActive(false);
				}
			}
			if (!newPage.isSkipPageAnimation)
			{
				CommonMethod.moveTo(newPanel.gameObject, Vector3.zero, _animationDuration, 0f);
			}
			// Full-screen pages skip the navigation mode switch and the incoming title animation.
			if (newPage.StartupUIMode != NavBar.NavBarMode._6FullScreen)
			{
				NavBar.shardedNavBar.NavigatorMode = NavBar.NavigateMode.NavigationPage;
				yield return new WaitForSeconds(_animationDuration);
				yield return StartCoroutine(NavBar.shardedNavBar.pro_ChangeTitleAnimation(newPage, newPage.Title));
			}
			setupTouchBlocker(false);
			newPage.didAppear();
			newPage.restorePageActionImplementation();
			// Trims the oldest page above the root. For example, pushing C onto [root, A, B] gives
			// four entries, so A at index 1 is removed and stored or destroyed, leaving [root, B,
			// C].
			if (limitedBuffer && _navPagesList.Count > 3)
			{
				PageControllerBase removePage = _navPagesList[1];
				removePageFromList(removePage);
			}
		}
		// Runs even when the guard skipped the push, so the blocker switched on by
		// PushNewNavPageLayer never stays on.
		_pageBlocker2.SetActive(false);
	}

	private void removePageFromList(PageControllerBase page)
	{
		if (page != null)
		{
			layerList.Remove(page.gameObject);
			_navPagesList.Remove(page);
			StoreOrDestroy(page);
		}
	}

	/// <summary>
	/// Unwinds straight to the root: the current page slides out to _screenWidth + 10, then every
	/// page above index 0 is stored or destroyed and the lists are rebuilt as just the root. Unlike
	/// popContentLayer, it does not ask canCloseThisPage. Nothing happens with only the root in the
	/// list.
	/// </summary>
	protected IEnumerator popToRoot()
	{
		PageControllerBase returnLayer = null;
		TutorialControl.Hide();
		if (_navPagesList.Count > 1)
		{
			returnLayer = RootContentLayer;
			PageControllerBase oldPage = _currentDisplayConetentLayer;
			PageControllerBase newPage = returnLayer;
			UIPanel oldPanel = oldPage.GetComponent<UIPanel>();
			returnLayer.GetComponent<UIPanel>();
			_currentDisplayConetentLayer = newPage;
			returnLayer.gameObject.SetActive(true);
			setupTouchBlocker(true);
			Vector3 newPagePos = new Vector3(_screenWidth + 10f, 0f, 0f);
			yield return StartCoroutine(NavBar.shardedNavBar.pre_ChangeTitleAnimation(oldPage));
			NavBar.shardedNavBar.UIMode = returnLayer.StartupUIMode;
			NavBar.shardedNavBar.TitleBarMode = returnLayer.StartupTitleUIMode;
			yield return new WaitForSeconds(0f);
			oldPage.willDisappear(false, returnLayer);
			SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
			if (oldPage.pageMoveIn)
			{
				CommonMethod.moveTo(oldPanel.gameObject, newPagePos, _animationDuration, 0f);
			}
			// returnLayer is always the root here, so this block runs whenever more than one page
			// was stacked.
			if (newPage == RootContentLayer)
			{
				NavBar.shardedNavBar.NavigatorMode = NavBar.NavigateMode.RootPage;
				yield return new WaitForSeconds(_animationDuration);
				for (int i = 1; i < _navPagesList.Count; i++)
				{
					layerList.Remove(_navPagesList[i].gameObject);
					StoreOrDestroy(_navPagesList[i]);
				}
				_navPagesList.Clear();
				_navPagesList.Add(RootContentLayer);
				layerList.Add(RootContentLayer.gameObject);
				StartCoroutine(setFreezeLayer(false));
				newPage.didAppear();
				yield return new WaitForSeconds(0f);
				yield return StartCoroutine(NavBar.shardedNavBar.pro_ChangeTitleAnimation(newPage, newPage.Title));
			}
			setupTouchBlocker(false);
			returnLayer = null;
			yield return null;
			// Sent one frame after the transition so components on the returned page can react to
			// coming back.
			newPage.BroadcastMessage("BackFromPagesBackButton", SendMessageOptions.DontRequireReceiver);
		}
		yield return null;
	}

	public void PopCurrentLayer()
	{
		StartCoroutine(popContentLayer());
	}

	/// <summary>
	/// Pops the top page and returns to the one beneath it, the second-to-last entry of
	/// _navPagesList.
	/// </summary>
	protected IEnumerator popContentLayer()
	{
		PageControllerBase returnLayer = null;
		TutorialControl.Hide();
		if (_navPagesList.Count > 1)
		{
			returnLayer = _navPagesList[_navPagesList.Count - 2];
			// The current page can veto closing; this check comes before any list changes, so a
			// veto leaves the stack untouched.
			if (!_currentDisplayConetentLayer.canCloseThisPage())
			{
				yield break;
			}
			PageControllerBase oldPage = _currentDisplayConetentLayer;
			PageControllerBase newPage = returnLayer;
			bool samePage = newPage.GetInstanceID() == oldPage.GetInstanceID();
			UIPanel oldPanel = oldPage.GetComponent<UIPanel>();
			returnLayer.GetComponent<UIPanel>();
			// The page is removed from the lists before it animates out, so a second back press
			// during the animation targets the page below.
			_navPagesList.Remove(oldPage);
			layerList.Remove(oldPage.gameObject);
			_currentDisplayConetentLayer = newPage;
			returnLayer.gameObject.SetActive(true);
			setupTouchBlocker(true);
			Vector3 newPagePos = new Vector3(_screenWidth + 10f, 0f, 0f);
			yield return StartCoroutine(NavBar.shardedNavBar.pre_ChangeTitleAnimation(oldPage));
			yield return new WaitForSeconds(0f);
			oldPage.willDisappear(false, returnLayer);
			SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
			if (oldPage.pageMoveIn)
			{
				CommonMethod.moveTo(oldPanel.gameObject, newPagePos, _animationDuration, 0f);
			}
			newPage.WillBeBack();
			if (newPage == RootContentLayer)
			{
				NavBar.shardedNavBar.NavigatorMode = NavBar.NavigateMode.RootPage;
				yield return new WaitForSeconds(_animationDuration);
				// When the same instance appears twice in a row, it is also the page being
				// returned to, so it must not be stored or destroyed.
				if (!samePage)
				{
					StoreOrDestroy(oldPage);
				}
				StartCoroutine(setFreezeLayer(false));
				newPage.didAppear();
				yield return new WaitForSeconds(0f);
				NavBar.shardedNavBar.UIMode = newPage.StartupUIMode;
				NavBar.shardedNavBar.TitleBarMode = newPage.StartupTitleUIMode;
				yield return StartCoroutine(NavBar.shardedNavBar.pro_ChangeTitleAnimation(newPage, newPage.Title));
			}
			else
			{
				yield return new WaitForSeconds(_animationDuration);
				if (!samePage)
				{
					StoreOrDestroy(oldPage);
				}
				// A returning non-root page slides back in from where pushNewContentLayer moved
				// it.
				if (returnLayer.pageMoveIn)
				{
					CommonMethod.moveTo(returnLayer.gameObject, Vector3.zero, _animationDuration, 0f);
				}
				yield return new WaitForSeconds(_animationDuration);
				newPage.didAppear();
				yield return new WaitForSeconds(0f);
				NavBar.shardedNavBar.UIMode = newPage.StartupUIMode;
				NavBar.shardedNavBar.TitleBarMode = newPage.StartupTitleUIMode;
				yield return StartCoroutine(NavBar.shardedNavBar.pro_ChangeTitleAnimation(newPage, newPage.Title));
			}
			setupTouchBlocker(false);
			returnLayer = null;
			yield return null;
			newPage.BroadcastMessage("BackFromPagesBackButton", SendMessageOptions.DontRequireReceiver);
		}
		yield return null;
	}

	/// <summary>
	/// Stacks a popup 10 above the previous top. With a panel, the whole hierarchy is shifted by
	/// the difference. For example, a panel at sorting order 5 added when the top is 200 is shifted
	/// by 205 to land at 210. Without a panel, render order is reset to that value directly.
	/// </summary>
	public void addPopUpPage(PopupPageContainer popUpPage)
	{
		popUpPageList.Add(popUpPage);
		layerList.Add(popUpPage.gameObject);
		UIPanel component = popUpPage.GetComponent<UIPanel>();
		if (component != null)
		{
			int addition = NextPopupPageSortOrder - component.sortingOrder;
			Utility.AddRenderOrder(popUpPage.gameObject, addition, true);
		}
		else
		{
			Utility.ResetRenderOrder(popUpPage.gameObject, NextPopupPageSortOrder, true);
		}
		currentPopupPageSortOrder = NextPopupPageSortOrder;
	}

	/// <summary>
	/// Closes the given popup and every popup added after it. For example, with [P1 at 210, P2 at
	/// 220, P3 at 230], removing P2 drops two entries and lowers the top from 230 to 210. Popups
	/// without destroyAfterClose leave the lists but stay alive. A popup not in the list is
	/// ignored.
	/// </summary>
	public void removePopupPage(PopupPageContainer popUpPage)
	{
		if (popUpPageList.Contains(popUpPage))
		{
			int num = popUpPageList.IndexOf(popUpPage);
			int count = popUpPageList.Count - num;
			for (int i = num; i < popUpPageList.Count; i++)
			{
				PopupPageContainer popupPageContainer = popUpPageList[i];
				layerList.Remove(popupPageContainer.gameObject);
				if (popupPageContainer.destroyAfterClose)
				{
					UnityEngine.Object.Destroy(popupPageContainer.gameObject);
				}
				currentPopupPageSortOrder -= 10;
			}
			popUpPageList.RemoveRange(num, count);
		}
	}

	/// <summary>
	/// Unlike removePopupPage, this destroys every popup regardless of destroyAfterClose and resets
	/// the sort order to the 200 base.
	/// </summary>
	public void removeAllPopupPage()
	{
		foreach (PopupPageContainer popUpPage in popUpPageList)
		{
			layerList.Remove(popUpPage.gameObject);
			UnityEngine.Object.Destroy(popUpPage.gameObject);
		}
		popUpPageList.Clear();
		currentPopupPageSortOrder = 200;
	}

	/// <summary>
	/// Fires the dismissal callback, then restores the nav bar mode captured in Start. The saved
	/// title is applied at most once, because it is set to null after use.
	/// </summary>
	private void onDismissed()
	{
		if (OnNavPageControllerDismissed != null)
		{
			OnNavPageControllerDismissed();
		}
		if (NavBar.shardedNavBar != null)
		{
			Utility.Log("_previousNavBarMode: " + _previousNavBarMode);
			if (_previousNavBarMode != NavBar.shardedNavBar.UIMode)
			{
				NavBar.shardedNavBar.SetUIMode(_previousNavBarMode, true);
			}
			if (_previousTitle != null && _previousTitle.Length > 0)
			{
				titleCoroutine = StartCoroutine(NavBar.shardedNavBar.changeTitle(_currentDisplayConetentLayer, _previousTitle));
				_previousTitle = null;
			}
		}
	}

	/// <summary>
	/// On, the freeze layer is parented to the root, sorted 1 above it, and fades in from alpha 0.
	/// Off, it is moved back under this manager, faded out and then deactivated. Callers start it
	/// without waiting for it.
	/// </summary>
	private IEnumerator setFreezeLayer(bool isOn)
	{
		if (RootContentLayer != null && freezeLayer != null)
		{
			if (isOn)
			{
				freezeLayer.SetActive(true);
				freezeLayer.transform.parent = RootContentLayer.transform;
				if (freezeLayerPanel == null)
				{
					freezeLayerPanel = freezeLayer.GetComponent<UIPanel>();
				}
				UIPanel rootContentLayerPanel = RootContentLayer.GetComponent<UIPanel>();
				freezeLayerPanel.sortingOrder = rootContentLayerPanel.sortingOrder + 1;
				freezeLayerPanel.alpha = 0f;
				freezeLayerPanel.depth = rootContentLayerPanel.sortingOrder + 3;
				CommonMethod.faldInOut(freezeLayer, 1f, _animationDuration, 0f);
				yield return new WaitForSeconds(_animationDuration);
			}
			else
			{
				freezeLayer.transform.parent = base.transform;
				CommonMethod.faldInOut(freezeLayer, 0f, _animationDuration, 0f);
				yield return new WaitForSeconds(_animationDuration);
				freezeLayer.SetActive(false);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Fades a full-screen mask in or out at fixed sorting order and depth 99, white or black
	/// according to the current page's TransitionMaskColor. It is parented under the scene
	/// controller container while shown.
	/// </summary>
	private IEnumerator setChangingBlackLayer(bool isOn)
	{
		if (RootContentLayer != null && pageChangingBlackLayer != null)
		{
			if (isOn)
			{
				pageChangingBlackLayer.SetActive(true);
				if (_maskSprite != null)
				{
					if (_currentDisplayConetentLayer.TransitionMaskColor == PagesManagerLayerMaskColor.White)
					{
						_maskSprite.color = Color.white;
					}
					else
					{
						_maskSprite.color = Color.black;
					}
				}
				pageChangingBlackLayer.transform.parent = MainSceneController.Instance._controllerContainer.transform;
				UIPanel panel = pageChangingBlackLayer.GetComponent<UIPanel>();
				panel.sortingOrder = 99;
				panel.alpha = 0f;
				panel.depth = 99;
				CommonMethod.faldInOut(pageChangingBlackLayer, 1f, _animationDuration, 0f);
				yield return new WaitForSeconds(_animationDuration);
			}
			else
			{
				pageChangingBlackLayer.transform.parent = base.transform;
				CommonMethod.faldInOut(pageChangingBlackLayer, 0f, _animationDuration, 0f);
				yield return new WaitForSeconds(_animationDuration);
				pageChangingBlackLayer.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Shown at the start and hidden at the end of each transition coroutine, so input is blocked
	/// during page animations.
	/// </summary>
	public void setupTouchBlocker(bool isShow)
	{
		if (_touchBlocker != null)
		{
			_touchBlocker.SetActive(isShow);
		}
	}

	/// <summary>
	/// Assumes a running page manager exists; it hides the page blocker exposed through
	/// TutorialControl.
	/// </summary>
	internal static void RecycleFinger()
	{
		PagesManager pageManager = MainGameController.RunningGame.pageManager;
		if (pageManager.TutorialControl != null)
		{
			pageManager.TutorialControl.Hide();
		}
	}

	/// <summary>
	/// Signature of OnNavPageControllerDismissed, which onDismissed invokes when it is set.
	/// </summary>
	public delegate void OnDismissNavPageController();
}
