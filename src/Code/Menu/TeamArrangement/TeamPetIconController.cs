using UnityEngine;
using GameEngine_Pet;

// One pet slot of a team on the team page: the pet's team picture and level, or an empty slot; a tap hands the pet on.
public class TeamPetIconController : MonoBehaviour
{
	public delegate void IconClickedDelegate(PetSerializedData_v2 pet);
	public IconClickedDelegate onIconClicked;

	public UITexture pet2DTexture;
	public UILabel lb_level;
	public GameObject emptyIcon;
	public GameObject appearEffect;

	public bool disableEffect, InPvPMode, isTutorial;

	private PetSerializedData_v2 petData;
	private GodSerializedData godData;
	private TeamArrangementPage.TeamPageMode mode;

	public PetSerializedData_v2 PetData { get { return petData; } }

	public void setupIcon(PetSerializedData_v2 pet, GodSerializedData god, bool animate)
	{
		petData = pet;
		godData = god;
		pet2DTexture.mainTexture = pet != null ? AssetsManager.CreatePetTeamTextureWithPetId(pet.pet_id, pet.starData != null ? pet.starData.ID : -1) : null;
		lb_level.text = pet != null ? pet.LvDisplayString : string.Empty;
		emptyIcon.SetActive(pet == null);
		appearEffect.SetActive(pet != null && animate && !disableEffect);
	}

	public void setupMode(TeamArrangementPage.TeamPageMode mode)
	{
		this.mode = mode;
	}

	// The tutorial empties a slot to have it filled: it stays empty until the tutorial lets go of it.
	public void Reimport(bool animate)
	{
		setupIcon(isTutorial ? null : petData, godData, animate);
	}

	void OnClick()
	{
		if (onIconClicked != null) onIconClicked(petData);
	}
}
