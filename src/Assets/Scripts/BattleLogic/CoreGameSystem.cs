/*
 * Drives a pet's turn in battle from the moment it casts a skill until its Spine animation events
 * finish. petSkillPlay and godPetSkillPlay check whether a cast may start, hide or dim the battle
 * UI, start the cast animation and move the game into GAME_ATTACKING. OnFinishedPetAnim then takes
 * each Spine event the pet fires. Hit events split each target's cached damage into fractions,
 * SkipAniHit events apply it all at once, and SkillCastEnd or AttackEnd restore the UI and pass
 * the turn on. The helpers below it cache per-target damage, add up reflection and vampire
 * healing, remove dead enemies, drop rewards and track whether every enemy is down.
 */
using GameManagerPattern;
using Dorrovex;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CoreGameSystem : MonoBehaviour {

	/// <summary>
	/// Starts a skill cast, or uses up the turn when a status effect blocks it. It does nothing
	/// while the state is GAME_WORKING. Gods skip the skill and cooldown check, so godPetSkillPlay
	/// can always reach the cast.
	/// </summary>
	protected virtual void petSkillPlay(Pet sender) { 
		if (this._gameState == GameState.GAME_WORKING) {
            return;
		}
		if (!sender.IsGod && (!sender.runtimeSkill.HasSkill || sender.GetSkillCD() > 0)) {
			return;
		}
		
		// A silenced, paralysed or sleeping pet loses its targets and shows one label, checked in
		// this order. The turn still moves on: PvP continues the charge flow, an enemy hands over
		// to the enemy-attack check, and a player pet gives control back to the player.
		if (sender.negative.Silenced || sender.negative.Paralysis || sender.negative.Sleep) {
			sender.attackTargets.Clear();
            if(sender.negative.Silenced){
                displayBuffText(Localization.Get("Silenced"), sender, 0);
            } else if(sender.negative.Paralysis){
                displayBuffText(Localization.Get("Paralysis"), sender, 0);
            } else if(sender.negative.Sleep) {
            	displayBuffText(Localization.Get("Sleep"), sender, 0);
            }
            if(this.IsPVPBattle){
				StartCoroutine(OnFinishedChargingPlayerPetsAttack(1f,(int)this.Mode.round));
            } else if(sender.IsEnemy){
                StartCoroutine(checkEnemyAttack((int)Mode.round));
            } else {
                this._canPlay = true;
				this.changeGameState(GameState.GAME_PLAYING);
            }
			return;
		}

		// The cooldown is restored before the damage is computed, so any later call that reads the
		// cooldown already sees the skill as used.
		sender.RestoreSkillCD();

		GameEngine_Pet.Skill.SkillInfo_v2 skill = sender.runtimeSkill.skill;

		sender.CurrentSkillAttack = calculateCurrentSkillDamage(sender, skill, true);
		sender.skillUsing = skill;

		if (sender.IsGod && this.isGuide) {
			this.modeTutorialGuide.HideFinger();
		}

		// Ordinary pets (PetData set) play a cutscene. The HP bars and top UI stay hidden until
		// the cutscene callback turns them back on. A PvP simulation skips the cutscene, so that
		// callback does not run there.
		if (sender.PetData != null) {
			if ( sender.IsPlayer){
				this.activatePlayerHPBar(false);
				this.activateEnemyHPBar(false);
				this._top_UI.SetActive(false);
			}
            if (this.m_IsPvPSimulation) {
                sender.SkipSkillCastPlay();
            } else {
                sender.SkillCastPlay(this.ui.cutScene, this._panel, () => {
					this._top_UI.SetActive(true);
					this.activatePlayerHPBar(true);
					this.activateEnemyHPBar(true);
				});
            }
			// remark: this is used to stop and reset this pet skill display loop, for coming loop to resume use
			sender.superAttackReadyPlay(false);

			this.updateTurnUI();

			this._top_field.GetComponent<Field>().darkPlay();
		} else if (sender.GodData != null) {
			bool skipGodSkillAni = this.Mode.skipGodSkillAni;
			sender.SkillCastAnimationPlay();
			if (skipGodSkillAni) {
				sender.SkeletonAnim.gameObject.SetActive(false);
				this.OnClick_SkipAni();
			}
			this._skillcastGod = true;
			this._playerPetsGrid.gameObject.SetActive(false);
		}

		Mode.SkillCast(sender);
		this.changeGameState(GameState.GAME_ATTACKING);
		
		// The game enters GAME_ATTACKING only after Mode.SkillCast. AfterSkillCast later checks
		// for that state before it returns control to the player.
		StartCoroutine(updateEmptyFill(false));
	}

	/// <summary>
	/// Sets up a god's skill: clears the on-board flag and the god's own cutscene skip, and for the
	/// player's god resets the god ball cooldown. It then hides the music, top UI, HP bars and buff
	/// icons, and clears the god's per-target damage records so a new multi-hit split starts from
	/// zero. The hidden UI comes back on the SkillEffectShow event.
	/// </summary>
	public void godPetSkillPlay(Pet god) {
		_skillOnBoard = false;
		god.skipCutScene = false;
		
		if (!god.IsEnemy) {
			godball.PrimarySkillBranch.ResetCD();
			godball.SetPrimarySkillActive(false);
			if (this.Mode is BattleMode_Normal) {
				this.modeNormal.missionMarker.hasUseGodSkill = true;
			}
		}

		SoundManger.PauseBackgroundMusic();
		_top_UI.SetActive(false);
		foreach (Pet enemy in _enemyPets) {
			if (enemy != null) {
				enemy.HPBarObject.SetActive(false);
                enemy.BuffIconConainer.gameObject.SetActive(false);
			}
		}

		foreach (Pet player in _playerPets) {
			if (player != null) player.BuffIconConainer.gameObject.SetActive(false);
		}
		god.gameObject.transform.parent.gameObject.SetActive(true);
		god.DamagePercent.Clear();
		god.DamageOnTarget.Clear();

		petSkillPlay(god);
	}

	/// <summary>
	/// Runs only in the guide mode from wave 2 on. It points the tutorial finger at the first
	/// player pet, in list order, whose skill cooldown has reached zero.
	/// </summary>
	protected internal void showTapFingerForSkillUserGuide() {
		if (this.isGuide && this.Mode is BattleMode_Guide991 && this.Mode.wave >= 2) {
			//guide mode special. teach on first enemy bath, dont show extra finger when all enemies are down
			if (isAllEnemyDead()) { return;	}

			Pet guideTypeSkillPet = null;
			foreach (var player in _playerPets) {
				if (player.GetSkillCD() <= 0) {
					guideTypeSkillPet = player;
					break;
				}
			}
			if (guideTypeSkillPet != null) {
				modeTutorialGuide.GuideSkill(guideTypeSkillPet);
			}
		}
		
	}
	
	/// <summary>
	/// Handles every Spine animation event from a pet, picking the branch by event name. It returns
	/// at once when the enemy list is empty. Null slots left by KillEnemey still count, so a list
	/// holding only nulls does not stop it.
	/// </summary>
	public void OnFinishedPetAnim(Pet sender, Spine.Event e) {
		if (_enemyPets.Count == 0) {
			return;
		}

		// At the end of an attack or cast, reflected damage gathered by the attack helpers hits
		// the attacker, then is zeroed with the last dealt damage so the next attack starts clean.
		// Gods keep AttackOnTarget here.
		if (e.Data.Name == "AttackEnd" || e.Data.Name == "SkillCastEnd") {
			if (SoundManger.SharedInstance.isBGMPause) {
				SoundManger.ResumeBackgroundMusic();
			}
			int reflect = (int)sender.ReflectionDamage;
			if (reflect > 0) {
				damageOnPetDisplay(reflect, sender, false);
				damageOnPet(null, sender, reflect);
				displayBuffText(Localization.Get("dmgreflect"), sender, 0f);
			}
			sender.ReflectionDamage.Value = 0;
			sender.PreviousFinalDamage.Value = 0;
			if (!sender.IsGod) sender.AttackOnTarget.Clear();

			if (sender.GodData != null) {
				sender.gameObject.transform.parent.gameObject.SetActive(false);
			}

			// A dead player team ends the battle before any turn logic runs. In PvP, once all
			// enemies are down, any enemy still alive gets a death animation before GameClear.
			if (currentMode.IsPlayerDead) {
				StartCoroutine(GameOver("Lose:Zero HP", currentMode.HasEaster));
				return;
			}

			if (IsPVPBattle && isAllEnemyDead()) {
				foreach (Pet enemy in _enemyPets) {
					if (enemy != null && enemy.IsAlive()) {
						enemy.DiePlay(false);
					}
				}
				StartCoroutine(GameClear());
				return;
			}

			if (e.Data.Name == "SkillCastEnd") {
				_top_UI.SetActive(true);
				_panel.SetActive(true);
				ui.btnSkipAni.gameObject.SetActive(false);
				// This checks the system's skipCutScene field, not the pet's own. When a god's
				// cutscene was skipped, AfterSkillCast waits for the EffectShowEnd event, which
				// clears that field and sends a synthetic SkillCastEnd back here.
				if (!sender.IsGod || !skipCutScene) {
					AfterSkillCast(sender);
				}
			} else if (e.Data.Name == "AttackEnd") {
				sender.attackTargets.Clear();
				if (!sender.IsEnemy) {
					SetPlayerAttackCharge(sender.PetData.SerialId, 0, true);
					_lastAnimationName = "AttackEnd";
				}
                if(IsPVPBattle){
					StartCoroutine(OnFinishedChargingPlayerPetsAttack(0.01f,(int)Mode.round));
                }
			}
		}
		else if (e.Data.Name == "AttackedEnd" || e.Data.Name == "CriticalAttackedEnd") {
			// Makes sure a dead enemy's HP bar shows empty once its hit animation ends.
			if (sender.IsEnemy && sender.IsDead()) {
				sender._hpBarGuage.setProgress(0f, 0f);
			}
		}
		else if (e.Data.Name == "Hit" || e.Data.Name == "CriticalHit") {

			// Each Hit event carries in e.Float the share of the full damage it deals. The damage
			// for each target is computed once and cached in AttackOnTarget. DamagePercent keeps
			// the share still left, starting at 1, and damageMod gathers the fractions lost to
			// flooring so the parts add up to the whole.
			if (sender.AttackFinished == false) {
				// Only player pets add to the hit combo, one per non-null target per Hit event.
				if(!sender.IsEnemy){//player pet does hit
                    foreach(var target in sender.attackTargets){
                        if(target == null){
                            continue;
                        }
                        if(_hitCombo_UI != null ){
                            _hitCombo_UI.Add( 1 );
                        }
                    }

				}
				List<Pet> attackTargetNow = new List<Pet>(sender.attackTargets.ExceptNull());
				CurrentRoundAttack atk = sender.CurrentSkillAttack ?? sender.CurrentNormalAttack ?? WillDamageInThisRound(sender);
				bool isCritical = e.Data.Name == "CriticalHit";
				float multiple = Mathf.Clamp01(e.Float);
				if (atk != null && attackTargetNow.Count > 0 && (int)sender.PreviousFinalDamage >= 0) {
					BlockType senderProperty = sender.GetProperty(true);
					bool hitDamage = multiple.CompareTo(0f) > 0;
					// Enemy attackers: every target plays its hit reaction, even when the event
					// carries no damage share. The damage goes through damageOnPlayer rather than
					// to each target.
					if (sender.IsEnemy) {
						foreach (var target in attackTargetNow) {
							int key = target.GetInstanceID();
							target.AttackedPlay(e, senderProperty, isCritical);
							if (hitDamage) {
								int multipliedDamage = enemyPetAttack(sender, target, atk);
								if (!sender.AttackOnTarget.ContainsKey(key)) sender.AttackOnTarget[key] = 0;
								if (!sender.DamagePercent.ContainsKey(key)) sender.DamagePercent[key] = 1f;
								float hitPercent = sender.DamagePercent[key];
								// A remaining share of 1 or more marks the first hit on this
								// target, so the rounding carry and the running total are reset.
								if (hitPercent.CompareTo(1f) >= 0) {
									hitPercent = 1f;
									target.damageMod = 0;
									sender.DamageOnTarget[key] = 0;
								}
								// Worked example: cached damage 105, hits of 0.3, 0.3 and 0.4. The
								// hits floor 31.5, 31.5 and 42 to 31, 31 and 42, leaving a carry
								// of 1.0. The last hit adds the rounded carry, dealing 43, so the
								// total is 105. The share left after the last hit falls to about
								// zero, and the 0.001 cut-off snaps it to exactly 0.
								float calculatedPercent = Mathf.Clamp(multiple, 0f, hitPercent);
								hitPercent -= multiple;
								if (hitPercent.CompareTo(0.001f) <= 0) {
									hitPercent = 0f;
								}
								sender.DamagePercent[key] = hitPercent;
								if (calculatedPercent.CompareTo(0f) > 0) {
									// Buffs on the attacker and then on the target may change this
									// hit's damage by reference before it is split, so the scaling
									// runs again on every hit.
									foreach (var buff in sender.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, true)) {
										buff.BeforeAttack(sender, target, ref multipliedDamage);
									}
									foreach (GameEngine_Pet.Skill.Status_Buff buff in target.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, true)) {
										buff.BeforeAttack(sender, target, ref multipliedDamage);
									}
									bool lastRecieve =  hitPercent.CompareTo(0f) <= 0;
                                    //this find last hit OR it passat 100% issue
									bool finalRecieve = lastRecieve && !(calculatedPercent.CompareTo(1f) < 0);
									float remedyDamage = multipliedDamage * calculatedPercent;
									int remedyDamageFloored = Mathf.FloorToInt(remedyDamage);
									target.damageMod += remedyDamage - remedyDamageFloored;
									if (finalRecieve || lastRecieve) {
										remedyDamageFloored += Mathf.RoundToInt(target.damageMod);
									}
									if (remedyDamageFloored > 0) {
										if ((target.IsPlayer && Config.damageShowOnPlayer)||(target.IsEnemy && Config.damageShowOnEnemy)) {
											damageOnPetDisplay(remedyDamageFloored, target, finalRecieve);
											target.AttackedPlay(e, senderProperty, isCritical);
											//display summed residual damage within final attack
											if (!finalRecieve && lastRecieve) {
												damageOnPetDisplay(sender.AttackOnTarget[key], target, true, true);
											}
										}
										target.isSkillHit = sender.IsSkillPlaying;
										sender.DamageOnTarget[key] += remedyDamageFloored;
										sender.PreviousFinalDamage.Value = remedyDamageFloored;
										damageOnPlayer(remedyDamageFloored);
										 VampireHeal(sender, remedyDamageFloored);
									}
								}
								// After-attack buffs fire once per target, when its share is used
								// up. They get the summed damage from DamageOnTarget and do not
								// fire while a skill is playing.
								if (hitPercent.CompareTo(0f) <= 0 && !sender.IsSkillPlaying) {
									foreach (var buff in sender.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, true)) {
										buff.AfterAttack(sender, target, sender.DamageOnTarget[key]);
									}
									foreach (GameEngine_Pet.Skill.Status_Buff buff in target.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, true)) {
										buff.AfterAttack(sender, target, sender.DamageOnTarget[key]);
									}
								}
							}
						}
					}
					else {
						// Player attackers: playerPetAttack caches the damage on the first call.
						// Damage is applied only when a cached value exists and the event carries
						// a share. Otherwise the target just plays its hit reaction.
						foreach (var target in attackTargetNow) {
							int key = target.GetInstanceID();
							playerPetAttack(sender, target, atk);
							if (hitDamage && sender.AttackOnTarget.ContainsKey(key)) {
								if (!sender.DamagePercent.ContainsKey(key)) sender.DamagePercent[key] = 1f;
								float hitPercent = sender.DamagePercent[key];
								if (hitPercent.CompareTo(1f) >= 0) {
									hitPercent = 1f;
									target.damageMod = 0f;
									sender.DamageOnTarget[key] = 0;
								}
								float calculatedPercent = Mathf.Clamp(multiple, 0f, hitPercent);
								hitPercent -= multiple;
								if (hitPercent.CompareTo(0.001f) <= 0) {
									hitPercent = 0f;
								}
								sender.DamagePercent[key] = hitPercent;
								if (calculatedPercent.CompareTo(0f) > 0) {
									// The cached full damage goes through the same buff scaling,
									// splitting and rounding carry as in the enemy branch, then
									// damageOnPet applies it to this target.
									int multipliedDamage = sender.AttackOnTarget[key];
									foreach (var buff in sender.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, true)) {
										buff.BeforeAttack(sender, target, ref multipliedDamage);
									}
									foreach (GameEngine_Pet.Skill.Status_Buff buff in target.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, true)) {
										buff.BeforeAttack(sender, target, ref multipliedDamage);
									}
									bool lastRecieve =  hitPercent.CompareTo(0f) <= 0;
                                    //this find last hit OR it passat 100% issue
									bool finalRecieve = lastRecieve && !(calculatedPercent.CompareTo(1f) < 0);
									float remedyDamage = multipliedDamage * calculatedPercent;
									int remedyDamageFloored = Mathf.FloorToInt(remedyDamage);
									target.damageMod += remedyDamage - remedyDamageFloored;
									if (finalRecieve || lastRecieve) {
										remedyDamageFloored += Mathf.RoundToInt(target.damageMod);
									}
									if (remedyDamageFloored > 0) {
										if ((target.IsPlayer && Config.damageShowOnPlayer)||(target.IsEnemy && Config.damageShowOnEnemy)){
											damageOnPetDisplay(remedyDamageFloored, target, finalRecieve);
											target.AttackedPlay(e, senderProperty, isCritical);
											//display summed residual damage within final attack
											if (!finalRecieve && lastRecieve) {
												damageOnPetDisplay(multipliedDamage, target, true, true);
                                            }
										}
										target.isSkillHit = sender.IsSkillPlaying;
										sender.DamageOnTarget[key] += remedyDamageFloored;
										damageOnPet(sender, target, remedyDamageFloored);
										VampireHeal(sender, remedyDamageFloored);
									}
								}
								if (hitPercent.CompareTo(0f) <= 0 && !sender.IsSkillPlaying) {
									foreach (var buff in sender.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, true)) {
										buff.AfterAttack(sender, target, sender.DamageOnTarget[key]);
									}
									foreach (GameEngine_Pet.Skill.Status_Buff buff in target.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, true)) {
										buff.AfterAttack(sender, target, sender.DamageOnTarget[key]);
									}
								}
							}
							else {
								target.AttackedPlay(e, senderProperty, isCritical);
							}
						}
					}
				}
				// HitTotalFactor adds up the shares over all Hit events. Once it reaches 1, the
				// attack counts as finished: PvP enemies hand the turn back, and player normal
				// attacks outside PvP continue the charge flow.
				sender.HitTotalFactor += Mathf.Clamp01(multiple);
				if (sender.HitTotalFactor.CompareTo(1f) >= 0) {
                    if(IsPVPBattle){
                        if(sender.IsEnemy){
                            swapTurnIdFromEnemyTurn();
                        }
                    } else if(! sender.IsSkillPlaying){
						StartCoroutine(OnFinishedChargingPlayerPetsAttack(0.2f,(int)Mode.round));
					}
				}
			}
			// This is checked outside the AttackFinished guard, so a pet that is already finished,
			// or that reaches 1 on this event, has its round and damage containers reset.
			if ( sender.HitTotalFactor.CompareTo( 1f ) >= 0 )
			{
				resetPetRound( sender );
				resetPetDmgContainer( sender );
				sender.AttackFinished = true;
			}

		}
		else if (e.Data.Name == "Shake") {
			// e.Int picks the shake. 0 and 5 give a short 0.4 second shake with range 18, vertical
			// for 0 and horizontal for 5. Values 1 to 4 double the range from 24 to 192 over 1.5
			// seconds in any direction. Any other value keeps the previous range.
			_pShakingScreen = 1.5f; //slightly increase screen shake duration to make up level 1 power
			_pShakeDirection = ShakeDirection.Anywhere;
			if (e.Int == 0 || e.Int == 5) {
				_pShakingScreen = 0.4f; //set lower time just 4 both grounding and horisonals
				_pShakeRange = 18f;
				if (e.Int == 0) {
					_pShakeDirection = ShakeDirection.Vertical;
				}
				else {
					_pShakeDirection = ShakeDirection.Horisonal;
				}
			}
			else if (e.Int == 1) {
				_pShakeRange = 24f;
			}
			else if (e.Int == 2) {
				_pShakeRange = 48f;
			}
			else if (e.Int == 3) {
				_pShakeRange = 96f;
			}
			else if (e.Int == 4) {
				_pShakeRange = 192f;
			}
		}
		else if (e.Data.Name == "Tackle") {
			foreach (var target in sender.attackTargets) {
				if(target == null){
						continue;
				}
				target.TacklePlay(e);
			}
		}
		else if (e.Data.Name == "SlowMotionOn") {
			// The floor of 0.1 keeps an event value of zero or below from freezing the game clock.
			Time.timeScale = Mathf.Max(e.Float, 0.1f);
		}
		else if (e.Data.Name == "SlowMotionOff") {
			Time.timeScale = 1f;
		}
		else if (e.Data.Name == "SkillEffectShow") {//here the skill effect trigger
			_top_UI.SetActive(true);
			_panel.SetActive(true);
			ui.btnSkipAni.gameObject.SetActive(false);
			if (_playerPetsGrid != null) _playerPetsGrid.gameObject.SetActive(true);

			foreach (Pet enemy in _enemyPets) {
				if (enemy != null && !IsPVPBattle) {
					enemy.HPBarObject.SetActive(true);
                    enemy.BuffIconConainer.gameObject.SetActive(true);
				}else if (enemy != null && IsPVPBattle) {
					  enemy.HPBarObject.SetActive(false);
					  enemy.BuffIconConainer.gameObject.SetActive(true);
                }
			}
			
			foreach (Pet player in _playerPets) {
				if (player != null) player.BuffIconConainer.gameObject.SetActive(true);
			}

			string type = string.Empty;
			// The effect name comes from the event string with line breaks trimmed from both ends.
			// When the string is empty, it falls back to "Skill" plus the skill id. A positive
			// e.Int marks the effect as landing on the board.
			if (e.String != null && e.String.Length > 0) { type = e.String.TrimEnd('\r', '\n').TrimStart('\r', '\n'); }
			else { type = "Skill" + sender.runtimeSkill.skill.SkillID; }
			bool skillonBoard = false;
			if (e.Int > 0) { skillonBoard = true; }
			Utility.Log("Going to show effect name: " + type);
			sender.SkillEffectPlay(type, _PetHoldPanel, skillonBoard);
		}
		else if (e.Data.Name == "EffectShowEnd") {
			// Only acts after a skipped god cutscene: it replays the deferred SkillCastEnd so
			// AfterSkillCast runs once.
			if (this.skipCutScene) {
				this.skipCutScene = false;
				Spine.Event mockEvent = new Spine.Event(new Spine.EventData("SkillCastEnd"));
				OnFinishedPetAnim(sender, mockEvent);
			}
		}
		else if (e.Data.Name == "TransformEnd") {
			// Turns the sender into another pet: the same PetData gets a fixed pet id, and a new
			// panel is built that keeps the standby position, tag and current HP. An enemy
			// replacement is added at the end of _enemyPets, after the old object is removed and
			// destroyed, and its skill cooldown is raised by 1. The next round starts only once
			// the new panel exists.
			var enemyData = sender.PetData;

			enemyData.pet_id = "1023";
			createPetPanelObject(enemyData, !sender.IsEnemy, (value) => {
				PetPanel enemyObjectPanel = value;
				enemyObjectPanel.setStandByPostion(sender._standbyPosition);
				Pet newEnemy = enemyObjectPanel._petObject.GetComponent<Pet>();
				newEnemy._tag = sender._tag;
				newEnemy.setHP(sender.GetHP());
				if (sender.IsEnemy) {
					_enemyPets.Remove(sender);
					Destroy(sender.gameObject.transform.parent.gameObject);
					_enemyPets.Add(newEnemy);
					newEnemy.setIsEnemy(true);
					newEnemy.IncSkillCD(1, false);
					updateTurnUI();
				}
				newEnemy.IdlePlay();
				nextRound();
			});
		}
		else if (e.Data.Name == "DieEnd") {
			KillEnemey(sender);
		}
		else if (e.Data.Name == "SkipAniHit" && !sender.AttackFinished) {
			List<Pet> attackTargetNow = new List<Pet>(sender.attackTargets.ExceptNull());
			CurrentRoundAttack atk = sender.CurrentSkillAttack ?? sender.CurrentNormalAttack ?? WillDamageInThisRound(sender);
			if (atk != null || (int)sender.PreviousFinalDamage >= 0) {
				if (sender.IsEnemy) {
					int summedDamage = 0;
					foreach (Pet target in attackTargetNow) {
						summedDamage += enemyPetAttack(sender, target, atk);
						sender.HitTotalFactor++;
					}
					// For enemies, the summed damage is applied only while PreviousFinalDamage is
					// still zero. This keeps a second SkipAniHit from applying the same damage
					// again.
					if ((int)sender.PreviousFinalDamage == 0) {
						sender.PreviousFinalDamage.Value = summedDamage;
						damageOnPlayer(summedDamage);
						VampireHeal(sender, summedDamage);
					}
				}
				else {
					foreach (Pet target in attackTargetNow) {
						playerPetAttack(sender, target, atk);
						int key = target.GetInstanceID();
						if (sender.AttackOnTarget.ContainsKey(key)) {
							float damagePecentage = sender.AttackOnTarget[key];
							damageOnPet(sender, target, damagePecentage);
							VampireHeal(sender, damagePecentage);
							sender.HitTotalFactor++;
							if ( !sender.IsSkillPlaying && !IsPVPBattle) {
								StartCoroutine( OnFinishedChargingPlayerPetsAttack( 0.2f,(int)Mode.round ) );
                            }
						}
					}
				}
				resetPetDmgContainer( sender );
				resetPetRound( sender );
				sender.AttackFinished = true;
				sender.SkipAttackPlay(sender.IsSkillPlaying);
			}
		}
	}

	/// <summary>
	/// Ends a skill cast: clears targets, applies the pet's new buff statuses, resumes the dimmed
	/// field and shows the usable blocks. skillUsing is cleared last, after the mode's SkillCastEnd
	/// has run.
	/// </summary>
	private void AfterSkillCast(Pet pet) {
		pet.AttackOnTarget.Clear();
		pet.attackTargets.Clear();
		this.coopWaitSkill = false;

		newBuffStatusFromPet(pet);
        
        // Read before the state change, so an all-dead board keeps the game out of GAME_PLAYING
        // and lets the wave or clear flow take over.
        bool allEnemyDead = this.isAllEnemyDead();

		if (!pet.IsEnemy) {
			//post end flow
			this.sendRoundEndLogData();
			
			// Control returns to the player only when no board skill is pending, the game is still
			// attacking and enemies remain. The on-board flag is always cleared afterwards.
			if ( !this._skillOnBoard && this._gameState == GameState.GAME_ATTACKING && !allEnemyDead )
			{
				this.changeGameState(GameState.GAME_PLAYING);
			}
			this._skillOnBoard = false;
		}
		this._top_field.GetComponent<Field>().resumeDarkPlay();
		this.displayAvailableBlocks();
		if(IsPVPBattle){
			if(!pet.IsEnemy){
                swapTurnIdFromPlayerTurn();
            }
            StartCoroutine(OnFinishedChargingPlayerPetsAttack(0.01f,(int)Mode.round));
        } else {
            this._lastAnimationName = "SkillCastEnd";
            
            this.Mode.SkillCastEnd(pet);

            if (pet.IsEnemy) {
                StartCoroutine(checkEnemySkillPlay((int)Mode.round));
            }
        }

		pet.skillUsing = null;
	}

	/// <summary>
	/// Each Vampire buff on the attacker heals separately by the floor of damage times its percent.
	/// For example, 43 damage at 0.2 heals 8. Player pets heal the player side, PvP enemies heal
	/// their team, and other enemies heal only themselves.
	/// </summary>
	private void VampireHeal(Pet attacker, float damage) {
		foreach (var buff in attacker.GetAllBuffs<GameEngine_Pet.Skill.BuffPositive.Vampire>(true, true, true)) {
			int healing = Mathf.FloorToInt(damage * buff.percent);
			if (!attacker.IsEnemy) {
				healOnPlayer(healing, attacker);
            } else if(IsPVPBattle) {
				this.healOnEnemyTeam(healing);
			} else {
                attacker.HealHP(healing);
            }
		}
	}

	/// <summary>
	/// Caches the final damage for each target on the first hit only. It also sets the fallback
	/// attack as the normal attack when neither a skill nor a normal attack is set.
	/// </summary>
	private void playerPetAttack(Pet Sender, Pet Target, CurrentRoundAttack atk) {
		if (Sender != null && Target != null) {
			if (Sender.CurrentNormalAttack == null && Sender.CurrentSkillAttack == null) {
				Sender.CurrentNormalAttack = atk;
			}
			int key = Target.GetInstanceID();
			if (!Sender.AttackOnTarget.ContainsKey(key)) {
				int damage = calculateFinalDamage(atk, Target, Sender);
				Sender.AttackOnTarget[key] = damage;
				Sender.DamagePercent[key] = 1f;
				Sender.PreviousFinalDamage.Value = damage;
				// Battle and move damage totals grow once per target per attack, and the highest
				// single-move total is kept.
				Mode.damageInBattle.Value += damage;
				Mode.damageInMove.Value += damage;
				if (Mode.damageHighest < Mode.damageInMove) {
					Mode.damageHighest.Value = Mode.damageInMove;
				}

				// Reflection starts from what the attacker has already gathered and adds each
				// reflect buff on the target. It is stored floored, and only when the total
				// reaches 1, so 2.5 becomes 2 and anything under 1 leaves the value unchanged.
				float reflect = (int)Sender.ReflectionDamage;
				foreach (var buff in Target.GetAllBuffs<GameEngine_Pet.Skill.BuffDamageReflect>(true, true, true)) {
					reflect += buff.GetReflect(damage);
				}
				if (reflect.CompareTo(1f) >= 0) Sender.ReflectionDamage.Value = Mathf.FloorToInt(reflect);
			}
		}
	}

	/// <summary>
	/// Works like playerPetAttack but returns the cached damage for the caller to split, and does
	/// not update the battle damage totals.
	/// </summary>
	private int enemyPetAttack(Pet Sender, Pet Target, CurrentRoundAttack atk) {
		int damage = 0;
		if (Sender != null && Target != null) {
			if (Sender.CurrentNormalAttack == null && Sender.CurrentSkillAttack == null) {
				Sender.CurrentNormalAttack = atk;
			}
			int key = Target.GetInstanceID();
			if (Sender.AttackOnTarget.ContainsKey(key)) {
				damage = Sender.AttackOnTarget[key];
			}
			else {
				damage = calculateFinalDamage(atk, Target, Sender);
				Sender.AttackOnTarget[key] = damage;
				Sender.DamagePercent[key] = 1f;
				float reflect = (int)Sender.ReflectionDamage;
				foreach (var buff in Target.GetAllBuffs<GameEngine_Pet.Skill.BuffDamageReflect>(true, true, true)) {
					reflect += buff.GetReflect(damage);
				}
				if (reflect.CompareTo(1f) >= 0) Sender.ReflectionDamage.Value = Mathf.FloorToInt(reflect);
			}
		}
		return damage;
	}

	/// <summary>
	/// Nulls the dead enemy's slot instead of removing it, so the other enemies keep their indexes,
	/// then destroys its panel. The wave ends, by stopping the next-wave coroutine and entering
	/// GAME_WORK, only when no enemy is alive and none is still hit-animating, dying or holding an
	/// attack.
	/// </summary>
	private void KillEnemey(Pet sender) {
		if (sender != null && sender.IsEnemy) {
			int deadPetIndex = _enemyPets.IndexOf(sender);
			if (deadPetIndex >= 0) _enemyPets[deadPetIndex] = null;
			sender.isDyingAnimating = false;
			Destroy(sender.transform.parent.gameObject);
			bool allAnimationFinished = true;
			bool allEnemyDead = true;
			foreach (var enemy in _enemyPets) {
				if (enemy != null) {
					if (enemy.IsAlive()) allEnemyDead = false;
					if (enemy.IsHitAnimating || enemy.isDyingAnimating || enemy.CurrentNormalAttack != null) allAnimationFinished = false;
				}
			}
			if (allEnemyDead && allAnimationFinished) {
				if (coNextWave != null) StopCoroutine(coNextWave);
				if (_gameState != GameState.GAME_WORKING) changeGameState(GameState.GAME_WORK);
			}
		}
	}

	/// <summary>
	/// Drops an enemy's rewards once: the list is cleared after the drop coroutine starts, so a
	/// second call finds nothing.
	/// </summary>
	public void WillDie(Pet sender) {
		if (sender.IsEnemy && sender.PetData.RewardList != null) {
			StartCoroutine(readReward(sender.PetData.RewardList, sender._standbyPosition));
			sender.PetData.RewardList = null;
		}
	}

	/// <summary>
	/// Drops one reward every 0.2 seconds at the enemy's position.
	/// </summary>
	protected IEnumerator readReward(List<RewardData> dataList, Vector3 stand) {
		foreach (RewardData data in dataList) {
			DropReward(stand, data);
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Gold amounts fall as coins and every other reward type as a chest. Nothing drops when the
	/// mode has no matching drop list.
	/// </summary>
	private void DropReward(Vector3 stand, RewardData data) {

		UiDropped dropList = null;
		if (data.RewardType == RewardDataType.GOLD_AMOUNT) {
			dropList = this.Mode.ui.dropCoins;
		}
		else {
			dropList = this.Mode.ui.dropChest;
		}
		if (dropList != null) {
            int multiple = Mathf.Min(1, data.Value);
            dropList.Drop(stand, data.Value);
		}
	}
    /// <summary>
    /// In PvP an enemy stays idle while any enemy is alive. Outside PvP it depends only on the pet
    /// itself. Player pets follow the whole team's state.
    /// </summary>
    public bool PetShouldResumeIdlePlay(Pet sender){
        if(sender.IsEnemy)
        {
            if(IsPVPBattle)
            {
				return !this.isAllEnemyDead();
            }else{
                return sender.IsAlive();
            }
        } else {
            return this.currentMode.IsPlayerAlive;
        }
    }
	protected void PlayWalkingAnimation(List<Pet> petList, bool isEntry = true) {
		if (petList != null) {
			foreach (var pet in petList) {
				pet.WalkingPlay(isEntry);
			}
		}
	}

	/// <summary>
	/// Non-boss enemies appear in their idle pose, showing the skill-turn label only if they have a
	/// skill. Bosses play their entry animation.
	/// </summary>
	protected virtual void PrepareEnemyPetsOnFinishedWorking() {
		foreach (var pet in _enemyPets) {
			if (pet != null && !pet.PetData.IsBoss) {
				SetPetIdleForm(pet);
                pet._skillTurnLabel.transform.parent.gameObject.SetActive(pet.runtimeSkill.HasSkill);
				
			}
			else if (pet != null) pet.EntryPlay();
		}
	}

	protected virtual void SetPetIdleForm(Pet pet) {
		if (pet != null) {
			pet.IdlePlay();
			pet.transform.parent.gameObject.SetActive(true);
			pet.HPBarObject.SetActive(true);
		}
	}

	/// <summary>
	/// Slides the player pet holder to its local origin over the configured time while the pets
	/// walk. alreadyEntry is set only when the tween ends.
	/// </summary>
	protected virtual void MoveInPetsOnFinished() {
		if (!alreadyEntry && Config.battlePetMoveIn && _PetHoldPlayers != null) {
			PlayWalkingAnimation(_playerPets, true);
			TweenPosition move = TweenPosition.Begin(_PetHoldPlayers, Config.battlePetMoveInTime, Vector3.zero);
			move.SetOnFinished(delegate { alreadyEntry = true; });
		}
	}

	/// <summary>
	/// While checkAllEnemyDead is set, it returns the stored result without counting again.
	/// Otherwise it recounts: PvP uses the mode's enemy-dead flag, and other battles count the pets
	/// GetEnemyTeam(true) yields. It then stores the result and clears the flag.
	/// </summary>
	public bool isAllEnemyDead() {
		if (checkAllEnemyDead) return allEnemyDead;
        if(IsPVPBattle){
            allEnemyDead = currentMode.IsEnemyDead;
        } else {
            int enemyCount = 0;
            foreach (Pet enemy in GetEnemyTeam(true))
            {
                enemyCount ++;
            }
            allEnemyDead = enemyCount <= 0;
        }
		checkAllEnemyDead = false;
		return allEnemyDead;
	}
}
