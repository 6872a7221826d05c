/*
 * Shows one exploration quest as a cell and carries its actions, and defines ExploreQuestData, the
 * parsed form of a quest node from the server. Setup binds a quest, maps its numeric status onto
 * the cell's Status through SetStatus, and fills in stars, duration text and a pooled row of
 * reward icons. While a quest is exploring the component stays enabled, and Update moves the
 * progress bar until end_time, then switches to ExploreEnd. OnClick2 routes clicks by status.
 * GetResult and Boost fetch fresh quest data, write it into the shared dictionary and run Setup
 * again, while finished quests open the battle or reward popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.Linq;

public class ExploreQuestCell : MonoBehaviour
{
	/// <summary>
	/// Values 0 and 1 line up with ExploreQuestData.status as the server sends it. Setup maps
	/// server value 2 to Finsih.
	/// </summary>
	public enum Status
	{
		NoExplore,
		Exploring,
		ExploreEnd,
		Finsih
	}

    /// <summary>
    /// exploreTimeUpCallBack fires once from Update when the exploring time runs out. boostCallBack
    /// and getResultCallBack fire after Boost or GetResult has rebuilt the cell with the new data.
    /// </summary>
    public Action<ExploreQuestData> boostCallBack;
    public Action<ExploreQuestData> getResultCallBack;
    public Action<ExploreQuestData> exploreTimeUpCallBack;

    public Status status;
    public UISprite typeIcon;
    public UILabel questLabel;
    public UILabel advantageLabel;

    public GameObject defaultBoard;
    public GameObject finishBoard;
    public GameObject finishSprite;
    public GameObject exploringSprite;

    public GameObject progressBar;
    public UISprite progressGuage;

    public UIButton boostBtn;
    public UILabel exploreTimeLabel;
    public UILabel timeLabel;

    public UIGrid starGrid;
    public GameObject[] stars;

	public UIScrollView rewardScrollView;
	public UIGrid rewardGrid;
	public GameObject rewardViewBoard;

	public GameObject exploreBattlePopupPrefab;
	public GameObject exploreRewardPopupPrefab;
    /// <summary>
    /// Set while the tutorial has raised the reward panel's sorting order, so that
    /// ShowExploreRewardPopup knows to lower it again.
    /// </summary>
    public bool isTutorial;
    List<RewardIconController> rewardIcons = new List<RewardIconController>();

    ExploreQuestData _questData;
    GameObject _pageObject;

	void Awake()
	{
		// GetComponentsInChildren returns the grid's own transform first, so index 0 is skipped
		// and every descendant after it becomes a star; five children give five stars.
		Transform[] trans = starGrid.GetComponentsInChildren<Transform>();
		stars = new GameObject[trans.Length-1];
		for (int i = 1; i < trans.Length; ++i)
		{
			stars[i-1] = trans[i].gameObject;
		}

		// By default a fetched result is acted on at once: after GetResult rebuilds the cell,
		// OnClick2 opens whatever the new status calls for.
		getResultCallBack = questData => OnClick2(); 
    }

	public void Setup(ExploreQuestData questData, GameObject pageObject, bool showReward = false)
	{
		// Compared by reference, so binding the same object again does nothing, while the fresh
		// objects from Boost and GetResult always pass.
		if (_questData == questData)
		{
			return;
		}

		_pageObject = pageObject;
		_questData = questData;

		var questSetting = _questData.questSetting;

		questLabel.text = questSetting.title;
        advantageLabel.text = questSetting.description;

        switch (_questData.status)
        {
            case (int)Status.NoExplore:
				SetStatus(Status.NoExplore);
                break;
			case (int)Status.Exploring:
                // An exploring quest whose end_time has already passed is shown as ended at once,
                // without waiting for Update.
                if (Utility.CurrentUnixTime(false) >= _questData.end_time)
                {
                    SetStatus(Status.ExploreEnd);
                }
                else
                {
					SetStatus(Status.Exploring);
                }
                break;
            case 2:
				SetStatus(Status.Finsih);
                break;
            // Any other value matches no case and leaves the status from the previous binding.
            default:
                break;
        }

		for (int i = 0; i < stars.Length; ++i)
		{
			// Star i shows when i is below difficulties, so difficulty 3 lights stars 0 to 2.
			stars[i].SetActive(i < questSetting.difficulties);
		}

		// Duration splits into whole sixties for the hour part and the remainder for the minute
		// part: 150 gives "2" plus the hour text and "30" plus the minute text, 60 gives only the
		// hour part and 45 only the minute part.
		string hour = questSetting.duration < 60 ? string.Empty : (int)(questSetting.duration / 60) + Localization.Get("hour");
		string minute = questSetting.duration % 60 == 0 ? string.Empty : (questSetting.duration % 60) + Localization.Get("minuteLong");
		exploreTimeLabel.text = hour + minute;

		// Normal-pool rewards come first, then big-success ones, each in its dictionary's key
		// order.
		var rewardListTemp = new List<RewardData>();
		foreach (var normalPoolReward in questSetting.normalPool.Keys.ToList())
		{
			rewardListTemp.Add(normalPoolReward);
		}
		foreach (var bigSuccessPoolReward in questSetting.bigSuccessPool.Keys.ToList())
		{
			rewardListTemp.Add(bigSuccessPoolReward);
		}

		for (int i = 0; i < rewardListTemp.Count; ++i)
		{
			// A new icon is created only when the list outgrows the pool. It is placed under the
			// reward grid at 0.6 scale and reused on later Setup calls.
			if (i+1 > rewardIcons.Count)
			{
				var rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
				rewardIcon.transform.parent = rewardGrid.transform;
				rewardIcon.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
				rewardIcon.name = "RewardIcon_" + i;
				rewardIcons.Add(rewardIcon);
			}

			rewardIcons[i].SetupRewardData(rewardListTemp[i]);
		}

		rewardGrid.Reposition();
		rewardScrollView.horizontalScrollBar.value = 0.0f;
		// This runs after SetStatus, so its rule for the progress bar container is the one that
		// stays.
		SwitichDisplay(showReward);
	}

    void SetStatus(Status status)
    {
        this.status = status;

        switch (status)
        {
            case Status.NoExplore:
                typeIcon.spriteName = "Icon_Acpeting";
                break;
            case Status.Exploring:
                typeIcon.spriteName = "Icon_Exploring";
                break;
            case Status.ExploreEnd:
			case Status.Finsih:
                typeIcon.spriteName = "Icon_Reward";
                break;
        }

        defaultBoard.SetActive(status == Status.NoExplore || status == Status.Exploring);
        finishBoard.SetActive(status == Status.Finsih || status == Status.ExploreEnd);
        finishSprite.SetActive(status == Status.Finsih || status == Status.ExploreEnd);
        exploringSprite.SetActive(status == Status.Exploring);

        progressBar.transform.parent.gameObject.SetActive(status == Status.NoExplore || status == Status.Exploring);
        progressBar.SetActive(status == Status.Exploring);
		exploreTimeLabel.gameObject.SetActive(status == Status.NoExplore);
		// Disabling the component stops Unity calling Update, so per-frame timing runs only while
		// exploring.
		this.enabled = status == Status.Exploring;
    }

	void Update()
	{
		if (status == Status.Exploring)
        {
            var now = Utility.CurrentUnixTime(false);
			// Switching to ExploreEnd disables the component, so the time-up callback fires once
			// per exploration.
			if (now >= _questData.end_time)
			{
                SetStatus(Status.ExploreEnd);
                if (exploreTimeUpCallBack != null)
                {
                    exploreTimeUpCallBack(_questData);
                }
                return;
			}

			// This is the remaining share of the exploring time: with start 0, end 100 and now 25
			// it is 0.75, so the gauge fills to 0.25.
			var exploreProgressTime = (float)(_questData.end_time - now) / (float)(_questData.end_time - _questData.start_time);
			progressGuage.fillAmount = 1.0f - exploreProgressTime;
			timeLabel.text = Utility.TimeString(_questData.end_time, now);
		}
	}

    public void OnClickCell()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // Tapping the cell that is already shown on the team arrangement page only toggles its
        // reward view and does not act on the quest.
        if (ExploreTeamArrangementPage.instance != null && ExploreTeamArrangementPage.instance.exploreQuestCell == this)
        {
            SwitichDisplay(!rewardViewBoard.gameObject.activeInHierarchy);
        }
        else
        {
            OnClick2();
        }
    }

    public void OnClick2()
    {
        if (status == Status.ExploreEnd)
        {
            GetResult();
        }
        else if (status == Status.Finsih)
        {
			if (_questData.bigSuccess)
			{
				ShowExploreBattlePopup();
			}
			else
			{
				ShowExploreRewardPopup();
			}
        }
        else
        {
			// Quests that have not ended (NoExplore or Exploring) open the team arrangement page
			// for this quest.
			ExploreTeamArrangementPage.PushPage(_questData);
        }
    }

	public void ShowExploreBattlePopup()
	{
		var popup = Instantiate(exploreBattlePopupPrefab) as GameObject;
		popup.transform.parent = MainSceneController.Instance._controllerContainer.transform;
		popup.transform.localPosition = new Vector3(0, 0, -100.0f);
		popup.transform.localScale = Vector3.one;
		popup.GetComponent<ExploreBattlePopup>().SetData(_questData, _pageObject);
	}

	public void ShowExploreRewardPopup()
	{
        var exploreMainPage = _pageObject.GetComponent<ExploreMainPage>();
        var exploreTeamArrangementPage = _pageObject.GetComponent<ExploreTeamArrangementPage>();

        // Takes back the 10501 that ExploreMainPage.SwitchDisplay added during the tutorial.
        if (isTutorial)
        {
            rewardScrollView.GetComponent<UIPanel>().sortingOrder -= 10501;
            isTutorial = false;
        }

		// The page object decides the follow-up: the main page reloads its list after the claim,
		// and the team arrangement page steps back.
		if (exploreMainPage != null)
		{
			ExploreMainPage.ClamReward(_questData, ExploreMainPage.instance.SetupQuestData);
		}
		else if (exploreTeamArrangementPage != null)
		{
			ExploreMainPage.ClamReward(_questData, PagesManager.TapBackButton);
		}
	}

	public void Boost()
	{
		// One gem per started 600 units of remaining time, rounded up: 1500 left costs 3, and 1
		// left costs 1.
		var boostPrice = Mathf.CeilToInt((float)(_questData.end_time - Utility.CurrentUnixTime(false))/600.0f);
		Utility.ShowConfirmPurchaseDialog(Localization.Get("finishNow"), Localization.Get("finishExploreNowMsg"), RewardType.Gem, boostPrice, () =>
        {
			var hashtable = new Hashtable();
			hashtable.Add("quest_id", _questData.quest_id);

			var apiRequest = new APIRequest(APIPath.ExploreQuestBoost, NetworkHandler.HTTP_METHOD_POST, hashtable);

            Utility.showLoadingIndicator(false, 0.5f);

			APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
			{
				if (responseJSONNode["quest_data"] != null)
                {
					var newQuestData = new ExploreQuestData(responseJSONNode["quest_data"]);
                    // The dictionary entry is replaced only when its key already exists; a quest
                    // id that is not in the dictionary is not added.
                    if (MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(newQuestData.quest_id))
                    {
                        MainGameController.RunningGame.dict_PlayerExploreQuest[newQuestData.quest_id] = newQuestData;
                    }
                    // A new object, so Setup's identity check lets it through; showReward falls
                    // back to false here.
                    Setup(newQuestData, _pageObject);
					if (boostCallBack != null)
					{
						boostCallBack(newQuestData);
					}
                }
                Utility.hideHalfLoadingIndicator();
            }, (www, apiError) =>
            {
                Utility.hideHalfLoadingIndicator();
            },  15f, 30);
        });
	}

	public void GetResult()
    {
		var hashtable = new Hashtable();
		hashtable.Add("quest_id", _questData.quest_id);

		var apiRequest = new APIRequest(APIPath.GetExploreQuestResult, NetworkHandler.HTTP_METHOD_POST, hashtable);

        Utility.showLoadingIndicator(false, 0.5f);

		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
		{
			if (responseJSONNode["quest_data"] != null)
            {
				var newQuestData = new ExploreQuestData(responseJSONNode["quest_data"]);
                if (MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(newQuestData.quest_id))
                {
                    MainGameController.RunningGame.dict_PlayerExploreQuest[newQuestData.quest_id] = newQuestData;
                }
				Setup(newQuestData, _pageObject);
                if (getResultCallBack != null)
                {
                    getResultCallBack(newQuestData);
                }
            }
			Utility.hideHalfLoadingIndicator();
        }, (www, apiError) =>
        {
            Utility.hideHalfLoadingIndicator();
        },  15f, 30);
	}

	/// <summary>
	/// Toggles between the description and the reward list. With rewards hidden, the progress bar
	/// container is shown for every status but Finsih, ExploreEnd included.
	/// </summary>
	public void SwitichDisplay(bool showReward)
	{
		advantageLabel.gameObject.SetActive(!showReward);
		progressBar.transform.parent.gameObject.SetActive(status != Status.Finsih && !showReward);

		rewardScrollView.gameObject.SetActive(showReward);
		rewardViewBoard.gameObject.SetActive(showReward);
	}
}

/// <summary>
/// Parsed from the server's quest node. Fields whose keys are absent keep their defaults, so a
/// missing status reads as 0, which is NoExplore.
/// </summary>
public class ExploreQuestData
{
    public string quest_id;
    public string setting_id;
    public long start_time;
    public long end_time;
    public bool success;
    public bool bigSuccess;
    public List<RewardData> rewardList;
    public List<string> pet_id_list;
    public List<string> pet_god_id_list;
    public int bigSuccessBattleStatus;
	public JSONNode petsNode, godsNode;

    public int status;

    public ExploreQuestData(JSONNode node)
    {
        if (node != null)
        {
            if (node["quest_id"] != null)
            {
                quest_id = node["quest_id"].Value;
            }
            if (node["setting_id"] != null)
            {
                setting_id = node["setting_id"].Value;
            }
            if (node["start_time"] != null)
            {
				start_time = node["start_time"].AsLong;
            }
            if (node["end_time"] != null)
            {
				end_time = node["end_time"].AsLong;
            }
            if (node["success"] != null)
            {
				// Flags arrive as numbers; any positive value means true.
				success = node["success"].AsInt > 0;
            }
			if (node["bigSuccess"] != null)
			{
				bigSuccess = node["bigSuccess"].AsInt > 0;
			}

            rewardList = new List<RewardData>();
            // A list is read only when its node is present and its Value string is empty;
            // otherwise the list stays empty.
            if (node["rewardList"] != null && string.IsNullOrEmpty(node["rewardList"].Value))
            {
            	foreach (var rewardNode in node["rewardList"].AsArray)
            	{
            		rewardList.Add(new RewardData(rewardNode));
            	}
            }

            pet_id_list = new List<string>();
			if (node["pet_id_list"] != null && string.IsNullOrEmpty(node["pet_id_list"].Value))
			{
				// The raw node is kept alongside the ids because ExploreBattlePopup builds the
				// battle team from it.
				petsNode = node["pet_id_list"];
                foreach (var petsIDNode in node["pet_id_list"].AsArray)
                {
                   	pet_id_list.Add(petsIDNode.Value);
                }
        	}

            pet_god_id_list = new List<string>();
            if (node["pet_god_id_list"] != null && string.IsNullOrEmpty(node["pet_god_id_list"].Value))
            {
                godsNode = node["pet_god_id_list"];
                foreach (var petsIDNode in node["pet_god_id_list"].AsArray)
                {
                   	pet_god_id_list.Add(petsIDNode.Value);
                }
            }

            if (node["status"] != null)
            {
				status = node["status"].AsInt;
            }
            if (node["bigSuccessBattleStatus"] != null)
            {
                bigSuccessBattleStatus = node["bigSuccessBattleStatus"].AsInt;
            }
        }
    }

	public ExploreQuestSetting questSetting
	{
		get
		{
			// Looked up in the server settings on every access, so setting_id must be a key there
			// before Setup or Battle reads it.
			return ServerSettingManager.SharedManager.dict_AllExploreQuestSetting[setting_id];
		}
	}
}
