/*
 * Shows a popup with a pet's fragment progress before and after a pending gain. Setup reads the
 * current count and the amount needed for the pet's rarity and star, fills the labels and bar, and
 * starts a coroutine. After one second the coroutine animates the count and bar to the new total,
 * and after another second it shows either the close button or the next-step button. NextStep
 * closes the popup and then runs the stored callback.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using GameEngine_Pet;

public class FragmentCollectTips : PopupPageContainer
{

	public UIButtonModule m_CloseBtnModule;
	public UIButtonModule m_NextStepBtnModule;
	public AnimatedProgressBar m_ProgressBar;
	public NumberLabel m_CurrentFragmentLabel;
	public UILabel     m_MaxFragmentLabel;
	public UILabel     m_collectLabel;
	public UILabel     m_MSgLabel1;
	public UILabel     m_MSgLabel2;
 
	public delegate void NextStepDelegate();

	NextStepDelegate nextStepFunc;
	private int currentSoul;
	private int needSoul;
	private int currentGetAmount;

	public void Setup(CharacterBaseInfo_v2 petData, int currentGetAmount, NextStepDelegate nextStepFunc = null)
	{
		this.nextStepFunc = nextStepFunc;
		// Looks up by rarity, then by star ID; a pet with no SerialPetData uses -1 as the star
		// key.
		PetRaritySetting raritySetting = ServerSettingManager.SharedManager.dict_AllPetRaritySettings[petData.rarity][petData.SerialPetData != null ? petData.SerialPetData.starData.ID : -1];
		currentSoul = petData.starSoul;
		needSoul = raritySetting.PetSpiritNeeded;
		this.currentGetAmount = currentGetAmount;
		m_CurrentFragmentLabel.setNumber(currentSoul);
		m_MaxFragmentLabel.text = "/" + needSoul;
		// 1f forces float division, so 3 of 10 gives 0.3 instead of integer 0.
		m_ProgressBar.setProgress(1f * currentSoul / needSoul);
		m_collectLabel.text = "收集進度[04FE00](+" + currentGetAmount + ")[-]";
		m_MSgLabel1.text = "成功通關將獲得 [6BFF66]" + currentGetAmount + "[-] 個" + petData.Name + "碎片";
		m_MSgLabel2.text = needSoul.ToString();
		StartCoroutine (ProgressBarAnimation ());
	}

	IEnumerator ProgressBarAnimation()
	{
		yield return new WaitForSeconds (1);
		int updateSoul = currentSoul + currentGetAmount;
		m_CurrentFragmentLabel.setNumberTo(updateSoul, SoundManger.SoundEffectType.None);
		// The second argument is the rise from the old ratio: with 3 held, 2 gained and 10 needed
		// it is 0.5 − 0.3 = 0.2.
		m_ProgressBar.setProgress(1f * updateSoul / needSoul, 1f * updateSoul / needSoul - 1f* currentSoul/needSoul);
		yield return new WaitForSeconds (1);
		// Exactly one button shows: reaching or passing needSoul hides close and shows next step.
		m_CloseBtnModule.gameObject.SetActive (updateSoul < needSoul);
		m_NextStepBtnModule.gameObject.SetActive (updateSoul >= needSoul);
	}

	public void NextStep()
	{
		OnClose();
		if (nextStepFunc != null)
		{
			nextStepFunc();
		}
	}

	string RareLabel(int star)
	{
		switch (star)
		{
			case 1:
				return "R ";
			case 2:
				return "SR ";
			case 3:
				return "SSR ";
			case 4:
				return "UR ";
			default:
				return "N ";
		}
	}

	string RareLabel(Rarity rarity)
	{
		switch (rarity)
		{
			case Rarity.R:
				return "R ";
			case Rarity.SR:
				return "SR ";
			case Rarity.SSR:
				return "SSR ";
			case Rarity.UR:
				return "UR ";
			default:
				return "N ";
		}
	}


}
