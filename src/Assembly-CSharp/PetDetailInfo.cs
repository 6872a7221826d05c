/*
 * Fills a pet's detail panel from its serialized data when that data exists: levels, attack, HP,
 * recovery, and fragment progress toward the next star. When the data is null, it shows
 * placeholders instead. Stars beyond the server's star limit are hidden. The star-up button shows
 * only for a pet below the limit whose serial id is in the player's pet list. A fresh icon is
 * instantiated under the icon widget with most overlays switched off, and the pet is kept for the
 * skill popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetDetailInfo : MonoBehaviour
{
	public PetDetailPage_v2 detail;
	public UIWidget pet;
	public UIWidget icon;
	public UILabel levelCur;
	public UILabel levelMax;
	public UISprite raceIcon;
	public UILabel raceLabel;
	public UILabel atk;
	public UILabel hp;
	public UILabel rhp;
	public UIGrid starsGrid;
	public List<UISprite> stars;
	public UILabel fragmentCount;
	public UIProgressBar fragmentBar;
	public UIButton btnStarUp;
	private GameEngine_Pet.CharacterBaseInfo_v2 _pet;

	public void Set(GameEngine_Pet.CharacterBaseInfo_v2 pet)
	{
		GameEngine_Pet.PetSerializedData_v2 serialPetData = pet.SerialPetData;
		_pet = pet;
		bool flag = serialPetData != null;
		int pet_star_limit = ServerSettingManager.SharedManager.pet_star_limit;
		PetStarData petStarData = null;
		bool flag2 = false;
		if (flag)
		{
			levelCur.text = serialPetData.currentLv.ToString();
			levelMax.text = serialPetData.maxLv.ToString();
			atk.text = serialPetData.Attack.ToString();
			hp.text = serialPetData.FullHP.ToString();
			rhp.text = serialPetData.RecoveryHP.ToString();
			petStarData = serialPetData.starData;
			// At or past the limit there is nothing left to collect toward, so the count shows
			// localized max text with a full bar, and the button stays hidden.
			if (petStarData.ID >= pet_star_limit)
			{
				fragmentCount.text = Localization.Get("Dungeon_LevelMax");
				fragmentBar.value = 1f;
				flag2 = false;
			}
			else
			{
				int petSpiritNeeded = 
					ServerSettingManager.SharedManager.dict_AllPetRaritySettings[pet.rarity][petStarData.ID].PetSpiritNeeded;
				// In multi-draw mode the owned count and added fragments are both treated as 0, so
				// the text reads like 0/N with no bonus suffix.
				int num = ((!detail.isMultiDraw) ? pet.starSoul : 0);
				int num2 = ((!detail.isMultiDraw) ? detail._addedFragments : 0);
				string text = string.Format("{0}/{1}", num, petSpiritNeeded);
				if (num2 > 0)
				{
					text += string.Format("(+[AEFF00]{0}[-])", num2);
				}
				fragmentCount.text = text;
				// For example, 30 owned of 50 needed gives "30/50" and a bar of 0.6. Anything
				// above the need is clamped to a full bar.
				fragmentBar.value = Mathf.Clamp01((float)num / (float)petSpiritNeeded);
				flag2 = true;
			}
		}
		else
		{
			levelCur.text = "??";
			levelMax.text = "??";
			atk.text = "???";
			hp.text = "???";
			rhp.text = "???";
			// Without data, the star row is drawn from the star entry keyed by the limit.
			petStarData = ServerSettingManager.SharedManager.PetStarDataDict[pet_star_limit];
			fragmentCount.text = "--/--";
			fragmentBar.value = 0f;
		}
		GameEngine_Pet.PetClan petClan = pet.ClanList.At(0, GameEngine_Pet.PetClan.Get(0));
		raceIcon.spriteName = Utility.getClanSpriteName(petClan.ID);
		raceLabel.text = petClan.Clan;
		for (int i = 0; i < stars.Count; i++)
		{
			UISprite uISprite = stars[i];
			// With a limit of 5, stars 0 through 5 are shown (six in all), lit up to and including
			// the current star ID.
			uISprite.gameObject.SetActive(i < pet_star_limit + 1);
			uISprite.spriteName = ((i <= petStarData.ID) ? "Star" : "Star_Off");
		}
		starsGrid.Reposition();
		starsGrid.repositionNow = true;
		btnStarUp.gameObject.SetActive(flag && flag2 && 
			MainGameController.RunningGame.playerInfo.PetList.ContainsKey(pet.SerialPetData.SerialId));
		// Clearing old icons first keeps repeated Set calls from stacking copies.
		Utility.DestroyChildren(icon.transform);
		GameObject gameObject = Object.Instantiate(detail.prefabIcon);
		gameObject.transform.parent = icon.transform;
		gameObject.transform.Reset();
		PetIconController_v2 component = gameObject.GetComponent<PetIconController_v2>();
		component.setupIcon(pet, PetIconController_v2.Mode.Normal);
		component.rarity.gameObject.SetActive(false);
		component._isInUseLabel.gameObject.SetActive(false);
		component.promptRoot.gameObject.SetActive(false);
		component.lb_level.gameObject.SetActive(false);
		foreach (UISprite star in component.starList)
		{
			star.gameObject.SetActive(false);
		}
		Utility.AddRenderOrder(gameObject, 20, true);
	}

	public void OnClick_StarUp()
	{
	}

	public void ShowPetAllSkillLevel()
	{
		GameObject gameObject = CommonMethod.ShowPopUpPage(Resources.Load(
			"Prefabs/common/SkillDetailPopup") as GameObject, false);
		gameObject.GetComponent<SkillDetailPopupPage>().SetPetData(_pet.SerialPetData);
	}

	public void ShowStarUpInstruction()
	{
		Utility.ShowAlertMessageBox(Localization.Get("limitBreak"), 
			Localization.Get("limitBreakInstruction"), string.Empty, null, NGUIText.Alignment.Left);
	}
}
