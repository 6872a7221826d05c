using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The team page's team switcher: shows one of the player's teams on its plate, steps to the next one, and keeps which teams were changed.
public class TeamSelectionController : MonoBehaviour
{
	public TeamInfoContainer CurrentTeamInfoContainer;
	public UIButton btn_nextTeam;
	public TeamInfoContainer.TeamUpdatedDelegate onTeamChanged;
	public bool onScreen, first, tempDisableSwap, couldSwap = true;
	public List<int> swapedTeamList = new List<int>();

	List<PlayerBattleTeam> teams = new List<PlayerBattleTeam>();
	TeamArrangementPage.TeamPageMode mode;
	TeamateData teamate;
	int currentTeamID;

	public int CurrentTeamID { get { return currentTeamID; } }
	public PlayerBattleTeam currentTeamData { get { return teams[currentTeamID]; } }
	public bool IsSwaped { get { return swapedTeamList.Count > 0; } }

	public IEnumerator importTeamData(List<PlayerBattleTeam> teams, int teamID, TeamArrangementPage.TeamPageMode mode, TeamateData teamate)
	{
		this.teams = teams;
		this.mode = mode;
		this.teamate = teamate;
		swapedTeamList.Clear();
		tempDisableSwap = false;
		currentTeamID = Mathf.Clamp(teamID, 0, teams.Count - 1);
		btn_nextTeam.gameObject.SetActive(teams.Count > 1);
		yield return StartCoroutine(ShowTeam());
		first = false;
	}

	IEnumerator ShowTeam()
	{
		CurrentTeamInfoContainer.onTeamUpdated = onTeamChanged;
		CurrentTeamInfoContainer.onTeamSwaped = OnTeamSwaped;
		yield return StartCoroutine(CurrentTeamInfoContainer.importTeamInfo(currentTeamID, currentTeamData, mode, teamate, onScreen, first));
	}

	void OnTeamSwaped(int teamID)
	{
		if (!tempDisableSwap && couldSwap && !swapedTeamList.Contains(teamID)) swapedTeamList.Add(teamID);
	}

	public void OnClick_NextTeam()
	{
		if (teams.Count < 2) return;
		currentTeamID = (currentTeamID + 1) % teams.Count;
		StartCoroutine(ShowTeam());
	}

	public void setCanDrap(bool canDrag)
	{
		foreach (TeamPetIconController icon in CurrentTeamInfoContainer.PetIconList)
		{
			TeamDragDropItem drag = icon.GetComponent<TeamDragDropItem>();
			if (drag != null) drag.enabled = canDrag && icon.PetData != null;
		}
	}

	public void didAppear()
	{
		onScreen = true;
		tempDisableSwap = false;
	}

	public void willDisappear()
	{
		onScreen = false;
	}
}
