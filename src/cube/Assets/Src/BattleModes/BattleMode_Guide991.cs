/*
 * Scripts a tutorial battle step by step, keyed on the wave, round and moveRound counters.
 * FakeBlocks queues fixed block sequences so the board fills the same way on every run.
 * BlockAvailable limits which cells can be picked, and BeforeBlocksDestroy rejects any match whose
 * size differs from the scripted one. ShowGuides, StepRound, AfterBlocksDestroy and SkillCastEnd
 * pause input through core._canPlay, chain guide dialogs, and turn input back on in the last
 * callback. DestroyThunder supplies fixed thunder targets during move 3 of wave 1 round 1.
 */
using UnityEngine;
using GameEngine_Pet.Skill;
using System.Collections.Generic;

public class BattleMode_Guide991 : BattleMode_Guide
{
	//override

	public override int StartBonusBlocks
	{
		get { return 0; }
	}

	public override bool DisablePetIconClick
	{
		// Pet icons cannot be tapped in waves 0 and 1; from wave 2, where StepRound introduces
		// skills, they can.
		get { return wave < 2; }
	}
	
	//fake blocks

	internal override void FakeBlocks(int wave, int round, int moveRound)
	{
		BlockType red = BlockType.COLOR_RED;
		BlockType blue = BlockType.COLOR_BLUE;
		BlockType green = BlockType.COLOR_GREEN;
		BlockType yellow = BlockType.COLOR_YELLOW;
		
		// Wave 0 queues five fixed sequences of seven types each, mixing plain colours with
		// pre-matched specials; after that, drops are queued only for the three scripted moves of
		// wave 1 round 1.
		if (wave == 0) {
			drops.Enqueue(BlockType.MATCHED_THUNDER2,blue,green,yellow,red,BlockType.MATCHED_3LINES,yellow);
			drops.Enqueue(red,yellow,BlockType.MATCHED_3LINES,green,BlockType.MATCHED_THUNDER1,yellow,red);
			drops.Enqueue(green,yellow,green,BlockType.MATCHED_2LINES,blue,yellow,red);
			drops.Enqueue(red,yellow,blue,red,green,green,red);
			drops.Enqueue(green,BlockType.MATCHED_BOMB1,green,green,red,blue,BlockType.MATCHED_BOMB1);
		} else if (wave == 1 && round == 1 && moveRound == 0) {
			drops.Enqueue(yellow, blue, blue);
		} else if (wave == 1 && round == 1 && moveRound == 1) {
			drops.Enqueue(yellow, red, red);
		} else if (wave == 1 && round == 1 && moveRound == 2) {
			// Move 2 queues a three-type sequence and then five longer ones; no other wave 1 move
			// and no wave 2 step queues anything here.
			drops.Enqueue(blue, BlockType.MATCHED_BOMB1, green);
			drops.Enqueue(red, blue, red, blue, green, yellow, green, blue, blue, red, green, red);
			drops.Enqueue(green, green, red, yellow, red, blue, blue, blue, yellow, red);
			drops.Enqueue(red, red, yellow, green, green, yellow, blue, green, yellow, blue, green, yellow, blue, yellow, red, yellow, yellow, green, red, red, yellow, red, yellow, blue, green, red, red, red);
			drops.Enqueue(green, red, red, yellow, green, blue, yellow, green, blue, red);
			drops.Enqueue(yellow, green, blue, blue, red, green, blue, blue, blue);
		}
	}

	/// <summary>
	/// Returning false rejects the match. During the scripted moves only the guided size passes: 3
	/// for moves 0 and 1, matching the three-cell columns BlockAvailable opens, and 5 for move 2,
	/// so a chain of 2 or 4 cells is refused. Every other state accepts any match.
	/// </summary>
	public override bool BeforeBlocksDestroy(List<Block> blocks)
	{
		if (wave == 1 && round == 1 && moveRound == 0) {
			return blocks.Count == 3;
		} else if (wave == 1 && round == 1 && moveRound == 1) {
			return blocks.Count == 3;
		} else if (wave == 1 && round == 1 && moveRound == 2) {
			return blocks.Count == 5;
		}

		return true;
	}
	
	//step control

	internal override void ShowGuides(int wave, int round, int moveRound)
	{
		// Input stays off until the second text closes, and only then are the finger and the
		// guided-cell filter applied.
		if (wave == 1 && round == 1 && moveRound == 0) {
			core._canPlay = false;
			
			// Called again inside the callback after ShowGuideBlocks changes, so the refresh runs
			// with the new flag.
			core.displayAvailableBlocks();
			
			GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["2.00.0"], GuideDialogPosition.Bottom, () => {
				
				GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["2.00.1"], GuideDialogPosition.Bottom, () => {
					
					GuideDialog.DismissGuideText();
					
					ShowFinger("Battle2Wave1Round1Move1");
					ShowGuideBlocks = true;
					
					core.displayAvailableBlocks();
					
					core._canPlay = true;
				});
			});
		} else if (wave == 1 && round == 1 && moveRound == 1) {
			// Move 1 has no dialog, so the finger, filter and input are applied at once.
			ShowFinger("Battle2Wave1Round1Move2");
			ShowGuideBlocks = true;
			
			core.displayAvailableBlocks();
			
			core._canPlay = true;
		} else if (wave == 1 && round == 1 && moveRound == 2) {
			core._canPlay = false;
			
			core.displayAvailableBlocks();
			
			GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["2.00.2"], GuideDialogPosition.Bottom, () => {
				
				GuideDialog.DismissGuideText();
				
				ShowFinger("Battle2Wave1Round1Move3");
				
				ShowGuideBlocks = true;
				
				core.displayAvailableBlocks();
				
				core._canPlay = true;
			});
		} else {
			// Outside the scripted moves the filter stays on only in waves 0 and 1, and input is
			// left off here.
			ShowGuideBlocks = wave < 2;
			
			core.displayAvailableBlocks();
			
			core._canPlay = false;
		}
	}

	//override

	public override void StepRound()
	{
		base.StepRound();
		
		// Wave 2 round 1 introduces skills. With ShowGuideBlocks set, BlockAvailable rejects every
		// cell in wave 2, so a pet skill is the only action left.
		if (wave == 2 && round == 1) {
			ShowGuideBlocks = true;
			
			core.displayAvailableBlocks();
			
			core._canPlay = false;
			
			GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["2.01.1"], GuideDialogPosition.Bottom, () => {
				
				GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["2.01.2"], GuideDialogPosition.Bottom, () => {
					
					GuideDialog.DismissGuideText();
					
					// Each player pet's cooldown is zeroed both on the Pet and on its battle icon,
					// and the icon leaves guide mode with its cooldown object shown, before
					// checkPlayerPetsSkillReady runs.
					foreach (Pet pet in core.GetPlayerTeam(false)) {
						pet.SetSkillCD(0);
						PetIconController_v2 petIcon = pet.battleIcon;
                        petIcon.SetSkillCDValue(0);
						petIcon.IsUserGuideMode = false;
						petIcon.BattleSkillCDObj.SetActive(true);
					}
                    core.checkPlayerPetsSkillReady();
					
					core.showTapFingerForSkillUserGuide();
					
					core._canPlay = true;
				});
			});
		}
	}

	public override bool BlockAvailable(Block blk)
	{
		bool result = true;
		
		// Limits apply only while ShowGuideBlocks is set. For example, move 2 opens just (1,0),
		// (1,1), (2,1), (3,2) and (4,2), the five cells BeforeBlocksDestroy expects.
		if (ShowGuideBlocks) {
			if (wave == 1 && round == 1 && moveRound == 0) {
				result = false;
				
				if (blk.x == 1 && blk.y == 1) result = true;
				if (blk.x == 1 && blk.y == 2) result = true;
				if (blk.x == 1 && blk.y == 3) result = true;
			}

			if (wave == 1 && round == 1 && moveRound == 1) {
				result = false;
				
				if (blk.x == 6 && blk.y == 1) result = true;
				if (blk.x == 6 && blk.y == 2) result = true;
				if (blk.x == 6 && blk.y == 3) result = true;
			}

			if (wave == 1 && round == 1 && moveRound == 2) {
				result = false;
				
				if (blk.x == 1 && blk.y == 0) result = true;
				if (blk.x == 1 && blk.y == 1) result = true;
				if (blk.x == 2 && blk.y == 1) result = true;
				if (blk.x == 3 && blk.y == 2) result = true;
				if (blk.x == 4 && blk.y == 2) result = true;
			}
			
			if (wave == 2) {
				result = false;
			}
		}
		
		// The base check still applies, so it can still reject an open cell.
		return result && base.BlockAvailable(blk);
	}
	
	public override bool AfterBlocksDestroy()
	{
		// At move 3 this replaces the base handling: it charges the player pets' attack and
		// explains it with a hole mask over one area.
		if (wave == 1 && round == 1 && moveRound == 3) {
			core.chargePlayerPetsAttack();
			core._canPlay = false;
			
			TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(-116, 22);
			TipsHoleMask.SharedHoleMask().HoleSize = new Vector2(600, 400);
			
			GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["2.00.3"], GuideDialogPosition.Bottom, () => {
				GuideDialog.DismissGuideText();
				
				Destroy(TipsHoleMask.SharedHoleMask().gameObject);
				
				core._canPlay = true;
				// The countdown callback does the turn bookkeeping itself. When no moves remain,
				// it decrements the turn and the enemy skill turns and refreshes the UI, then
				// starts the charged-attack finish with 0.5 and the current round.
				core.showMoveCountDownAnimation(delegate {
					if (moveRemain <= 0) {
						core.decreaseTurn();
						core.descreaseEnemyPetsSkillTurn();
						core.updateTurnUI();
					}
					core.StartCoroutine(core.OnFinishedChargingPlayerPetsAttack(0.5f, (int)round));
				});
			});
			
			// False skips base.AfterBlocksDestroy, leaving the callbacks above to continue the
			// battle.
			return false;
		}

		return base.AfterBlocksDestroy();
	}

	public override List<Block> DestroyThunder(Block blk)
	{
		GameSystem_LinkMatch otcore = core as GameSystem_LinkMatch;
		Block[,] blocks = otcore._tiles;
		List<Block> result = new List<Block>();

		if (wave == 1 && round == 1 && moveRound == 3) {
			// boomThunder counts every call. During move 3, a count of 0 yields four fixed tiles
			// and a count of 1 yields eight.
			if (boomThunder == 0) {
				result.Add(blocks[2,0]);
				result.Add(blocks[6,4]);
				result.Add(blocks[0,0]);
				result.Add(blocks[5,1]);
			}

			if (boomThunder == 1) {
				result.Add(blocks[6,4]);
				result.Add(blocks[1,0]);
				result.Add(blocks[4,0]);
				result.Add(blocks[5,1]);
				result.Add(blocks[1,4]);
				result.Add(blocks[0,0]);
				result.Add(blocks[2,2]);
				result.Add(blocks[0,1]);
			}
		}

		++boomThunder;

		// An empty list, in any other state or from a count of 2 on, falls back to the base
		// targets.
		if (result.Count > 0) return result;
		return base.DestroyThunder(blk);
	}

	private int boomThunder = 0;

	public override void SkillCastEnd(Pet pet)
	{
		base.SkillCastEnd(pet);
		
		// In wave 2 round 1, a cast by pet 1051 pauses input while the hole mask frames one spot
		// and two texts run. Any other pet's cast just shows the tap finger again.
		if (wave == 2 && round == 1) {
			if (pet.PetData.pet_id == "1051") {
				core._canPlay = false;
				
				TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(-240f, 50f);
				TipsHoleMask.SharedHoleMask().HoleSize = new Vector2(90, 90);
				
				GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["2.02.1"], GuideDialogPosition.Bottom, () => {
					
					Destroy(TipsHoleMask.SharedHoleMask().gameObject);
					
					GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["2.02.2"], GuideDialogPosition.Bottom, () => {
						
						GuideDialog.DismissGuideText();
						
						core._canPlay = true;
                        core.showTapFingerForSkillUserGuide();
					});
				});
			} else {
                core.showTapFingerForSkillUserGuide();
			}
		}
	}
}
