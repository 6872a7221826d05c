/*
 * Drives the summon screen: a catalog of draw machines taken from the gacha settings, a banner
 * carousel, single and multi draw buttons and a free-draw countdown. The button prices depend on
 * free-draw status and ticket stock. Choosing a machine runs SetupMachine, which refreshes the
 * banners, countdown, ticket count and button costs. A draw click sets _drawType, usually through
 * a purchase confirmation; OnConfirmSummonClick then posts the request, and onSuccessDrawCallback
 * updates local stock and state before playing the result animation. While the animation object in
 * summonAnimationGo exists, didAppear skips setup and the back button stays blocked, and its
 * finish callback restores the page. SummonPetData turns one reward into a pet ID, a god flag and
 * a fragment count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// 召喚按鈕	
/// </summary>
public class SummonPageController : PageControllerBase
{
    public ImageFromFile bgLoader;

    /// <summary>
    /// A ticket draw costs this many of item "9003004"; the same value is the denominator in the
    /// ticket label.
    /// </summary>
    private const int TICKET_COST = 1; //每次召喚要吃幾張票
    public static readonly int DRAW_TYPE_SINGLE = 0;
    public static readonly int DRAW_TYPE_MULTI = 1;

    // from server
    public static readonly string API_PARAM_SINGE = "once";
    public static readonly string API_PARAM_MULTI = "ten";


    //---------------
    // UI
    [SerializeField]
    protected CarouselSlider m_CarouselSlider;

    //---------------
    [SerializeField]
    protected UILabel m_TicketRemain;
    [SerializeField]
    protected UILabel m_FreeDrawCountDown;
    //---------------
    [SerializeField]
    protected PurchaseButtonModule m_BtnSingle;
    [SerializeField]
    protected PurchaseButtonModule m_BtnMulti;
    //---------------
    [SerializeField]
    private GameObject _summonResultPrefab;
    [SerializeField]
    private GameObject _summonResultPrefab2;
    [SerializeField]
    private GameObject _summonResultPopup;

    //-------------------------------------
    //machine/pool
    [SerializeField]
    protected CatalogMenu m_Catalog;
    //-------------------------------------
    //新東西
    public UISprite multiDrawTipsSprite;

    [SerializeField]
    protected GameObject _btnMulti;

    [SerializeField]
    protected GameObject _btnSingleDraw;
    [SerializeField]
    protected UIWidget _btnSingleDrawWidget;

    [SerializeField]
    protected GameObject _ticketHolder;

    public GameObject freeSprite;
    //-------------------------------------

    private int _ticketsCount;

    //-------------------------------------
    private int _drawType = DRAW_TYPE_SINGLE;

    //-------------------------------------
    private int _currentMachineID;
    private DataDrawMachine _currentMachineData;
    /// <summary>
    /// This holds the last successful summon response, which ShowPopup passes to the result popup.
    /// </summary>
    private JSONNode _nodeData;

    public UIPanel glowPanel;
    //-------------------------------------
    // For free draw count down
    private int _countdownRemainTime;
    private WaitForSeconds _countDownDelay;
    /// <summary>
    /// The running countdown enumerator is kept so stopCountDown can stop it and startCountDown
    /// reuses it instead of building another.
    /// </summary>
    private IEnumerator ICountdown = null;

    public bool hadSummon;

    //-------------------------------------
    private GameObject summonAnimationGo;

    public override void pageSignature()
    {
        signature = PageSignature.SummonPageController;
    }

    private void PrepareCatalog()
    {
        List<CatalogData> list = new List<CatalogData>();
        // Each configured machine gets one catalog entry, with its banner sprite named
        // "SummonPoolBanner" plus the machine ID. Example: ID 3 gives "SummonPoolBanner3".
        foreach (var each in ServerSettingManager.SharedManager.dict_GachaSettings)
        {
            CatalogData data = new CatalogData();
            data.CatID = each.Value.MachineID;
            data.SpriteName = "SummonPoolBanner" + data.CatID;
            list.Add(data);
        }
        m_Catalog.OnCatChanged = this.OnCatalogUpdate;
        m_Catalog.SetCatagoryList(list);

    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        NavBar.shardedNavBar.navBackButton.Visible(false, false);

        // The back button stays blocked while a result animation object is still present.
        MainSceneController.Instance.blockBackButton = summonAnimationGo != null ? true : false;
    }

    public override IEnumerator willAppear()
    {
        startupUIMode = NavBar.NavBarMode._0Normal;
        bgLoader.LoadTex();
        return base.willAppear();
    }

    public override void didAppear()
    {
        // While a result animation is alive, the machine is not set up again. The animation's
        // finish callback clears summonAnimationGo and then calls didAppear, so setup runs at that
        // point.
        if (summonAnimationGo == null)
        {
            base.didAppear();
            SetupMachine(_currentMachineID);
            StartCoroutine(ActiveSliderAddons());
        }

        glowPanel.sortingOrder = 2;
    }

    public override void didDisappear ()
	{
		base.didDisappear ();
		m_CarouselSlider.DestoryBanner ();
        bgLoader.Unload();

	}

    /// <summary>
    /// This waits to the end of the frame before enabling carousel addons and resizing the slider.
    /// Pet spine renderers then get sorting order 5, above the 2 given to glowPanel in didAppear.
    /// </summary>
    private IEnumerator ActiveSliderAddons() {
        yield return new WaitForEndOfFrame();
        m_CarouselSlider.ActivateAddons(true);
        m_Catalog.ResetSliderSize();
        foreach (PetAnimationBox box in GetComponentsInChildren<PetAnimationBox>()) {
			if (box.PetSpine != null) {
				MeshRenderer ren = box.PetSpine.SkeletonAnim.GetComponent<MeshRenderer>();
				if (ren != null) {
					ren.sortingOrder = 5;
				}
			}
        }

        // Tutorial
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.DrawPet)
        {
            pageManager.TutorialControl.Hide();
            yield return new WaitForEndOfFrame();
            var _pagesManager = MainGameController.RunningGame.pageManager;
            _pagesManager.TutorialControl.ShowFingerOnTarget(_btnSingleDrawWidget, TutorialManager.TutorialMode.Forcibly,
                () =>
                {
                    _pagesManager.TutorialControl.Hide();
                });
        }
    }

    private void startCountDown()
    {
        // A stored enumerator is reused, so calling this after stopCountDown resumes the same
        // loop. willDisappear clears the field so the next appearance builds a new one.
        if (ICountdown == null)
        {
            ICountdown = startCountDownCR();
        }
        StartCoroutine(ICountdown);
    }

    private void stopCountDown()
    {
        if (ICountdown != null)
        {
            StopCoroutine(ICountdown);
        }
    }

    private IEnumerator startCountDownCR()
    {
        // Each tick re-reads the remaining time through updateCountDownText. SetupMachine calls
        // updateCountDownText before starting the loop, so the first check sees a current value
        // rather than 0.
        while (_countdownRemainTime > 0)
        {
            updateCountDownText();

            // One WaitForSeconds object is cached and reused for every one-second tick.
            if (_countDownDelay == null)
            {
                _countDownDelay = new WaitForSeconds(1.0f);
            }
            yield return _countDownDelay;
        }
        // Clearing the field after the loop ends lets the next startCountDown build a fresh
        // enumerator.
        ICountdown = null;
    }

    private void updateCountDownText()
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;

        // When a free draw is available, the label is hidden and the remaining time is left
        // unchanged.
        if (playerData.CanFreeDraw)
        {
            m_FreeDrawCountDown.text = Converter.ColorString("00:00:00", EColor.LIGHT_GREEN);
            m_FreeDrawCountDown.gameObject.SetActive(false);

        }
        else
        {
            if (!m_FreeDrawCountDown.gameObject.activeInHierarchy)
            {
                m_FreeDrawCountDown.gameObject.SetActive(true);
            }

            // Example: if NextFreeDraw is 3725 seconds after the current Unix time, TimeSpan
            // formats it as "01:02:05", which replaces "@time" in the localized text.
            _countdownRemainTime = (int)(playerData.NextFreeDraw - Utility.CurrentUnixTime(false, true));
            System.TimeSpan t = System.TimeSpan.FromSeconds(_countdownRemainTime);
            m_FreeDrawCountDown.text = Localization.Get("FreeDrawCount").Replace("@time", t.ToString());
        }
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);
        // While a result animation is showing, the full-screen mode set by PlayResultAnimation is
        // kept.
        if (summonAnimationGo == null)
        {
            startupUIMode = NavBar.NavBarMode._0Normal;
        }
        m_CarouselSlider.ActivateAddons(false);

        // get rid of count down
        stopCountDown();
        ICountdown = null;
    }

    //-------------------------------------

    private void Start()
    {
        base.Start();

        title = Localization.Get("summon");

        UpdateDrawTips();

        //自動換圖
        m_CarouselSlider.AutoPlay = true;
        m_CarouselSlider.TextureHeight = 640;
        m_CarouselSlider.TextureWidth = 640;
        m_CarouselSlider.ScrollForce = 0.000687f;

        // multi button labelstring
        m_BtnMulti.CostTag = "x";
        m_BtnMulti.LabelString = string.Empty;
        // single button labelstring
        m_BtnSingle.CostTag = "x";
        m_BtnSingle.LabelString = string.Empty;

        PrepareCatalog();
    }

    public void SetupMachine(int MachineID)
    {
        // The machine ID must be present in the gacha settings. Banners, multi button visibility
        // and countdown visibility follow the machine's flags. UpdateTicketCount runs before
        // UpdateDrawButtons because the latter reads _ticketsCount.
        _currentMachineData = ServerSettingManager.SharedManager.dict_GachaSettings[MachineID];

        //setup slider
        m_CarouselSlider.SetSliderContent(_currentMachineData.BannerDataList);

        _btnMulti.SetActive(_currentMachineData.CanMultiDraw);

        //countdown
        m_FreeDrawCountDown.gameObject.SetActive(_currentMachineData.CanFreeDraw);
        if (_currentMachineData.CanFreeDraw)
        {
            updateCountDownText();
            startCountDown();
        }
        else
        {
            stopCountDown();
        }

        UpdateTicketCount();
        UpdateDrawButtons();
    }

    private void OnCatalogUpdate(int MachineID)
    {
        // Selecting the machine that is already current does nothing.
        if (_currentMachineID != MachineID)
        {
            _currentMachineID = MachineID;
            SetupMachine(_currentMachineID);
        }
    }

    void Update()
    {
    }

    #region Button/Callback

    /// <summary>
    /// 文字
    /// </summary>
    public void UpdateDrawTips()
    {
        //預設值是0
        int id_10draw = 0;
        // A missing meta key counts as 0. A positive count selects the "rare_sr" tip sprite; 0 or
        // less selects "rare_ssr".
        if (MainGameController.RunningGame.playerInfo.MetaNode["gachapon_10_draw_count"] != null)
            id_10draw = MainGameController.RunningGame.playerInfo.MetaNode["gachapon_10_draw_count"].AsInt;

        if (id_10draw > 0)
        {
            multiDrawTipsSprite.spriteName = "rare_sr";
        }
        else
        {
            multiDrawTipsSprite.spriteName = "rare_ssr";
        }
    }

    public void UpdateTicketCount()
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;

        // A player without item "9003004" counts as having 0. Example: a count of 3 gives
        // "[04FE00]3[-]/1", with the count wrapped in an NGUI colour tag.
        _ticketsCount = playerData.itemDict.ContainsKey("9003004") ? playerData.itemDict["9003004"].ItemQTY : 0;
        m_TicketRemain.text = "[04FE00]" + _ticketsCount.ToString() + "[-]/" + TICKET_COST;
    }

    public void UpdateDrawButtons()
    {
        if (_currentMachineData != null)
        {
            // The order is free draw first, then ticket, then the machine's single cost. A free
            // draw needs both the machine flag and the player's availability, and a ticket draw
            // needs a machine that accepts tickets and at least one ticket. Only the last case
            // turns the purchase elements on.
            if (_currentMachineData.CanFreeDraw && MainGameController.RunningGame.playerInfo.CanFreeDraw)
            {
                m_BtnSingle.ActivateUIElements(false);
                _ticketHolder.SetActive(false);
                freeSprite.SetActive(true);
            }
            else if (_currentMachineData.CanUseTicket && _ticketsCount > 0)
            {
                m_BtnSingle.ActivateUIElements(false);
                _ticketHolder.SetActive(true);
                freeSprite.SetActive(false);

                m_BtnSingle.AssetType = RewardType.Item;
                m_BtnSingle.AssetID = "9003004";
                m_BtnSingle.Value = TICKET_COST;
            }
            else
            {
                m_BtnSingle.ActivateUIElements(true);
                _ticketHolder.SetActive(false);
                freeSprite.SetActive(false);
                m_BtnSingle.AssetType = _currentMachineData.SingleCost.RewardType;
                m_BtnSingle.AssetID = _currentMachineData.SingleCost.AssetId;
                m_BtnSingle.Value = _currentMachineData.SingleCost.Value;
            }
            // The multi cost is set only for machines that allow multi draws; for other machines
            // SetupMachine keeps the multi button hidden.
            if (_currentMachineData.CanMultiDraw)
            {
                m_BtnMulti.AssetType = _currentMachineData.MultiCost.RewardType;
                m_BtnMulti.AssetID = _currentMachineData.MultiCost.AssetId;
                m_BtnMulti.Value = _currentMachineData.MultiCost.Value;
            }
        }
    }

    public void OnBtnSingleDrawClicked()
    {
        //-------------------------------------
		MainGameController.RunningGame.pageManager.TutorialControl.Hide();
        //-------------------------------------

        _drawType = DRAW_TYPE_SINGLE;
        // A free draw skips the purchase dialog and sends the request straight away.
        if (_currentMachineData.CanFreeDraw && MainGameController.RunningGame.playerInfo.CanFreeDraw)
        {
            OnConfirmSummonClick();
        }
        else
        {
            //目前只有gem的時候需要跳過confirm页
            if (!m_BtnSingle.HasEnoughAsset() && m_BtnSingle.AssetType == RewardType.Gem)
            {
                return;
            }
            Utility.ShowConfirmPurchaseDialog(Localization.Get("confirm") + Localization.Get("summon"), Localization.Get("summon"), m_BtnSingle.AssetType, m_BtnSingle.Value, this.OnConfirmSummonClick, null, m_BtnSingle.AssetID);
        }
    }

    public void OnBtnMultiDrawClicked()
    {
        // This is the same gem check as the single draw, and the dialog shows the machine's multi
        // cost.
        if (!m_BtnMulti.HasEnoughAsset() && m_BtnMulti.AssetType == RewardType.Gem)
        {
            return;
        }

        Utility.ShowConfirmPurchaseDialog(Localization.Get("confirm") + Localization.Get("summon"), Localization.Get("summon"), _currentMachineData.MultiCost.RewardType, _currentMachineData.MultiCost.Value, this.OnConfirmSummonClick);
        // OnConfirmSummonClick reads this value when the player confirms, so the request carries
        // "ten".
        _drawType = DRAW_TYPE_MULTI;
    }

    private void OnConfirmSummonClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_summon);

        //顯示loading
        Utility.showLoadingIndicator(false, 0.5f);

        Hashtable postData = new Hashtable();
        // Example: a single draw on machine 3 posts type "once" and id 3, while a multi draw posts
        // "ten".
        postData.Add("type", _drawType == DRAW_TYPE_MULTI ? API_PARAM_MULTI : API_PARAM_SINGE);
        postData.Add("id", _currentMachineID);
        APIRequest.APICall(APIPath.SummonPet, NetworkHandler.HTTP_METHOD_POST, postData, onSuccessDrawCallback, Utility.hideHalfLoadingIndicator);
    }

    private void onSuccessDrawCallback(SimpleJSON.JSONNode node)
    {
        //update things
        UpdateDrawTips();
        // The tip sprite and the free-draw countdown are refreshed before the result is shown.
        if (MainSceneController.Instance != null)
            MainSceneController.Instance.CountDownFreeDraw();

        //-------------------------------------
        m_CarouselSlider.ActivateAddons(false);
        //-------------------------------------

        // amount of asset you spent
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
            UpdateTicketCount();
            ins_ticket = insCostValue;
        }

        //-------------------------------------
        hadSummon = true;
        NM.ScheduleFreeDraw();

        //-------------------------------------

        Utility.hideHalfLoadingIndicator();

        //-------------------------------------
        _nodeData = node;

        //-------------------------------------
        // insights
        // 幾隻／抽的是誰
        JSONArray rewardList = node["rewards"].AsArray;
        string[] summonResult = new string[rewardList.Count];
        for (int i = 0; i < rewardList.Count; i++)
        {
            RewardData r = new RewardData(rewardList[i]);
            summonResult[i] = r.AssetId;
        }

        GA.Summon(ins_gem, ins_ticket, summonResult);

        //-------------------------------------

        PlayResultAnimation(rewardList);
    }

    public void PlayResultAnimation(JSONArray rewardList)
    {
        MainSceneController.Instance.blockBackButton = true;
        List<RewardData> rewardDataList = new List<RewardData>();
        foreach (SimpleJSON.JSONNode rewardData in rewardList)
        {
            RewardData rwd = new RewardData(rewardData);
            // Rewards with an empty asset ID are dropped before the animation.
            if (!string.IsNullOrEmpty(rwd.AssetId))
            {
                rewardDataList.Add(rwd);
            }
        }

		startupUIMode = NavBar.NavBarMode._6FullScreen;
        NavBar.shardedNavBar.SetUIMode(NavBar.NavBarMode._6FullScreen, false);
        GameObject resultReceiver = Instantiate(_summonResultPrefab) as GameObject;
        // The result object is placed two levels above this page, at zero local position and unit
        // scale.
        resultReceiver.transform.parent = this.gameObject.transform.parent.parent;
        resultReceiver.transform.localPosition = Vector3.zero;
        resultReceiver.transform.localScale = Vector3.one;

        SummonResultController resultController = resultReceiver.GetComponent<SummonResultController>();
        summonAnimationGo = resultReceiver;
        // The finish callback refreshes tickets and buttons, then clears summonAnimationGo before
        // calling didAppear so setup runs again. It also shows the catalog, which is hidden just
        // below for the length of the animation.
        resultController.SetResultDetail(_currentMachineData.MachineID, rewardDataList, () =>
        {
            UpdateTicketCount();
            UpdateDrawButtons();
            summonAnimationGo = null;
            didAppear();
            m_Catalog.gameObject.SetActive(true);
        });
        m_Catalog.gameObject.SetActive(false);
    }

    /// <summary>
    /// Single-result entry point: the shared result page calls ShowPopup when it finishes.
    /// </summary>
    public void PlayResultAnimation(string petID, bool isGod, int fragments = 0)
    {
        // also used by free pet

        SummonResultPageController resultPage = setupResultController();
        resultPage.SetResultDetail(petID, isGod, fragments);
    }

    /// <summary>
    /// Multi-result entry point: no finish callback is attached, so this path never calls
    /// ShowPopup.
    /// </summary>
    public void PlayResultAnimation(List<SummonPetData> dataList)
    {
        SummonResultPageController resultPage = setupResultController(false);
        resultPage.SetMultiResultDetail(_currentMachineData.MachineID, dataList);
    }

    /// <summary>
    /// This builds a SummonResultPageController from the same prefab, two levels above this page,
    /// after switching the nav bar to full screen. With hasCallback true, the page's OnFinished is
    /// set to ShowPopup.
    /// </summary>
    private SummonResultPageController setupResultController(bool hasCallback = true)
    {
        //結果秀出來
        NavBar.shardedNavBar.SetUIMode(NavBar.NavBarMode._6FullScreen, true);
        GameObject resultReceiver = Instantiate(_summonResultPrefab) as GameObject;
        resultReceiver.transform.parent = this.gameObject.transform.parent.parent;
        resultReceiver.transform.localPosition = Vector3.zero;
        resultReceiver.transform.localScale = Vector3.one;

        SummonResultPageController resultController = resultReceiver.GetComponent<SummonResultPageController>();

        if (hasCallback) {
            resultController.OnFinished = this.ShowPopup;
        }

		return resultController;
    }

    private void ShowPopup()
    {
        // This re-enables the carousel addons and shows the popup. If the popup carries a
        // SummonResultPopup, it receives the last stored server response. The main scene is then
        // reactivated.
        m_CarouselSlider.ActivateAddons(true);
        GameObject go = CommonMethod.ShowPopUpPage(_summonResultPopup, false);
        if (go.GetComponent<SummonResultPopup>() != null)
        {
            go.GetComponent<SummonResultPopup>().SetupSummonResult(_nodeData);
        }
        MainSceneController.ActivateMainScene(true);
    }
    #endregion

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
        NavTitleBar bar = NavBar.shardedNavBar.navTitleBar;
    }
}

/// <summary>
/// Summon result asset data
/// </summary>
public class SummonPetData
{
    private bool _isPetGod;
    private int _fragments;
    private string _petID = string.Empty;
    private RewardData _rewardData;

    /// <summary>
    /// Both constructors derive the pet ID, god flag and fragment count from the reward through
    /// assignValue.
    /// </summary>
    public SummonPetData(RewardType AssetType, string AssetID, int Value)
    {
        _rewardData = new RewardData(AssetType, AssetID, Value);
        assignValue();
    }

    public SummonPetData(SimpleJSON.JSONNode nodeData)
    {
        // A null node leaves the reward null, PetID empty, IsPetGod false and Fragments 0.
        if (nodeData != null)
        {
            _rewardData = new RewardData(nodeData);
            assignValue();
        }
    }

    private void assignValue()
    {
        if (_rewardData != null)
        {
            PetID = _rewardData.AssetId;
            // Example: a GodFragment reward of 5 gives IsPetGod true and Fragments 5, while a Pet
            // reward gives IsPetGod false and Fragments 0.
            IsPetGod = _rewardData.RewardType == RewardType.GodFragment || _rewardData.RewardType == RewardType.GodPet;
            Fragments = _rewardData.RewardType == RewardType.PetFragment || _rewardData.RewardType == RewardType.GodFragment ? _rewardData.Value : 0;
        }
    }

    public string PetID
    {
        get { return _petID; }
        set { _petID = value; }
    }

    public bool IsPetGod
    {
        get { return _isPetGod; }
        set { _isPetGod = value; }
    }

    public int Fragments
    {
        get { return _fragments; }
        set { _fragments = value; }
    }

    //20160704 add to help know which thing exactly
    public RewardData DataReward
    {
        get { return _rewardData; }
    }
}
