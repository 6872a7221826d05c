/*
 * Shows a guild's member list in a pooled scroll view, where each row is a friend-style cell that
 * opens a detail popup when tapped. Start builds the pool, sets the nav bar's sort button and
 * loads members sorted by position and then login time. The sort popup writes its choice back
 * through setupPetListWithSortFilter, which reorders the list by a single key. Refresh requests
 * made while the page is inactive are stored as flags and carried out by OnEnable, because Unity
 * cannot start coroutines on an inactive object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class GuildMemberPage : GuildSubPage 
{
    /// <summary>
    /// Declared but never filled or read here; the scroll module owns the actual cell objects.
    /// </summary>
    protected List<FriendSelectionBase> _memberCells = new List<FriendSelectionBase>();

    [SerializeField] protected UILabel _memberCountLabel;

    #region Action

    private GuildData _guildaData;
    public GuildData GuildaData
    { get { return _guildaData; } set { _guildaData = value; } }

    #endregion

    private UIScrollModule _scrollModule;

    /// <summary>
    /// Set by RefreshUI when the page is inactive, so that the full reload happens on the next
    /// enable.
    /// </summary>
    private bool _refreshOnEnabled;
    /// <summary>
    /// Set by RefreshDisplayList when the page is inactive; it repaints the cells without
    /// rebuilding the data list.
    /// </summary>
    private bool _refrehDisplayOnEnabled;
    /// <summary>
    /// Chooses which pair of labels each cell shows: build and donate points when true, last login
    /// and guild rank when false.
    /// </summary>
    private bool displayDonatePoint;

    void Awake()
    {
        _scrollModule = GetComponent<UIScrollModule>();
    }

	// Use this for initialization
	void Start () 
    {
        // MemberCellUpdate is the callback the pool uses to bind a cell to one data item.
        StartCoroutine(_scrollModule.initPool(7, MemberCellUpdate, 1, 2));

        // Falls back to JoinDate when no sort key has been set, so that sortList[0] always exists
        // later.
        if (this.current_sortList == null) this.current_sortList = new List<SummonedPetFilterPopup.SortingEnum>();
        if (this.current_sortList.Count <= 0) this.current_sortList.Add(SummonedPetFilterPopup.SortingEnum.JoinDate);

        string title = string.Empty;
        title = SummonedPetFilterPopup.StringBySortingEnum(SummonedPetFilterPopup.SortingEnum.JoinDate);

        NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton
            , sortFilterPrefab, title, true);

        NavBar.shardedNavBar.sortFilterButton.openSortFilter = this.OpenSortFilterPopup;

        // The first load uses SortMemberList, not memberOrderBy, even though the nav bar title
        // says JoinDate.
        StartCoroutine(loadList());
	}

    void OnEnable()
    {
        // The two flags are cleared independently, so a full reload and a display refresh can both
        // run on one enable.
        if (_refreshOnEnabled)
        {
            RefreshUI();
            _refreshOnEnabled = false;
        }
        if (_refrehDisplayOnEnabled)
        {
            _refrehDisplayOnEnabled = false;
            RefreshDisplayList();
        }
    }
	
    /// <summary>
    /// Orders by rank first: the Leader comes before everyone, and a CoLeader comes before a
    /// Member. Any other pair is ordered by LastLoginTime, most recent first. For example, two
    /// CoLeaders with login times 500 and 300 return -1, so the 500 player is listed first.
    /// </summary>
    private int SortMemberList(System.Object a, System.Object b)
    {
        TeamateData teamA = (TeamateData)a;
        TeamateData teamB = (TeamateData)b;

        //leader most front
        if (teamA.DataGuildMember.Position == GuildMemberData.GuildPos.Leader &&
            teamB.DataGuildMember.Position != GuildMemberData.GuildPos.Leader)
            return -1;
        if (teamA.DataGuildMember.Position == GuildMemberData.GuildPos.Member && 
            teamB.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader)
            return 1;

        if (teamB.DataGuildMember.Position == GuildMemberData.GuildPos.Leader &&
            teamA.DataGuildMember.Position != GuildMemberData.GuildPos.Leader)
            return 1;
        if (teamB.DataGuildMember.Position == GuildMemberData.GuildPos.Member &&
            teamA.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader)
            return -1;

        if (teamA.LastLoginTime > teamB.LastLoginTime)
            return -1;
        else if (teamA.LastLoginTime < teamB.LastLoginTime)
            return 1;
        if (teamB.LastLoginTime > teamA.LastLoginTime)
            return 1;
        else if (teamB.LastLoginTime < teamA.LastLoginTime)
            return -1;

        return 0;
    }

    /// <summary>
    /// Binds one pooled cell to a TeamateData. The label toggles must be applied on every bind,
    /// because a reused cell keeps its previous visibility.
    /// </summary>
    private void MemberCellUpdate(GameObject go, System.Object data)
    {
        FriendSelectionBase tempCell;
        tempCell = go.GetComponent<FriendSelectionBase>();

	    tempCell.SelectionType = FriendSelectionBase.PlayerSelectionType.GuildMember;
        tempCell._FDClicked = new FriendSelectionBase.FDClickedDelegate(onPlayerSelected);
	    tempCell.importTeamateData((TeamateData)data);

        tempCell.m_LabelBuildPoint.transform.parent.gameObject.SetActive(displayDonatePoint);
        tempCell.m_LabelDonatePoint.transform.parent.gameObject.SetActive(displayDonatePoint);
        tempCell.lb_lastLogin.transform.parent.gameObject.SetActive(!displayDonatePoint);
        tempCell.m_GuildRank.transform.parent.gameObject.SetActive(!displayDonatePoint);
    }

    public void ClearGrid()
    {
        if (_scrollModule != null)
            _scrollModule.ClearGrid();
    }

    /// <summary>
    /// Lists only members that have a LeaderPetData, but UpdateMemberCount counts every member in
    /// MemberList.
    /// </summary>
    private IEnumerator loadList()
    {
        List<System.Object> dataList = new List<System.Object>();
        if (GuildaData != null)
        {
            foreach (KeyValuePair<string, TeamateData> pair in GuildaData.MemberList)
            {
                if (pair.Value.LeaderPetData != null)
                {
                    System.Object data = pair.Value;
                    dataList.Add(data);
                }
            }
        }

        dataList.Sort(new Comparison<System.Object>(this.SortMemberList));
        _scrollModule.SetDataList(dataList);
        UpdateMemberCount();

        yield return new WaitForSeconds(.5f);
    }

    /// <summary>
    /// The popup opens in GuildControl mode only when the local player's own guild position passes
    /// GuildHelper.HasGuildControl. Otherwise it opens in the read-only GuildMember mode.
    /// </summary>
    private void onPlayerSelected(FriendSelectionBase sender)
    {
        GameObject popup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject, false);

        if (popup.GetComponent<FdDetailPage>() != null)
        {
            FdDetailPage pageScript;
            pageScript = popup.GetComponent<FdDetailPage>();

            FdDetailPage.DetailPageMode mode =
                GuildHelper.HasGuildControl(MainGameController.RunningGame.playerInfo.DataGuildMember.Position)
                    ? FdDetailPage.DetailPageMode.GuildControl
                    : FdDetailPage.DetailPageMode.GuildMember;

            pageScript.importTeamateData(sender.teamateData, mode);
            // Routes kick, promotion and position changes made in the popup back to
            // OnGuildActionDelegate.
            pageScript.OnTeamdateChanged = this.OnGuildActionDelegate;
        }
    }

    /// <summary>
    /// Reloads the data and sorts it again with SortMemberList, which discards any order chosen in
    /// the sort popup.
    /// </summary>
    public void RefreshUI()
    {
        if (isActiveAndEnabled)
        {
            StartCoroutine(loadList());
        }
        else
        {
            _refreshOnEnabled = true;
        }
    }

    public void RefreshDisplayList()
    {
        if (isActiveAndEnabled)
        {
            // Repaints the existing data in place, so the item order stays the same.
            _scrollModule.RefreshDisplayData();
        }
        else
        {
            _refrehDisplayOnEnabled = true;
        }
    }


    protected void OpenSortFilterPopup(PopupPageContainer popup)
    {
        var processed = popup as SummonedPetFilterPopup;

        // Passes the current lists so that the popup opens showing the last selection.
        processed.importSortFilterData(current_filterList, current_sortList);
        processed.OnSortingFilterColsed = this.setupPetListWithSortFilter;
    }

    /// <summary>
    /// Only sortList[0] affects the order. The filter list is stored but not applied here.
    /// </summary>
    protected void setupPetListWithSortFilter(List<SummonedPetFilterPopup.FilterEnum> filterList, List<SummonedPetFilterPopup.SortingEnum> sortList)
    {
        this.current_filterList = filterList;
        this.current_sortList = sortList;

        Dictionary<string, TeamateData> petSortInfoList = new Dictionary<string, TeamateData>();

        //先撈出有夥伴的成員
        foreach (var keyVal in GuildaData.MemberList)
        {
            if (keyVal.Value.LeaderPetData != null)
            {
                // Keyed by UserID, so two members with the same UserID would make Dictionary.Add
                // throw.
                petSortInfoList.Add(keyVal.Value.UserID, keyVal.Value);
            }
        }
            
        //整理過濾與排序資料
        var petInfoList = this.memberOrderBy(sortList[0], petSortInfoList);

        List<System.Object> dataList = new List<System.Object>();
        foreach (var keyVal in petInfoList)
        {
            var data = (System.Object)keyVal.Value;
            dataList.Add(data);
        }

        // Unlike loadList, this does not call UpdateMemberCount.
        _scrollModule.SetDataList(dataList);

        // The title is updated to the chosen sort key so that it matches the list order.
        NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton
            , sortFilterPrefab, SummonedPetFilterPopup.StringBySortingEnum(sortList[0]), true);
    }

    //data sorting
    private Dictionary<string, TeamateData> memberOrderBy(SummonedPetFilterPopup.SortingEnum sortType,
       Dictionary<string, TeamateData> dictInfo)
    {
        // The list order is taken from this dictionary's enumeration order. A sortType not handled
        // below returns it empty, which leaves the list blank.
        Dictionary<string, TeamateData> sortedResult = new Dictionary<string, TeamateData>();

        switch (sortType)
        {
            case SummonedPetFilterPopup.SortingEnum.JoinDate:
                // JoinDate reads GuildaData.MemberList directly instead of dictInfo. It therefore
                // includes members without a leader pet and keeps MemberList's own order.
                foreach (var keyVal in GuildaData.MemberList)
                {
                    sortedResult.Add(keyVal.Value.UserID, keyVal.Value);
                }
                break;

            case SummonedPetFilterPopup.SortingEnum.LoginTime:
                sortedResult = dictInfo
                    .Where(key => true)
                    .OrderByDescending(key => key.Value.LastLoginTime)
                    .ThenBy(key => key.Value.PlayerName).ToDictionary(key => key.Key, val => val.Value);
                break;

            case SummonedPetFilterPopup.SortingEnum.Distribution:
                // Members with a negative GuildContribution are dropped. Ties are broken by name,
                // A to Z.
                sortedResult = dictInfo.Where(key => key.Value.GuildContribution >= 0)
                    .OrderByDescending(key => key.Value.GuildContribution)
                    .ThenBy(key => key.Value.PlayerName).ToDictionary(key => key.Key, val => val.Value);
                break;

            case SummonedPetFilterPopup.SortingEnum.PVPRank:
                // Sorted ascending, so ranking 1 comes before 3. Negative rankings are excluded.
                sortedResult = dictInfo.Where(key => key.Value.PvPInfo.PVPRanking >= 0)
                    .OrderBy(key => key.Value.PvPInfo.PVPRanking)
                    .ThenBy(key => key.Value.PlayerName).ToDictionary(key => key.Key, val => val.Value);
                break;

            case SummonedPetFilterPopup.SortingEnum.Rank:
                sortedResult = dictInfo.Where(key => key.Value.Level >= 0)
                    .OrderByDescending(key => key.Value.Level)
                    .ThenBy(key => key.Value.PlayerName).ToDictionary(key => key.Key, val => val.Value);
                break;

            case SummonedPetFilterPopup.SortingEnum.BossRaid:
                sortedResult = dictInfo.Where(key => key.Value.CoopContribution >= 0)
                    .OrderByDescending(key => key.Value.CoopContribution)
                    .ThenBy(key => key.Value.PlayerName).ToDictionary(key => key.Key, val => val.Value);
                break;
        }

        return sortedResult;
    }


    /// <summary>
    /// Kicking removes the member from local GuildData before reloading, so the row disappears at
    /// once. Promotions reload to pick up position changes. Any other action is ignored.
    /// </summary>
    public void OnGuildActionDelegate(FdDetailPage sender)
    {
        if (sender.LastAction == "KickMember")
        {
            GuildaData.RemoveMember(sender.GetTeamateData.UserID);
            RefreshUI();
        }
        else if (sender.LastAction == "promoteLeader")
        {
            RefreshUI();
        }
        else if (sender.LastAction == "adjustPosition")
        {
            RefreshUI();
        }
    }

    public void SwitchDisplay()
    {
        displayDonatePoint = !displayDonatePoint;
        // Makes the scroll module run MemberCellUpdate again, which applies the new
        // displayDonatePoint to the visible cells.
        _scrollModule.RefreshList();
    }

    public void UpdateMemberCount()
    {
        // With 12 members and a limit of 30 this shows "12/30"; members without a leader pet are
        // counted too.
        _memberCountLabel.text = GuildaData.MemberList.Count + "/" + GuildaData.MemberLimit;
    }

    //過濾與排序工具
    [SerializeField] private GameObject sortFilterPrefab;
    public List<SummonedPetFilterPopup.FilterEnum> current_filterList = new List<SummonedPetFilterPopup.FilterEnum>();
    /// <summary>
    /// Read by Start, OpenSortFilterPopup and setupPetListWithSortFilter; it is replaced wholesale
    /// with the list the popup returns.
    /// </summary>
    public List<SummonedPetFilterPopup.SortingEnum> current_sortList = new List<SummonedPetFilterPopup.SortingEnum>();	
}
