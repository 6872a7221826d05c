/*
 * Drives the co-op lobby page, which has two tabs: one lists open rooms pushed over the lobby
 * socket, and one lists battles fetched over HTTP so the player can create a room. Start connects
 * and registers the global socket. loadList waits for that registration, fills the shared scroll
 * module for the current mode, and then routes data through SetDataList, where level and password
 * filters apply. The sort/filter popup filters the cached roomsNode list again. Tapping a cell
 * goes through an AP check, then CallSocketJoinRoom and SocketAndEnter, which push the room page
 * or show an alert. The inRoom and coJoin fields stop two join attempts from running at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using System.Collections;
using UnityEngine;
using GameEngine_Battle;

public class CoopLobbyNavPage : PageControllerBase
{
    public UIPanel popup;
    public PopupPassword popPass;
    public bool withPass = false;
    /// <summary>
    /// Search button taken from the shared title bar in Awake. Its label and click handler are
    /// rewritten here, and TitleBarBeforeIn shows it only in the join mode.
    /// </summary>
    private NavTitleBar.TitleButton btnSearch;

    public GameObject coopRoomPrefab;

    public UIPanel memberPage;

    UIScrollModule _scrollModule;
    JSONNode _battleNode;

    public GameObject createRoomPrefab;
    public GameObject joinRoomPrefab;
    public GameObject sortFilterPrefab;

    public GameObject prefabPopupCreate;

    /// <summary>
    /// Rooms that passed the last origin SetDataList filter. setupPetListWithSortFilter filters
    /// this list again instead of asking the socket.
    /// </summary>
    public List<JSONNode> roomsNode;

    public TabBar TabBar;
    /// <summary>
    /// Guards loadList against overlapping runs. It is cleared once the mode branch has been
    /// dispatched, not when the HTTP reply arrives.
    /// </summary>
    bool isLoading = false;

    public UILabel _tabBarLabel1;
    public UILabel _tabBarLabel2;

    [SerializeField] protected UISprite btn_reflesh;
    /// <summary>
    /// Time of the last socket room request. GetRooms skips a new request unless more than 5
    /// seconds have passed since then, and setting it to 0 forces the next call through.
    /// </summary>
    float tmReflash = 0f;

    /// <summary>
    /// The default filter holds all seven values. setupPetListWithSortFilter treats a count of 7 as
    /// "no filtering".
    /// </summary>
    protected List<CoopRoomFilterPopup.FilterEnum> current_filterList = new List<CoopRoomFilterPopup.FilterEnum>(){CoopRoomFilterPopup.FilterEnum.Story, CoopRoomFilterPopup.FilterEnum.Event,
        CoopRoomFilterPopup.FilterEnum.Chapter1, CoopRoomFilterPopup.FilterEnum.Chapter2 , CoopRoomFilterPopup.FilterEnum.Chapter3 , CoopRoomFilterPopup.FilterEnum.Chapter4 , CoopRoomFilterPopup.FilterEnum.Chapter5 };
    protected List<CoopRoomFilterPopup.SortingEnum> current_sortList = new List<CoopRoomFilterPopup.SortingEnum>(){};

    public GameObject btnSwapInfo;

    protected CoopLobbyPageMode _pageMode;
    Coroutine coJoin;
    /// <summary>
    /// True while a join or create attempt is in flight. onJoinRoom returns early while it is set,
    /// and SocketAndEnter clears it at the end.
    /// </summary>
    bool inRoom = false;

    private float _socketConnectionTimeout = 10f;
    private float _retrySocketTimeout = 5f;
    System.Collections.IEnumerator _socketCoroutine;
    System.Collections.IEnumerator _awaitingNextWaveCoroutine;


    public override void pageSignature()
    {
        signature = PageSignature.GuildLobbyNavPage;
    }

    /// <summary>
    /// Pool callback for each recycled cell. It sets the mode and tap handler before importing the
    /// node, because ImportBattleNode reads PageMode to choose which labels and member slots to
    /// fill.
    /// </summary>
    void MemberCellUpdate (GameObject go, object data) {
        CoopBattleRoomCell cell = go.GetComponent<CoopBattleRoomCell>();
        cell.PageMode = this._pageMode;
        cell.OnPlay = onJoinRoom;
        cell.ImportBattleNode((JSONNode)data);        
    }

    public void ClearGrid()
    {
        if (this._scrollModule != null)
        {
            this._scrollModule.ClearGrid();
        }
    }

    /// <summary>
    /// Binds the tab bar, configures the shared nav bar's filter button, and anchors the content
    /// panel between the screen's top-left and bottom-right anchors. The top edge is inset by 160
    /// and the bottom edge by 110.
    /// </summary>
    public new void Awake()
    {
        base.Awake();

        if (TabBar != null)
        {
            TabBar.OnTabBarSelected = onTabbarClicked;
        }

        startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"), false);
        startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        NavBar.shardedNavBar.sortFilterButton.openSortFilter = OpenSortFilterPopup;

        _scrollModule = GetComponent<UIScrollModule>();

        _tabBarLabel1.text = Localization.Get("room_list");
        _tabBarLabel2.text = Localization.Get("create_room");
        AnchorNine anchor9 = MainSceneController.Instance.ScreenAnchor;
        ContentPanel.leftAnchor.target = anchor9.TopLeft.transform;
        ContentPanel.topAnchor.target = anchor9.TopLeft.transform;
        ContentPanel.rightAnchor.target = anchor9.BottomRight.transform;
        ContentPanel.bottomAnchor.target = anchor9.BottomRight.transform;
        ContentPanel.leftAnchor.Set(0.5f, 0);
        ContentPanel.rightAnchor.Set(0.5f, 0);
        ContentPanel.topAnchor.Set(0.5f, -160);
        ContentPanel.bottomAnchor.Set(0.5f, 110);
        ContentPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
        _scrollModule.ElementPrefab = Resources.Load("Prefabs/Pages UI/CoopBattle/CoopBattleRoomCell") as GameObject;

        NavTitleBar bar = NavBar.shardedNavBar.navTitleBar;
        btnSearch = bar.searchBtn;
        btnSearch.btnLabel.text = "搜尋房間";
        // Listeners are cleared first because the title bar is shared. Otherwise a handler added
        // by an earlier page would also fire.
        btnSearch.onClick.RemoveAllListeners();
        btnSearch.onClick.AddListener(OnClick_Search);

        this.Title = "房間一覽";
    }

    public override void TitleBarBeforeIn()
    {
        base.TitleBarBeforeIn();

        NavBar bar = NavBar.shardedNavBar;
        NavTitleBar rightBar = bar.navTitleBar;
        // The search button is shown only in the join mode, and the sort button in both. Any other
        // mode value leaves the bar untouched.
        if (this._pageMode == CoopLobbyPageMode.CreateRoom) {
            btnSearch.button.gameObject.SetActive(false);
            btnSearch.shouldShow = false;

            rightBar.sortBtn.button.gameObject.SetActive(true);
            rightBar.sortBtn.shouldShow = true;
        } else if (this._pageMode == CoopLobbyPageMode.JoinRoom) {
            btnSearch.button.gameObject.SetActive(true);
            btnSearch.shouldShow = true;

            rightBar.sortBtn.button.gameObject.SetActive(true);
            rightBar.sortBtn.shouldShow = true;
        }
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);
        // Hides the password popup and empties the grid, so the page comes back clean. didAppear
        // reloads the list through loadList.
        popup.gameObject.SetActive(false);
        btnSearch.shouldShow = false;
        ClearGrid();
    }

    public override void WillBeBack()
    {
        base.WillBeBack();

    }

    public override void didAppear()
    {
        base.didAppear();
        StartCoroutine(loadList());
    }

    public override void Start()
    {
        base.Start();

        // During the co-op intro tutorial, a forced finger points at the second tab unless the
        // page is already in the create mode. Tapping it shows a guide text, then saves the step
        // before the bottom bar finger is rechecked.
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.CoopIntro)
        {
            if (_pageMode != CoopLobbyPageMode.CreateRoom)
            {
                var tutorialControl = MainGameController.RunningGame.pageManager.TutorialControl;
                tutorialControl.ShowFingerOnTarget(TabBar.TabBtns[1].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
                    tutorialControl.Hide();
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["7.01.0"], GuideDialogPosition.Center, () =>
                    {
                        GuideDialog.DismissGuideText();
                        Utility.showLoadingIndicator();
                        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.CoopIntro, true.ToString(), (result) =>
                        {
                            Utility.hideHalfLoadingIndicator();
                            MainSceneController.CheckTutorialFingerBottomBar();
                        });
                    });
                });
            }
        }

        // Socket registration starts here. loadList spins until GlobalSocket.Instance.isRegistered
        // becomes true, so the list fills only after this finishes.
        StartCoroutine(ConnectLobby());
    }

    protected void OpenSortFilterPopup(PopupPageContainer popup)
    {
        var filterPopup = popup as CoopRoomFilterPopup;
        filterPopup.importSortFilterData(current_filterList, current_sortList);
        filterPopup.OnSortingFilterColsed = setupPetListWithSortFilter;
    }

    /// <summary>
    /// Stores the chosen lists, then filters roomsNode. Every node passes when all 7 filters are on
    /// or when it has no chapter_id. A chapter_id above 900 needs the Event filter. Any other id
    /// needs Story plus the filter value equal to chapterId + 1. For example, chapter_id "3" needs
    /// Story and (FilterEnum)4. The result goes to SetDataList with origin false, so the level and
    /// password checks are not run again. The sort list is stored but not applied here.
    /// </summary>
    protected void setupPetListWithSortFilter(List<CoopRoomFilterPopup.FilterEnum> filterList, List<CoopRoomFilterPopup.SortingEnum> sortList)
    {
        current_filterList = filterList;
        current_sortList = sortList;

        var filteredList = new List<object>();
        // If no origin list has been built yet, the selection is still stored but nothing is
        // redrawn.
        if (this.roomsNode == null)
            return;
        foreach (var b in this.roomsNode) {
            if (this.current_filterList.Count == 7) {
                filteredList.Add(b);
            } else {
                if (b["chapter_id"] != null) {
                    var chapterId = int.Parse(b["chapter_id"].Value);
                    if (chapterId > 900) {
                        if (this.current_filterList.Contains(CoopRoomFilterPopup.FilterEnum.Event)) {
                            filteredList.Add(b);
                        }
                    } else {
                        if (this.current_filterList.Contains(CoopRoomFilterPopup.FilterEnum.Story) &&
                            this.current_filterList.Contains((CoopRoomFilterPopup.FilterEnum)(chapterId + 1))) {
                            filteredList.Add(b);
                        }
                    }
                } else {
                    filteredList.Add(b);
                }
            }
        }

        this.SetDataList(filteredList, false);
    }

    /// <summary>
    /// Connects the global socket, then runs registration through CallWithRetry with a 30 second
    /// limit and 5 tries. The room callback is hooked only if registration succeeded.
    /// </summary>
    private IEnumerator ConnectLobby() {
        GlobalSocket socket = GlobalSocket.Instance;
        yield return socket.StartCoroutine(GlobalSocket.Connect());
        yield return socket.StartCoroutine(socket.CallWithRetry(GlobalSocket.RegisterClient, GlobalSocket.RegisterFail, 30f, 5));
        if (GlobalSocket.Instance.isRegistered) {
            CoopLobbySocket.Instance.onGetRooms = OnGetRooms;
        }
    }

    void OnEnable() {
    }

    /// <summary>
    /// Fills the grid for the current mode once the socket is registered. The create mode requests
    /// the battle list over HTTP and flattens every battles array inside stage_detail into one
    /// list. The join mode asks the socket for rooms, and OnGetRooms fills the grid later.
    /// </summary>
    private IEnumerator loadList() {
        if (!isLoading)
        {
            isLoading = true;
            while (!GlobalSocket.Instance.isRegistered) {
                yield return null;
            }
            _scrollModule.ClearGrid();
            if (this._pageMode == CoopLobbyPageMode.CreateRoom) {
                _scrollModule.ElementPrefab = createRoomPrefab;
                _scrollModule._listGrid.itemSize = 175;
                List<object> dataList = new List<object>();
                // This prefab replaces createRoomPrefab, which was assigned a few lines above, so
                // the create cells are built from this resource.
                _scrollModule.ElementPrefab = Resources.Load("Prefabs/Pages UI/CoopBattle/CoopBattleCreateCell") as GameObject;
                // Pool of 6 cells in 1 column. initPool runs as its own coroutine and is not
                // awaited here, unlike in SetupRoomsList.
                StartCoroutine(_scrollModule.initPool(6, MemberCellUpdate, 1, 2));
                Utility.showLoadingIndicator ();
                APIRequest request = new APIRequest(APIPath.CoopBattleList, NetworkHandler.HTTP_METHOD_GET);
                APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) =>
                    {
                        Utility.hideHalfLoadingIndicator();
                        if (responseJSONNode["stage_detail"] != null) {
                            foreach (JSONNode b in responseJSONNode["stage_detail"].AsArray) {
                                foreach (JSONNode f in b["battles"].AsArray) {
                                    object data = f as object;
                                    dataList.Add(data);
                                }
                            }
                            SetDataList(dataList);                            
                        }
                    }, (www, apiError) =>
                    {
                        Utility.hideHalfLoadingIndicator();
                    }, timeout:15f);
            } else if (this._pageMode == CoopLobbyPageMode.JoinRoom) {
                // 從socket拿取房間列表
                tmReflash = 0f;
                GetRooms();
            }

            isLoading = false;
        }
    }
    /// <summary>
    /// Tab 0 switches to the join mode and tab 1 to the create mode. Tapping the tab that is
    /// already active does nothing, so the list is not reloaded twice.
    /// </summary>
    private void onTabbarClicked(int index) {
        if (index == 0) {
            if (this._pageMode != CoopLobbyPageMode.JoinRoom) {
                this._pageMode = CoopLobbyPageMode.JoinRoom;
                this.btnSwapInfo.SetActive(true);
                StartCoroutine(NavBar.shardedNavBar.changeTitle(this, Localization.Get("room_list")));
                GA.View("CoopTab_Rooms");
                StartCoroutine(loadList());
            }
        } else if (index == 1) {
            if (this._pageMode != CoopLobbyPageMode.CreateRoom) {
                this._pageMode = CoopLobbyPageMode.CreateRoom;
                this.btnSwapInfo.SetActive(false);
                StartCoroutine(NavBar.shardedNavBar.changeTitle(this, Localization.Get("create_room")));
                GA.View("CoopTab_Create");
                StartCoroutine(loadList());
            }
        }
    }

    /// <summary>
    /// Checks AP through a CheckAPBeforeBattle component that is added once to this object. AP is
    /// compared again inside the callback, because the check can complete without the player having
    /// enough AP. Creating a room opens a popup first. Joining uses the password stored on the
    /// tapped cell.
    /// </summary>
    void onJoinRoom(CoopBattleRoomCell sender) {
        if (this.inRoom)
            return;
        var me = MainGameController.RunningGame.playerInfo;
        var requireAp = sender.BattleNode["meta"]["ap_require"].AsInt;
        CheckAPBeforeBattle cp = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(this.gameObject);
        bool isCreateRoom = this._pageMode == CoopLobbyPageMode.CreateRoom;
        JSONNode battleNode = sender.BattleNode;
        if (isCreateRoom) {
            cp.CheckAP(requireAp, () =>
                {
                    if (me.APAmount >= requireAp) {
                        var prefabPopup = GameObject.Instantiate(this.prefabPopupCreate);
                        prefabPopup.transform.parent = this.gameObject.transform;
                        prefabPopup.transform.localPosition = new Vector3(0, 0, -100);
                        prefabPopup.transform.localScale = Vector3.one;

                        CoopCreateRoomPopup popup = prefabPopup.GetComponent<CoopCreateRoomPopup>();
                        // A rank-near room ignores the password, because the password is read only
                        // when shouldRankNear is false.
                        popup.Setup(()=>{
                            string pass = string.Empty;
                            bool near = false;
                            if (popup.shouldRankNear) {
                                near = true;
                            } else if (popup.withPassword) {
                                pass = popup.password;
                            }
                            CallSocketJoinRoom(battleNode, true, pass, near);
                        }, null);
                    }
                });
        } else {
            cp.CheckAP(requireAp, () =>
                {
                    if (me.APAmount >= requireAp)
                        CallSocketJoinRoom(battleNode, isCreateRoom, sender.roomPass);
                });
        }
    }

    /// <summary>
    /// Stops any earlier join coroutine before starting a new one. inRoom is set at once so further
    /// cell taps are ignored until SocketAndEnter finishes.
    /// </summary>
    public void CallSocketJoinRoom(JSONNode battleNode, bool createRoom = true, string pass = "", bool near = false) {
        Utility.showLoadingIndicator();      
        inRoom = true;
        if (coJoin != null)
            StopCoroutine(coJoin);
        coJoin = StartCoroutine(SocketAndEnter(battleNode, createRoom, pass, near));
    }

    /// <summary>
    /// Enters the room on the socket, then builds the waiting page from the room detail the socket
    /// returned. A joining player's page must report isLoaded within 15 seconds or it is destroyed
    /// and the attempt fails. The second wait of up to 15 seconds mainly covers the owner's page
    /// before it is pushed. On failure it leaves the room socket, alerts, and the alert's callback
    /// forces a refresh and returns to the room tab.
    /// </summary>
    public IEnumerator SocketAndEnter(JSONNode room, bool owner, string pass, bool near) {
        yield return StartCoroutine(CoopLobbySocket.Instance.EnterRoom(room, owner, pass, near));

        CoopRoomWaitingNavPage navPage = null;
        if (CoopLobbySocket.Instance.isInRoom) {
            GameObject go = GameObject.Instantiate(coopRoomPrefab);
            navPage = go.GetComponent<CoopRoomWaitingNavPage>();
            navPage.battleNode = GlobalSocket.Room.RoomDetailNode;
            navPage.CoopBattle = new BattleObject(room);
            navPage._isRoomOwner = owner;
            navPage.LobbyId = GlobalSocket.Room.lobbyId;
            navPage.InputField.value = GlobalSocket.Room.roomMessage;
            navPage.InitRoom();
            navPage.roomConnected = true;

            if (!owner) {
                float t = Time.time + 15f;
                while (!navPage.isLoaded && Time.time.CompareTo(t) < 0) {
                    yield return null;
                }
                if (!navPage.isLoaded) {
                    GameObject.Destroy(go);
                    navPage = null;
                }
            }
        }
        if (CoopLobbySocket.Instance.isInRoom && navPage != null) {
            float t = Time.time + 15f;
            while (!navPage.isLoaded && Time.time.CompareTo(t) < 0) {
                yield return null;
            }

            GA.CoopEnterRoom(owner, navPage.CoopBattle);
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(navPage, null, true);
        } else {
            CoopRoomSocket.Leave();
            string message = owner ? "創建房間失敗，請稍候重試。" : "加入房間失敗，請稍候重試。";
            Utility.ShowAlertMessageBox("參與協力", message, string.Empty, () =>
                {
                    this.tmReflash = 0f;
                    GetRooms();
                    this.onTabbarClicked(0);
                }, NGUIText.Alignment.Center);
        }
        // Runs on both the success path and the failure path, so the loading indicator, the join
        // guard and the coroutine handle are always reset.
        Utility.hideHalfLoadingIndicator();
        this.inRoom = false;
        this.coJoin = null;
    }

    /// <summary>
    /// Resets the password search and requests rooms only when registered and when the 5 second
    /// throttle allows it. For example, with tmReflash at 9 and Time.time at 12, the difference of
    /// 3 is not over 5, so the call is skipped.
    /// </summary>
    public void GetRooms () {
        this.withPass = false;
        if (GlobalSocket.Instance.isRegistered) {
            if ((Time.time - tmReflash).CompareTo(5) > 0) {
                CoopLobbySocket.Instance.onGetRooms = OnGetRooms;
                CoopLobbySocket.GetRooms();
                tmReflash = Time.time;
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid from the socket's cached roomList, then unhooks itself so later socket
    /// pushes do not redraw the list until GetRooms hooks it again. The search handlers call this
    /// directly to refilter the cached rooms.
    /// </summary>
    public void OnGetRooms() {
        this._scrollModule.ClearGrid();
        StartCoroutine(SetupRoomsList());
        CoopLobbySocket.Instance.onGetRooms = null;
    }

    IEnumerator SetupRoomsList() {
        _scrollModule.ElementPrefab = joinRoomPrefab;
        _scrollModule._listGrid.itemSize = 175;
        yield return StartCoroutine(_scrollModule.initPool(6, MemberCellUpdate, 1, 2));
        SetDataList(CoopLobbySocket.Instance.roomList);
    }

    /// <summary>
    /// With origin true, it rebuilds roomsNode from the nodes that pass. A room with lv above 0
    /// must be within Config.coopRoomRankNear of the player's level: if that value is 10, a level
    /// 30 player sees lv 35 but not lv 45. In password search, room_id must equal the entered
    /// password. Otherwise only rooms with an empty room_id are shown. With origin false, the list
    /// is shown as given.
    /// </summary>
    public void SetDataList(List<object> dataList, bool origin = true)
    {
        if (origin) {
            var me = MainGameController.RunningGame.playerInfo;
            int level = me.Level;
            List<object> filterData = new List<object>();
            roomsNode = new List<JSONNode>();
            foreach (object data in dataList) {
                JSONNode node = data as JSONNode;
                if (node != null) {
                    bool isDisplay = true;
                    string pass = string.Empty;
                    if (node["room_id"] != null)
                        pass = node["room_id"].Value;
                    int ryank = 0;
                    if (node["lv"] != null)
                        ryank = node["lv"].AsInt;
                    if (ryank > 0) {
                        isDisplay &= Mathf.Abs(ryank - level) <= Config.coopRoomRankNear;
                    }
                    if (withPass) {
                        isDisplay &= pass.Equals(this.popPass.password);
                    } else {
                        isDisplay &= String.IsNullOrEmpty(pass);
                    }
                    if (isDisplay) {
                        filterData.Add(data);
                        roomsNode.Add(node);
                    }
                }
            }
            _scrollModule.SetDataList(filterData);
        } else {
            _scrollModule.SetDataList(dataList);
        }
    }

    public void OnClick_Search() {
        // Acts as a toggle. While a search is active, a tap cancels it and shows the password-free
        // rooms again. Otherwise it opens the password popup above other panels at depth 120,
        // loading a saved password or falling back to a preset one.
        if (withPass) {
            btnSearch.btnLabel.text = "搜尋房間";
            withPass = false;
            OnGetRooms();
        } else {
            popup.gameObject.SetActive(true);
            popup.depth = popup.sortingOrder = 120;
            popPass.gameObject.SetActive(true);
            if (string.IsNullOrEmpty(popPass.password))
            {
                bool success = popPass.Load();

                if (success == false)
                {
                    popPass.Set("0000");
                }
            }
        }
    }

    public void CloseSearchPopup() {
        popup.gameObject.SetActive(false);
        popPass.gameObject.SetActive(false);
    }

    /// <summary>
    /// Confirms the search and refilters the cached room list by the entered password, without a
    /// new socket request.
    /// </summary>
    public void OnClick_SearchRoom() {
        popPass.gameObject.SetActive(false);
        popup.gameObject.SetActive(false);
        btnSearch.btnLabel.text = "取消搜尋";
        withPass = true;
        OnGetRooms();
    }

    /// <summary>
    /// Flips every room cell under memberPage between its reward view and its room info view.
    /// SwapInfo does nothing for cells that are not in the join mode.
    /// </summary>
    public void OnClick_SwapInfo() {
        CoopBattleRoomCell[] cells = memberPage.GetComponentsInChildren<CoopBattleRoomCell>();
        foreach(CoopBattleRoomCell cell in cells) {
            cell.SwapInfo();
        }
    }
}
