/*
 * Hosts the arena screen as a three-tab page for battle, leaderboard and reward exchange. Start
 * labels the tab buttons, hands the nav bar's sort-filter button to the exchange panel's popup,
 * and builds a panel list and a title list, both indexed by the TAB_ constants. A tab click swaps
 * the visible panel and title, shows the sort button only on the exchange tab and the rule button
 * on the others, and refreshes the player's info on the battle tab. A restore action for the shop
 * opens the exchange tab by simulating a click on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 競技場 TabBar 
/// </summary>
public class PVPMainNavPage : PageControllerBase
{
    // Tab Index
    private const int TAB_STAGE = 0;
    private const int TAB_LEADERBOARD = 1;            // 排行榜
    private const int TAB_EXCHANGE_REWARD = 2;        // 兌換獎勵
    /// <summary>
    /// Sizes the panel and title lists and bounds the loop in tabPageControl; a new tab needs a
    /// constant, an entry in both lists in Start and a matching TabBar button.
    /// </summary>
    private const int TAB_MAX = 3;

    #region Unity Editor Fields
    [SerializeField]
    protected PVPBattlePage m_BattlePanel;
    [SerializeField]
    protected PVPRankingPage m_LeaderboardPanel;
    [SerializeField]
    protected PVPRewardExchangePage m_ExchangeRewardPanel;
    [SerializeField]
    protected TabBar m_TabBar;
    #endregion
    public GameObject sortFilterPrefab;
    // 用來 Reference 正在被顯示的 Panel
    private int _currentTabIdx;
    private List<GameObject> _pageObjectList;

    // 用來 Reference 所有 Tabs 按鈕的 Title
    // 因為進行了屬性控制的更動 , 所以無法直接修改預設的物件文字 , 需採用程式控制文字 , 這裡是儲存文字清單
    private List<string> _pageTitleList;

    public override void pageSignature()
    {
        base.signature = PageSignature.PVPMainNavPage;
    }
    #region Unity Functions
    private void tabPageControl(int index)
    {
        // Activates only the panel whose index matches and deactivates the rest; entries left null
        // because the inspector field was empty are skipped. The list exists only after Start has
        // run.
        for (int i = 0; i < TAB_MAX; i++)
        {
            if (_pageObjectList[i] != null)
                _pageObjectList[i].SetActive(index == i);
        }
    }

    private void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    private void Start()
    {
        base.Start();
        NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"), false);
        this.startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        // The filter button always opens the exchange panel's popup; OnTabClicked decides whether
        // the button is visible.
        SortFilterMenuButton.OnClickDelegate menu = m_ExchangeRewardPanel.OpenSortFilterPopup;
        NavBar.shardedNavBar.sortFilterButton.openSortFilter = menu;

        // 創建 Reference
        m_TabBar.TabBtns[TAB_STAGE].TitleLabel.text = Localization.Get("battleStage");
        m_TabBar.TabBtns[TAB_LEADERBOARD].TitleLabel.text = Localization.Get("leaderBoard");
        m_TabBar.TabBtns[TAB_EXCHANGE_REWARD].TitleLabel.text = Localization.Get("exchangeReward");
        m_TabBar.OnTabBarSelected = OnTabClicked;

        // Order must follow TAB_STAGE, TAB_LEADERBOARD, TAB_EXCHANGE_REWARD, since tabPageControl
        // and OnTabClicked index these lists by tab number.
        _pageObjectList = new List<GameObject>(TAB_MAX);
        _pageObjectList.Add(m_BattlePanel != null ? m_BattlePanel.gameObject : null);
        _pageObjectList.Add(m_LeaderboardPanel != null ? m_LeaderboardPanel.gameObject : null);
        _pageObjectList.Add(m_ExchangeRewardPanel != null ? m_ExchangeRewardPanel.gameObject : null);
             
        _pageTitleList = new List<string>(TAB_MAX);
        _pageTitleList.Add(Localization.Get("battleStage"));
        _pageTitleList.Add(Localization.Get("leaderBoard"));
        _pageTitleList.Add(Localization.Get("exchangeReward"));
        title = Localization.Get(_pageTitleList[_currentTabIdx]);      
    }

    public void UpdateStartIndex(int index)
    {
        m_TabBar.defaultClickIndex = index;
    }
    private void Update()
    {
        base.Update();

        // Checked every frame until the battle panel holds a controller; after that the assignment
        // is skipped.
        if (m_BattlePanel.NavigationPageController == null)
        {
            m_BattlePanel.NavigationPageController = this.pageManager;
        }
    }

    public override IEnumerator willAppear()
    {
        return base.willAppear();
    }
    public override void didAppear()
    {
        base.didAppear();
        // MainSceneController.CheckTutorialFingerBottomBar is called only when the battle panel's
        // TutorialCheck returns false.
        if (!m_BattlePanel.TutorialCheck())
        {
            MainSceneController.CheckTutorialFingerBottomBar();
        }
    }

    public override void restorePageActionImplementation()
    {
        base.restorePageActionImplementation();
        // Restoring to the shop clicks the exchange tab through the tab bar, so the usual
        // OnTabClicked path runs, then ends the restore action.
        if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP_Shop)
        {
            m_TabBar.ButtonDidClick(m_TabBar.TabBtns[TAB_EXCHANGE_REWARD]);
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }

    #endregion

    #region Tab Event  
    public void OnTabClicked(int tabIdx)
    {

        if (_currentTabIdx != tabIdx)
        {
            NavTitleBar navBar = NavBar.shardedNavBar.navTitleBar;
            // The sort button appears only on the exchange tab; clearing listeners before adding
            // RulePopUp keeps a single handler however many tab changes happen.
            NavBar.shardedNavBar.sortFilterButton.gameObject.SetActive(tabIdx == TAB_EXCHANGE_REWARD);
            navBar.rightBtn.onClick.RemoveAllListeners();
            navBar.rightBtn.onClick.AddListener(RulePopUp);
            navBar.rightBtn.btnLabel.text = Localization.Get("ruleDescription");
            // 競技館兌換獎勵時,要把Sort鈕秀出來,且RuleDes的按鈕要關掉
            navBar.rightBtn.button.gameObject.SetActive(tabIdx != TAB_EXCHANGE_REWARD);
            _currentTabIdx = tabIdx;
            // Uses the stored localized title; the title list index equals the tab index.
            this.Title = _pageTitleList[tabIdx];
            tabPageControl(_currentTabIdx);

            // Tab 的操作分派
            if (_currentTabIdx == (int)TAB_STAGE)
            {
                m_BattlePanel.refreshMyPVPInfo();
            }
            else if (_currentTabIdx == (int)TAB_LEADERBOARD)
            {
            }

            GA.PVPTab(_currentTabIdx);
        }

    }
    #endregion
    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
        NavTitleBar navBar = NavBar.shardedNavBar.navTitleBar;
        navBar.rightBtn.onClick.RemoveAllListeners();
        navBar.rightBtn.onClick.AddListener(RulePopUp);
        navBar.rightBtn.btnLabel.text = Localization.Get("ruleDescription");
        // Shows the rule button even when the exchange tab is current, unlike OnTabClicked.
        navBar.rightBtn.button.gameObject.SetActive(true);
    }
    public override void TitleBarAfterOut()
    {
        base.TitleBarAfterOut();
    }

    #region rulePopUp
    public void RulePopUp()
    {
        Utility.ShowAlertMessageBox(Localization.Get("pvpField"), Localization.Get("pvpInstruction"), string.Empty, null, NGUIText.Alignment.Left);

    }
#endregion
}
