/*
 * Clock tower chapter page that lists event or daily stages in a scrolling grid of stage cells,
 * switched by two tabs. A tab click starts LoadChapter, which fetches that chapter from the server
 * only when its cached list is empty. ShowChapter then filters the list by the player's stage
 * timeslots, caches banner textures and resizes the grid to match. It then fills each cell and
 * stacks the cells downward. Banner textures stay in bannerDict until the page is destroyed. After
 * a story page, the tab for the stored chapter id is reopened and the cell of the stored battle's
 * stage is selected; otherwise the restore action is ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class ClockTowerChapter:PageControllerBase
{
    /// <summary>
    /// Chapter ids put into the chapter API path and matched against the stored chapter_id when the
    /// page is restored.
    /// </summary>
    public const string CHAPTER_DAILY_STAGE_ID = "997";
    public const string CHAPTER_EVENT_STAGE_ID = "998";

    public ImageFromFile bgLoader;// 背景載入元件
    public ImageFromFile topLoader;// 背景載入元件
    public GameObject prefabEventCell;// cell prefab
    private List<GameObject> _cellObjs = new List<GameObject>();
    public UIScrollView scrollView;// 滑動元件
    public Transform grid;// 按鈕存放區
    public ClockTowerChapterType _chapterType;// 目前章節類型

    public UISprite tabs;
    public UIButton tabEvent;
    public UIButton tabDaily;

    public UIWidget key1;
    public UIWidget key2;
    public UILabel key1Owned;
    public UILabel key2Owned;
    public UIWidget viewMargin;

    public List<StageObject> stageEvent = new List<StageObject>();// 活動關卡清單
    public List<StageObject> stageDaily = new List<StageObject>();// 日常關卡清單

    public Dictionary<string, JSONNode> chapterJson = new Dictionary<string,JSONNode>();
    /// <summary>
    /// Keyed by banner file path; each texture is created once in ShowChapter and destroyed in
    /// OnDestroy.
    /// </summary>
    public Dictionary<string,Texture2D> bannerDict = new Dictionary<string,Texture2D>();// 緩存條幅圖片用
    
    public override void pageSignature()
    {
        signature = PageSignature.FriendSelectionPage;
    }

    protected void Awake()
    {
        base.Awake();

        // On a plain open with no restore info the event tab loads at once; a restore instead
        // picks its tab in restorePageActionImplementation.
        if (MainGameController.RunningGame.RestorePageAction.Info == null)
        {
            OnClick_TabEvent();
        }
        title = Localization.Get("clockTower");
        UpdateKeyLabel();
    }

    void OnDestroy()
    {
        foreach(KeyValuePair<string,Texture2D> pair in bannerDict)
        {
            if(pair.Value != null)
            {
                GameObject.Destroy(pair.Value);
            }
        }
        bannerDict.Clear();
    }

    public override void restorePageActionImplementation()
    {
        base.restorePageActionImplementation();
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story)
        {
            string chapterId = string.Empty;
            if (MainGameController.RunningGame.RestorePageAction.Info.Contains("chapter_id"))
            {
                chapterId = (string)MainGameController.RunningGame.RestorePageAction.Info["chapter_id"];
            }

            // A missing or unknown chapter id ends the restore without opening any tab.
            if(chapterId == CHAPTER_EVENT_STAGE_ID)
            {
                OnClick_TabEvent();
            }
            else if(chapterId == CHAPTER_DAILY_STAGE_ID)
            {
                OnClick_TabDaily();
            }
            else
            {
                MainGameController.RunningGame.RestorePageActionEnd();
            }
        }
    }

    /// <summary>
    /// 初始章節
    /// 流程:
    /// 1. 初始資料
    /// 2. 乾掉目前的關卡物件，建立新物件
    /// </summary>
    public IEnumerator LoadChapter(ClockTowerChapterType type)
    {
        // Only an empty cache triggers the request, so later tab switches reuse the lists; a
        // chapter whose request returned no stages is requested again on every switch.
        if ((type == ClockTowerChapterType.EventStage && stageEvent.Count <= 0) || (type == ClockTowerChapterType.DailyStage && stageDaily.Count <= 0))
            yield return StartCoroutine(CallApi(type));

        GA.ClockTab(type);

        _chapterType = type;// 儲存章節類型
        yield return StartCoroutine(ShowChapter(type));

    }

    public IEnumerator CallApi(ClockTowerChapterType type)
    {
        // Load Data.
        Utility.showLoadingIndicator(false, 0.5f);
        string api = APIPath.Chapter;
        api = api.Replace("%CHAPTER_ID%", type == ClockTowerChapterType.EventStage ? CHAPTER_EVENT_STAGE_ID : CHAPTER_DAILY_STAGE_ID);
        // The callbacks clear wait and set error, and the loop below polls wait once per frame
        // until one of them has run.
        bool wait = true;
        bool error = false;
        JSONNode response = null;
        APIRequest request = new APIRequest(api, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
        (responseJSONNode)=>{
                response = responseJSONNode;
                wait = false;
        },
        (www, apiError)=>{
            wait = false;
            error = true;
        },
        timeout: 15.0f,
        retry: 30);

        while (wait)
            yield return null;

        // On error or a null response the cached lists keep their previous contents.
        if (!error && response != null)
        {
            var stageList = new List<StageObject>();
            
            JSONArray stages = null;
            if (response["stage_list"] != null) stages = response["stage_list"].AsArray;
            
            if (stages != null)
            {
                var playerInfo = MainGameController.RunningGame.playerInfo;
                foreach (JSONNode node in stages)
                {
                    var stageObj = new StageObject(node);

                    // Stages with a timeslot that is not current are dropped here; stages with no
                    // timeslot entry are always kept.
                    if (!playerInfo.stageTimeslots.ContainsKey(stageObj.StageId)
                        || playerInfo.stageTimeslots[stageObj.StageId].inTime())
                    {
                        stageList.Add(stageObj);
                    }
                }
            }
            
            if (type == ClockTowerChapterType.EventStage)
            {
                // Clearing and refilling replaces the cached list for the requested type only.
                stageEvent.Clear();
                stageEvent.AddUnqiue(stageList);
            }
            
            if (type == ClockTowerChapterType.DailyStage)
            {
                stageDaily.Clear();
                stageDaily.AddUnqiue(stageList);
            }
        }

        Utility.hideHalfLoadingIndicator();
    }

    /// <summary>
    /// 呈現章節
    /// </summary>
    IEnumerator ShowChapter(ClockTowerChapterType type)
    {
        var wait = new WaitForEndOfFrame();
        var playerInfo = MainGameController.RunningGame.playerInfo;
        var stageList = new List<StageObject>();


        var sourceStage = new List<StageObject>();
        // sourceStage refers to the cached list itself, so ShowChapter reads whatever CallApi last
        // stored.
        if (type == ClockTowerChapterType.EventStage)
            sourceStage = stageEvent;
        else
            sourceStage = stageDaily;
        
        foreach (var stageObj in sourceStage)
        {
            if (!playerInfo.stageTimeslots.ContainsKey(stageObj.StageId)
                || playerInfo.stageTimeslots[stageObj.StageId].inTime())
            {
               stageList.AddUnqiue(stageObj);
               
               var bannerPath = stageObj.BannerFilePath;
               // Each banner path is loaded once; repeated stages and later calls reuse the cached
               // texture.
               if (!string.IsNullOrEmpty(bannerPath) && !bannerDict.ContainsKey(bannerPath))
               {
                    bannerDict[bannerPath] = AssetsManager.CreateTextureFromDocumentPath(bannerPath, TextureWrapMode.Clamp, FilterMode.Bilinear);
               }
            }
        }

        var matchCount = stageList.Count;
        Transform parentObj = grid;

        // 多的部分刪除
        Transform destroy = null;
        // Extra cells are taken from the front and detached before Destroy, because Unity destroys
        // objects later in the frame and childCount must drop now for the loop to end.
        while (parentObj.childCount > matchCount)
        {
            destroy = parentObj.GetChild(0);
            destroy.gameObject.SetActive(false);
            destroy.SetParent(null);
            GameObject.Destroy(destroy.gameObject);
        }

        yield return wait;

        // Missing cells are instantiated under the grid until its child count equals the filtered
        // list length.
        while (parentObj.childCount < matchCount)
        {
            GameObject cellObj = MonoBehaviour.Instantiate(prefabEventCell) as GameObject;
            cellObj.transform.transform.parent = grid;
            cellObj.transform.Reset();
        }
        
        // 建立cell
        string targetID = string.Empty;
        // The stored battle's stage id picks the cell to reselect after returning from a story
        // page.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story && MainGameController.RunningGame.RestorePageAction.Info.Contains("battle"))
        {
            targetID = ((GameEngine_Battle.BattleObject)(MainGameController.RunningGame.RestorePageAction.Info["battle"])).StageId;
        }

        EventStageCell targetCell = null;

        var nowY = 0f;
        for (int i = 0; i < stageList.Count; i++)
        {
            var obj = parentObj.GetChild(i);

            var cell = obj.GetComponent<EventStageCell>();
            cell.clockTower = this;
            cell.dragOnBoard.scrollView = cell.dragOnLock.scrollView = scrollView;
            cell.StageType = type;

            cell.ImportStage(stageList[i]);
            obj.name = string.Format("{0}.{1}", i, stageList[i].Name);

            // 頭尾略作處裡
            // 本身在cell的位置是置中的，所以要算cell內容物的高度。
            obj.localPosition = new Vector3(0f, nowY, 0);
            nowY -= cell.board.height / 2;
            nowY -= 15f;
            
            if(targetID == stageList[i].StageId)
            {
                targetCell = cell;
            }
        }

        scrollView.ResetPosition();

        // 整理列表
        yield return wait;
        // CELL的高度加上一個格子與上方的距離
        viewMargin.transform.localPosition = new Vector3(0f, 115 + nowY, 0f);
        scrollView.ResetPosition();
        // 如果小於板子上限，則無須移動
        scrollView.enabled = (scrollView.panel.height.CompareTo(nowY) >= 0);
        // The guide runs while the StageClockTowerBattle1 tutorial step is not set: on the event
        // tab it points at the daily tab, and on the daily tab it points at the first grid cell.
        if(!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.StageClockTowerBattle1).AsBool()){
            if ( _chapterType == ClockTowerChapterType.EventStage)
            {
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["906.1"], GuideDialogPosition.Bottom,()=>{
                    GuideDialog.DismissGuideText();
                    PagesManager pagesMgr = MainGameController.RunningGame.pageManager;
                    pagesMgr.TutorialControl.ShowFingerOnTarget(tabDaily.GetComponent<UISprite>(), TutorialManager.TutorialMode.Forcibly, ()=>{
                        pagesMgr.TutorialControl.Hide();
                    });
                });
            }
            else if ( _chapterType == ClockTowerChapterType.DailyStage)
            {
                Utility.Trace("************************************************************************************");
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["906.2"], GuideDialogPosition.Bottom,()=>{
                    GuideDialog.DismissGuideText();
                    PagesManager pagesMgr = MainGameController.RunningGame.pageManager;

                    pagesMgr.TutorialControl.ShowFingerOnTarget(grid.GetChild(0).GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, ()=>{
                        pagesMgr.TutorialControl.Hide();
                    });
                });
            }
        }
        // With no matching cell the restore action ends here; otherwise selecting the target cell
        // continues it.
        if (targetCell == null)
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
        else
        {
            targetCell.OnSelected();
        }

    }

    public void UpdateKeyLabel()
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

        int owned1 = 0;
        int owned2 = 0;

        // Owned counts of two fixed item ids; an item missing from the dictionary shows 0.
        if (playerInfo.itemDict.ContainsKey("9021004")) owned1 = playerInfo.itemDict["9021004"].ItemQTY;
        if (playerInfo.itemDict.ContainsKey("9022004")) owned2 = playerInfo.itemDict["9022004"].ItemQTY;

        key1Owned.text = owned1.ToString();
        key2Owned.text = owned2.ToString();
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
        key1.alpha = 1.0f;
        key2.alpha = 1.0f;
    }

    public override void didDisappear()
    {
        base.didDisappear();
        bgLoader.Unload();
        topLoader.Unload();
    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        UpdateKeyLabel();

        // Textures are reloaded only if didDisappear has freed them.
        if (bgLoader.tex == null)
            bgLoader.LoadTex();

        if (topLoader.tex == null)
            topLoader.LoadTex();
    }

    #region Navigator
    public void OnClick_TabEvent()
    {
        tabEvent.normalSprite = "Tap_2_Left_On";
        tabDaily.normalSprite = "Tap_2_Right_Off";
        // The tab sprites switch at once, but the list changes only when the coroutine finishes,
        // after any server request.
        StartCoroutine(LoadChapter(ClockTowerChapterType.EventStage));
    }

    public void OnClick_TabDaily()
    {
        tabEvent.normalSprite = "Tap_2_Left_Off";
        tabDaily.normalSprite = "Tap_2_Right_On";
        StartCoroutine(LoadChapter(ClockTowerChapterType.DailyStage));
    }
    #endregion
}
