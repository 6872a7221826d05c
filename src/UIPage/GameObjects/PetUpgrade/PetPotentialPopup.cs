/*
 * Shows a pet's potential skills in one solid passive slot and two succinct slots.
 * setUpTargetPetSkillInfo locks all three slots and hooks both succinct slots to succinctPSkill.
 * It then fills the solid slot when the pet's star data opens it, and shows the player's stone
 * count. A tap on a replace button in a succinct slot opens a confirmation popup with the stone
 * cost for that mode, and the confirmation reports back to onConfirmSuccinctSkill. OnClick_Show
 * and OnClick_Hide play the scale and alpha tweens forward or in reverse around a 0.15 s wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetPotentialPopup : PopupPageContainer {

	#region inspector variables
	public PetDetailPage_v2 parent;
	
	[SerializeField] protected UILabel lb_SuccinctStoneAmount;

    [SerializeField] protected UITable pSkill_table;
    [SerializeField] protected PetPotentialSkillContainer solidPSkill;
    [SerializeField] protected PetPotentialSkillContainer _1stSuccinctPSkill;
	[SerializeField] protected PetPotentialSkillContainer _2ndSuccinctPSkill;
	
	[SerializeField] protected GameObject succinctSkillConfirmPrefab;

	public TweenAlpha popAlpha;
	public TweenScale popScale;
	
	#endregion


	#region class scope variables
	/// <summary>
	/// Set only when setup receives non-null data; otherwise the previous value stays.
	/// </summary>
	protected GameEngine_Pet.PetSerializedData_v2 petData;

	#endregion


	#region properties
	/// <summary>
	/// Returns 0 when no player info is loaded.
	/// </summary>
	protected int PlayerSuccinctStone {
		get {
			if (MainGameController.RunningGame.playerInfo != null) {
				return MainGameController.RunningGame.playerInfo.SuccinctStoneAmount;
			}
			return 0;
		}
	}
	#endregion


	public void setUpTargetPetSkillInfo(GameEngine_Pet.PetSerializedData_v2 petData) {
		//先讓技能選項都上鎖
        solidPSkill.IsLock = true;
        // The succinct slots stay locked here; only the solid slot can be unlocked by this method.
        _1stSuccinctPSkill.IsLock = true;
        _2ndSuccinctPSkill.IsLock = true;

        // The handler is assigned rather than added, so calling setup again does not fire it
        // twice.
        _1stSuccinctPSkill.sccinctSkillClicked = succinctPSkill;
        _2ndSuccinctPSkill.sccinctSkillClicked = succinctPSkill;

		//跟設定技能
		if(petData != null) {
            this.petData = petData;
			
			//對應技能開轉規則，顯示相對應的技能選項
			if(petData.starData.IsSolidSkillOpen && petData.SolidPassiveSkill != null) {
                // Requires both the open flag and an actual skill; otherwise the solid slot stays
                // locked.
                solidPSkill.importSkill(petData.SolidPassiveSkill);
			}
			
			//顯示當前持有簡潔石量
			lb_SuccinctStoneAmount.text = this.PlayerSuccinctStone.ToString();
		}
	}
	
	#region eventHandlers
	/// <summary>
	/// Things to do once a succinct skill is clicked
	/// </summary>
	/// <param name="sender">the Succinct skill Object that is clicked</param>
	/// <param name="mode">which button that is clicked</param>
	protected void succinctPSkill(PetPotentialSkillContainer sender, ReplayerSkillMode mode) {
		if (sender != null) {

			Utility.Trace(string.Format("[{0}] clicked in {1}", sender.name, mode.ToString()));
			
			/*判斷只要更換數值所需要的簡潔石數量 */
			int useableSuccinctStone = 0;
			// ValueOnly costs 16 stones and WholeSkill costs 8, the same numbers
			// PetPotentialSkillContainer prints on its buttons.
			if (mode == ReplayerSkillMode.ValueOnly) {
				useableSuccinctStone = 16;
			} else if (mode == ReplayerSkillMode.WholeSkill) {
				useableSuccinctStone = 8;
			}

			GameObject confirmMessage = CommonMethod.ShowPopUpPage(succinctSkillConfirmPrefab);
			SuccinctSkillConfirmPopup entity = confirmMessage.GetComponent<SuccinctSkillConfirmPopup>();
			entity.Reorder(220);
			if (entity != null) {
				// The confirmation receives the slot's skill, cost, mode and skill type sprite
				// name.
				entity.setupConfirmInfo(sender.MySkillInfo ,useableSuccinctStone, mode, sender.skillTypeSprite.spriteName);
				entity.onConfirmed = onConfirmSuccinctSkill;
			}
		}
	}

	/// <summary>
    /// the delegate that will be called to make the server do something
    /// </summary>
	protected void onConfirmSuccinctSkill(GameEngine_Pet.Skill.SkillInfo_v2 targetSkill, ReplayerSkillMode mode) {
	}

	#endregion


	#region Show & Hide

	/// <summary>
	/// 使用預設的方式秀出
	/// </summary>
	public void OnClick_Show() {

        gameObject.SetActive(true);
        Utility.ResetRenderOrder(gameObject, 100);

        StartCoroutine(PopupOpen());
    }

	/// <summary>
	/// 秀出
	/// </summary>
	public IEnumerator PopupOpen() {

		// Tweens start at once. The table is repositioned only after the 0.15 s wait.
		popScale.PlayForward();
		popAlpha.PlayForward();

        yield return new WaitForSeconds(0.15f);

        pSkill_table.Reposition();
    }

	/// <summary>
	/// 使用預設的方式移除
	/// </summary>
	public void OnClick_Hide() {

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);

        StartCoroutine(PopupClose());
    }

	/// <summary>
	/// 移除
	/// </summary>
	public IEnumerator PopupClose() {

        // The reverse tweens play during the 0.15 s wait before the object is deactivated.
        popScale.PlayReverse();
        popAlpha.PlayReverse();

        yield return new WaitForSeconds(0.15f);
        gameObject.SetActive(false);
    }

	#endregion
	
	/// <summary>
	/// WholeSkill replaces the whole skill; ValueOnly changes only its value.
	/// </summary>
	public enum ReplayerSkillMode {
		WholeSkill = 0,
		ValueOnly = 1
	}

}
