/*
 * importTeamData must run first: it stores the teams, clears the swap list, wires the container's
 * update and swap callbacks, then shows the requested team. showTeam sets the current id and waits
 * for the container's import. It then clears first, reapplies the stored drag setting and passes
 * the team's combat power to onTeamChanged. Swaps report through the same onTeamChanged path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The team pages' team picker: shows one of the player's teams in its TeamInfoContainer, steps to the next team
// (unless switching is off), and keeps which teams had pets reordered so the page can send them to the server.
public class TeamSelectionController : MonoBehaviour
{
	public TeamInfoContainer teamInfoContainer;
	public UIButton btn_nextTeam;

	public bool couldSwap = true, tempDisableSwap, onScreen, first;
	public TeamInfoContainer.TeamUpdatedDelegate onTeamChanged;
	public List<int> swapedTeamList = new List<int>();

	private List<PlayerBattleTeam> teams;
	private int currentTeamID;
	private TeamArrangementPage.TeamPageMode mode;
	private TeamateData teamate;
	private bool canDrag = true;

	public int CurrentTeamID { get { return currentTeamID; } }
	/// <summary>
	/// teams is null until importTeamData runs, so reading this earlier fails.
	/// </summary>
	public PlayerBattleTeam currentTeamData { get { return teams[currentTeamID]; } }
	public TeamInfoContainer CurrentTeamInfoContainer { get { return teamInfoContainer; } }
	public bool IsSwaped { get { return swapedTeamList.Count > 0; } }

	void Awake()
	{
		EventDelegate.Add(btn_nextTeam.onClick, OnNextTeamClicked);
	}

	public IEnumerator importTeamData(List<PlayerBattleTeam> teams, int teamID, TeamArrangementPage.TeamPageMode mode, TeamateData teamate)
	{
		this.teams = teams;
		this.mode = mode;
		this.teamate = teamate;
		swapedTeamList.Clear();
		teamInfoContainer.onTeamUpdated = teamUpdated;
		teamInfoContainer.onTeamSwaped = teamSwaped;
		// Clamping keeps the start in range: teamID 7 with 3 teams shows team 2, and −1 shows team
		// 0.
		yield return StartCoroutine(showTeam(Mathf.Clamp(teamID, 0, teams.Count - 1)));
	}

	private IEnumerator showTeam(int teamID)
	{
		currentTeamID = teamID;
		yield return StartCoroutine(teamInfoContainer.importTeamInfo(teamID, teams[teamID], mode, teamate, true, first));
		// first reaches the container on the first show after it is set, then stays off for later
		// teams.
		first = false;
		// The last setCanDrap value holds for every team shown, not just the one shown when it was
		// set.
		setCanDrap(canDrag);
		teamUpdated(teamInfoContainer.calculateTeamCombat());
	}

	public void OnNextTeamClicked()
	{
		if (couldSwap && !tempDisableSwap && teams != null && teams.Count > 1)
		{
			// Stepping wraps: on team 2 of 3, (2 + 1) % 3 shows team 0. Nothing happens with one
			// team or while tempDisableSwap is set, which didAppear clears.
			StartCoroutine(showTeam((currentTeamID + 1) % teams.Count));
		}
	}

	public void setCanDrap(bool canDrag)
	{
		this.canDrag = canDrag;
		TeamSwapIconController swaper = teamInfoContainer.GetComponent<TeamSwapIconController>();
		// Without a TeamSwapIconController on the container, only the flag is stored.
		if (swaper != null) swaper.enabled = canDrag;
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

	private void teamUpdated(TeamCombatPower combat)
	{
		if (onTeamChanged != null) onTeamChanged(combat);
	}

	private void teamSwaped(int teamID)
	{
		// Each team id is recorded once, so IsSwaped stays true after any reorder until the next
		// importTeamData.
		if (!swapedTeamList.Contains(teamID)) swapedTeamList.Add(teamID);
		teamUpdated(teamInfoContainer.calculateTeamCombat());
	}
}
