/*
 * Shows one clock tower stage as two tabs, a battle list and an event shop, and switches between
 * them. SetStage must run first. It stores the stage, hands it to the stage layer and works out
 * from the player's stage timeslots whether the stage is past its time. A stage past its time can
 * only show the shop tab. The page loads its background and top textures when it appears or comes
 * back, and unloads them when it disappears. On return from a story page it can re-enter a retried
 * battle.
 */
using System;
using System.Collections;
using UnityEngine;
using GameEngine_Battle;
using GameStruct;

public class ClockTowerStagePage : PageControllerBase
{
    public ImageFromFile bgLoader;// 背景載入元件
    public ImageFromFile topLoader;// 背景載入元件
    public UIButton tabBattleList;// 船塢UI
    public UIButton tabEventShop;// 船塢UI
    public StageSelectionLayer stageLayer;// 關卡
    public EventShopNavPage shopLayer;// 兌換商店

    public GameObject sortFilterPrefab;

    private StageObject _stageObj;
    public bool isTimeout;

    public override void pageSignature()
    {
        signature = PageSignature.FriendSelectionPage;
    }

    protected void Awake()
    {
        base.Awake();
        // Sets up the shared nav bar with a single sort/filter button wired to the shop layer's
        // popup; the battle tab hides that button again and the shop tab shows it.
        NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, shopLayer.sortFilterPrefab, Localization.Get("Filter"), false);
        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        NavBar.shardedNavBar.sortFilterButton.openSortFilter = shopLayer.OpenSortFilterPopup;
    }

    /// <summary>
    /// 設定船塢
    /// </summary>
    public void SetStage(StageObject stageObj)
    {
        title = Localization.Get(stageObj.Name);
        
        _stageObj = stageObj;
        stageLayer.StageObj = _stageObj;
        stageLayer.SetEventPoint();
        stageLayer.Visible(true);
        stageLayer.Loading();

        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        // The stage is timed out only when it has a timeslot entry and that slot is not current; a
        // stage with no entry is always treated as open.
        isTimeout = playerInfo.stageTimeslots.ContainsKey(stageObj.StageId) && !playerInfo.stageTimeslots[stageObj.StageId].inTime();
        if (isTimeout)
        {
            OnClick_TabEventShop();
        }
        else
        {
            OnClick_TabBattleList();
        }
    }

    public override void restorePageActionImplementation()
    {
        // Acts only when returning from a story page with a stored battle; the battle is
        // re-entered just when a stored isRetry flag is true, and the restore action is ended in
        // both cases.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story && 
            MainGameController.RunningGame.RestorePageAction.Info.Contains("battle"))
        {
            bool isRetry = false;
            if (MainGameController.RunningGame.RestorePageAction.Info.Contains("isRetry"))
            {
                isRetry = (bool)MainGameController.RunningGame.RestorePageAction.Info["isRetry"];
            }
            
            if (isRetry)
            {
                stageLayer.enterBattle((GameEngine_Battle.BattleObject)(MainGameController.RunningGame.RestorePageAction.Info["battle"]));
            }
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }

    public override IEnumerator willAppear()
    {
        bgLoader.LoadTex();
        topLoader.LoadTex();
        
        return base.willAppear();
    }

    public override void didAppear()
    {
        base.didAppear();
    }

    public override void didDisappear()
    {
        base.didDisappear();
        // Textures are freed while the page is hidden and loaded again by WillBeBack or
        // willAppear.
        bgLoader.Unload();
        topLoader.Unload();
    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        bgLoader.LoadTex();
        topLoader.LoadTex();
    }

    #region Navigater
    public void OnClick_TabBattleList()
    {
        // A timed-out stage stays on the shop tab, so clicks on the battle tab are ignored.
        if(isTimeout) return;

        tabBattleList.normalSprite = "Tap_2_Left_On";
        tabEventShop.normalSprite = "Tap_2_Right_Off";
        stageLayer.gameObject.SetActive(true);
        shopLayer.gameObject.SetActive(false);
        NavBar.shardedNavBar.sortFilterButton.gameObject.SetActive(false);
    }

    public void OnClick_TabEventShop()
    {
        tabBattleList.normalSprite = "Tap_2_Left_Off";
        tabEventShop.normalSprite = "Tap_2_Right_On";
        shopLayer.gameObject.SetActive(true);
        stageLayer.gameObject.SetActive(false);
        NavBar.shardedNavBar.sortFilterButton.gameObject.SetActive(true);
        // Reads _stageObj, so SetStage must have run before this tab is opened.
        shopLayer.SetupEventShop(_stageObj.StageId);
    }
    #endregion
}
