/*
 * Runs the guild altar page, which has two tabs: the donation view and a donation ranking. Start
 * resets the progress panel, then requests the reward stages and the donation options; the
 * responses fill DonateProgressPage and the GuildDonateCell list. When a donation made in a cell
 * succeeds, DonateCallback updates that cell, animates any point gain, adds guild EXP rewards to
 * the lobby building, and refreshes progress from the same response. On leaving, the cached option
 * data, together with the progress panel's reward data, is handed to the guild page controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class GuildAltar : GuildSubPage {
    
    /// <summary>
    /// Basic through Advance map to indexes 0 through 2 of m_DonateDetailList and of the option
    /// array by subtracting 1. Max only bounds the loop.
    /// </summary>
    public enum DonationType{
        None = 0,
        Basic,
        Normal,
        Advance,
        Max
    }

    public TabBar TabBar;
    public GameObject altarGroup;
    public GuildDonateRankingPage donateRankingPage;
    public UILabel donateCountLabel;

    [SerializeField]
    protected List<GuildDonateCell> m_DonateDetailList;
    [SerializeField]
    protected DonateProgressPage m_ProgressPage;

    bool isTitleBarIn = false;

    #region 鼓舞
    /// <summary>
    /// Cached donation option array from GuildDonationPrize, edited in place when a donation
    /// succeeds.
    /// </summary>
    JSONNode _nodeData;
    Coroutine coChangeTitle;
    /// <summary>
    /// Last selected tab. It starts at -1 so that the first selection of any tab runs.
    /// </summary>
    private int index = -1;
    #endregion


    public override void pageSignature(){
        signature = PageSignature.GuildAltar;
    }

    public void Awake()
    {
        base.Awake();
        title = Localization.Get("guildAltar");
        // The handler is wired in Awake so it is in place before any tab selection arrives.
        TabBar.OnTabBarSelected = onTabbarClicked;

    }

    public override void Start()
    {
        base.Start();
        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        startupUIMode = NavBar.NavBarMode._0Normal;

        // Shows zero points and closed boxes until the reward response arrives.
        m_ProgressPage.CurrentDonationPoint = 0;
        m_ProgressPage.SetRewardBoxData(null);

        GetRewardBoxData();
        GetDonationPrizeData();
    }

    public override void didAppear()
    {
        base.didAppear();
        m_ProgressPage.DidAppear();
    }

    void RefreshLists(){

    }

    #region 鼓舞條
    public void GetRewardBoxData()
    {
        APIRequest.APICall(
            APIPath.GuildDonateReward,
            NetworkHandler.HTTP_METHOD_GET,
            null,
            SetupDonateReward);
    }

    public void SetupDonateReward(JSONNode node)
    {
        if (node != null)
        {
            // The response must carry oblation_point, guild_altar_reward_settings (the per-stage
            // array DonateProgressPage expects) and daily_donate_count.
            m_ProgressPage.CurrentDonationPoint = (int)node["oblation_point"].AsInt;
            m_ProgressPage.SetRewardBoxData(node["guild_altar_reward_settings"]);
    		UpdateDonateCount(node["daily_donate_count"].Value);

        }
    }

    public void UpdateDonateCount(string countStr){
		// Replaces @num in the localized text with the count inside a colour tag that [-] closes.
		donateCountLabel.text = Localization.Get("guildDonateCount").Replace("@num", "[B7FF00]"+countStr)+"[-]";

    }
    #endregion

    #region 4種鼓舞選項
    public void SetupDonationDetail(JSONNode node)
    {
        _nodeData = node;
        if (_nodeData != null)
        {
            // Options whose element is missing leave their cell untouched. The loading indicator
            // is hidden whatever data arrives.
            for (DonationType type = DonationType.Basic; type < DonationType.Max; type++)
            {
                int idx = (int)type - 1;
                if (_nodeData[idx] != null)
                {
                    m_DonateDetailList[idx].SetupEleData(_nodeData[idx], type);
                    m_DonateDetailList[idx].OnDonateCallback = DonateCallback;
                }
            }            
        }

        Utility.hideHalfLoadingIndicator();
    }

    public void GetDonationPrizeData()
    {
        // The indicator shown here is hidden by SetupDonationDetail on success or by the failure
        // callback.
        Utility.showLoadingIndicator(false, 0.5f);
        ///鼓舞選項顯示    
        APIRequest.APICall(
            APIPath.GuildDonationPrize,
            NetworkHandler.HTTP_METHOD_GET,
            null,
            SetupDonationDetail,
		    Utility.hideHalfLoadingIndicator);
    }

    public void DonateCallback(JSONNode node){
        // For example, oblation_id 2 gives index 1 and DonationType Normal. Setting available to
        // "0" in the cache first means the cell is rebuilt from data that marks the option as no
        // longer available.
        int oblationId = node["oblation_id"].AsInt;
        int idx = oblationId - 1;

        _nodeData[idx]["available"] = "0";
		UpdateDonateCount(node["daily_donate_count"].Value);

        /// 設定詳細說明者 不需要資料
        m_DonateDetailList[idx].SetupEleData(_nodeData[idx],(DonationType)oblationId);

        // Goes through the rewards of the donated option. OblationPoint only plays the animation,
        // since the new total comes through SetupDonateReward below; GuildExp is added to the
        // lobby building's EXP in the shared settings; other types are ignored here.
        foreach (JSONNode _node in _nodeData[idx]["rewards"].AsArray)
        {
            RewardType rewardType = (RewardType)_node["asset_type"].AsInt;
            switch (rewardType)
            {
                case RewardType.OblationPoint:
                    m_ProgressPage.PointIncreaseAnimation(_node["value"].AsInt);
                    break;
                case RewardType.GuildExp:
                    ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID].EXP += _node["value"].AsInt;
                    break;
            }
        }
        // The donate response itself is passed in here, so it must also carry the point total, the
        // reward stages and the daily count.
        SetupDonateReward(node);
        PopupAlert.ShowAlertMessage(Localization.Get("donate") + Localization.Get("success"));
    }
    #endregion

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);

        // Copies the progress panel's reward data, which may include claims made locally, into the
        // cached node before handing it over. If no option data was ever cached, null is handed
        // over.
        if (_nodeData != null)
            _nodeData["guild_altar_reward_settings"] = m_ProgressPage.rewardData;
        MainSceneController.Instance.pageGuild.GetComponent<GuildPageCotorller>().donateNode = _nodeData;
    }

    public IEnumerator ChangeTitle(string title){
        NavTitleBar titlebar = NavBar.shardedNavBar.navTitleBar;
        // Waits for the bar to move out before swapping the text. The new text is set on both the
        // bar and this page's title.
        yield return StartCoroutine(titlebar.MoveOut());
        titlebar.title.text = this.title = title;
        yield return StartCoroutine(titlebar.MoveIn());
    }

    void onTabbarClicked(int index){

        NavTitleBar titlebar = NavBar.shardedNavBar.navTitleBar;

        // Reselecting the current tab does nothing. this.index is updated after the switch even
        // when the ranking request fails, so selecting tab 1 again sends no new request until
        // another tab has been chosen.
        if(this.index != index){
            switch(index){
                case 0:
                    altarGroup.SetActive(true);
                    donateRankingPage.gameObject.SetActive(false);
                    // Stops any running title change so two animations do not drive the bar at
                    // once.
                    if(coChangeTitle != null){
                        StopCoroutine(coChangeTitle);
                    }
                    coChangeTitle = StartCoroutine(ChangeTitle(Localization.Get("guildAltar")));
                break;

                case 1:
                    Utility.showLoadingIndicator(false, 0.5f);
                    APIRequest getRankingRequest = new APIRequest(APIPath.GetGuildDonateRanking, NetworkHandler.HTTP_METHOD_GET);
                    APIRequester.Instance.SendAPIRequestWithResponse(getRankingRequest, 
                        new APIRequester.OnAPISuccessResponse((JSONNode responseJSONNode) => { 
                            Utility.hideHalfLoadingIndicator();
                            coChangeTitle = StartCoroutine(ChangeTitle(Localization.Get("guildDonateRanking")));
                            altarGroup.SetActive(false);
                            donateRankingPage.Setup(responseJSONNode["oblation_rank_list"]);
                            donateRankingPage.gameObject.SetActive(true);
                        }),
                        new APIRequester.OnAPIFailedResponse((WWW www, APIError apiError) => { Utility.hideHalfLoadingIndicator(); }));
                break;
            }
        }

        this.index = index;
    }

    public override void TitleBarAfterIn ()
    {
        base.TitleBarAfterIn ();

        isTitleBarIn = true;

        base.TitleBarAfterIn ();
        NavTitleBar titlebar = NavBar.shardedNavBar.navTitleBar;
        // Clearing the listeners first stops repeated title-bar entries from stacking duplicate
        // handlers on the right button.
        titlebar.rightBtn.onClick.RemoveAllListeners();
        titlebar.rightBtn.onClick.AddListener(ShowSystemInstruction);
        titlebar.rightBtn.btnLabel.text = Localization.Get("systemInstruction");
        titlebar.rightBtn.button.gameObject.SetActive(true);
    }

    public override void TitleBarAfterOut()
    {
        base.TitleBarAfterOut();
        isTitleBarIn = true;
    }

    void ShowSystemInstruction()
    {
        Utility.ShowAlertMessageBox(Localization.Get("guildAltar"), Localization.Get("guildAltarInstruction"), string.Empty, null, NGUIText.Alignment.Left);
    }
}
