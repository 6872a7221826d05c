/*
 * Lists the players who have applied to join the guild. It fetches the applications from the
 * server, turns each one into TeamateData through PlayerDataManager, keeps only those with a
 * leader pet, and hands them to a pooled UIScrollModule; an empty result shows a gray "no
 * application" label instead. Tapping a cell opens a detail popup in guild-request mode. When that
 * popup reports an accept or reject, the list reloads, GuildaData's pending-apply count drops by
 * one and the nav bar badge is rechecked. An accept also adds the member, updates the lobby's
 * member count and calls NotifyController. GuildaData must be assigned before cells are bound.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class GuildManagePage : MonoBehaviour {
    public delegate void OnNotifyController();
    /// <summary>
    /// Invoked after an application is accepted; GuildLobbyNavPage points it at its member-panel
    /// refresh.
    /// </summary>
    public OnNotifyController NotifyController;

    [SerializeField]
    protected UIGrid _guildListGrid;
    [SerializeField]
    protected UIScrollView _mainScrollView;
    
    [SerializeField]
    protected GameObject _playerCellPrefab;
    
    UILabel lb_noRequest;

    private UIScrollModule _scrollModule;

    public GuildData GuildaData;

    private void Awake () {
        // The scroll module must sit on the same GameObject; Start and loadList use it without a
        // null check.
        _scrollModule = GetComponent<UIScrollModule>();

    }

    // Use this for initialization
    private void Start () {
    	// Builds a pool of 7 reusable cells as a coroutine; each cell is filled through
    	// MemberCellUpdate whenever the scroll module assigns it an item.
    	StartCoroutine(_scrollModule.initPool(7, MemberCellUpdate));
    }

    private void OnEnable() {
        // Refetches every time the panel is activated, so each switch to the application tab in
        // the lobby sends a new request.
        loadList();
    }

    private void Update () {
    }
    
    public void ClearGrid() { 
        if (_scrollModule != null) { _scrollModule.ClearGrid(); }
    }  
    
    /// <summary>
    /// Binds one pooled cell to one item; data is cast to TeamateData, which holds because loadList
    /// only adds TeamateData objects.
    /// </summary>
    void MemberCellUpdate(GameObject go, object data) {
        FriendSelectionBase fsb = go.GetComponent<FriendSelectionBase>();
        fsb.SelectionType = FriendSelectionBase.PlayerSelectionType.GuildMember;
        fsb._FDClicked = onPlayerSelected;        
        fsb.importTeamateData((TeamateData)data);       
        fsb.GuildData = this.GuildaData;
    }
    
    private void loadList() {
        // Captured by the response callback and filled only on success, so a failed request leaves
        // the scroll module's data untouched.
        List<object> dataList = new List<object>();
        
        Utility.showLoadingIndicator();
        
        APIRequest request = new APIRequest(APIPath.ApplyingList, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request, (JSONNode responseJSONNode) => {
            // The indicator is hidden on both the success and the error path.
            Utility.hideHalfLoadingIndicator();
            // If the response has no request list, the grid and label are left as they were.
            if (responseJSONNode["request_list"] != null) {
            
                List <JSONNode> requestList = new List<JSONNode>();
                
                foreach (JSONNode req in responseJSONNode["request_list"].AsArray) {
                    requestList.Add(req);
                }
                
                if (requestList.Count > 0) {
                    foreach (JSONNode req in requestList) {
                        TeamateData member = PlayerDataManager.Manager.AddPlayer (req);                      
                        // Every request still goes through AddPlayer, but a player without a
                        // leader pet is dropped from the display.
                        if (member.LeaderPetData != null) {
                            object _data = member;
                            dataList.Add(_data);
                        }
                    }
                    if (lb_noRequest != null) {
                        lb_noRequest.gameObject.SetActive(false);
                    }

                }else {
                    // The label is created once on this GameObject and reused; a later non-empty
                    // load only hides it.
                    if (lb_noRequest == null) {
                        lb_noRequest = NGUITools.AddWidget<UILabel>(gameObject);
                    }
                    
                    lb_noRequest.gameObject.SetActive(true);
                    lb_noRequest.applyGradient = false;
                    lb_noRequest.effectStyle = UILabel.Effect.Outline;
                    lb_noRequest.width = 450;
                    lb_noRequest.height = 80;
                    lb_noRequest.trueTypeFont = AssetsManager.GetFontFromCache ("MElleHK-Medium");
                    lb_noRequest.fontSize = 30;
                    lb_noRequest.color = Color.gray;     
                    lb_noRequest.text = Localization.Get("no_application");
                }
                
                // On an empty response this passes an empty list, which clears the previous rows.
                _scrollModule.SetDataList(dataList);
            }

        }, (www, apiError) => {
            Utility.hideHalfLoadingIndicator();
        }, 15f, 30);
    }
    
    private void onPlayerSelected(FriendSelectionBase sender) {
        GameObject popup;
        // Loads the popup prefab from Resources on each tap.
        popup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject, false);
        
        if (popup.GetComponent<FdDetailPage>() != null) {
            FdDetailPage fdDetailPage = popup.GetComponent<FdDetailPage>();
            // The popup receives the tapped cell's data and reports its outcome back through
            // OnGuildActionDelegate.
            fdDetailPage.importTeamateData(sender.teamateData, FdDetailPage.DetailPageMode.GuildRequest);              
            fdDetailPage.OnTeamdateChanged = OnGuildActionDelegate;         
        }
    }
    public void OnGuildActionDelegate(FdDetailPage sender) {
        // Reloads on every outcome, before LastAction is checked, so the list reflects the server
        // either way.
        loadList();
        if (sender.LastAction == "AcceptGuildRequest") {
            // The accepted player is added under the UserID of the popup's TeamateData.
            GuildaData.AddMember(sender.GetTeamateData.UserID, sender.GetTeamateData);

            GuildaData.NewApplyCount --;
            NavBar.shardedNavBar.CheckGuildRequestSign();
            if (GuildLobbyNavPage.innstance != null) { GuildLobbyNavPage.innstance.MembersPanel.UpdateMemberCount(); }

            if (NotifyController != null) { NotifyController(); }

        }else if (sender.LastAction == "RejectGuildRequest") {
            // A rejection only lowers the pending count and refreshes the badge; no member is
            // added and NotifyController is not called.
            GuildaData.NewApplyCount --;
            NavBar.shardedNavBar.CheckGuildRequestSign();
        }
    }

	public void RefreshUI(){
		loadList();
	}
}
