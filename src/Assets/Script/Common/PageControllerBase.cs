/*
 * Base MonoBehaviour for UI pages, holding page settings, a PagesManager reference and lifecycle
 * hooks that are mostly empty virtuals for subclasses. Awake locates the UI root. When the root
 * was found by name, Awake sizes the page clip region and calls the abstract pageSignature.
 * willAppear activates the page and waits on the overridable loading coroutine. resizeContentPanel
 * fits ContentPanel into the root area minus margins and scales the optional background sprite to
 * cover the whole root. Title and the title-bar hooks write straight to the shared NavBar.
 */
using UnityEngine;
using System;
using System.Collections;

public abstract class PageControllerBase : MonoBehaviour
{
    protected PageSignature signature;
    public UIPanel ContentPanel;
    [SerializeField]
    protected UI2DSprite bgSprite;
    [SerializeField]
    protected NavBar.NavBarMode startupUIMode;
    [SerializeField]
    protected NavBar.TtileBarUIMode startupTitleUIMode;
    public PagesManagerLayerMaskColor TransitionMaskColor;
    public bool isSkipPageAnimation;
    protected string title;
    [SerializeField]
    protected bool isRootPage;
    public Action backButtonHandler;
    [HideInInspector]
    public PagesManager pageManager;
    private GameObject rootObj;
    private UIRoot root;
    /// <summary>
    /// Each subclass implements this; Awake invokes it only on the path where the UI root was
    /// located by name.
    /// </summary>
    public abstract void pageSignature();
    public bool pageMoveIn = true;
    public bool destroyWhenPop = true;

    public PageSignature Signature
    {
        get { return signature; }
    }

    public NavBar.NavBarMode StartupUIMode
    {
        get { return startupUIMode; }
        set { startupUIMode = value; }
    }

    public NavBar.TtileBarUIMode StartupTitleUIMode
    {
        get { return startupTitleUIMode; }
    }

    public string Title
    {
        get { return title; }
        set
        {
            title = value;
            // Setting the title also updates the shared NavBar label at once, so
            // NavBar.shardedNavBar must exist before assignment.
            NavBar.shardedNavBar.TitleLabel.text = title;
        }
    }

    public void SetSignature(PageSignature signature)
    {
        this.signature = signature;
    }

    public bool IsRootPage
    {
        get { return isRootPage; }
        set { isRootPage = value; }
    }

    /// <summary>
    /// Prefers MainSceneController's uiRoot; only when that controller is absent is the root
    /// searched for by the name UI Root.
    /// </summary>
    public virtual void Awake()
    {
        if (MainSceneController.Instance != null)
        {
            root = MainSceneController.Instance.uiRoot;
        }
        else
        {
            rootObj = GameObject.Find("UI Root");
        }

        if (root == null && rootObj != null)
        {
            root = rootObj.GetComponentInParent<UIRoot>();
        }

        // Runs only when the root was found by name, that is when MainSceneController.Instance was
        // null. The clip region becomes 640 units wide and as tall as the root panel, and the page
        // must carry its own UIPanel.
        if (rootObj)
        {
            UIPanel rootPanel = rootObj.GetComponent<UIPanel>();
            UIPanel pagePanel = gameObject.GetComponent<UIPanel>();
            pagePanel.baseClipRegion = new Vector4(0f, 0f, 640f, rootPanel.height);
            pageSignature();
        }
    }

    public virtual void Start()
    {
        Utility.Trace("[" + name + "] change NavBar UI Mode to :" + StartupUIMode.ToString());
    }

    private void OnEnable()
    {
        if (ContentPanel != null)
        {
            ContentPanel.gameObject.SetActive(true);
        }
    }

    public virtual void Update()
    {
    }

    public virtual bool canCloseThisPage()
    {
        return true;
    }

    public virtual void PreDestroy()
    {
    }

    /// <summary>
    /// Reactivates an inactive page first, since a coroutine cannot start on an inactive object. It
    /// then finishes only after the subclass's loading coroutine completes.
    /// </summary>
    public virtual IEnumerator willAppear()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        yield return StartCoroutine(loading());
    }

    /// <summary>
    /// Restores the nav bar to the mode this page was configured with.
    /// </summary>
    public virtual void WillBeBack()
    {
        NavBar.shardedNavBar.SetUIMode(startupUIMode, true);
    }

    /// <summary>
    /// Hides the left and sort buttons before the title bar comes in; overrides that need them must
    /// show them again.
    /// </summary>
    public virtual void TitleBarBeforeIn()
    {
        NavTitleBar titleBar = NavBar.shardedNavBar.navTitleBar;
        titleBar.leftBtn.button.gameObject.SetActive(false);
        titleBar.sortBtn.button.gameObject.SetActive(false);
    }

    public virtual void TitleBarBeforeOut()
    {
    }

    public virtual void TitleBarAfterIn()
    {
    }

    public virtual void TitleBarAfterOut()
    {
        NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._0HiddenAllFunButton, null, string.Empty, true);
    }

    public virtual void didAppear()
    {
    }

    public virtual void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
    }

    public virtual void didDisappear()
    {
    }

    protected virtual IEnumerator loading()
    {
        yield break;
    }

    public virtual void restorePageActionImplementation()
    {
    }

    public virtual bool HandleHwBack()
    {
        return false;
    }

    /// <summary>
    /// Only MainSceneController's uiRoot can fill root here; without it the method returns leaving
    /// all sizes unchanged.
    /// </summary>
    protected virtual void resizeContentPanel(RectOffset offsetZone, contentFitType fitType)
    {
        if (root == null)
        {
            if (MainSceneController.Instance != null)
            {
                root = MainSceneController.Instance.uiRoot;
            }
            else
            {
                rootObj = GameObject.Find("UI Root");
            }
            if (root == null)
            {
                return;
            }
        }

        // The usable area is the root's active height and manual width minus the margins, e.g. a
        // 1136 by 640 root with top 100 and bottom 36 gives 1000 tall and 640 wide.
        float height = root.activeHeight - offsetZone.top - offsetZone.bottom;
        float width = root.manualWidth - offsetZone.left - offsetZone.right;
        float areaAspect = width / height;
        float contentAspect = ContentPanel.width / ContentPanel.height;
        switch (fitType)
        {
            // fixedAspect shrinks one side to keep ContentPanel's aspect. With a 640 by 1000 area
            // (0.64) and 640 by 800 content (0.8), the area is narrower, so height becomes 640 /
            // 0.8 = 800.
            case contentFitType.fixedAspect:
                if (areaAspect < contentAspect)
                {
                    height = width / contentAspect;
                }
                else
                {
                    width = height * contentAspect;
                }
                break;
            // fitWidth keeps the full width and lowers the height only when the width-derived
            // height is shorter; fitHeight does the converse. full, and its alias fitStretch, keep
            // the whole area.
            case contentFitType.fitWidth:
                float fittedHeight = width / contentAspect;
                if (fittedHeight < height)
                {
                    height = fittedHeight;
                }
                break;
            case contentFitType.fitHeight:
                float fittedWidth = height * contentAspect;
                if (fittedWidth < width)
                {
                    width = fittedWidth;
                }
                break;
            default:
                break;
        }

        ContentPanel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
        // The panel gets 6 extra width and 3 extra height. It is offset vertically by half the
        // margin difference minus 3, using integer division, e.g. top 100 and bottom 36 gives (36
        // - 100) / 2 - 3 = -35.
        ContentPanel.SetRect(0f, (float)((offsetZone.bottom - offsetZone.top) / 2 - 3), width + 6f, height + 3f);

        // The background ignores the margins and covers the whole root by enlarging the side that
        // would leave a gap. A square sprite on a 640 by 1136 root becomes 1136 by 1136, then 6 is
        // added to each side and the sprite is centered.
        if (bgSprite != null)
        {
            height = root.activeHeight;
            width = root.manualWidth;
            areaAspect = width / height;
            contentAspect = 1f * bgSprite.width / bgSprite.height;
            if (areaAspect > contentAspect)
            {
                height = width / contentAspect;
            }
            else
            {
                width = height * contentAspect;
            }
            bgSprite.width = (int)width + 6;
            bgSprite.height = (int)height + 6;
            bgSprite.transform.localPosition = Vector3.zero;
        }
    }

    public enum PageContentType
    {
        NavigationPage = 0,
        NormalPage = 1,
    }

    public enum contentFitType
    {
        fitWidth = 0,
        fitHeight = 1,
        full = 2,
        fixedAspect = 3,
        /// <summary>
        /// Alias of full; both values are 2, so a switch cannot tell them apart.
        /// </summary>
        fitStretch = full,
    }
}
