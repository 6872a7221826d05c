/*
 * Lists pets in a pooled scroll view, in a mode set before loading: owned pets, pets not yet
 * owned, one pet picked as leader or for a callback, or up to four pets picked for a team. The
 * title bar's sort/filter popup rewrites filterList and sortList. Each such change, and each
 * return from a detail page, rebuilds the list through petDataList. Team mode tracks picked and
 * locked pets by serial id. Confirming goes back a page and then hands the picks to
 * confirmSelection.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;

public class CharacterBackpackPage : PageControllerBase
{
	/// <summary>
	/// The two god modes differ here only in skipping the sort/filter title bar. The rest of the
	/// code treats them like the owned-pet list and opens details on a tap.
	/// </summary>
	public enum CharacterBackpackMode
	{
		SummonedPetList,
		NonSummonedPetList,
		OnePetSelection,
		TeamSelection,
		AllGodBackpack,
		GodOneShootSelection
	}

	public delegate void ConfirmSelectionDelegate(List<CharacterBaseInfo_v2> selectedPetDatalist = null);

	/// <summary>
	/// Upper bound on the count handed to the scroll module's initPool. The full list still goes to
	/// SetDataList.
	/// </summary>
	protected const int petCellDisplayLimit = 60;
	/// <summary>
	/// Most pets a team pick can hold. Taps on further unpicked pets are ignored once it is
	/// reached.
	/// </summary>
	protected const int teamPetLimit = 4;
	public ConfirmSelectionDelegate confirmSelection;
	public CharacterBackpackMode mode;
	public ProfileInfo profile;
	public TeamInfoContainer teaminfo;
	[SerializeField]
	protected SymeniaDragScrollView myDragScroll;
	public UIScrollView godScrollView;
	public UIGrid godGrid;
	public UIScrollView petScrollView;
	[SerializeField]
	protected UIScrollModule _petScrollModule;
	public UIButton btn_confirm;
	protected GodBannerController _latestGodPetBanner;
	/// <summary>
	/// In OnePetSelection, a tap confirms that pet at once instead of opening its detail. A set
	/// profile takes precedence over this.
	/// </summary>
	protected bool selectOne;
	protected bool isPVPTeam;
	/// <summary>
	/// Serial ids picked for the team, in tap order. OnClick_Confirm builds the team in this order.
	/// </summary>
	protected List<string> selectedSerials = new List<string>();
	/// <summary>
	/// Serial ids of pets on other teams that this pick may not take. Their icons are disabled.
	/// </summary>
	protected List<string> lockedSerials = new List<string>();
	public GameObject sortFilterPrefab;
	/// <summary>
	/// Starts with every filter value, so nothing is filtered out, and sorts by creation time.
	/// </summary>
	protected List<SummonedPetFilterPopup.FilterEnum> filterList = new List<SummonedPetFilterPopup.FilterEnum>((SummonedPetFilterPopup.FilterEnum[])Enum.GetValues(typeof(SummonedPetFilterPopup.FilterEnum)));
	protected List<SummonedPetFilterPopup.SortingEnum> sortList = new List<SummonedPetFilterPopup.SortingEnum> { SummonedPetFilterPopup.SortingEnum.CreateTime };
	/// <summary>
	/// An array position is a property or clan id minus one. For example, id 1 gives fire and id 4
	/// gives thunder (see filterOf).
	/// </summary>
	static readonly SummonedPetFilterPopup.FilterEnum[] propertyFilters = { SummonedPetFilterPopup.FilterEnum.fire, SummonedPetFilterPopup.FilterEnum.water, SummonedPetFilterPopup.FilterEnum.wind, SummonedPetFilterPopup.FilterEnum.thunder, SummonedPetFilterPopup.FilterEnum.nihility };
	static readonly SummonedPetFilterPopup.FilterEnum[] clanFilters = { SummonedPetFilterPopup.FilterEnum.human, SummonedPetFilterPopup.FilterEnum.nature, SummonedPetFilterPopup.FilterEnum.god, SummonedPetFilterPopup.FilterEnum.machine };
	/// <summary>
	/// The caller's own team list. It is refilled in place on confirm.
	/// </summary>
	protected List<PetSerializedData_v2> editedTeam;

	public CharacterBackpackMode Mode
	{
		get { return mode; }
		set { mode = value; }
	}

	public override void pageSignature()
	{
		signature = PageSignature.CharacterBackpackPage;
	}

	public void setupPetListOutMode(bool summoned)
	{
		Mode = summoned ? CharacterBackpackMode.SummonedPetList : CharacterBackpackMode.NonSummonedPetList;
	}

	public void setupOnePetMode(bool selectOne = false)
	{
		Mode = CharacterBackpackMode.OnePetSelection;
		this.selectOne = selectOne;
	}

	public void setupTeamMode(List<PetSerializedData_v2> teamPets, int teamID, bool isPVP, bool isExplore)
	{
		Mode = CharacterBackpackMode.TeamSelection;
		isPVPTeam = isPVP;
		editedTeam = teamPets;
		// Both sets are cleared first, so a reused page carries no picks or locks from an earlier
		// team.
		selectedSerials.Clear();
		if (teamPets != null)
			foreach (PetSerializedData_v2 pet in teamPets)
				selectedSerials.Add(pet.SerialId);
		// explore pets stay out of the other teams, and the other teams' pets out of the explore team
		lockedSerials.Clear();
		List<PlayerBattleTeam> teams = MainGameController.RunningGame.playerInfo.battleTeams;
		// Team index 7 is locked for every other team, and an explore pick locks every other team.
		// For example, editing team 2 locks only team 7's pets, while editing team 7 as explore
		// locks all the rest.
		for (int i = 0; i < teams.Count; i++)
			if (i != teamID && (isExplore || i == 7))
				foreach (PetSerializedData_v2 pet in teams[i].PetList)
					lockedSerials.Add(pet.SerialId);
	}

	public override void TitleBarBeforeIn()
	{
		base.TitleBarBeforeIn();
		// The god modes keep the default title bar, with no sort/filter button.
		if (mode == CharacterBackpackMode.AllGodBackpack || mode == CharacterBackpackMode.GodOneShootSelection) return;
		// The button label shows the first sort key.
		NavBar.shardedNavBar.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, SummonedPetFilterPopup.StringBySortingEnum(sortList[0]), false);
		NavBar.shardedNavBar.sortFilterButton.openSortFilter = OpenSortFilterPopup;
	}

	protected void OpenSortFilterPopup(PopupPageContainer popup)
	{
		SummonedPetFilterPopup selectPopup = popup as SummonedPetFilterPopup;
		selectPopup.importSortFilterData(filterList, sortList);
		// When the popup closes, its choices replace both lists and the shown list is rebuilt with
		// them.
		selectPopup.OnSortingFilterColsed = (filters, sorts) =>
		{
			filterList = filters;
			sortList = sorts;
			_petScrollModule.SetDataList(petDataList());
		};
	}

	/// <summary>
	/// Maps a 1-based id to its filter. An id of 0, a negative id or one past the end falls back to
	/// other; for example, id 6 with propertyFilters gives other.
	/// </summary>
	protected static SummonedPetFilterPopup.FilterEnum filterOf(SummonedPetFilterPopup.FilterEnum[] filters, int id, SummonedPetFilterPopup.FilterEnum other)
	{
		return id > 0 && id <= filters.Length ? filters[id - 1] : other;
	}

	protected List<object> petDataList()
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;
		List<CharacterBaseInfo_v2> pets = new List<CharacterBaseInfo_v2>();
		// Lists base infos of non-enemy pets whose pet_id matches no owned pet, so owning one copy
		// hides that pet_id.
		if (mode == CharacterBackpackMode.NonSummonedPetList)
		{
			title = "未召喚寵物";
			HashSet<string> owned = new HashSet<string>();
			foreach (PetSerializedData_v2 pet in me.PetList.Values)
				owned.Add(pet.pet_id);
			foreach (CharacterBaseInfo_v2 pet in ServerSettingManager.SharedManager.dict_AllPetBaseInfo.Values)
				if (!pet.is_enemy && !owned.Contains(pet.pet_id))
					pets.Add(pet);
		}
		else
		{
			// OnePetSelection uses the picking title only when a tap will pick, that is when
			// selectOne or profile is set.
			title = mode == CharacterBackpackMode.TeamSelection ? "選擇隊伍寵物" : mode == CharacterBackpackMode.OnePetSelection && (selectOne || profile != null) ? "選擇寵物" : "寵物";
			foreach (PetSerializedData_v2 pet in me.PetList.Values)
				pets.Add(pet);
		}
		// A pet stays only if both its first property and its first clan map to enabled filters. A
		// pet with no property counts as fire and one with no clan as unknown, so turning fire off
		// also hides pets with no property.
		pets = pets.FindAll(pet => filterList.Contains(filterOf(propertyFilters, pet.PropertyList.Count > 0 ? pet.PropertyList[0].ID : 0, SummonedPetFilterPopup.FilterEnum.fire))
			&& filterList.Contains(filterOf(clanFilters, pet.ClanList.Count > 0 ? pet.ClanList[0].ID : 0, SummonedPetFilterPopup.FilterEnum.unknown)));
		pets.Sort(new PetComparer(sortList));
		return pets.ConvertAll(pet => (object)pet);
	}

	protected override IEnumerator loading()
	{
		yield return null; // the opener sets the mode after pushing the page
		List<object> dataList = petDataList();
		// Only a team pick has a confirm button. The other modes act on the tap itself.
		btn_confirm.gameObject.SetActive(mode == CharacterBackpackMode.TeamSelection);

		// The pool is sized before the data is set. For example, 25 pets give 25 and 200 pets give
		// 60.
		yield return StartCoroutine(_petScrollModule.initPool(Math.Min(dataList.Count, petCellDisplayLimit), scrollingUpdate_PetCell, 4, 2));
		_petScrollModule.SetDataList(dataList);
		myDragScroll.TargetScrollView = petScrollView;
		myDragScroll.resizeCollisionBox();
	}

	// back from a pet's detail: its level, stars or summoning show in the list
	public override void WillBeBack()
	{
		base.WillBeBack();
		_petScrollModule.SetDataList(petDataList());
	}

	protected void scrollingUpdate_PetCell(GameObject go, object data)
	{
		CharacterBaseInfo_v2 pet = (CharacterBaseInfo_v2)data;
		PetIconController_v2 icon = go.GetComponent<PetIconController_v2>();
		bool team = mode == CharacterBackpackMode.TeamSelection;
		// Pets with no serial data are unowned base infos and show as non-summoned. Team mode
		// shows selection icons, and the last argument is true only for a PVP team pick.
		icon.setupIcon(pet, pet.SerialPetData == null ? PetIconController_v2.Mode.PetNonSummon : team ? PetIconController_v2.Mode.Selection : PetIconController_v2.Mode.Normal, isPVPTeam && team);
		// Outside team mode every icon is enabled and the serial is never read. This matters for
		// unowned pets, whose SerialPetData is null.
		icon.IsEnabled = !team || !lockedSerials.Contains(pet.SerialPetData.SerialId);
		icon.IsSelected = team && selectedSerials.Contains(pet.SerialPetData.SerialId);
		icon._iconClicked = OnPetClicked;
	}

	protected virtual void OnPetClicked(PetIconController_v2 icon)
	{
		CharacterBaseInfo_v2 pet = icon.PetData;
		if (mode == CharacterBackpackMode.TeamSelection)
		{
			string serial = pet.SerialPetData.SerialId;
			// A pet the icon does not allow only plays the blocked sound. Otherwise Remove both
			// tests and unpicks, so a second tap on a picked pet clears it.
			if (!icon.CanSelect)
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
			else if (selectedSerials.Remove(serial))
				icon.IsSelected = false;
			else if (selectedSerials.Count < teamPetLimit)
			{
				// Reached only while fewer than four are picked.
				selectedSerials.Add(serial);
				icon.IsSelected = true;
			}
		}
		else if (mode == CharacterBackpackMode.OnePetSelection && profile != null)
			setLeader(pet.SerialPetData);
		else if (mode == CharacterBackpackMode.OnePetSelection && selectOne)
			confirm(new List<CharacterBaseInfo_v2> { pet });
		else
			showDetail(pet);
	}

	public void OnClick_Confirm()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		PlayerData me = MainGameController.RunningGame.playerInfo;
		List<CharacterBaseInfo_v2> team = new List<CharacterBaseInfo_v2>();
		// Serials missing from the player's pet list are skipped, so the team can come out shorter
		// than the picks.
		foreach (string serial in selectedSerials)
			if (me.PetList.ContainsKey(serial))
				team.Add(me.PetList[serial]);
		// the picked pets become the team; the team page sends changed teams
		if (mode == CharacterBackpackMode.TeamSelection && editedTeam != null && teaminfo != null)
		{
			// Filled in place, so the list passed to setupTeamMode holds the new members.
			// onTeamSwaped then gets this team's id.
			editedTeam.Clear();
			foreach (CharacterBaseInfo_v2 pet in team)
				editedTeam.Add(pet.SerialPetData);
			if (teaminfo.onTeamSwaped != null)
				teaminfo.onTeamSwaped(teaminfo.teamID);
		}
		confirm(team);
	}

	protected void confirm(List<CharacterBaseInfo_v2> pets)
	{
		// Going back is requested before confirmSelection is called.
		MainGameController.RunningGame.pageManager.OnBackButtonTapped();
		if (confirmSelection != null)
			confirmSelection(pets);
	}

	protected void setLeader(PetSerializedData_v2 pet)
	{
		// profile is cleared afterwards, so a later tap on a reused page no longer sets a leader.
		profile.parent.SetLeader(pet.SerialId);
		profile = null;
		MainGameController.RunningGame.pageManager.OnBackButtonTapped();
	}

	protected void showDetail(CharacterBaseInfo_v2 pet)
	{
		PetDetailPage_v2 detail = MainSceneController.Instance.GetPetDetail().GetComponent<PetDetailPage_v2>();
		// Owned pets open in summoned mode and base infos in non-summoned mode.
		detail.changeMode(pet.SerialPetData != null ? PetDetailPage_v2.DisplayMode.SummonedPet : PetDetailPage_v2.DisplayMode.NonSummonPet);
		detail.importData(pet, true);
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(detail, this.transform, true);
	}

	protected void tutorialCheck()
	{
		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		// The finger is shown only in the two god pet tutorial steps, and only once a banner has
		// been recorded.
		if (_latestGodPetBanner != null && (step == TutorialStepID.GodPetSummon || step == TutorialStepID.GodPetAddTeam))
			MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(_latestGodPetBanner.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
	}
}
