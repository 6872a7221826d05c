/*
 * Shows the team for a finished quest flagged as a big success, and offers either to fight or to
 * give up. SetData must run first: it stores the quest and the page that opened the popup, and
 * builds the team that Battle later hands to the battle scene. Battle fetches a battle object from
 * the server and starts the fight. GiveUp claims the reward through ExploreMainPage.ClamReward
 * instead, and the page object's components decide what happens after the claim.
 */
using System.Collections;
using GameEngine_Battle;
using SimpleJSON;
using UnityEngine;

public class ExploreBattlePopup : PopupPageContainer
{
	public TeamInfoContainer teamInfoContainer;

	ExploreQuestData _questData;
	PlayerBattleTeam team;
	GameObject _pageObject;

	public void SetData(ExploreQuestData questData, GameObject pageObject)
	{
		_questData = questData;
		_pageObject = pageObject;
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        // The team is rebuilt from the quest's raw pet and god id nodes, matched against the
        // player's own pet lists, and kept so Battle can register it as the explore team.
        team = new PlayerBattleTeam(_questData.petsNode, _questData.godsNode, playerData.PetList, playerData.GodPetList);
        teamInfoContainer.isExploring = true;
		StartCoroutine(teamInfoContainer.importTeamInfo(0, team, TeamArrangementPage.TeamPageMode.BattleWithoutTeamate));

        if (ExploreTeamArrangementPage.instance != null)
        {
            // When the team arrangement page is open, closing the popup also steps back out of
            // that page.
            onCloseDelegate = delegate { PagesManager.TapBackButton(); };
        }
	}

	public void Battle()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		var hashtable = new Hashtable();
		hashtable.Add("battle_id", _questData.questSetting.battle_id);

		var apiRequest = new APIRequest(APIPath.GetBattleObj, NetworkHandler.HTTP_METHOD_POST, hashtable);
        Utility.showLoadingIndicator(false, 0.5f);

		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
		{
			if (responseJSONNode["battle"] != null)
			{
                var bObj = new BattleObject(responseJSONNode["battle"]);
				if (bObj != null)
				{
					bObj.IsExplore = true;
                    // The team is stored before the scene switch so the battle uses the quest's
                    // team. RestorePageId.Explore brings the player back to the explore page,
                    // whose restore step claims the pending reward.
                    MainGameController.RunningGame.exploreTeam = team;
                    BattleManager.PrepareBattle(bObj, RestorePageId.Explore, null);
                    MainGameController.initBattleScene();
				}
			}
            // Cleared whether or not the response held a battle node.
            Utility.hideHalfLoadingIndicator();
		}, (www, apiError) =>
		{
            Utility.hideHalfLoadingIndicator();
        }, 15f, 30);
	}

	public void GiveUp()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        var exploreMainPage = _pageObject.GetComponent<ExploreMainPage>();
        var exploreTeamArrangementPage = _pageObject.GetComponent<ExploreTeamArrangementPage>();

        // On the main page the claim ends with a list reload; on the team arrangement page it
        // steps back.
        if (exploreMainPage != null)
        {
            ExploreMainPage.ClamReward(_questData, ExploreMainPage.instance.SetupQuestData);
        }
        else if (exploreTeamArrangementPage != null)
        {
            ExploreMainPage.ClamReward(_questData, PagesManager.TapBackButton);
        }
	}
}
