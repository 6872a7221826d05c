/*
 * Runs the reveal sequence for a multi-draw result and offers a redraw. SetMultiResult fills up to
 * twelve pooled icons across three grids, each with its cover on. A page tap starts auto-play:
 * revealPetIcons either pushes a pet or god detail page, whose skip callback onDetailClicked pops
 * it and calls removeCover, or uncovers any other reward directly. removeCover advances
 * _currentIndex and schedules the next revealPetIcons, so the chain runs until every result is
 * uncovered and checkConfirmBtn shows the confirm and redraw buttons. Redraw confirms the cost,
 * checks the player's assets, posts a multi summon request and hands the parsed rewards to a newly
 * created result page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// 單抽10次結果
/// </summary>
public class SummonMultiResultPage : PageControllerBase
{
    /// <summary>
    /// Three rows of four give 12, the same pool size hard-coded in initIconList.
    /// </summary>
    const int MAX_ROWS = 3;
    const int MAX_ICONS_PER_ROW = 4;

    public UILabel m_Title;
    public UIButtonModule m_BtnConfirm;
    public UIButtonModule m_BtnRedraw;

    public GameObject m_MultiResultPrefb;
    public List<UIGrid> m_GridList;
    public BoxCollider m_PageCollider;
    //-------------------------------------
    //
    public GameObject _summonResultPrefab;

    // icon list
    private List<SummonMultiResultIcon> m_IconBufferList;
    /// <summary>
    /// _currentIndex is the next result to uncover and _totalIndex is the number of results; the
    /// reveal is finished when the two are equal.
    /// </summary>
    private bool _inited;
    private int _currentIndex;
    private int _totalIndex;


    private List<SummonPetData> _resultDataList;
    private WaitForSeconds _autoRevealDelay;
    /// <summary>
    /// This flag is set by the first page tap and cleared only by SetMultiResult, so further taps
    /// during a reveal do not start a second chain.
    /// </summary>
    private bool _isAutoPlaying;
    //-------------------------------------

    private int _machineID;

    //-------------------------------------
    public override void pageSignature()
    {
        signature = PageSignature.SummonMultiResult;
    }

    /// <summary>
    /// This runs from both Start and SetMultiResult, whichever comes first; _inited keeps the
    /// labels and the twelve icons from being created twice.
    /// </summary>
    private void initIconList()
    {
        if (!_inited)
        {
            _inited = true;

            m_BtnConfirm.LabelString = Localization.Get("confirm");
            m_BtnRedraw.LabelString = Localization.Get("redraw");

            //-------------------------------------

            m_IconBufferList = new List<SummonMultiResultIcon>();
            int MAX_COUNT = 12; // 三列四個
            for (int i = 0; i < MAX_COUNT; i++)
            {
                SummonMultiResultIcon icon = Instantiate(m_MultiResultPrefb).GetComponent<SummonMultiResultIcon>();
                m_IconBufferList.Add(icon);
                // Integer division puts four icons in each grid: indices 0-3 go to grid 0, 4-7 to
                // grid 1 and 8-11 to grid 2. So m_GridList needs at least three entries.
                int gridIndex = i / MAX_ICONS_PER_ROW;
                icon.gameObject.transform.parent = m_GridList[gridIndex].transform;
                icon.gameObject.transform.localScale = Vector3.one;
                icon.gameObject.transform.localPosition = Vector3.zero;
            }
        }
    }

    private SummonMultiResultIcon getIcon(int index)
    {
        // An out-of-range index returns null instead of throwing; SetMultiResult tests the result
        // before using it.
        if (index >= 0 && index < m_IconBufferList.Count)
            return m_IconBufferList[index];

        return null;
    }

    //-------------------------------------
    //確認按鈕show or hide
    private void checkConfirmBtn()
    {
        // The buttons show when there is nothing to reveal (zero results) or once every result is
        // uncovered. Example: with 10 results they stay hidden until _currentIndex reaches 10.
        var shown = _totalIndex == 0 || _currentIndex == _totalIndex;
        m_BtnConfirm.gameObject.SetActive(shown);
        m_BtnRedraw.gameObject.SetActive(shown);

        // SummonMultiResultIcon.SetResultData turned popup tips off; they return only here, after
        // the reveal ends.
        if (shown == true)
        {
            foreach (SummonMultiResultIcon icon in m_IconBufferList)
            {
                //開放pet tips
                icon.m_RewardIcon.disablePopupTips = false;
            }
        }
    }

    // 開始撤掉所有圖層 (全開後)
    private void removeCover()
    {
        // This is bounded by the pool size rather than _totalIndex; revealPetIcons applies the
        // _totalIndex limit before the chain reaches here.
        if (_currentIndex < m_IconBufferList.Count)
        {
            m_IconBufferList[_currentIndex].RemoveCover();
            _currentIndex++;

            //還有pet圖沒顯示=>調整中間圖
            Invoke("revealPetIcons", EAnimation.SUMMON_RESULT_AUTO_REVEAL_ICON_DELAY);
            // This runs after the increment, so uncovering the last result shows the buttons
            // straight away.
            checkConfirmBtn();
        }
    }

    /// <summary>
    /// 自動開啟其他icon
    /// </summary>
    private void revealPetIcons()
    {
        // Each call handles only the result at _currentIndex. A pet or god waits for its detail
        // page's skip callback before moving on. Any other reward is uncovered at once and the
        // chain continues through removeCover's Invoke.
        if (_currentIndex < _totalIndex)
        {
            if (m_IconBufferList[_currentIndex].DataReward.RewardType == RewardType.Pet)
            {
                GameObject detailGO = MainSceneController.Instance.GetPetDetail(false);
                PetDetailPage_v2 detailController = detailGO.GetComponent<PetDetailPage_v2>();
                detailController.StartupUIMode = NavBar.NavBarMode._6FullScreen;
                detailController.changeMode(PetDetailPage_v2.DisplayMode.Summoning);
                // The detail page's skip callback is the only way this branch gets back to
                // removeCover and the next result.
                detailController.onSkipToNext = this.onDetailClicked;
                detailController.ImportSummonPetData(ServerSettingManager.SharedManager.dict_AllPetBaseInfo[m_IconBufferList[_currentIndex].DataReward.AssetId]);
                MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(detailController);
            }
            else if (m_IconBufferList[_currentIndex].DataReward.RewardType == RewardType.GodPet)
            {
                GameObject detailGO = MainSceneController.Instance.GetGodDetail();
                GodDetailPage_v2 detailController = detailGO.GetComponent<GodDetailPage_v2>();
                detailController.StartupUIMode = NavBar.NavBarMode._6FullScreen;
                detailController.onSkipToNext = this.onDetailClicked;
                detailController.ImportSummonGodData(ServerSettingManager.SharedManager.dict_AllGodBaseInfo[m_IconBufferList[_currentIndex].DataReward.AssetId].SerialGodData);
                MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(detailController);
            }
            else
            {
                removeCover();
            }
        }
        checkConfirmBtn();
    }

    //------------------------------------

    public override void didAppear()
    {
        // 往前回退之類
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);
    }

    private void Start()
    {
        base.Start();
        initIconList();
    }

    private void Update()
    {

    }

    //-------------------------------------
    //set Data
    /// <summary>
    /// 設置卡片資料
    /// </summary>
    /// <param name="ResultList"></param>
    public void SetMultiResult(int MachineID, List<SummonPetData> ResultList)
    {
        initIconList();
        ClearAllGrids();
        _isAutoPlaying = false;

        _resultDataList = ResultList;
        _currentIndex = 0;

        _machineID = MachineID;

        _totalIndex = _resultDataList != null ? _resultDataList.Count : 0;
        // Example: 10 results give "10" followed by the localized multiDraw text.
        m_Title.text = _totalIndex + Localization.Get("multiDraw");
        checkConfirmBtn();
        startupUIMode = NavBar.NavBarMode._6FullScreen;

        //-------------------------------------
        //設置icon
        if (_resultDataList != null && _resultDataList.Count <= m_IconBufferList.Count)
        {
            for (int index = 0; index < ResultList.Count; index++)
            {
                SummonMultiResultIcon icon = getIcon(index);
                if (icon)
                {
                    icon.gameObject.SetActive(true);
                    icon.SetResultData(ResultList[index].DataReward);
                }
            }
        }
    }

    public void ClearAllGrids()
    {
        // Icons are only deactivated; they stay in the pool for the next result set.
        foreach (var each in m_IconBufferList)
            each.gameObject.SetActive(false);
    }

    //-------------------------------------
    //Buttons
    //自動播放下一個
    public void OnPageClicked()
    {
        // Only the first tap calls revealPetIcons; after that the chain keeps itself going.
        if (!_isAutoPlaying)
        {
            _isAutoPlaying = true;
            revealPetIcons();
        }
    }

    //離開這裏
    public void OnConfirmClicked()
    {
        PagesManager.TapBackButton();
    }

    /// <summary>
    /// redraw once again
    /// </summary>
    public void OnRedrawClicked()
    {
        // This reads the multi cost of the machine stored by SetMultiResult; confirming the dialog
        // calls OnConfirmSummonClick.
        DataDrawMachine target = ServerSettingManager.SharedManager.dict_GachaSettings[_machineID];
        Utility.ShowConfirmPurchaseDialog(Localization.Get("confirm") + Localization.Get("summon"), Localization.Get("summon")
                                                  , target.MultiCost.RewardType, target.MultiCost.Value, this.OnConfirmSummonClick);
    }

    void OnConfirmSummonClick()
    {
        DataDrawMachine target = ServerSettingManager.SharedManager.dict_GachaSettings[_machineID];

        //-------------------------------------
        if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(target.MultiCost.RewardType, target.MultiCost.AssetId, target.MultiCost.Value))
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.func_summon);
            Utility.showLoadingIndicator(false, 0.5f);

            Hashtable postData = new Hashtable();
            // The request type is always a multi draw, using the parameter defined in
            // SummonPageController.
            postData.Add("type", SummonPageController.API_PARAM_MULTI);
            postData.Add("id", _machineID);
            // onSuccessDrawCallback hides the loading indicator shown above, and the same hide
            // method is given to APICall as its other callback.
            APIRequest.APICall(APIPath.SummonPet, NetworkHandler.HTTP_METHOD_POST, postData, onSuccessDrawCallback, Utility.hideHalfLoadingIndicator);
        }
        else
        {
            StartCoroutine(showAlert());
        }
    }

    protected virtual IEnumerator showAlert()
    {
        yield return new WaitForSeconds(0.35f);
        Utility.ShowAlertMessageBox(Localization.Get("notice"), Converter.GetAssetName(ServerSettingManager.SharedManager.dict_GachaSettings[_machineID].MultiCost.RewardType) + Localization.Get("insufficient"));
    }

    /// <summary>
    /// This is the skip callback given to both detail pages. It reactivates the main scene, pops
    /// the detail layer and uncovers the current icon, which schedules the next reveal.
    /// </summary>
    public void onDetailClicked()
    {
        MainSceneController.ActivateMainScene(true);
        MainGameController.RunningGame.pageManager.PopCurrentLayer();
        removeCover();
    }

    /// <summary>
    /// 請求成功開始動畫
    /// </summary>
    private void onSuccessDrawCallback(SimpleJSON.JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        int ins_gem = 0, ins_ticket = 0;


        // 花了多少???
        RewardType insCostType = (RewardType)node["cost"].AsArray[0]["asset_type"].AsInt;
        int insCostValue = node["cost"].AsArray[0]["value"].AsInt;
        if (insCostType == RewardType.Gem)
        {
            ins_gem = insCostValue;
        }
        else if (insCostType == RewardType.Item)
        {
            MainGameController.RunningGame.playerInfo.itemDict["9003004"].ItemQTY -= insCostValue;
            ins_ticket = insCostValue;
        }

        //-------------------------------------
        //insights
        // 幾隻／抽的是誰
        JSONArray rewardList = node["rewards"].AsArray;
        // This collects every reward's AssetId in server order for GA.Summon.
        string[] summonResult = new string[rewardList.Count];
        for (int i = 0; i < rewardList.Count; i++)
        {
            RewardData r = new RewardData(rewardList[i]);
            summonResult[i] = r.AssetId;
        }

        GA.Summon(ins_gem, ins_ticket, summonResult);

        //-------------------------------------
        //importing reward data
        List<SummonPetData> petList = new List<SummonPetData>();
        // Each reward node becomes a SummonPetData, and the list keeps the server order.
        foreach (SimpleJSON.JSONNode itemData in rewardList)
        {
            SummonPetData extractedReward = new SummonPetData(itemData);
            petList.Add(extractedReward);
        }

        PlayResultAnimation(petList);
    }

    public void PlayResultAnimation(List<SummonPetData> dataList)
    {
        // This page's layer is popped before the new result page is created.
        MainGameController.RunningGame.pageManager.PopCurrentLayer();

        SummonResultPageController resultPage = setupResultController();
        resultPage.SetMultiResultDetail(_machineID, dataList);
    }

    private SummonResultPageController setupResultController()
    {
        //結果秀出來
        NavBar.shardedNavBar.SetUIMode(NavBar.NavBarMode._6FullScreen, true);
        GameObject resultReceiver = Instantiate(_summonResultPrefab) as GameObject;
        // The new page is parented three levels above this page, one level higher than
        // SummonPageController places its result page. Each of those parents must exist for the
        // lookup chain to succeed.
        resultReceiver.transform.parent = this.gameObject.transform.parent.parent.parent;
        resultReceiver.transform.localPosition = Vector3.zero;
        resultReceiver.transform.localScale = Vector3.one;

        SummonResultPageController resultController = resultReceiver.GetComponent<SummonResultPageController>();

        return resultController;
    }
}
