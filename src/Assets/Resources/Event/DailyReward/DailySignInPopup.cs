/*
 * Fills and runs the daily sign-in popup. importSigninData builds one grid cell per reward, marks
 * each day from the player's sign-in count string, and decides whether today's reward can be
 * claimed. A stage field then routes every button press and close request. Before the normal
 * reward, a press posts a claim request to the server and animates that day's cells; before the
 * final reward, it animates the final cells; after the reward, it checks tutorial fingers and lets
 * the popup close. A successful server response also updates the shared player sign-in record and
 * triggers a mail refresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class DailySignInPopup : PopupPageContainer {
    public ImageFromFile banner;

    [SerializeField]
    private GameObject dailyRewardIconPrefab;

    [SerializeField]
    private UIGrid grid;

    /// <summary>
    /// Holds one inner list per sign-in day, indexed by day minus one; currentRewardsDayIndex
    /// selects the row claimed on the next press.
    /// </summary>
    private List<List<DailyRewardController>> normal_RewardControllerList = new List<List<DailyRewardController>>();
    private List<DailyRewardController> final_RewardControllerList = new List<DailyRewardController>();

    [SerializeField]
    private GameObject getRewardAnimationPrefab;

    /// <summary>
    /// The stage only moves forward. importSigninData starts it at afterReward or
    /// beforeNormalReward, a successful claim may move it to beforeFinalReward, and the final claim
    /// ends it at afterReward.
    /// </summary>
    protected enum GetRewardStage{
        beforeNormalReward = 0,
        beforeFinalReward=1,
        afterReward=2,
    }

    SignInEventData signinData;
    int currentRewardsDayIndex;

    GetRewardStage stage;

    public UIScrollView scrollView;

    /// <summary>
    /// The scroll position and clip offset captured after layout, used as the base for the row
    /// shift at the end of importSigninData.
    /// </summary>
    private float viewPosY;
    private float viewOffY;

	// Use this for initialization
	protected override void Start () {
        base.Start();

        PagesManager.RecycleFinger();
	}

    void OnDestroy()
    {
        banner.Unload();
    }

    protected override IEnumerator openPopup()
    {
        banner.LoadTex();

        return base.openPopup();
    }

    public void OnClick_GetDaily()
    {        
        // Once everything is claimed, the button only refreshes tutorial hints; closing itself
        // goes through OnClose.
        if(stage == GetRewardStage.afterReward){
            CheckTutorialFingerBeforeClose();
        }
        else if (stage == GetRewardStage.beforeFinalReward)
        {
            // Set before the animations start, so a second press during them reaches the
            // afterReward branch instead of replaying the final claim.
            stage = GetRewardStage.afterReward;

            int cnt = 0;
            foreach (DailyRewardController controller in final_RewardControllerList)
            {
                // Cells pop 0.2 s apart, e.g. three final cells at 0, 0.2 and 0.4 s. The message
                // waits one step more, (3 + 1) × 0.2 = 0.8 s, and uses only the first afterReward
                // line.
                float delay = 0.2f * cnt;
                StartCoroutine(controller.playGetReward(DailyRewardController.CellMode.owned, true, delay));
                StartCoroutine(playGetAnimation(delay, controller.transform, new Vector3(1.5f, 1.5f, 1.5f)));

                cnt++;
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.func_dailyReward_clear);

            if (signinData.afterReward.Count > 0)
                StartCoroutine(changeMessageWithAnimation(signinData.afterReward[0], (cnt + 1) * 0.2f));
        }
        else if (stage == GetRewardStage.beforeNormalReward)
        {
            // If the day index is past the last day, the press does nothing.
            if (normal_RewardControllerList.Count > currentRewardsDayIndex)
            {
                List<DailyRewardController> rewardList = normal_RewardControllerList[currentRewardsDayIndex];

                Hashtable param = new Hashtable();
                param.Add("group_id", signinData.signInGroup);
                APIRequest request = new APIRequest(APIPath.SiginGetReward, NetworkHandler.HTTP_METHOD_POST, param);

                // The loading indicator is shown before the request and hidden in both the success
                // and the failure callback.
                Utility.showLoadingIndicator(false, 0.5f);

                APIRequester.Instance.SendAPIRequestWithResponse(request,
                (JSONNode responseJSONNode) =>
                {
                    Debug.Log("Yeah... sign in reward work fine");
                    Utility.hideHalfLoadingIndicator();

                    int cnt_normalReward = 0;

                    foreach (DailyRewardController controller in rewardList)
                    {
                        float delay = 0.2f * cnt_normalReward;
                        StartCoroutine(controller.playGetReward(DailyRewardController.CellMode.owned, true, delay));
                        StartCoroutine(playGetAnimation(delay, controller.transform, Vector3.one));
                        cnt_normalReward++;
                    }
                    // The default outcome: it stays afterReward when the response has no
                    // sign_in_reward node, and the branches below may change it.
                    stage = GetRewardStage.afterReward;

                    if(responseJSONNode["sign_in_reward"]!=null)
                    {
                        // The response is keyed by the event ID. When that entry is absent, no
                        // record update or mail refresh happens, and the tutorial hints are
                        // refreshed instead.
                        if(responseJSONNode["sign_in_reward"][signinData.ID]!=null){
                            if (responseJSONNode["sign_in_reward"][signinData.ID]["final_reward"] != null)
                            {
                                float finnalRewardgeneratingDelay = 0.2f;

                                //get final rewards
                                int cnt_finalReward = 0;
                                // Final cells switch to toGet with the same 0.2 s stagger, so the
                                // next press reaches the beforeFinalReward branch.
                                foreach (DailyRewardController controller in final_RewardControllerList)
                                {
                                    StartCoroutine(controller.playGetReward(DailyRewardController.CellMode.toGet, true, finnalRewardgeneratingDelay*cnt_finalReward));
                                    cnt_finalReward++;
                                }

                                stage = GetRewardStage.beforeFinalReward;

                                if (signinData.beforeFinalReward.Count > 0)
                                    StartCoroutine(changeMessageWithAnimation(signinData.beforeFinalReward[0], finnalRewardgeneratingDelay * (cnt_finalReward+1)));
                            }else{
                                
                                stage = GetRewardStage.afterReward;

                                if (signinData.afterReward.Count > 0)
                                    StartCoroutine(changeMessageWithAnimation(signinData.afterReward[0], 0.5f));
                            }

                            var updateTime = responseJSONNode["sign_in_reward"][signinData.ID]["update_time"];
                            if (updateTime != null)
                            {
                                // TryParse writes straight into the shared record. If the server
                                // time is missing or cannot be parsed, the local clock is used, so
                                // canSign treats today as already signed.
                                var signInRecord = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;

                                if (!System.DateTime.TryParse(updateTime.Value, out signInRecord.updateTime))
                                {
                                        signInRecord.updateTime = System.DateTime.Now;
                                }
                            }else{
                                var signInRecord = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
                                signInRecord.updateTime = System.DateTime.Now;
                            }

                            var countNode = responseJSONNode["sign_in_reward"][signinData.ID]["count"];
                            if(countNode!=null){
                                var signInRecord = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
                                signInRecord.count = countNode.Value;

                            }

                            MainSceneController.GetMails();
                        }else{
                            CheckTutorialFingerBeforeClose();
                        }
                    }



                },
                (WWW www, APIError apiError) =>
                {
                    Debug.Log("[sign in reward fail]!!!!!");
                    Utility.hideHalfLoadingIndicator();
                },
                15.0f, 30);
            }
        }
        
    }

    public override void OnClose()
    {
        // Closing before the reward is claimed is turned into a claim press, so the popup stays
        // open until the stage reaches afterReward.
        if (stage == GetRewardStage.afterReward)
        {
            CheckTutorialFingerBeforeClose();
            base.OnClose();
        }
        else
        {
            OnClick_GetDaily();
        }
    }

    private void CheckTutorialFingerBeforeClose()
    {
        // When no MainPageController is found among the parents, only the bottom-bar hint is
        // checked.
        MainPageController _pageController = GetComponentInParent<MainPageController>();
        if (_pageController != null)
        {
            _pageController.CheckTutorialFinger();
        }

        MainSceneController.CheckTutorialFingerBottomBar();
    }

    /// <summary>
    /// Spawns the reward effect as a child of the cell, centred and scaled, with its render order
    /// 1000 above the popup panel's sorting order. Its skeleton plays the "play" animation once,
    /// and the object is destroyed after 4 s.
    /// </summary>
    protected IEnumerator playGetAnimation(float delay, Transform parent, Vector3 scale){
        yield return new WaitForSeconds(delay);

        GameObject _animationObj = GameObject.Instantiate(getRewardAnimationPrefab) as GameObject;
        _animationObj.transform.parent = parent;
        _animationObj.transform.localScale = scale;
        _animationObj.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(_animationObj, GetComponent<UIPanel>().sortingOrder + 1000, true);

        SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();
        if (skeAnim != null)
        {
            skeAnim.state.SetAnimation(0, "play", false);
            GameObject.Destroy(_animationObj, 4.0f);
        }
    }

    protected IEnumerator changeMessageWithAnimation(string msg, float delay){
        yield return new WaitForSeconds(delay);
    }

	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Walks the days in order, with totalDay starting at 1. A day inside the count string takes
    /// that digit as its mode. The first day past the string is the candidate for today and is
    /// claimable only if the player's record allows canSign; later days stay normal. For example,
    /// count "101" gives owned, missed, owned; day 4 then becomes toGet if canSign holds, which
    /// sets currentRewardsDayIndex to 3 and the stage to beforeNormalReward.
    /// </summary>
    public void importSigninData(SignInEventData signinData, string count)
    {
        this.signinData = signinData;
        // Stays afterReward unless a claimable day is found below, so there is nothing to claim
        // when the record is null or already signed today.
        stage = GetRewardStage.afterReward;

        int totalDay = 1;

        char[] countString = count.ToCharArray();
        int giftDelayCount = 0;
        // Stays true only while every normal cell is owned, and then makes the final cells start
        // as owned. With no normal days it remains true.
        bool hadDailyForDebug = true;

        foreach (List<RewardData> rewardDataList in signinData.normalRewards)
        {
            int mode = -2;

            if ((totalDay - 1) < countString.Length)
            {
                mode = (int)char.GetNumericValue(countString[(totalDay-1)]);
            }
            else if ((totalDay - 1) == countString.Length)
            {
                SignInRecord record = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
                if ( record != null)
                {
                    System.DateTime currentTime = System.DateTime.Now;
                    bool canSign = record.canSign(currentTime);
                    if (canSign)
                    {
                        currentRewardsDayIndex = totalDay - 1;
                        mode = (int)DailyRewardController.CellMode.toGet;
                        stage = GetRewardStage.beforeNormalReward;
                    }
                    else
                    {
                        mode = (int)DailyRewardController.CellMode.normal;
                    }
                }
                else
                {
                    mode = (int)DailyRewardController.CellMode.normal;
                }
            }
            else
            {
                mode = (int)DailyRewardController.CellMode.normal;
            }

            List<DailyRewardController> rewardControllerList = new List<DailyRewardController>();

            foreach (RewardData rewardData in rewardDataList)
            {
                GameObject rewardIconObj = GameObject.Instantiate(dailyRewardIconPrefab) as GameObject;
                rewardIconObj.transform.parent = grid.transform;
                rewardIconObj.transform.localScale = Vector3.one;

                DailyRewardController rewardIconController = rewardIconObj.GetComponent<DailyRewardController>();

                if (rewardIconController != null)
                {
                    DailyRewardController.CellMode cellMode = (DailyRewardController.CellMode)mode;

                    if(cellMode!=DailyRewardController.CellMode.owned){
                        hadDailyForDebug = false;
                    }

                    // Only claimable cells get a stagger, 0.2 s per earlier claimable cell. A day
                    // with three rewards therefore pops at 0, 0.2 and 0.4 s, on top of the 0.5 s
                    // added in Start.
                    float giftDelay = 0;
                    if(cellMode==DailyRewardController.CellMode.toGet){
                        giftDelay = 0.2f * giftDelayCount;
                        giftDelayCount++;
                    }

                    rewardIconController.importRewardData(rewardData, totalDay,
                        signinData.finalRewardDescription, false, cellMode, giftDelay);

                    rewardControllerList.Add(rewardIconController);
                    Utility.AddRenderOrder(rewardIconObj, grid.GetComponent<UIWidget>().depth, true);
                }
                else
                {
                    // Prefab instances without a DailyRewardController are destroyed and left out
                    // of every list.
                    GameObject.Destroy(rewardIconObj);
                }
            }

            normal_RewardControllerList.Add(rewardControllerList);

            totalDay++;
        }

        foreach (RewardData rewardData in signinData.finalRewards)
        {
            GameObject rewardIconObj = GameObject.Instantiate(dailyRewardIconPrefab) as GameObject;
            rewardIconObj.transform.parent = grid.transform;
            rewardIconObj.transform.localScale = Vector3.one;

            DailyRewardController rewardIconController = rewardIconObj.GetComponent<DailyRewardController>();

            if (rewardIconController != null)
            {
                // Final cells take the day number after the last normal day, e.g. 7 normal days
                // give the final cells day 8.
                rewardIconController.importRewardData(rewardData, totalDay,
                    signinData.finalRewardDescription, true, (hadDailyForDebug?DailyRewardController.CellMode.owned:DailyRewardController.CellMode.normal));

                final_RewardControllerList.Add(rewardIconController);
                Utility.AddRenderOrder(rewardIconObj, grid.GetComponent<UIWidget>().depth, true);
            }
            else
            {
                GameObject.Destroy(rewardIconObj);
            }
        }


        grid.Reposition();
        scrollView.ResetPosition();
        // The count adds days and final cells, not individual normal cells; at 15 or fewer, the
        // scroll view is turned off.
        if (normal_RewardControllerList.Count + final_RewardControllerList.Count <= 15)
        {
            scrollView.enabled = false;
        }

        viewPosY = scrollView.transform.localPosition.y;
        viewOffY = scrollView.panel.clipOffset.y;

        // Shifts one step per 5 days, capped at 3 steps. Day index 12 gives step 2, which moves
        // the scroll view by +236 on y and its clip offset by −236. With nothing claimable the
        // index stays 0 and nothing moves.
        int moveIndex = currentRewardsDayIndex / 5;
        if (moveIndex > 3)
            moveIndex = 3;
        scrollView.transform.localPosition = new Vector3(0, viewPosY + 118 * (moveIndex), 0);
        scrollView.panel.clipOffset = new Vector2(0, viewOffY - 118 * (moveIndex));
    }

}
