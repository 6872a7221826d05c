/*
 * Scripts a tutorial battle that introduces a god pet. AnaysisBattle keeps the first entry of
 * battle_pet_god_list, and LoadBattle builds that god hidden and hands it to core while the god
 * ball stays disabled. ShowGuides unlocks the ball in wave 2 from round 2. In that phase blocks
 * cannot be picked and godAppear stops pet icon clicks, so the god skill is the only action left.
 */
using UnityEngine;
using GameEngine_Pet.Skill;
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;

public class BattleMode_Guide992 : BattleMode_Guide
{
	//override
	
	public override int SpecialPerBlocks
	{
		get { return Config.specialPerBlocks; }
	}
	
	public override int SpecialPerCombo
	{
		get { return Config.specialPerCombo; }
	}
	
	public override bool DisablePetIconClick
	{
		get { return godAppear; }
	}
	
	protected GameEngine_Pet.GodSerializedData godData;
	
	protected override IEnumerator AnaysisBattle(JSONNode response)
	{
		yield return StartCoroutine(base.AnaysisBattle(response));
		
		// Only index 0 is read. A missing or empty list leaves godData null, and LoadBattle then
		// skips the god.
		if (response["battle_pet_god_list"] != null && response["battle_pet_god_list"].Count > 0) {
			godData = ReadGodData(response["battle_pet_god_list"][0]);
		}
	}
	
	public override IEnumerator LoadBattle()
	{
		yield return StartCoroutine(base.LoadBattle());
		
		if (godData != null) {
			bool waitCreateGod = true;
			Pet god = null;
			
			// createGodPanelObject reports through a callback, so the coroutine polls
			// waitCreateGod each frame until the hidden god exists.
			core.createGodPanelObject(godData, true, (PetPanel value) => {
				PetPanel godPanel = value;
				godPanel.gameObject.SetActive(false);
				godPanel.setStandByPostion(new Vector3(0, 0, 50));
				god = godPanel._petObject.GetComponent<Pet>();
				god.gameObject.ResetRenderOrder(10);
				
				waitCreateGod = false;
			});
			
			while (waitCreateGod) yield return null;
			
			core._godPet = god;
		}
		
		StrategyBall godBall = core.godball;
		// The ball is disabled whether or not a god was built; ShowGuides enables it later.
		godBall.IsEnabled = false;
	}
	
	//fake blocks
	
	private bool godAppear;
	
	internal override void FakeBlocks(int wave, int round, int moveRound)
	{
	}
	
	//step control
	
	internal override void ShowGuides(int wave, int round, int moveRound)
	{
		if (wave == 1 && round == 1 && moveRound == 0) {
			core._canPlay = false;

			GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["3.00"], GuideDialogPosition.Bottom, () => {
				GuideDialog.DismissGuideText();

				core._canPlay = true;
				core.displayAvailableBlocks();
			});
		} else if (wave == 2 && round >= 2 && moveRound == 0) {
			// The ball receives the god's icon and skill, shown with a full cooldown, while the
			// god's own cooldown is zeroed, and a LvUp effect plays on the icon.
			core._canPlay = false;
			
			godAppear = true;
			GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["3.01.2"], GuideDialogPosition.Bottom, () => {
				GuideDialog.DismissGuideText();
				
				Pet god = core._godPet;
				StrategyBall godBall = core.godball;
				
				godBall.godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", godData.pet_id));
                godBall.PrimarySkillBranch.SetupSkill(god.runtimeSkill);
				godBall.IsEnabled = true;
                godBall.PrimarySkillBranch.FullCD();
				godBall.SetPrimarySkillActive(true);
				god.SetSkillCD(0);

				GameObject lvUp = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
				lvUp.transform.parent = godBall.godIcon.gameObject.transform;
				lvUp.transform.Reset();
				lvUp.ResetRenderOrder(5);
				
				SkeletonAnimation skeletonAnimation = lvUp.GetComponentInChildren<SkeletonAnimation>();
				
				if (skeletonAnimation != null) {
					SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
					skeletonAnimation.state.SetAnimation(0, "play", false);
					// Input returns only when the LvUp animation ends, after the finger points at
					// the god skill, and the effect object is destroyed at that point.
					skeletonAnimation.state.End += delegate(Spine.AnimationState state, int trackIndex){
						ShowFinger("GodPetPrimarySkill");
						
						core._canPlay = true;
						Destroy(lvUp);
					};
				}
			});
		} else {
			// Every other step drops the guided-cell filter and allows free play.
			ShowGuideBlocks = false;
			core._canPlay = true;
			core.displayAvailableBlocks();
		}
	}
	
	public override bool BlockAvailable(Block blk)
	{
		bool result = true;
		
		if (wave == 2 && round >= 2) {
			result = false;
		}
		
		return result && base.BlockAvailable(blk);
	}
	
	public override void BossEntry()
	{
		base.BossEntry();
		
		core._canPlay = false;

		// Input pauses while the boss entry text is shown.
		GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["3.01.1"], GuideDialogPosition.Bottom, () => {
			GuideDialog.DismissGuideText();
			core._canPlay = true;
			core.displayAvailableBlocks();
		});
	}
}
