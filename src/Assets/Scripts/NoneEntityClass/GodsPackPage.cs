/*
 * Shows the god collection as a pooled scroll list and either opens, summons or picks a god from
 * it, depending on the backpack mode. loading fills allGods from the server settings, drops gods
 * already placed in battle teams when picking, sorts the keys with SortMethod and hands the
 * filtered list to the scroll module. The module calls scrollingUpdate_GodCell to bind each
 * banner, which routes taps to OnClick and long presses to OnLongPress. Summoning posts a request
 * in SummonGod and writes the result into both the server-settings dictionary and the player's god
 * list. ShowDetail opens the detail page and refreshes prompt marks on the banners when it closes
 * with changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;
using GameEngine_Skill;
using PG_List;
using JsonFx.Json;
using GameEngine_Card;
using System;

/// <summary>
/// Backpack page for gods, shared by the browse mode and the one-shot selection mode; the mode must
/// be set before loading runs, since loading and the click handlers branch on it.
/// </summary>
public class GodsPackPage : CharacterBackpackPage
{
    /// <summary>
    /// Caps how many banner cells the pool creates; the scroll module reuses these cells for the
    /// whole list.
    /// </summary>
    protected const int displayLimit = 4;
    public UIScrollModule _godScrollModule;
    /// <summary>
    /// Every god keyed by pet_id, minus any gods removed in selection mode because they already sit
    /// in a battle team.
    /// </summary>
    public Dictionary<string, GodBaseInfo> allGods = new Dictionary<string, GodBaseInfo>();
    public Dictionary<string, GodBaseInfo> showGods = new Dictionary<string, GodBaseInfo>();
    public Transform bannerPool;
    /// <summary>
    /// Set by loading from the mode; when true, the list keeps only gods the player owns with a
    /// star id of zero or more.
    /// </summary>
    public bool onlyOwned;
    /// <summary>
    /// Cleared by willAppear while a co-op waiting page is in the navigation stack, which turns
    /// long presses into no-ops.
    /// </summary>
    public bool canTapDetail;
    /// <summary>
    /// Reset to null on each load and set by OnClick in selection mode to the picked god's
    /// serialized data.
    /// </summary>
    public GodSerializedData selectedGod;
    /// <summary>
    /// Chooses which teams' gods are excluded in selection mode; OnClick clears it after a pick.
    /// </summary>
    public bool isExploreTeamSelect;
    /// <summary>
    /// 頁面初始化
    /// </summary> 
    public override void Start()
    {
        base.Start(); //呼叫父類別的Start() 

        this.startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
    }

    /// <summary>
    /// Orders gods with serialized data before those without, then gods whose star id is not -1
    /// before those at -1, and breaks every remaining tie by pet_id string order. Example: x with
    /// star id 3 and y with star id -1 gives -1, so x is listed first; two gods without serialized
    /// data fall through to the pet_id compare.
    /// </summary>
    int SortMethod(GodBaseInfo x, GodBaseInfo y)
    {
        if (x.SerialGodData == null || y.SerialGodData == null)
        {
            if (x.SerialGodData != null)
                return -1;
            else if (y.SerialGodData != null)
                return 1;
        }
        else
        {
            int xv = x.SerialGodData.starData.Id;
            int yv = y.SerialGodData.starData.Id;
            if (xv != -1 && yv == -1)
                return -1;
            else if (xv == -1 && yv != -1)
                return 1;
        }
        return x.pet_id.CompareTo(y.pet_id);
    }

    /// <summary>
    /// Runs when the user returns to this page, so each banner re-imports its data to show changes
    /// made on pages pushed on top, and the sort button is hidden again.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        
        GodBannerController[] itemArray = _godScrollModule._listGrid.GetComponentsInChildren<GodBannerController>();
        foreach (GodBannerController item in itemArray)
        {
            item.Reimport();
        }

        NavTitleBar tb = NavBar.shardedNavBar.navTitleBar;
        tb.sortBtn.button.gameObject.SetActive(false);
    }
    /// <summary>
    /// 頁面讀取
    /// </summary>
    protected override IEnumerator loading()
    {
        //標題
        if (this.mode == CharacterBackpackMode.AllGodBackpack)
        {
            this.title = "界王神";
            onlyOwned = false;
        }
        else if (this.mode == CharacterBackpackMode.GodOneShootSelection)
        {
            this.title = "選擇界王神";
            onlyOwned = true;
        }

        PlayerData me = MainGameController.RunningGame.playerInfo;

        // Re-reads the server dictionary on each load without clearing allGods, so gods removed by
        // an earlier selection load come back before the exclusions below run again.
        foreach (KeyValuePair<string, GameEngine_Pet.GodBaseInfo> godPair in ServerSettingManager.SharedManager.dict_AllGodBaseInfo)
        {
            string id = godPair.Value.pet_id;
            allGods[id] = godPair.Value;
        }

        if (mode == CharacterBackpackMode.GodOneShootSelection)
        {
            // When the selection is for the explore team, gods in every battle team are excluded;
            // otherwise only gods in the team at index 7 are, and only if the list has more than
            // seven teams.
            if (isExploreTeamSelect)
            {
                foreach (PlayerBattleTeam pbt in MainGameController.RunningGame.playerInfo.battleTeams)
                {
                    if (pbt.GodList != null)
                    {
                        foreach (GodSerializedData god in pbt.GodList)
                        {
                            if (allGods.ContainsKey(god.pet_id))
                                allGods.Remove(god.pet_id);
                        }
                    }
                }
            }
            else
            {
                PlayerBattleTeam exploreTeam = null;
                if (MainGameController.RunningGame.playerInfo.battleTeams.Count > 7)
                    exploreTeam = MainGameController.RunningGame.playerInfo.battleTeams[7];
                if (exploreTeam != null && exploreTeam.GodList != null)
                {
                    foreach (GodSerializedData god in exploreTeam.GodList)
                    {
                        if (allGods.ContainsKey(god.pet_id))
                            allGods.Remove(god.pet_id);
                    }
                }
            }
        }

        selectedGod = null;
        //載入
        List<string> showKeys = new List<string>(allGods.Keys);
        showKeys.Sort((x, y) =>
        {
            return SortMethod(allGods[x], allGods[y]);
        });

        var dataList = new System.Collections.Generic.List<object>();
        foreach (var item in showKeys)
        {
            // Skips a god in owned-only mode when the player lacks it, it has no star data, or its
            // star id is negative.
            if (onlyOwned && (!me.GodPetList.ContainsKey(item) || me.GodPetList[item].starData == null || me.GodPetList[item].starData.Id < 0))
                continue;
            dataList.Add(allGods[item]);
        }

        _godScrollModule.poolObject = bannerPool;
        // The pool size comes from allGods, not the filtered list: 12 gods give 4 cells, while 2
        // gods give 2 cells.
        yield return StartCoroutine(_godScrollModule.initPool(Math.Min(allGods.Count, displayLimit), scrollingUpdate_GodCell, 1, 2));
        _godScrollModule.SetDataList(dataList);

        // Waits briefly after binding the data, then fades the scroll view in from alpha 0 and
        // resets its position and drag collider.
        yield return new WaitForSeconds(0.05f);

        godScrollView.GetComponent<UIPanel>().alpha = 0;
        CommonMethod.faldInOut(godScrollView.gameObject, 1, 0.3f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
        godScrollView.ResetPosition();
        myDragScroll.TargetScrollView = godScrollView;
        myDragScroll.resizeCollisionBox();
    }

    /// <summary>
    /// Rebuilds and re-sorts the shown list from the current allGods with the same owned-only
    /// filter as loading, but neither re-reads the server dictionary nor removes team gods.
    /// </summary>
    public void RefreshList()
    {
        PlayerData me = MainGameController.RunningGame.playerInfo;

        List<string> showKeys = new List<string>(allGods.Keys);
        showKeys.Sort((x, y) =>
        {
            return SortMethod(allGods[x], allGods[y]);
        });

        var dataList = new System.Collections.Generic.List<object>();
        foreach (var item in showKeys)
        {
            if (onlyOwned && (!me.GodPetList.ContainsKey(item) || me.GodPetList[item].starData == null || me.GodPetList[item].starData.Id < 0))
                continue;
            dataList.Add(allGods[item]);
        }
        _godScrollModule.SetDataList(dataList);
    }

    /// <summary>
    /// Not an iterator itself: it sets the navigation bar modes and returns the base class's
    /// enumerator.
    /// </summary>
    public override IEnumerator willAppear()
    {
        NavBar.shardedNavBar.TitleBarMode = this.startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        this.pageManager = MainGameController.RunningGame.pageManager;
        if (this.pageManager != null)
        {
            // Looks for a co-op waiting page in the navigation stack; if one is found, detail by
            // long press is turned off and the bottom bar is hidden.
            bool containCoopWaiting = false;
            foreach (PageControllerBase page in this.pageManager.navPagesList)
            {
                if (page.GetType() == typeof(CoopRoomWaitingNavPage))
                {
                    containCoopWaiting = true;
                    break;
                }
            }

            canTapDetail = !containCoopWaiting;

            if (containCoopWaiting)
            {
                this.startupUIMode = NavBar.NavBarMode._1HiddenBottomBar;
            }
            else
            {
                this.startupUIMode = NavBar.NavBarMode._0Normal;
            }
        }
        NavBar.shardedNavBar.SetUIMode(this.startupUIMode, true);
        return base.willAppear();
    }

    /// <summary>
    /// Besides anchoring and hiding the sort button, handles a pending restore: a GodDetail restore
    /// whose god_id is in allGods opens that god's detail, and any other case closes the loading
    /// scene and ends the restore action.
    /// </summary>
    public override void didAppear()
    {
        this.tutorialCheck();

        if (ContentPanel.canBeAnchored)
        {
            ContentPanel.ResetAndUpdateAnchors();
            ContentPanel.SetAnchor((Transform)null);
        }

        NavTitleBar tb = NavBar.shardedNavBar.navTitleBar;
        tb.sortBtn.button.gameObject.SetActive(false);

        bool restoreRequired = false;
        RestorePageAction action = MainGameController.RunningGame.RestorePageAction;
        if (action.PageId == RestorePageId.GodDetail)
        {
            // A missing or non-string god_id becomes null and takes the restore-end branch.
            string godId = action.Info["god_id"] as string;
            if (!string.IsNullOrEmpty(godId) && allGods.ContainsKey(godId))
            {
                GodBaseInfo target = allGods[godId];
                ShowDetail(target);
            }
            else
            {
                restoreRequired = true;
            }
        }
        else
        {
            restoreRequired = true;
        }

        if (restoreRequired)
        {
            SceneLoading.Close();
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }
    /// <summary>
    /// UIList 更新Cell 內容
    /// </summary>
    protected void scrollingUpdate_GodCell(GameObject go, object data)
    {
        var god_data = (GodBaseInfo)data;

        GodBannerController item = go.GetComponent<GodBannerController>();

        item.importGodData(god_data, GodBannerController.DisplayMode.NonSummoned);
        item.iconClicked = new GodBannerController.ClickedDelegate(this.OnClick);
        item.longPressed = new GodBannerController.LongPressDelegate(this.OnLongPress);

        //新手教程星尊普通召喚特殊處理
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.GodPetSummon || TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.GodPetAddTeam)
        {
            if (god_data.pet_id == "8005")
                this._latestGodPetBanner = item;
        }
    }
    /// <summary>
    /// 點擊物件時
    /// </summary> 
    protected virtual void OnClick(GodBannerController sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GodBaseInfo god = sender.GodData;
        //獨立使用
        if (mode == CharacterBackpackMode.AllGodBackpack)
        {
            if (god.SerialGodData != null)
            {
                if (god.SerialGodData.starData.Id != -1) //已經召喚
                    ShowDetail(god, sender);
                else
                {//尚未召喚過
                    // Reads the cost from the rarity settings at key -1. Example: a cost of 50
                    // with 60 star souls starts SummonGod, while 40 star souls opens the detail
                    // page instead.
                    int costStar = ServerSettingManager.SharedManager.dict_AllPetRaritySettings[god.rarity][-1].PetGodSpiritNeeded;
                    if (god.starSoul >= costStar) //星魂足夠
                        StartCoroutine(this.SummonGod(sender));
                    else
                        ShowDetail(god, sender);
                }
            }
            else if (god.GodBasicData != null)
                ShowDetail(god, sender);
        }
        //挑選界王神
        else if (mode == CharacterBackpackMode.GodOneShootSelection)
        {
            if (god.SerialGodData != null)
            {
                selectedGod = god.SerialGodData;
                //呼叫回傳方法
                List<CharacterBaseInfo_v2> InfoList = new List<CharacterBaseInfo_v2>();
                InfoList.Add(god);

                if (confirmSelection != null)
                    confirmSelection(InfoList);
                this.isExploreTeamSelect = false;
                MainGameController.RunningGame.pageManager.OnBackButtonTapped();
            }
        }
    }

    /// <summary>
    /// Posts a normal summon request and polls a flag once per frame until either callback clears
    /// it; only a response with a pet_god_serial node changes any data.
    /// </summary>
    IEnumerator SummonGod(GodBannerController sender)
    {
        GodBaseInfo god = sender.GodData;
        Utility.Trace("Try to summon [" + god.pet_id + ". " + god.Name + "]");

        bool wait = true;
        SimpleJSON.JSONNode node = null;
        string error = string.Empty;
        Hashtable param = new Hashtable();
        param.Add("pet_god_id", god.pet_id);
        param.Add("user_id", MainGameController.RunningGame.playerInfo.UserID);

        APIRequest apiRequest = new APIRequest(APIPath.SummonGodNormal, NetworkHandler.HTTP_METHOD_POST, param);
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
        (SimpleJSON.JSONNode responseJSONNode) =>
        {
            node = responseJSONNode["pet_god_serial"];
            wait = false;
        },
        (WWW www, APIError apiError) =>
        {
            Utility.Trace("[Star Up fail]!!!!!");
            wait = false;
            error = apiError.message;
        }, 15f, 30);

        while (wait)
            yield return null;

        Utility.hideHalfLoadingIndicator();

        var player = MainGameController.RunningGame.playerInfo;
        if (node != null)
        {
            GodSerializedData newPetData = new GodSerializedData(node);
            // Writes the new data into both the server dictionary and the player's god list, so
            // later loads and the owned-only filter see the god as summoned.
            ServerSettingManager.SharedManager.dict_AllGodBaseInfo[newPetData.pet_id] = newPetData;
            player.GodPetList[newPetData.pet_id] = newPetData;
            //回填檢查特定神獸是否被收服一隻以上
            MainGameController.RunningGame.godInspector.checkSpecifyPrompt(newPetData.pet_id);
            sender.importGodData(newPetData, GodBannerController.DisplayMode.Summoned);

            //顯示出動畫特效
            SoundManger.PlaySound(SoundManger.SoundEffectType.func_summon_backpack);
            // Pulses the banner up to 1.3 scale over 0.2 seconds, then back to 1.0 over 0.05
            // seconds in the completion callback.
            CommonMethod.scaleTo(sender.gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.2f, 0.0f, UITweener.Style.Once, UITweener.Method.Linear, ()=> {
                CommonMethod.scaleTo(sender.gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.05f, 0.0f, UITweener.Style.Once, UITweener.Method.Linear, null); 
            });
            // The effect is parented under the banner and drawn at render order 205; it is only
            // destroyed after 4 seconds when a SkeletonAnimation is found to play.
            GameObject _animationObj = (GameObject)GameObject.Instantiate((GameObject)Resources.Load("Prefabs/Other/LvUp"));
            _animationObj.transform.parent = sender.transform;
            _animationObj.transform.Reset();
            Utility.ResetRenderOrder(_animationObj, 205, true);
            SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();
            if (skeAnim != null)
            {
                skeAnim.state.SetAnimation(0, "play", false);
                GameObject.Destroy(_animationObj, 4.0f);
            }
        }
    }

    /// <summary>
    /// Long press opens detail only in selection mode, only when canTapDetail is set, and only for
    /// a god whose star id is not -1.
    /// </summary>
    void OnLongPress(GodBannerController sender)
    {
        if (!canTapDetail)
            return;

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        if (mode == CharacterBackpackMode.GodOneShootSelection)
        {
            GodBaseInfo god = sender.GodData;
            if (god.SerialGodData != null && god.SerialGodData.starData.Id != -1) //已經召喚
                ShowDetail(god, sender);
        }
    }

    /// <summary>
    /// 頁面要消失時
    /// </summary>
    public override void didDisappear()
    {
        base.didDisappear();
        this.startupUIMode = NavBar.NavBarMode._0Normal;
        GodBannerController[] itemArray = godGrid.GetComponentsInChildren<GodBannerController>();
        foreach (GodBannerController item in itemArray)
        {
            item.Unload();
        }
    }

    /// <summary>
    /// sender is null when opened from a restore action, and then the close callback does nothing.
    /// </summary>
    void ShowDetail(GodBaseInfo god, GodBannerController sender = null)
    {
        GameObject viewObj = MainSceneController.Instance.GetGodDetail();
        GodDetailPage_v2 detailPage = viewObj.GetComponent<GodDetailPage_v2>();
        if (detailPage != null)
        {
            detailPage.importData(god);
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(detailPage, this.transform, true);
            // On close with changes for the same pet_id, prompts are recomputed, every other
            // banner rechecks its prompt, and the sender re-imports the updated data.
            detailPage.onGodDetailClose = (GodBaseInfo godData, bool hadUpdate) =>
            {
                //回填檢查和檢查紅點等等...
                if (sender != null && hadUpdate)
                {
                    if (sender.GodData.pet_id == godData.pet_id)
                    {
                        //目前檢查神王神兵的紅點
                        MainGameController.RunningGame.godInspector.checkPrompts();
                        GodBannerController[] itemArray = godGrid.GetComponentsInChildren<GodBannerController>();
                        foreach (GodBannerController item in itemArray)
                        {
                            if (item != sender)
                                item.CheckPrompt(true);
                        }
                        sender.importGodData(godData, GodBannerController.DisplayMode.NonSummoned);
                    }
                }
            };
        }
    }
}
