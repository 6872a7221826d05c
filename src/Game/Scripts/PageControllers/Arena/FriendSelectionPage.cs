/*
 * Builds and shows a scrollable list of teammate cells for the player to pick a battle ally, then
 * records the pick and moves on to team arrangement. Cells are created once by the CreateCells
 * coroutine, started from Start or loading, whichever runs first; isCreatedCells keeps it from
 * running twice. Cells come from the friends' teammate list when it has entries, otherwise from a
 * bot list passed in through PushPage(battle). The sort and filter popup reads and replaces the
 * current sort and filter lists, then hides cells that fail the filter and renames the rest in
 * sorted order before the table is repositioned.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using SimpleJSON;

public class FriendSelectionPage : PageControllerBase
{
	public UIScrollView mainScrollView;
	public UITable fdListTable;
	public GameObject fdSelecionBasePerfab;
	public GameObject fdSpriteAtlasPerfab;
	[SerializeField]
	private GameObject _petTeamsSelectionPrefab;
	[SerializeField]
	private GameObject _fingerObj;
	public enum DisplayMode
	{
		Normal,
		Skills
	}
	/// <summary>
	/// Shared by all cells: OnSwitchModeClick flips it for existing cells, and CreateCells applies
	/// it to each new cell.
	/// </summary>
	private DisplayMode _currentDisplayMode = DisplayMode.Normal;
	
	/// <summary>
	/// Every cell CreateCells has built, whichever source it came from; filtering hides cells but
	/// never removes them from this list.
	/// </summary>
	public List<FriendSelectionBase> friendList = new List<FriendSelectionBase>();

	/// <summary>
	/// Bot teammates, read only when the friends' teammate list is empty; set through SetBotList.
	/// </summary>
	private JSONArray botList;
	/// <summary>
	/// Set at the start of CreateCells, before its first yield, so a second call from Start or
	/// loading during that frame skips creation.
	/// </summary>
	public bool isCreatedCells;
	
	//Sort and filter
	[SerializeField]
	private GameObject sortFilterPrefab;
	/// <summary>
	/// After Start or TitleBarBeforeIn this holds all ten entries, so the default filter lets every
	/// mapped property and clan through.
	/// </summary>
	private List<SummonedPetFilterPopup.FilterEnum> current_filterList = new List<SummonedPetFilterPopup.FilterEnum>();
	private List<SummonedPetFilterPopup.SortingEnum> current_sortList = new List<SummonedPetFilterPopup.SortingEnum>();

    public UIWidget Container;
	
	public override void pageSignature ()
	{
		this.signature = PageSignature.FriendSelectionPage;
	}
	
	public void Visible (bool show = true)
	{
        // Only the container is toggled; the page object stays active.
        this.Container.gameObject.SetActive(show);
		if (show) {
			Title = Localization.Get ("chooseAlly");
			startupUIMode = NavBar.NavBarMode._0Normal;
			startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
			
		} else {
			// On hide the page is moved back under the shared controller container, where
			// PushPage() finds the reused instance.
			transform.parent = MainSceneController.Instance._controllerContainer.transform;
		}
	}
	
	/// <summary>
	/// Reuses the single instance returned by GetFriendList, so destroyWhenPop is false to keep it
	/// alive for the next push; cells already built stay in place.
	/// </summary>
	internal static FriendSelectionPage PushPage ()
	{
		MainSceneController msc = MainSceneController.Instance;
		FriendSelectionPage page = msc.GetFriendList ().GetComponent<FriendSelectionPage> ();
		page.destroyWhenPop = false;
		page.enabled = true;
		page.StartupUIMode = NavBar.NavBarMode._0Normal;
		page.Visible (true);
		
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer (page, null, true);
		return page;
	}
	
	/// <summary>
	/// With a non-empty bot list, a fresh page is made from the prefab so its cells use these bots;
	/// that copy is destroyed when popped. A null or empty list falls back to the shared page.
	/// </summary>
	internal static FriendSelectionPage PushPage (GameEngine_Battle.BattleObject battle)
	{
		if (battle.BotList == null || battle.BotList.Count <= 0) {
			return PushPage ();
		}
		
		MainSceneController msc = MainSceneController.Instance;
		GameObject obj = Instantiate (msc.prefabFriends) as GameObject;
		FriendSelectionPage page = obj.GetComponent<FriendSelectionPage> ();
		page.destroyWhenPop = true;
		page.enabled = true;
		page.StartupUIMode = NavBar.NavBarMode._0Normal;
		
		// Must come before the page starts, since CreateCells reads botList only once.
		page.SetBotList (battle.BotList);
		page.Visible (true);
		
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer (page, null, true);
		
		return page;
	}
	
	/// <summary>
	/// Null or empty input is ignored, so any earlier list is kept.
	/// </summary>
	public void SetBotList (JSONArray list)
	{
		if (list != null && list.Count > 0) {
			this.botList = list;
		}
	}
	
	// Use this for initialization
	IEnumerator Start ()
	{
		base.Start ();
	
		//setup nav title bar and sort filter
		string defaultSortName = string.Empty;
		// Property is the default sort, matching the entry put in current_sortList below.
		defaultSortName = SummonedPetFilterPopup.StringBySortingEnum (SummonedPetFilterPopup.SortingEnum.Property);
		NavBar.shardedNavBar.setupTitleBarMode (NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, defaultSortName, false);
		NavBar.shardedNavBar.sortFilterButton.openSortFilter = OpenSortFilterPopup;
		if (current_sortList.Count > 0) {
			current_sortList.Clear ();	
		}
		current_sortList.Add (SummonedPetFilterPopup.SortingEnum.Property);
		current_filterList = new List<SummonedPetFilterPopup.FilterEnum> () {
			     SummonedPetFilterPopup.FilterEnum.fire,
			     SummonedPetFilterPopup.FilterEnum.water,
	             SummonedPetFilterPopup.FilterEnum.wind,
	             SummonedPetFilterPopup.FilterEnum.thunder,
	             SummonedPetFilterPopup.FilterEnum.nihility,
			     SummonedPetFilterPopup.FilterEnum.god,
	             SummonedPetFilterPopup.FilterEnum.nature,
	             SummonedPetFilterPopup.FilterEnum.human,
	             SummonedPetFilterPopup.FilterEnum.machine,
			     SummonedPetFilterPopup.FilterEnum.unknown
		};

        // Waits for cell creation so the table is filled before Start finishes.
        if (!isCreatedCells)
        {
            yield return StartCoroutine(CreateCells());
        }
	}
	//end
	
	public override void TitleBarBeforeIn (){
		base.TitleBarBeforeIn ();
		NavTitleBar nav = NavBar.shardedNavBar.navTitleBar;
		nav.title.text = title;
		nav.leftBtn.button.gameObject.SetActive (false);
		nav.sortBtn.button.gameObject.SetActive (true);
		if (current_sortList.Count > 0) {
			current_sortList.Clear ();	
		}
		current_sortList.Add (SummonedPetFilterPopup.SortingEnum.Property);
		current_filterList = new List<SummonedPetFilterPopup.FilterEnum> () {
			SummonedPetFilterPopup.FilterEnum.fire,
			SummonedPetFilterPopup.FilterEnum.water,
			SummonedPetFilterPopup.FilterEnum.wind,
			SummonedPetFilterPopup.FilterEnum.thunder,
			SummonedPetFilterPopup.FilterEnum.nihility,
			SummonedPetFilterPopup.FilterEnum.god,
			SummonedPetFilterPopup.FilterEnum.nature,
			SummonedPetFilterPopup.FilterEnum.human,
			SummonedPetFilterPopup.FilterEnum.machine,
			SummonedPetFilterPopup.FilterEnum.unknown
		};
	}
	
	public override void didAppear ()
	{
		base.didAppear ();
		fdListTable.Reposition();
	}
	
	//sort and filter
	protected void OpenSortFilterPopup (PopupPageContainer popup)
	{
		SummonedPetFilterPopup selectPopup = popup as SummonedPetFilterPopup;
		selectPopup.importSortFilterData (current_filterList, current_sortList);
		selectPopup.OnSortingFilterColsed = setupPetListWithSortFilter;
	}
	
	/// <summary>
	/// Keeps the popup's lists as the current state, then shows a cell only if its leader has at
	/// least one property and one clan and both mapped values are selected. For example, property 2
	/// and clan 3 map to water and god, so the cell stays hidden unless both are in filterList.
	/// </summary>
	protected void setupPetListWithSortFilter (List<SummonedPetFilterPopup.FilterEnum> filterList, List<SummonedPetFilterPopup.SortingEnum> sortList)
	{
		this.current_filterList = filterList;
		this.current_sortList = sortList;
		List<FriendSelectionBase> SelectedNodeList = new List<FriendSelectionBase> ();

		foreach (FriendSelectionBase node in this.friendList) {
			if (node.teamateData.LeaderPetData.PropertyList.Count > 0 && node.teamateData.LeaderPetData.ClanList.Count > 0 && filterList.Contains (getFilterEnumByPeopertyID (node.teamateData.LeaderPetData.PropertyList [0].ID)) && filterList.Contains (getFilterEnumByClanID (node.teamateData.LeaderPetData.ClanList [0].ID))) {
				node.gameObject.SetActive (true);
				SelectedNodeList.Add (node);
			} else {
				node.gameObject.SetActive (false);
			}
		}
		
		// Visible cells are sorted by FriendComparer with the chosen sort list; the sorted order
		// is kept only by renaming them Friend_0, Friend_1 and so on, and the sorted list itself
		// is then dropped.
		List<FriendSelectionBase> FDList = new List<FriendSelectionBase> (SelectedNodeList);
		FriendComparer comparer = new FriendComparer (sortList);
		FDList.Sort (comparer);
		for (int i = 0; i < FDList.Count; i++) {
			FriendSelectionBase node = FDList [i];
			node.name = "Friend_" + i;
		}
		fdListTable.Reposition ();	
		this.mainScrollView.ResetPosition ();
	}
	
	/// <summary>
	/// Orders by the chosen field, descending for time and stats and ascending for property, then
	/// breaks ties by property ID, clan ID and pet_id. Each key reads PropertyList[0] and
	/// ClanList[0], so every leader needs at least one entry in each. The result is then re-sorted
	/// by SortFriendList.
	/// </summary>
	protected List<FriendSelectionBase> petOrderby (SummonedPetFilterPopup.SortingEnum sortType, List<FriendSelectionBase> FDlist)
	{
		List<FriendSelectionBase> SortedList = new List<FriendSelectionBase> ();
		switch (sortType) {
			case SummonedPetFilterPopup.SortingEnum.CreateTime:
				foreach (FriendSelectionBase node in FDlist.OrderByDescending (key => key.teamateData.LeaderPetData.SerialPetData.create_time).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.pet_id)) {
					SortedList.Add (node);
				}
				break;
			
			case SummonedPetFilterPopup.SortingEnum.Property:
				foreach (FriendSelectionBase FDnode in FDlist.OrderBy (key => key.teamateData.LeaderPetData.SerialPetData.PropertyList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.ClanList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.pet_id)) {
					SortedList.Add (FDnode);
				}
				break;
			
			case SummonedPetFilterPopup.SortingEnum.HP:
				foreach (FriendSelectionBase FDnode in FDlist.OrderByDescending (key => key.teamateData.LeaderPetData.SerialPetData.FullHP).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.PropertyList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.ClanList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.pet_id)) {
					SortedList.Add (FDnode);
				}
				break;
	      	
			case SummonedPetFilterPopup.SortingEnum.ATK:
				foreach (FriendSelectionBase FDnode in FDlist.OrderByDescending (key => key.teamateData.LeaderPetData.SerialPetData.Attack).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.PropertyList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.ClanList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.pet_id)) {
					SortedList.Add (FDnode);
				}
				break;
	      	
			case SummonedPetFilterPopup.SortingEnum.RHP:
				foreach (FriendSelectionBase FDnode in FDlist.OrderByDescending (key => key.teamateData.LeaderPetData.SerialPetData.RecoveryHP).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.PropertyList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.ClanList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.pet_id)) {
					SortedList.Add (FDnode);
				}
				break;
	      	
			case SummonedPetFilterPopup.SortingEnum.Star:
				foreach (FriendSelectionBase FDnode in FDlist.OrderByDescending (key => key.teamateData.LeaderPetData.SerialPetData.starData.ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.PropertyList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.ClanList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.pet_id)) {
					SortedList.Add (FDnode);
				}
				break;
	      	
			case SummonedPetFilterPopup.SortingEnum.Quality:
				foreach (FriendSelectionBase FDnode in FDlist.OrderByDescending (key => key.teamateData.LeaderPetData.SerialPetData.QualityData.Id).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.PropertyList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.ClanList [0].ID).ThenBy (key => key.teamateData.LeaderPetData.SerialPetData.pet_id)) {
					SortedList.Add (FDnode);
				}
				break;
		}
		
		SortedList.Sort (SortFriendList);
		return SortedList;
	}
	
	/// <summary>
	/// Puts entries whose playerType is Friend ahead of all others, returning 0 when both or
	/// neither are friends. The last two checks mirror the first two with a and b swapped, so they
	/// return the same values.
	/// </summary>
	private int SortFriendList (object a, object b)
	{
		TeamateData data_a = ((FriendSelectionBase)a).teamateData;
		TeamateData data_b = ((FriendSelectionBase)b).teamateData;
		
		if (data_a.playerType == PlayerData.PlayerDataType.Friend && data_b.playerType != PlayerData.PlayerDataType.Friend) {
			return -1;
		}
		
		if (data_a.playerType != PlayerData.PlayerDataType.Friend && data_b.playerType == PlayerData.PlayerDataType.Friend) {
			return 1;
		}
		
		if (data_b.playerType == PlayerData.PlayerDataType.Friend && data_a.playerType != PlayerData.PlayerDataType.Friend) {
			return 1;
		}
		
		if (data_b.playerType != PlayerData.PlayerDataType.Friend && data_a.playerType == PlayerData.PlayerDataType.Friend) {
			return -1;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Maps the five property filters to IDs 1 to 5; clan filters and anything else give -1.
	/// </summary>
	public int getPropertyIDByFilterType (SummonedPetFilterPopup.FilterEnum type)
	{
		int result = -1;
		switch (type) {
			case SummonedPetFilterPopup.FilterEnum.fire:
				result = 1;
				break;
			
			case SummonedPetFilterPopup.FilterEnum.water:
				result = 2;
				break;
			
			case SummonedPetFilterPopup.FilterEnum.wind:
				result = 3;
				break;
			
			case SummonedPetFilterPopup.FilterEnum.thunder:
				result = 4;
				break;
			
			case SummonedPetFilterPopup.FilterEnum.nihility:
				result = 5;
				break;
			
			default:
				result = -1;
				break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Inverse of getPropertyIDByFilterType for IDs 1 to 5; any other ID, such as 7, stays at the
	/// starting value fire.
	/// </summary>
	public SummonedPetFilterPopup.FilterEnum getFilterEnumByPeopertyID (int propertyID)
	{
		SummonedPetFilterPopup.FilterEnum result = SummonedPetFilterPopup.FilterEnum.fire;
		
		switch (propertyID) {
			case 1:
				result = SummonedPetFilterPopup.FilterEnum.fire;
				break;
			
			case 2:
				result = SummonedPetFilterPopup.FilterEnum.water;
				break;
			
			case 3:
				result = SummonedPetFilterPopup.FilterEnum.wind;
				break;
			
			case 4:
				result = SummonedPetFilterPopup.FilterEnum.thunder;
				break;
			
			case 5:
				result = SummonedPetFilterPopup.FilterEnum.nihility;
				break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Clan IDs 1 to 4 map to human, nature, god and machine; any other ID, such as 5 or 0, gives
	/// unknown.
	/// </summary>
	public SummonedPetFilterPopup.FilterEnum getFilterEnumByClanID (int clanID)
	{
		SummonedPetFilterPopup.FilterEnum result = SummonedPetFilterPopup.FilterEnum.fire;
		
		switch (clanID) {
			case 1:
				result = SummonedPetFilterPopup.FilterEnum.human;
				break;
			
			case 2:
				result = SummonedPetFilterPopup.FilterEnum.nature;
				break;
			
			case 3:
				result = SummonedPetFilterPopup.FilterEnum.god;
				break;
			
			case 4:
				result = SummonedPetFilterPopup.FilterEnum.machine;
				break;
		
			default:
				result = SummonedPetFilterPopup.FilterEnum.unknown;
				break;
		}
		return result;
	}
	
	/// <summary>
	/// Shows the container again when the page comes back to the top of the stack.
	/// </summary>
	public override void WillBeBack ()
	{
		base.WillBeBack ();
		Visible (true);
	}
	
	public override void didDisappear ()
	{
		base.didDisappear ();
		Visible (false);
	}
	
	/// <summary>
	/// Waits one end of frame before building cells. If the friends' teammate list has entries,
	/// only those are used and botList is ignored; otherwise the bots parsed from JSON are used.
	/// Names start at Friend_1 here, while sorting later renumbers from Friend_0.
	/// </summary>
	IEnumerator CreateCells ()
	{
		isCreatedCells = true;
		yield return new WaitForEndOfFrame ();
		
		List<TeamateData> datasource = new List<TeamateData> ();
		
		if (this.botList != null && this.botList.Count > 0) {
			foreach (JSONNode j in this.botList) {
				TeamateData data = TeamateData.CreateWithJSON (j);
				datasource.Add (data);
			}
		}
		uint index = 1;

		if  (MainSceneController.Instance.FriendsTeamates.Count > 0 ) {

			foreach (TeamateData item in MainSceneController.Instance.FriendsTeamates)
			{
				// Each cell gets zero position and unit scale before being added to the table,
				// which then lays it out.
				GameObject fdCell = Instantiate(fdSelecionBasePerfab) as GameObject;
				FriendSelectionBase FDscript = fdCell.GetComponent<FriendSelectionBase>();
				fdCell.name = "Friend_" + index++;
				fdCell.transform.localPosition = Vector3.zero;
				fdCell.transform.localScale = Vector3.one;
				
				FDscript._FDClicked = teamateSelected;
				// Only the two-pet cell type gets one child displayer per pet in the team, filled
				// from that pet's data.
				FriendSelectionTwoPetsDisplayer FDsubscript = FDscript as FriendSelectionTwoPetsDisplayer;
				if (FDsubscript != null)
				{
					GameObject prefab = CommonPrefabs.Instance.SerialPetDispalyer as GameObject;
					for (int i = 0; i < item.PetsInTeam.Count; i++)
					{
						SerialPetSimpleData petData = item.PetsInTeam[i];
						GameObject subCellObj = NGUITools.AddChild(FDscript.gameObject, prefab);
						SerialPetDispalyer cellScript = subCellObj.GetComponent<SerialPetDispalyer>();
						cellScript.LoadWithDataContainer(null, new SerialPetDataContainer(petData, SerialPetDataContainer.ContainerType.TeamateFromOnline), false);
						FDsubscript.serialPets.Add(cellScript);
					}
				}
				// Data is imported after the pet displayers are added, so the cell already holds
				// them when it loads the teammate.
				FDscript.importTeamateData(item);
				FDscript.SetDisplayMode(_currentDisplayMode);
				fdListTable.AddChild(fdCell.transform);
				friendList.Add(FDscript);
			}

		}
		else
		{
			// Same cell setup as the friend branch, applied to the bot teammates.
			foreach (TeamateData item in datasource) {
				GameObject fdCell = Instantiate (fdSelecionBasePerfab) as GameObject;
				FriendSelectionBase FDscript = fdCell.GetComponent<FriendSelectionBase> ();
				fdCell.name = "Friend_" + index++;
				fdCell.transform.localPosition = Vector3.zero;
				fdCell.transform.localScale = Vector3.one;
				FDscript._FDClicked = teamateSelected;
				FriendSelectionTwoPetsDisplayer FDsubscript = FDscript as FriendSelectionTwoPetsDisplayer;
				if (FDsubscript != null) {
					GameObject prefab = CommonPrefabs.Instance.SerialPetDispalyer as GameObject;
					for (int i = 0; i < item.PetsInTeam.Count; i ++) {
						SerialPetSimpleData petData = item.PetsInTeam [i];
						GameObject subCellObj = NGUITools.AddChild (FDscript.gameObject, prefab);
						SerialPetDispalyer cellScript = subCellObj.GetComponent<SerialPetDispalyer> ();
						cellScript.LoadWithDataContainer (null, new SerialPetDataContainer (petData, SerialPetDataContainer.ContainerType.TeamateFromOnline), false);
						FDsubscript.serialPets.Add (cellScript);
					}
				}
				FDscript.importTeamateData(item);
				FDscript.SetDisplayMode (_currentDisplayMode);
				fdListTable.AddChild (fdCell.transform);
				friendList.Add (FDscript);
			}
		}
		
		// Lays out all new cells once, after every one is added.
		this.fdListTable.Reposition ();
	}
	
	/// <summary>
	/// Page load: makes sure cells exist, rebuilds the title bar using the first sort entry, then
	/// runs tutorial hints. current_sortList must not be empty here.
	/// </summary>
	protected override IEnumerator loading ()
	{		
		if (!isCreatedCells) {
			yield return StartCoroutine(this.CreateCells());
		}
		
        NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, SummonedPetFilterPopup.StringBySortingEnum(current_sortList[0]), showNow: true);
		this.startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
		
		TutorialStepID currentTutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		// All listed steps end up here, but only Stage4Battle1 shows a guide text and then a
		// forced finger on the first cell.
		switch (currentTutorialStep) {
		case TutorialStepID.Stage4Battle1:
		case TutorialStepID.Stage5Battle1:
		case TutorialStepID.Stage6Battle1:
		case TutorialStepID.Stage1Battle1:
		case TutorialStepID.Stage2Battle1:
		case TutorialStepID.Stage3Battle1:
		case TutorialStepID.DifficultModeIntro:
		if (currentTutorialStep == TutorialStepID.Stage4Battle1) {
				pagesManager.TutorialControl.Hide ();
				GuideDialog.ShowGuideText (GuideDialog.GuideTexts_v2 ["5.00.1"], GuideDialogPosition.Center, () => {
					GuideDialog.DismissGuideText ();
					// Points at the first child of the table, so at least one cell must exist when
					// the guide closes.
					pagesManager.TutorialControl.ShowFingerOnTarget (fdListTable.GetChildList () [0].GetComponent<UIWidget> (), TutorialManager.TutorialMode.Forcibly, null, false, null);					
				});
			}
			break;
		}
		
		// While the clock tower tutorial step is unfinished and the current battle is the clock
		// tower tutorial battle, the scroll view is reset so the first cell is in view before the
		// finger is shown on it.
		if (TutorialManager.CurrentTutorial.GetTutorialStep (TutorialStepID.StageClockTowerBattle1).AsBool () == false
			&& GameEngine_Battle.BattleManager.GetCurrentBattle ().BattleId == ETutorial.TUTORIAL_CLOCK_TOWER_ID
		    ) {
			this.mainScrollView.ResetPosition ();
			pagesManager.TutorialControl.ShowFingerOnTarget (this.fdListTable.GetChildList () [0].GetComponent<UIWidget> (), TutorialManager.TutorialMode.Forcibly, null, false, null);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// A null sender clears the stored teammate, and the team arrangement page is pushed either
	/// way.
	/// </summary>
	public void teamateSelected (FriendSelectionBase sender)
	{
		if (sender != null) {
			Utility.Trace ("Friend selected - [" + sender.teamateData.PlayerName + "] pet: " + sender.teamateData.LeaderPetData.pet_id);
			MainGameController.RunningGame.playerInfo.selectedTeamateData = sender.teamateData;
		} else {
			MainGameController.RunningGame.playerInfo.selectedTeamateData = null;
		}
		
		TeamArrangementPage.PushPage (TeamArrangementPage.TeamPageMode.BattleWithTeamate, true);
	}
	
	/// <summary>
	/// Toggles between the two modes and applies the new one to every cell, hidden or not.
	/// </summary>
	public void OnSwitchModeClick ()
	{
		if (_currentDisplayMode == DisplayMode.Normal) {
			_currentDisplayMode = DisplayMode.Skills;
		} else {
			_currentDisplayMode = DisplayMode.Normal;
		}
		foreach (FriendSelectionBase node in this.friendList) {
			node.SetDisplayMode (_currentDisplayMode);
		}
	}
}
