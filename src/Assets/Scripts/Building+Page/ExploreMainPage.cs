/*
 * Lists the player's exploration quests in a pooled scroll view and drives the actions around
 * them. SetupQuestData reads the list from the shared quest dictionary on
 * MainGameController.RunningGame. Each pooled cell is bound through UpdateQuestCellFunction with
 * this page's object and the current reward-view flag. Refreshing quests, claiming rewards and
 * coming back from a battle all rewrite that dictionary and then rebuild the list. ClamReward is
 * static, so quest cells and the battle popup can claim from this page or from the team
 * arrangement page.
 */
using System.Linq;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Runtime.CompilerServices;

public class ExploreMainPage : PageControllerBase
{
	void Awake()
	{
	   base.Awake();

       // Set first so that cells and popups can reach this page through ExploreMainPage.instance,
       // for example to call SetupQuestData after a claim.
       instance = this;
       scrollModule = this.GetComponent<UIScrollModule>();
       scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
       // Each pooled cell is filled by UpdateQuestCellFunction whenever the scroll module binds
       // data to it.
       StartCoroutine(scrollModule.initPool(4, UpdateQuestCellFunction, 1, 2));
    }

	// Use this for initialization
	void Start()
	{
	   base.Start();
       startupTitleUIMode = NavBar.TtileBarUIMode.RightBtn;
	   var navBar = NavBar.shardedNavBar.navTitleBar;
	   title = Localization.Get("explore");
    }

    public static ExploreMainPage instance;
	public GameObject overleyPanel;

	public UIScrollModule scrollModule;
	public bool showReward;

	public UILabel countLabel;

	public UIButton switchBtn;
	public UIPanel bottonButtonPanel;

	List<object> m_ExploreQuestList = new List<object>();

	public delegate void UpdateNotifiationDelegate();
	/// <summary>
	/// Called from OnDisable, so whoever assigns it learns when the page is hidden or destroyed.
	/// </summary>
	public UpdateNotifiationDelegate UpdateNotification;

	public override void pageSignature()
	{
		signature = PageSignature.ExploreMainPage;
	}

    int SortQuestData(object a, object b)
	{
        LevelMissionData aQuest = (LevelMissionData)a;
        LevelMissionData bQuest = (LevelMissionData)b;

	    if (aQuest.Status == LevelMissionData.MissionStatus.Collected && bQuest.Status != LevelMissionData.MissionStatus.Collected)
	    {
	        return 1;
	    }
	    else if (aQuest.Status != LevelMissionData.MissionStatus.Collected && bQuest.Status == LevelMissionData.MissionStatus.Collected)
	    {
	        return -1;
	    }

        else if (aQuest.TotalCount < bQuest.TotalCount)
        {
            return -1;
        }
        else if (aQuest.TotalCount > bQuest.TotalCount)
        {
            return 1;
        }
        else if (bQuest.TotalCount < aQuest.TotalCount)
        {
            return 1;
        }
        else if (bQuest.TotalCount > aQuest.TotalCount)
        {
            return -1;
        }
        return 0;
	}


   void UpdateQuestCellFunction(GameObject go, object data)
    {
        var questCell = go.GetComponent<ExploreQuestCell>();
        // The page's own gameObject is handed down so that the cell, and the popups it opens, can
        // tell by its components that a claim came from this page. Passing showReward keeps newly
        // bound cells in the same view as the rest.
        questCell.Setup((ExploreQuestData)data, gameObject, showReward);
    }


	public void SetupQuestData()
	{
		scrollModule.SetDataList(getQuestData());
	}

	List<object> getQuestData()
	{
        m_ExploreQuestList = new List<object>();

        // Quests appear in the dictionary's enumeration order. A quest counts toward the label
        // when its status is anything but NoExplore, so three quests with one unexplored show
        // "2/1".
        int exploreCount = 0;
        foreach (var questData in MainGameController.RunningGame.dict_PlayerExploreQuest.Values.ToList())
        {
            m_ExploreQuestList.Add(questData);
            if (questData.status != (int)ExploreQuestCell.Status.NoExplore)
                ++exploreCount;
        }

        countLabel.text = exploreCount + "/" + 1;
        return m_ExploreQuestList;
	}

	public void SetData()
	{
		SetupQuestData();
	}

	// Update is called once per frame
	void Update()
	{
		base.Update();
	}

	public override void restorePageActionImplementation ()
	{
        base.restorePageActionImplementation();

        var questDataList = MainGameController.RunningGame.dict_PlayerExploreQuest.Values.ToList();
        for (var i = 0; i < questDataList.Count; i++)
        {
            var questData = questDataList[i];
            // Only the first quest with a nonzero bigSuccessBattleStatus is claimed on each
            // restore, because of the break. Its list refresh is the callback handed to the reward
            // popup.
            if (questData.bigSuccessBattleStatus != 0)
            {
                ClamReward(questData, () =>
                {
                    SetupQuestData();
                });
                break;
            }
        }

        // The restore action is ended only when it was aimed at the explore page, which leaves
        // other pages' restore actions untouched.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Explore)
		    MainGameController.RunningGame.RestorePageActionEnd();
	}

    public void CheckTutorial()
    {
        var tutorialStepID = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        var pagesManager = MainGameController.RunningGame.pageManager;

        // First step of the explore tutorial. It needs at least one pooled cell, then points the
        // finger at the switch button, whose handler SwitchDisplay carries the tutorial on.
        if (tutorialStepID == TutorialStepID.ExploreIntro && scrollModule.elementPool.Count > 0)
        {
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["907.2"], GuideDialogPosition.Bottom, delegate
            {
                pagesManager.TutorialControl.ShowFingerOnTarget(switchBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null);
                GuideDialog.DismissGuideText();
            });
        }
    }

    public override void didAppear ()
    {
        base.didAppear ();
        bottonButtonPanel.sortingOrder = 12 + 3;
        CheckTutorial();
    }

    void OnDisable()
	{
		if (UpdateNotification != null)
		{
			UpdateNotification();
		}
	}

    public void RefreshExploreQuest()
    {
        // The price starts at 10 gems and doubles for each refresh already made: with
        // Explore_refresh_count of 3 it is 10*2*2*2 = 80.
        var refreshPrice = 10;
        for (int i = 0; i < MainGameController.RunningGame.playerInfo.Explore_refresh_count; i++)
        {
            refreshPrice *= 2;
        }
        
        Utility.ShowConfirmPurchaseDialog(Localization.Get("refreshQuest"), Localization.Get("refreshQuestMsg"), RewardType.Gem, refreshPrice, () =>
        {
            var apiRequest = new APIRequest(APIPath.ResetExploreQuests, NetworkHandler.HTTP_METHOD_GET, null);

            Utility.showLoadingIndicator(false, 0.5f);

            APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
            {
                // The whole dictionary is replaced by the server's list, so any quest not in the
                // response is dropped before the list is rebuilt.
                MainGameController.RunningGame.dict_PlayerExploreQuest = new Dictionary<string, ExploreQuestData>();
                foreach (KeyValuePair<string, JSONNode> keyValuePair in responseJSONNode["user_explore_quest_list"].JSONDict)
                {
                    MainGameController.RunningGame.dict_PlayerExploreQuest.Add(keyValuePair.Key, new ExploreQuestData(keyValuePair.Value));
                }

                SetupQuestData();
                Utility.hideHalfLoadingIndicator();
            }, (www, apiError) =>
            {
                // On a failed request only the loading indicator is cleared, and the quests stay
                // as they were.
                Utility.hideHalfLoadingIndicator();
            }, 15f, 30);
        });
    }

    public void RulePopUp()
    {
        Utility.ShowAlertMessageBox(Localization.Get("exploreSystem"), Localization.Get("exploreInstruction"));
    }

    public void SwitchDisplay()
    {
        var tutorialStepID = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        var pagesManager = MainGameController.RunningGame.pageManager;

        // Second tutorial step. The first cell gets the finger, is marked isTutorial and has its
        // reward panel's sorting order raised by 10501; ExploreQuestCell.ShowExploreRewardPopup
        // takes the same amount off again.
        if (tutorialStepID == TutorialStepID.ExploreIntro && scrollModule.elementPool.Count > 0)
        {
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["907.3"], GuideDialogPosition.Bottom, delegate
            {
                pagesManager.TutorialControl.ShowFingerOnTarget(scrollModule.elementPool[0].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null);
                var exploreQuestCell = scrollModule.elementPool[0].GetComponent<ExploreQuestCell>();
                exploreQuestCell.isTutorial = true;
                exploreQuestCell.rewardScrollView.GetComponent<UIPanel>().sortingOrder += 10501;
                GuideDialog.DismissGuideText();
            });
        }

        // The flag is applied to every pooled cell at once, and UpdateQuestCellFunction also reads
        // it when cells are rebound.
        showReward = !showReward;

        foreach (GameObject elment in scrollModule.elementPool)
        {
            elment.GetComponent<ExploreQuestCell>().SwitichDisplay(showReward);
        }
    }

	public override void WillBeBack ()
	{
		base.WillBeBack ();
		// Coming back from another page rebuilds the list so that quest changes made elsewhere
		// show up.
		SetupQuestData();
	}


	#region Override NavBar
	public override void TitleBarAfterIn()
	{
		base.TitleBarAfterIn();

		var navBar = NavBar.shardedNavBar.navTitleBar;
		NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode.RightBtn, null, Localization.Get("ruleDescription"));
		// The shared right button may still hold another page's handler. Clearing it first also
		// stops RulePopUp from being added again on every appearance.
		navBar.rightBtn.onClick.RemoveAllListeners();
		navBar.rightBtn.onClick.AddListener(RulePopUp);

	}
	public override void TitleBarAfterOut()
	{
		base.TitleBarAfterOut();
	}
	#endregion Override NavBar

    /// <summary>
    /// Claims a finished quest's reward. On success the server returns the quest's successor: the
    /// old entry is removed by its id and the new one added by its own id, and Dictionary.Add
    /// throws if that id is already present. The reward popup gets the claimed quest's old data and
    /// the callback, which is not run here. On failure, or when the response has no quest_data, the
    /// callback is never passed on.
    /// </summary>
    public static void ClamReward(ExploreQuestData questData, Action callBack)
    {
        var hashtable = new Hashtable();
        hashtable.Add("quest_id", questData.quest_id);

        var apiRequest = new APIRequest(APIPath.ClaimExploreQuestReward, NetworkHandler.HTTP_METHOD_POST, hashtable);
        Utility.showLoadingIndicator(false, 0.5f);

        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
        {
            if (responseJSONNode["quest_data"] != null)
            {
                var newQuestData = new ExploreQuestData(responseJSONNode["quest_data"]);

                MainGameController.RunningGame.dict_PlayerExploreQuest.Remove(questData.quest_id);
                MainGameController.RunningGame.dict_PlayerExploreQuest.Add(newQuestData.quest_id, newQuestData);

                // The popup is parented to the main controller container, centred, set to -100 on
                // z and given unit scale.
                var popup = Instantiate(Resources.Load("Prefabs/Pages UI/Explore/ExploreRewardPopup")) as GameObject;
                popup.transform.parent = MainSceneController.Instance._controllerContainer.transform;
                popup.transform.localPosition = new Vector3(0, 0, -100.0f);
                popup.transform.localScale = Vector3.one;
                popup.GetComponent<ExploreRewardPopup>().SetData(questData, callBack);

                var playerData = MainGameController.RunningGame.playerInfo;
                // Battle team index 7 needs at least eight teams; with fewer, the quest's pets
                // keep their team assignment. Each quest pet is taken out of that team and has its
                // TeamData cleared even when it was not in the team. Gods are only removed from
                // the team's god list.
                if (MainGameController.RunningGame.playerInfo.battleTeams.Count > 7)
                {
                    var battleTeam = MainGameController.RunningGame.playerInfo.battleTeams[7];
                    foreach (var petId in questData.pet_id_list)
                    {
                        if (playerData.PetList.ContainsKey(petId))
                        {
                            if (battleTeam.PetList.Contains(playerData.PetList[petId]))
                            {
                                battleTeam.PetList.Remove(playerData.PetList[petId]);    
                            }
                            playerData.PetList[petId].TeamData = null;
                        }
                    }

                    foreach (var godPetId in questData.pet_god_id_list)
                    {
                        if (playerData.GodPetList.ContainsKey(godPetId) && battleTeam.GodList.Contains(playerData.GodPetList[godPetId]))
                        {
                            battleTeam.GodList.Remove(playerData.GodPetList[godPetId]);
                        }
                    }
                }

            }
            Utility.hideHalfLoadingIndicator();
        }, (www, apiError) =>
        {
            Utility.hideHalfLoadingIndicator();
        }, 15f, 30);
    }
}
