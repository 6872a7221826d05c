using GameEngine_Pet;
using UnityEngine;

// A pet slot of a team plate: the pet's picture and level, empty when no pet; a tap hands the pet to the plate.
public class TeamPetIconController : MonoBehaviour
{
	public delegate void IconClickedDelegate(PetSerializedData_v2 pet);
	public IconClickedDelegate onIconClicked;

	public UITexture pet2DTexture;
	public ImageFromFile petLoader;
	public UILabel lb_level;
	public GameObject emptyMark;
	public bool disableEffect, InPvPMode, isTutorial;

	PetSerializedData_v2 petData;
	TeamArrangementPage.TeamPageMode mode;

	public PetSerializedData_v2 PetData { get { return petData; } }

	public void setupIcon(PetSerializedData_v2 pet, GodSerializedData god, bool immediately)
	{
		petData = pet;
		Reimport(!immediately);
	}

	public void setupMode(TeamArrangementPage.TeamPageMode mode)
	{
		this.mode = mode;
	}

	public void Reimport(bool animate = true)
	{
		emptyMark.SetActive(petData == null);
		pet2DTexture.gameObject.SetActive(petData != null);
		lb_level.gameObject.SetActive(petData != null);
		if (petData == null) return;
		petLoader.LoadTex(string.Format("/pets/Pet{0}/Pet{0}_Team.png", petData.pet_id));
		lb_level.text = "Lv." + petData.currentLv;
	}

	void OnClick()
	{
		if (isTutorial || onIconClicked == null) return;
		onIconClicked(petData);
	}
}
