using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;
using UnityEngine;

// The pet list page: the pets the player summoned (or not yet), or a list to pick one pet from, for the profile's leader,
// a coop slot or a team slot. Picking hands the pet to confirmSelection (the profile sets its leader) and goes back.
public class CharacterBackpackPage : PageControllerBase
{
	public enum CharacterBackpackMode { PetListOut, OnePetSelection, TeamSelection, AllGodBackpack, GodOneShootSelection }

	public delegate void ConfirmSelectionDelegate(List<CharacterBaseInfo_v2> selected);
	public ConfirmSelectionDelegate confirmSelection;

	public CharacterBackpackMode mode;
	public UIScrollModule _petScrollModule;
	public UIGrid godGrid;
	public UIScrollView godScrollView;
	public SymeniaDragScrollView myDragScroll;
	public ProfileInfo profile;
	public TeamInfoContainer teaminfo;

	protected bool summoned = true;
	protected List<PetSerializedData_v2> teamPets;
	protected GodBannerController _latestGodPetBanner;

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
		mode = CharacterBackpackMode.PetListOut;
		this.summoned = summoned;
	}

	public void setupOnePetMode(bool inCoop = false)
	{
		mode = CharacterBackpackMode.OnePetSelection;
		summoned = true;
	}

	public void setupTeamMode(List<PetSerializedData_v2> teamPets, int teamID, bool pvp, bool explore)
	{
		mode = CharacterBackpackMode.TeamSelection;
		summoned = true;
		this.teamPets = teamPets;
	}

	protected override IEnumerator loading()
	{
		title = Localization.Get(summoned ? "summonedPets" : "nonSummonedPets");
		PlayerData me = MainGameController.RunningGame.playerInfo;
		List<object> dataList = new List<object>();
		if (summoned)
		{
			foreach (PetSerializedData_v2 pet in me.PetList.Values)
				if (pet.starData != null && pet.starData.ID != -1 && (teamPets == null || !teamPets.Contains(pet))) dataList.Add(pet);
		}
		else
		{
			foreach (CharacterBaseInfo_v2 pet in ServerSettingManager.SharedManager.dict_AllPetBaseInfo.Values)
				if (!me.PetIdMap.ContainsKey(pet.pet_id)) dataList.Add(pet);
		}
		if (_petScrollModule.elementPool.Count == 0)
			yield return StartCoroutine(_petScrollModule.initPool(dataList.Count, UpdatePetCell, 4, 2));
		_petScrollModule.SetDataList(dataList);
	}

	protected void UpdatePetCell(GameObject go, object data)
	{
		PetIconController_v2 icon = go.GetComponent<PetIconController_v2>();
		PetSerializedData_v2 pet = data as PetSerializedData_v2;
		if (pet != null)
			icon.setupIcon(pet, PetIconController_v2.Mode.Normal, false, true);
		else
			icon.setupIcon((CharacterBaseInfo_v2)data, PetIconController_v2.Mode.PetNonSummon, false, true);
		icon._iconClicked = OnPetClicked;
	}

	protected void OnPetClicked(PetIconController_v2 icon)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (mode == CharacterBackpackMode.PetListOut) return;
		List<CharacterBaseInfo_v2> selected = new List<CharacterBaseInfo_v2> { icon.PetData };
		if (profile != null && icon.SerializedPetData != null)
		{
			profile.leader = icon.SerializedPetData.SerialId;
			profile.parent.SetLeader(profile.leader);
			profile = null;
		}
		if (confirmSelection != null) confirmSelection(selected);
		confirmSelection = null;
		MainGameController.RunningGame.pageManager.OnBackButtonTapped();
	}

	// While the tutorial asks to summon a god or put one in a team, the finger points at that god's banner.
	protected void tutorialCheck()
	{
		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		if ((step == TutorialStepID.GodPetSummon || step == TutorialStepID.GodPetAddTeam) && _latestGodPetBanner != null)
			MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(_latestGodPetBanner.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
	}
}
