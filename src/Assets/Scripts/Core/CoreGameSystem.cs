/*
 * Works out battle damage and runs the end-of-battle flows. Normal attacks and skills each produce
 * a CurrentRoundAttack. calculateFinalDamage then takes that value and applies passive skills,
 * buffs, raid buffs, the block-property factor and any splitting across targets. Enemy blocks are
 * handled here too: type 411 blocks are destroyed and replaced, and type 401 blocks start a death
 * sequence. Both share the Spine Event handler. GameOver can offer a paid revive through AskEaster
 * before the battle ends, and GameClear waits for co-op server signals before it ends the battle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Spine;
using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using LitJson;
using SimpleJSON;

public partial class CoreGameSystem : MonoBehaviour
{
	/// <summary>
	/// Starts from x of the round attack. Each buff gets that same unmodified value, so buffs add
	/// up linearly instead of compounding. The result is clamped at 0 before the block factor and
	/// floored with a minimum of 1 at the end. If sender or target is null, nothing is applied and
	/// 1 is returned. A miss from calculateCurrentTurnNormalDamage (x 0, y 1) also ends as 1.
	/// </summary>
	protected int calculateFinalDamage(CurrentRoundAttack currentRoundAttack, Pet targetPet, Pet sender)
	{
		float result = 0;

		if (sender != null && targetPet != null)
		{
			// Pet passives and the god's single solid passive are checked together as one list.
			List<SkillInfo_v2> checkSkills = new List<SkillInfo_v2>();

			if (sender.PetData != null && sender.PetData.PassiveSkills != null)
			{
				checkSkills.AddRange(sender.PetData.PassiveSkills);
			}

			if (sender.GodData != null && sender.GodData.SolidPassiveSkills != null)
			{
				checkSkills.Add(sender.GodData.SolidPassiveSkills);
			}

			foreach (SkillInfo_v2 skill in checkSkills)
			{
				foreach (SkillProperty_v2 prop in skill.Properties)
				{
					// Each matching condition applies prop.Affects to the sender again. So a
					// property whose two conditions both match applies its affects twice.
					foreach (EffectProperty_v2 cond in prop.Conditions)
					{
						// Target Property Tile
						if (cond.Type.ID == EPetSkill.SKILL_TYPE_TARGET_PROPERTY_PET)
						{
							if (SCC107(cond, targetPet))
							{
								checkAffectProperties(sender, prop.Affects, true, false);
							}
						}

						if (cond.Type.ID == EPetSkill.SKILL_TYPE_ATTACK_EXCLUDE_PET)
						{
							if (SCC103(cond, targetPet))
							{
								checkAffectProperties(sender, prop.Affects, true, false);
							}
						}
					}
				}
			}

			// Captured before any buff changes result, so every GetAttack and GetDelta call below
			// is based on the raw value.
			float attack = (float)currentRoundAttack.x;
			result = attack;
			
			#region Block Property Factor
			BlockType attackProperty = (BlockType)currentRoundAttack.z.Value;
		    BlockType playerProperty = targetPet.GetProperty(true);

			// Must run before the target-buff loop. A sender holding BuffNoDebuff turns off the
			// target's Down buffs for this hit, even if the skill allowed them.
			currentRoundAttack.couldTargetDeBuff &= !(sender.AnyBuff<BuffNoDebuff>());
			foreach (BuffAttackDamage atk in sender.GetAllBuffs<BuffAttackDamage>())
			{
				if (atk is BuffAttackDamage.Up)
				{
					if (currentRoundAttack.couldSelfBuff)
					{
						result += atk.GetAttack(attack, playerProperty);
					}
				}
				else if (atk is BuffAttackDamage.Down)
				{
					if (currentRoundAttack.couldSelfDeBuff)
					{
						result -= atk.GetAttack(attack, playerProperty);
					}
				}
			}
			
			foreach (BuffSelfDamage atk in targetPet.GetAllBuffs<BuffSelfDamage>())
			{
				if (atk is BuffSelfDamage.Up)
				{
					if (currentRoundAttack.couldTargetBuff)
					{
						result += atk.GetAttack(attack, attackProperty);
					}
				}
				else if (atk is BuffSelfDamage.Down)
				{
					if (currentRoundAttack.couldTargetDeBuff)
					{
						result -= atk.GetAttack(attack, attackProperty);
					}
				}
			}

            // Raid buffs apply only in guild boss mode and ignore the couldSelf/couldTarget flags.
            if (IsGuildBoss)
            {
                var b = modeGuildBoss;
                foreach (var rab in b.GetRaidBuffs<RaidDamage.Up>())
                {
                    result += rab.GetDelta(attack, attackProperty);
                }
                foreach (var rab in b.GetRaidBuffs<RaidDamage.Down>())
                {
                    result -= rab.GetDelta(attack, attackProperty);
                }
            }

            // Clamping before the factor keeps a negative total from being multiplied by it.
            if (result < 0f)
			{
				result = 0f;
			}

			// The property factor is skipped for a zero result and whenever y is not 0.
			if (result > 0f && currentRoundAttack.y == 0)
			{
				result *= BlockFactor.DamageFactor(attackProperty, playerProperty);
			}
			
			// For example, 300 against three entries in attackTargets becomes 100 before flooring.
			if (Config.attackShareDamage)
            {
                result /= sender.attackTargets.Count;
            }
			#endregion Block Property Factor
		}

		if (result < 1f)
		{
			result = 1f;
		}
		
		return Mathf.FloorToInt(result);
	}

	/// <summary>
	/// Starts from Config.comboDamageMultiple and passes the running value through each
	/// BlockComboMultiple buff in turn. A later buff therefore receives whatever the earlier ones
	/// returned.
	/// </summary>
	public float GetComboMultiple(int combo)
	{
		var result = Config.comboDamageMultiple;
		foreach (var b in GetAllBlockDestroyBuffs())
		{
			if (b is BlockComboMultiple)
			{
				result = ((BlockComboMultiple)b).GetComboMultiple(combo, result);
			}
		}
		return result;
	}

	/// <summary>
	/// The returned x is the pet's attack after raid addons, the dark factor, block count and combo
	/// scaling, plus a flat bonus, with a minimum of 1. A darkened pet can instead return the miss
	/// record.
	/// </summary>
	protected CurrentRoundAttack calculateCurrentTurnNormalDamage(Pet pet, int blockDestroyed = 3, bool forAttack = true)
	{
		BlockType atpt = pet.GetProperty(true);
		
		// When the "Miss" roll comes out under 50, the returned record has x 0 and y 1. In
		// calculateFinalDamage that skips the block factor and yields the minimum of 1.
		if (pet.negative.Darkening && _arcR.Next((int)100, "Miss") < 50)
		{
			return new CurrentRoundAttack
			{
				x = { Value = 0f },
				y = { Value = 1, },
				z = { Value = (int)atpt, }
			};
		}

		var damage = pet.GetAttack(true, atpt);

		if (IsGuildBoss)
		{
			var b = modeGuildBoss;
			var t = 0f;
			// Every RaidAbility.Attack addon is computed from the same pre-addon damage and
			// summed, then added once.
			foreach (var rab in b.GetRaidBuffs<RaidAbility>())
			{
				if (rab is RaidAbility.Attack)
				{
					t += rab.GetAddon(damage, pet.GetClan(true).ID, (int)atpt);
				}
			}
			
			damage += t;
		}
		
		// Applies only to the player's own dark pets outside PvP.
		if (!IsPVPBattle && !pet.IsEnemy && atpt == BlockType.COLOR_DARK)
		{
			damage *= ECoreGame.DARK_PET_DAMAGE_FACTOR;
		}
		
		// Damage scales with blocks destroyed relative to 3. With 2 blocks, damage is multiplied
		// by 2/3. With 5 blocks, it is multiplied by 1 + 2 × Config.blockDamageOver3.
		if (blockDestroyed < 3)
		{
			damage *= blockDestroyed / 3f;
		}
		else if (blockDestroyed > 3)
		{
			damage *= 1f + (blockDestroyed - 3) * Config.blockDamageOver3;
		}

		if (pet.IsPlayer)
		{
			var combo = (int)Mode.combo;
			var factor = GetComboMultiple(combo);
			// For example, combo 4 multiplies damage by 1 + 3 × factor. Combo 0 or 1 leaves it
			// unchanged. Only player pets get combo scaling.
			if (combo > 1)
			{
				damage *= (1f + (combo - 1) * factor);
			}
		}

		float AttackBonus = 0f;

		// x of the pet's current normal attack is added after every multiplier, so it is never
		// scaled by combo or block count.
		if (pet.CurrentNormalAttack != null)
		{
			// Check if there is buff
			AttackBonus = (float)pet.CurrentNormalAttack.x;
		}

		return new CurrentRoundAttack
		{
			x = { Value = Mathf.Max(damage + AttackBonus, 1f), },
			y = { Value = 0, },
			z = { Value = (int)atpt, },
		};
	}

	/// <summary>
	/// Walks every affect of every non-null property and dispatches on the type ID. Each case adds
	/// damage and may add targets or change the property. A later affect that sets the property
	/// overrides an earlier one. Returns null when sender or skill is null, or when the floored
	/// damage is 0 or less. Unknown IDs are ignored.
	/// </summary>
	protected CurrentRoundAttack calculateCurrentSkillDamage(Pet sender, SkillInfo_v2 skill, bool forAttack = true) 
	{
		if (sender == null || skill == null)
		{
			return null;
		}

		float damage = 0f;
		BlockType property = sender.GetProperty(true);
		List<Pet> tempALLTargets = new List<Pet>();
		
		var couldSelfBuff = true;
		var couldSelfDeBuff = true;
		var couldTargetBuff = true;
		var couldTargetDeBuff = true;
		
		foreach (var prop in skill.Properties.ExceptNull())
		{
			foreach (EffectProperty_v2 aff in prop.Affects)
			{
				if (aff != null && aff.Type != null)
				{
					switch (aff.Type.ID)
					{
						case "1":
							{
								damage += SDC1(sender, aff, tempALLTargets, ref property);
								break;
							}
						case "3":
							{
								tempALLTargets.AddUnqiue(SDC3_Target(sender, aff));
								damage += SDC3_Damage(sender, aff);

								break;
							}
						case "4":
							{
								tempALLTargets.AddUnqiue(SDC4_Target(sender, aff));
								damage += SDC4_Damage(sender, aff);

								break;
							}
						case "5":
							{
								tempALLTargets.AddUnqiue(SDC5_Target(sender, aff));
								property = SDC5_Rune(sender, aff);
								damage += SDC5_Damage(sender, aff);

								break;
							}
						case "200":
							{
								// The value from SDC200_Devote is taken first because
								// SDC200_Damage needs it.
								int hp = SDC200_Devote(sender, aff);

								tempALLTargets.AddUnqiue(SDC200_Targets(sender, aff));
								property = SDC200_Rune(sender, aff);
								damage += SDC200_Damage(sender, aff, hp);
								// Cases 200 and 217 turn off the target's Down buffs later in
								// calculateFinalDamage.
								couldTargetDeBuff = false;
								break;
							}
						case "201":
							{
								damage += SDC201(sender, aff, tempALLTargets, ref property);
								
								break;
							}
						case "203":
							{
								damage += SDC203(sender, aff, tempALLTargets, ref property);
								break;
							}
						case "204":
							{
								damage += SDC204(sender, aff, tempALLTargets, ref property);
								break;
							}
						case "217":
							{
								tempALLTargets.AddUnqiue(SDC217_Targets(sender, aff));
								property = SDC217_Rune(sender, aff);
								damage += SDC217_Damage(sender, aff);
								couldTargetDeBuff = false;
								break;
							}
					}
				}
			}
		}
		
		if (sender.kizunaOpen)
		{
			// The boost is computed from the damage summed over all affects, so it comes after the
			// loop.
			damage += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageUp>(sender, damage);
		}
		
		int finalDamage = Mathf.FloorToInt(damage);
		
		if (finalDamage > 0)
		{
			// When forAttack is set, the sender's previous target, percent and per-target damage
			// records are replaced. Each new target records the sender as an attacker with a
			// damage percent of 1. A skill that floors to 0 leaves the previous records untouched.
			if (forAttack)
			{
				sender.attackTargets.Clear();
				sender.DamagePercent.Clear();
				sender.DamageOnTarget.Clear();

				sender.attackTargets.AddUnqiue(tempALLTargets);
				sender.isAttacking = true;
				
				foreach (var t in tempALLTargets)
				{
					if (t != null)
					{
						t.whoAttackMe.AddUnqiue(sender);

						sender.DamagePercent[t.GetInstanceID()] = 1;
					}
				}
			}

			return new CurrentRoundAttack
			{
				x = { Value = finalDamage, },
				y = { Value = 0, },
				z = { Value = (int)property, },
				couldSelfBuff = couldSelfBuff,
				couldSelfDeBuff = couldSelfDeBuff,
				couldTargetBuff = couldTargetBuff,
				couldTargetDeBuff = couldTargetDeBuff,
			};
		}
		return null;
	}
	
	#region EnemyBlock Related
	
	/// <summary>
	/// For type 411 only: plays Destroy on track 3 and removes the skeleton's parent object when
	/// track 3 ends. At DestructiontLevel 1 it also attaches the LV1 lock prefab under the block
	/// with a looping Idle animation, and routes that prefab's Spine events to Event.
	/// </summary>
	private void destructEnemyBlock(EnemyBlock b)
	{
		if (b._type == 411) 
		{ 
			Utility.Log("destructEnemyBlock ICE_BLOCK destructEnemyBlock ICE_BLOCK destructEnemyBlock ICE_BLOCK destructEnemyBlock ICE_BLOCK");
        
			SkeletonAnimation skeleltonAnim = b.gameObject.GetComponentInChildren<SkeletonAnimation>();
			if(skeleltonAnim) 
			{
				skeleltonAnim.state.SetAnimation(3, "Destroy", false);
				skeleltonAnim.state.End += delegate(Spine.AnimationState state, int trackIndex)
				{
					if(trackIndex == 3)
					UnityEngine.Object.Destroy(skeleltonAnim.gameObject.transform.parent.gameObject);
				};
			}
			
			if (b.DestructiontLevel == 1) 
			{
				GameObject go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PuzzleGame/Blocks/IceLockLV1") as GameObject) as GameObject;
				go.transform.parent = b.gameObject.transform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				
				SkeletonAnimation anim = go.GetComponentInChildren<SkeletonAnimation>();
				if(anim) 
				{
					anim.state.SetAnimation(0, "Idle", true);
					anim.state.Event += Event;
				}
			}
		}
	}
	
	private void destroyEnemyBlock(EnemyBlock b)
	{
		// Type 411 blocks are replaced by a block of their stored root_type. Values above 200 go
		// through the special-block path, and others get a new colour block. Every other type is
		// simply destroyed.
		if (b._type == 411) 
		{
			b._sprite.spriteName = null;
			BlockType type = (BlockType)(int)b.CustomInfo["root_type"];
			if ((int)type > 200)
			{
				replaceWithSpecialBlockType(type, b, false, 1);
			}
			else 
			{
				replaceWithBlock(pushNewColorBlock((int)type, false), b, false, 1, false);
			}
		}
		else
		{
			destroyBlock(b);
		}
	}
	
	private void triggerEnemyBlockEffect(EnemyBlock b)
	{
		if(!b.isEnemyBlock())
			return;
		
		// Only type 401 has an effect here; other enemy block types do nothing.
		if (b._type == 401)
		{
			StartCoroutine(deathBlockEffect(b));
		}
	}
	
	/// <summary>
	/// Copies the block's sprite into a new object, grows it to 3x over 0.5s and destroys the real
	/// block right away. After 0.75s it flies the copy up to (0,260,0) while shrinking it. It then
	/// hides enemy HP bars and plays the SkillCast effect. darkPlay runs as soon as the handlers
	/// are attached, and the End handler undoes it.
	/// </summary>
	private IEnumerator deathBlockEffect(EnemyBlock b)
	{
		GameObject go = new GameObject();
		UISprite sprite = go.AddComponent<UISprite>();
		sprite.atlas = b._sprite.atlas;
		sprite.spriteName = b.spriteName;
		sprite.width = 100;
		sprite.height = 100;
		go.transform.parent = _drawAfter.transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = b.gameObject.transform.localPosition;
		
		TweenScale.Begin(go, 0.5f, new Vector3(3, 3, 3));
		SoundManger.PlaySound("skull.mp3");
		destroyBlock(b);
		
		yield return new WaitForSeconds(0.75f);
		
		TweenPosition.Begin(go, 0.25f, new Vector3(0, 260, 0));
		TweenScale.Begin(go, 0.25f, new Vector3(0.1f, 0.1f, 0.1f));
		
		yield return new WaitForSeconds(0.25f);
		
		Object.Destroy(go);
				
		foreach (var pet in _enemyPets)
		{
			if(pet != null)
				pet._hpBarGuage.gameObject.transform.parent.gameObject.SetActive(false);
		}

		var effectObject = GameObject.Instantiate(prefabGrimReaper) as GameObject;
		effectObject.transform.parent = _drawAfter.transform;
		effectObject.transform.localPosition = new Vector3(0, 0, -1000);
		effectObject.transform.localScale = Vector3.one;
		var playAnimation = effectObject.GetComponentInChildren<SkeletonAnimation>();

		if (playAnimation)
		{
			playAnimation.state.SetAnimation(EnemyBlock_Death_PlayAnimationTrackIndex, "SkillCast", false);
			playAnimation.state.Event += Event;
			
			// On the effect's end: remove it, resume the field, start refilling empty cells, show
			// the HP bars again and trigger GameOver if the hit killed the player.
			playAnimation.state.End += delegate(Spine.AnimationState state, int trackIndex)
			{
				Object.Destroy(effectObject);
				_top_field.GetComponent<Field>().resumeDarkPlay();
				coRefillBlocks = StartCoroutine(updateEmptyFill(true));
				foreach (var pet in _enemyPets)
				{
					if(pet != null)
						pet._hpBarGuage.gameObject.transform.parent.gameObject.SetActive(true);
				}

				if(Mode.IsPlayerDead)
				{
					StartCoroutine(GameOver("Lose:Death Block", currentMode.HasEaster));
				}
			};
		}
		
		_top_field.GetComponent<Field>().darkPlay();
	}
	
	#endregion
	
	#region Animation & Sound
	/// <summary>
	/// Shared by the lock prefab and the death effect. CriticalHit deals damage only on the
	/// death-effect track. For example, a player max HP of 1000 takes 350. Shake sets a 1.5 value
	/// and picks a range that doubles with e.Int from 12 (0) to 192 (4). Any other Int keeps the
	/// previous range.
	/// </summary>
	private void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
		if(e.Data.Name == "CriticalHit")
		{
			if(trackIndex == EnemyBlock_Death_PlayAnimationTrackIndex)
			{
				float val = (float)(currentMode.GetPlayerHPMax(true) * 0.35);
				
				foreach(var pet in _playerPets)
					pet.AttackedPlay(null, BlockType.COLOR_DARK, false);
				
				damageOnPlayer(val);
			}
		}
		else if(e.Data.Name == "Shake")
		{
			_pShakingScreen = 1.5f;
			if(e.Int == 0)
				_pShakeRange = 12f;
			else if(e.Int == 1)
				_pShakeRange = 24f;
			else if(e.Int == 2)
				_pShakeRange = 48f;
			else if(e.Int == 3)
				_pShakeRange = 96f;
			else if(e.Int == 4)
				_pShakeRange = 192f;
		}
		else if(e.Data.Name == "PlaySound")
		{
			SoundManger.PlaySound(e.String);
		}
		else if(e.Data.Name == "ItemEffectShowEnd")
		{
		}
	}
	#endregion

	public void ForceQuitGame(bool hostQuit = false)
	{
		// showAlertDisconnect ensures only one disconnect alert is raised. The host-left message
		// is shown only to non-hosts.
		if (!showAlertDisconnect)
		{
			var msg = string.Empty;
			if (hostQuit && !isHost)
			{
				msg = "房主已離開，請重新參加協力遊玩。";
			}
			else
			{
				msg = "與伺服器連線斷開，強制退出房間。";
			}
			
			showAlertDisconnect = true;

			// On dismissal, the game returns to the main scene if loading is showing. Otherwise it
			// ends through GameOver with revive disabled.
			showMsgBox = Utility.ShowAlertMessageBox(string.Empty, msg, string.Empty, delegate
			{
				if (SceneLoading.isShowLoading)
				{
					initMainSceneAndUnloadCaches();
				}
				else
				{
					StartCoroutine(GameOver("Coop Disconnected", false));
				}
			});

			showMsgBox.TouchBlocker(true);
			changeGameState(GameState.GAME_WORKING);
		}
	}

	public IEnumerator GameOver(string cause = "", bool couldReborn = true)
	{
		// _gameEnd keeps repeat calls from running the sequence twice. The state before death is
		// kept so a revive can restore it.
		if (!_gameEnd)
		{
			_gameEnd = true;
			stateBeforeDead = _gameState;

			changeGameState(GameState.GAME_WORKING);
			displayAvailableBlocks();

			foreach (var pet in _playerPets)
			{
				pet.DiePlay(false);
			}

			// PvP replays skip both the revive prompt and the round-end log.
			if (IsPVPBattle && IsPVPReplay)
			{
				
			}
			else
			{
				// easter 
				if (Config.hasEaster && couldReborn)
				{
					yield return StartCoroutine(AskEaster());
					
					// After a successful revive, IamAlive resumes play and mission2 is marked
					// failed. The coroutine stops before Mode.GameOver, so the battle continues.
					if (Mode.IsPlayerAlive)
					{
						IamAlive(stateBeforeDead);
						if (IsNormalBattle && modeNormal != null)
						{
							modeNormal.missionMarker.mission2 = false;
						}
						yield break;
					}
				}

				sendRoundEndLogData();				
			}
			
			yield return StartCoroutine(Mode.GameOver(cause));
			
			if (IsGuildBoss)
			{
				yield return StartCoroutine(modeGuildBoss.SendMission());
			}
			
			if (IsPVPBattle && IsPVPReplay)
			{
				// In a replay where the opponent is the local user, the recorded loss is shown as
				// a win. GameClear inverts the same way.
				if (_currentBattle.Meta.OpponentData.UserID != null && _currentBattle.Meta.OpponentData.UserID.Equals(MainGameController.RunningGame.playerInfo.UserID))
				{
					battleEnd(afterBattleWin);
				}
				else
				{
					battleEnd(afterGameLost);
				}
			}
			else
			{
				// Gold and item stages end through the win path even on defeat.
				if (IsNormalBattle && (modeNormal.IsStageGold() || modeNormal.IsStageItem()))
				{
					battleEnd(afterBattleWin);

					yield break;
				}

				battleEnd(afterGameLost);
			}
		}
	}
	
	/// <summary>
	/// Cost grows by 50 for every two revives: 0 or 1 revives cost 50, 2 or 3 cost 100, and 4 costs
	/// 150. The dialog loop repeats while the player chose to revive but lacks gems. The flag
	/// passed to Reborn is true only if the server request also succeeded.
	/// </summary>
	protected virtual IEnumerator AskEaster(float limitTime = float.PositiveInfinity)
	{
		var me = MainGameController.RunningGame.playerInfo;
		var rebornTimes = (int)Mode.reborn;
		var cost = (1 + rebornTimes/2) * 50;
		var wait = true;
		var reborn = false;
		var enough = false;
		var eof = new WaitForEndOfFrame();
		
		do
		{
			enough = me.GemsAmount >= cost;
			wait = true;
			showMsgBox = Utility.ShowConfirmPurchaseDialog("挑戰失敗", "使用鑽石復活?", RewardType.Gem, cost, delegate
			{
				wait = false;
				reborn = true;
			}, delegate
			{
				wait = false;
				reborn = false;
			}, string.Empty, string.Empty, true);

			if (showMsgBox.buttonConfirm != null)
			{
				var labelConfirm = showMsgBox.buttonConfirm.transform.FindHiddenComponent<UILabel>();
				if (labelConfirm != null)
				{
					labelConfirm.text = "復活";
				}
			}
			
			if (showMsgBox.buttonCancel != null)
			{
				var labelCancel = showMsgBox.buttonCancel.transform.FindHiddenComponent<UILabel>();
				if (labelCancel != null)
				{
					labelCancel.text = "放棄";
				}
			}

			// The panel is repositioned one frame after creation, once the dialog has been built.
			yield return eof;
			showMsgBox.panel.transform.localPosition = new Vector3(0, 0, -120);
			showMsgBox.transform.Reset();
			showMsgBox.TouchBlocker(true);

			while (wait)
			{
				yield return null;
			}
			
			yield return new WaitForSeconds(0.5f);
			
			if (reborn && !enough)
			{
				wait = true;

				// In co-op there is no shop detour. The shortage alert is shown and the revive is
				// declined.
				if (IsCoopBattle)
				{
					showMsgBox = Utility.ShowAlertMessageBox("挑戰失敗", "寶石不足" + System.Environment.NewLine + string.Format("擁有:{0} 需要:{1}", me.GemsAmount, cost), string.Empty, delegate
					{
						wait = false;
					});
					
					yield return new WaitForEndOfFrame();
					showMsgBox.panel.transform.localPosition = new Vector3(0, 0, -120);
					showMsgBox.transform.Reset();
					showMsgBox.TouchBlocker(true);

					reborn = false;
				}
				else
				{
					var waitBuy = true;
				
					// Confirm opens the gem shop, and waitBuy clears when the shop closes. Cancel
					// clears showMsgBox and declines. The loop below waits on both, then rechecks
					// the gem balance against the same cost.
					showMsgBox = Utility.ShowConfirmDialog(Localization.Get("GemNoEnoughTitle"), Localization.Get("GemNoEnoughAndAskMessage"), delegate
					{
						Utility.ShowGemShopDialog(true, delegate
						{
							waitBuy = false;
						});
					}, delegate
					{
						Utility.CloseLastAlert();
						showMsgBox = null;
						reborn = false;
						waitBuy = false;
					});
					
					yield return new WaitForEndOfFrame();
					showMsgBox.panel.transform.localPosition = new Vector3(0, 0, -120);
					showMsgBox.transform.Reset();
					showMsgBox.TouchBlocker(true);

					while (showMsgBox != null || waitBuy)
					{
						yield return eof;
					}
					
					wait = false;
					enough = me.GemsAmount >= cost;
				}
				
				while (wait)
				{
					yield return null;
				}
				
				yield return new WaitForSeconds(0.5f);
			}
		}
		while (reborn && !enough);
		
		// Reborn Process
		if (reborn)
		{
			wait = true;
			var error = string.Empty;
			var param = new Hashtable();
			param.Add("battle_log_id", BattleManager.GetCurrentBattle().Meta.BattleLogId);
			Utility.showLoadingIndicator();
			var apiRequest = new APIRequest(APIPath.BattleReborn, NetworkHandler.HTTP_METHOD_POST, param);

			// The error message from the server, if any, cancels the revive and is shown to the
			// player.
			APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate(JSONNode node) 
			{
				wait = false;
			}, delegate(WWW www, APIError apiError) 
			{
				wait = false;
				error = apiError.message;
			});
			
			while (wait)
			{
				yield return null;
			}
			
			Utility.hideHalfLoadingIndicator();
			
			reborn &= string.IsNullOrEmpty(error);
			
			if (!reborn)
			{
				Utility.ShowAlertMessageBox(Localization.Get("notice"), error, string.Empty);
			}
		}
		
		yield return StartCoroutine(Reborn(reborn));
		
		if (reborn)
		{
			GA.BattleEaster(Mode, cost);
		}
	}
	
	protected virtual IEnumerator Reborn(bool reborn)
	{
		if (reborn)
		{
			yield return StartCoroutine(currentMode.Easter());
		}
	}
	
	/// <summary>
	/// Dying during GAME_PLAYING returns to play. Dying in any other state moves to the attack
	/// phase and ends the current round.
	/// </summary>
	protected virtual void IamAlive(GameState beforeState)
	{
		_gameEnd = false;
		
		if (beforeState == GameState.GAME_PLAYING)
		{
			changeGameState(beforeState);
			displayAvailableBlocks();
		}
		else
		{
			changeGameState(GameState.GAME_ATTACKING);
			roundEnd((int)Mode.round);
		}
	}
	
	protected virtual void battleClearCloseAutoBattle() { }
	
	public bool reachGameClear()
	{
		if (isAllEnemyDead() == true)
		{
			return true;
		}
		if (Mode.IsAllWaveClear())
		{
			return true;
		}
		
		return false;
	}

	private IEnumerator GameClear()
	{
		// In a normal battle, going over the round limit pins roundTotal to the limit and
		// continues as a clear. Otherwise the routine returns early unless enemies are dead and
		// every wave is clear.
		if (IsNormalBattle && modeLinkGame.IsOverRoundLimit())
		{
			modeLinkGame.roundTotal.Value = (int)modeLinkGame.roundLimit; 
		}
		else if (isAllEnemyDead() == false || !Mode.IsAllWaveClear())
		{
			yield break;
		}
		_gameEnd = true;
		
		changeGameState(GameState.GAME_WORKING);
		displayAvailableBlocks();

		#region Coop Stuffs
		if (IsCoopBattle && !switchToSingle)
		{
			// The co-op waits last at most 30 seconds, and switching to single play ends them
			// early. The host emits battle_end with the count of unique queue entries and waits
			// for waitBattleEndPassToServer to clear. Guests wait for signalEndSent.
			var limit = Time.time + 30f;
			Utility.showLoadingIndicator();

			if (isHost)
			{
				JSONNode json = JSON.Parse("{}");
				List<string> uids = new List<string>();
				uids.AddUnqiue(coopQueue);
				json["player_count"] = new JSONData(uids.Count);
				waitBattleEndPassToServer = true;
				GlobalSocket.Socket.Emit("battle_end", json);

				while (!switchToSingle && (waitBattleEndPassToServer && Time.time < limit))
				{
					yield return null;
				}
				
				Coop_BattleEndSent();
			}
			else
			{
				while (!switchToSingle && (signalEndSent == null && Time.time < limit))
				{
					yield return null;
				}
			}
		}
		#endregion
		
		if (IsGuildBoss)
		{
			yield return StartCoroutine(modeGuildBoss.SendMission());
		}

		if (IsNormalBattle)
		{
			MainGameController.postBattleStory = postBattleStory;
		}
		else
		{
			MainGameController.postBattleStory = null;
		}

		// When a post-battle story node exists, the battle ends only from the story's completion
		// callback.
		if (postStoryNode != null)
		{
			battleClearCloseAutoBattle();
			ui.Story.Show(postStoryNode, true, () =>
			{
				GA.BattleWin();
				battleEnd(afterBattleWin);
			});
		}
		else
		{
			if (IsPVPBattle && IsPVPReplay)
			{
				if (_currentBattle.Meta.OpponentData.UserID != null && _currentBattle.Meta.OpponentData.UserID.Equals(MainGameController.RunningGame.playerInfo.UserID))
				{
					battleEnd(afterGameLost);
				}
				else
				{
					battleEnd(afterBattleWin);
				}
			}
			else
			{
				if (!switchToSingle)
				{
					// Waits until signalLogSent arrives, then clears both flags so the next check
					// does not see the old signal. The host then reports the round log as sent.
					while (!switchToSingle && waitRoundEndPassToServer)
					{
						if (signalLogSent != null)
						{
							waitRoundEndPassToServer = false;
							signalLogSent = null;
						}
						yield return null;
					}
					
					if (isHost) 
					{
						Coop_RoundLogSent();
					}
				}
				GA.BattleWin();
				battleEnd(afterBattleWin);
			}
		}
	}
}
