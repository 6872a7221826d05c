/*
 * Runs the skill side of the battle core. CheckDelayedSkills counts down each living pet's delayed
 * skills and tests their conditions with checkConditionProperties. Passing skills fire through
 * checkAffectProperties, which dispatches each effect by its type ID to the SAC helpers, attaches
 * the returned buffs, adjusts cooldowns, heals or queues block-destroy triggers, then plays buff
 * sounds. The remaining methods build pet and god panels wired back to this core, enumerate teams,
 * choose attack targets, count down attack and skill cooldowns unless a guild raid freeze buff
 * applies, and replace board blocks in _tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Spine;
using Pathfinding.Serialization.JsonFx;

using GameEngine;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using GameEngine_Pet.Skill.Serialize;

public partial class CoreGameSystem : MonoBehaviour
{
	#region ResultSerialized
	protected void CheckDelayedSkills(List<Pet> list)
	{
		// The tick unit is Move while moves remain and Round once MoveGetRemain is zero or less;
		// only entries whose when matches this unit count down.
		SkillConditionUnit when = SkillConditionUnit.Move;
		if (MoveGetRemain() <= 0) when = SkillConditionUnit.Round;
		foreach (Pet pet in list)
			if(pet != null && pet.IsAlive())
			{
				// The header has no increment because RemoveAt shifts the next entry into slot i,
				// so i advances only when the entry is kept.
				for(int i = 0; i < pet.delaySkill.Count; )
				{
					SecretInt remain = pet.delaySkill[i].remain;
					// left is worked on as a plain int and written back at the end. An entry
					// already at zero or below skips its properties and is removed below.
					int left = (int)remain;
					if (left > 0)
						foreach(var property in pet.delaySkill[i].skill.Properties)
							if(checkConditionProperties(pet, property.Conditions, (int)when))
							{
								// Every property whose conditions pass fires its affects. The
								// entry still checks its remaining properties after
								// removeAfterActive has set left to 0.
								checkAffectProperties(pet, property.Affects, true);
								if ((string)pet.delaySkill[i].removeAfterActive == "true")
									left = 0; //移除
							}
					// Example: with remain 3, when Move and a Move tick, left becomes 2 and is
					// stored. With remain 1 it reaches 0, and the entry is removed in the same
					// pass in which it may have fired.
					if (pet.delaySkill[i].when == when)
						left--;
					if (left <= 0)
						pet.delaySkill.RemoveAt(i);
					else
					{
						remain.Value = left;
						i++;
					}
				}
			}
	}

	/// <summary>
	/// All conditions must pass; the loop stops at the first failure, and an empty list returns
	/// true. A type ID not listed below leaves value false and so rejects the whole set. unitId is
	/// the tick unit as an int, and 0 is treated as Passive.
	/// </summary>
	protected bool checkConditionProperties(Pet sender, List<EffectProperty_v2> conditions, int unitId = 0)
	{
		bool isAccept = true;
		SkillConditionUnit unit = (SkillConditionUnit)unitId;

		foreach (EffectProperty_v2 p in conditions)
		{
			bool value = false;
			// This check applies on a passive check or when the tick unit equals the first affect
			// unit, and it then requires fewer matching pets than the first affect value.
			if (p.Type.ID == EPetSkill.SKILL_TYPE_CHARS_ON_STAGE)
			{
				value |= unit == SkillConditionUnit.Passive;
				value |= unitId == p.AffectUnits[0].ID;
				// Faction ID 1 selects the sender's own side (the enemy list for an enemy sender);
				// any other ID selects the opposing side.
				if (value)
				{
					//窩麻煩死了… 這個條件實際Faction都是第一項而已
					List<Pet> targetPets = p.AffectFactions[0].ID == 1 ? sender.IsEnemy ? _enemyPets : _playerPets:
						sender.IsEnemy ? _playerPets : _enemyPets;
					// A block type at or above Chest counts every pet on the chosen side;
					// otherwise only pets whose GetProperty(true) equals it are counted.
					int blockType = CoreGameHelper.BlockTypeIntFromPropertyId(p.AffectPropertys[0].ID);
					int targetCount = 0;
					foreach (Pet tPet in targetPets)
						if (blockType >= (int)BlockType.Chest || blockType == (int)tPet.GetProperty(true))
							targetCount++;
					// Example: with AffectValues[0] of 3 and two matching pets, 2 < 3 keeps value
					// true, while a third match makes it false.
					value &= targetCount < (float)p.AffectValues[0].Value;
				}
			}
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_ROUND_PET_STATUS)
			{
				// Passes only on a non-passive tick (unitId above 0) whose unit equals the first
				// affect unit.
				if (unitId > 0 && unitId == p.AffectUnits[0].ID)
					value = true;
			}
			else if (p.Type.ID == "31")
			{
				// Type "31" passes only when unitId is 4.
				if (unitId > 0 && unitId == 4)
					value = true;
			}
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_ACTION_DEL_GLYPH)
				value = SCC101(p, unit);
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_TEAM_PROPERTY)
				value = SCC102(p, unit);
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_COMBO_IN_ROUND)
				value = SCC105(p, unit);
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_BLOCK_DEL_COUNT_ONCE)
				value = SCC108(p, unit);
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_GLYPH_DEL_EVERY)
				value = SCC109(p, unit) > 0;
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_GLYPH_DEL_ONCE)
				value = SCC110(p, unit);
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_BLOCK_DEL_2_PROP)
				value = SCC111(p, unit);
			else if (p.Type.ID == EPetSkill.SKILL_TYPE_BLOCK_DEL_4_PROP)
				value = SCC112(p, unit);

			// Accumulating with &= and then breaking keeps the result false once any condition has
			// failed.
			isAccept &= value;
			if (!isAccept) break;
		}

		return isAccept;
	}
	
	/// <summary>
	/// Applies each affect property in list order by switching on its type ID, and unknown IDs are
	/// ignored. Most cases ask an SAC helper for targets, then ask the same-numbered overload for a
	/// buff per target and pass it to addBuff. isPassive marks buffs as passive and suppresses both
	/// their sounds and the state change at the end.
	/// </summary>
	protected void checkAffectProperties(Pet sender, List<EffectProperty_v2> properties, bool showBuff = true, bool isPassive = false)
	{
		bool isPetSkill = false;
		// Collects the icon IDs of non-passive buffs so their sounds play after every property is
		// applied.
		List<string> buffSound = new List<string>();

		// Binds the buff to this core and its target before AddBuff. A StatusLimit duration is
		// lengthened by the kizuna boost when the sender, not the target, has kizunaOpen.
		Action<Pet, Status_Buff> addBuff = delegate(Pet pet, Status_Buff buff)
		{
			buff.core = this;
			buff.pet = pet;
			buff.isPassive = isPassive;
			
			if (buff is GameEngine_Pet.Skill.StatusLimit)
			{
				var skill = buff as GameEngine_Pet.Skill.StatusLimit;
				if (sender.kizunaOpen) {
					// Example: a remain of 2 with a boost of 1 gives a StatusLimit lasting 3.
					skill.remain = (SecretInt)((int)skill.remain + (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.BuffTiming>(pet, (int)skill.remain));
				}
			}
			
			pet.AddBuff(buff, showBuff);
			// Property buffs are followed by GetProperty(true), the same call the stage-count
			// condition uses to read a pet's property.
			if (buff is GameEngine_Pet.Skill.StatusPetProperty) pet.GetProperty(true);

			if (showBuff && buff.isEffect) buff.ActiveBuff(buff.isEffect);
			if (!isPassive) buffSound.Add(buff.GetBuffAffect().IconId);

			// FirstMove and FirstRound are set after AddBuff from the sender's side: true for an
			// enemy sender, false for a player one.
			buff.FirstMove = buff.FirstRound = sender.IsEnemy;
		};

		// Shows a changed cooldown. Player pets update their battle icon and re-check skill
		// readiness, enemies with a skill update their turn label, and enemies without a skill are
		// left alone.
		Action<Pet> ResetSkillCDValue = delegate(Pet pet)
		{
			int cd = pet.GetSkillCD();
			if (pet.IsPlayer) 
			{
				pet.battleIcon.SetSkillCDValue(cd);
				checkPlayerPetsSkillReady(pet);
			}
			else if (pet.runtimeSkill.HasSkill)
				pet._skillTurnLabel.text = cd.ToString();
		};

		foreach (EffectProperty_v2 p in properties)
		{
			switch (p.Type.ID)
			{
				case "2":
				{
					List<Pet> targets = SAC2(sender, p);
					foreach(var pt in targets)
					{
						var buff = SAC2(sender, p, pt, isPassive);
						if (buff != null) 
							addBuff(pt, buff);
					}
					break;
				}
				case "6":
				{
					// Each pet returned by SAC6 is processed and then has its cooldown display
					// refreshed right away.
					var list = SAC6(sender, p);
					foreach (var index in list)
					{
						SAC6(sender, p, index);
						ResetSkillCDValue(index);
					}
					break;
				}
				case "9":
				{
					List<Pet> targets = SAC9(sender, p);
					foreach(var pt in targets)
					{
						var buff = SAC10(sender, p, pt);
						if (buff != null) addBuff(pt, buff);
					}
					break;
				}
				// Type IDs "61" and "10" take the same path.
				case "61":
				case "10":
				{
					List<Pet> targets = SAC10(sender, p);
					foreach(var pt in targets)
					{
						var buff = SAC10(sender, p, pt);
						if (buff != null) addBuff(pt, buff);
					}
					break;
				}
				case "11":
				{
					List<Pet> targets = SAC11(sender, p);
					foreach(var pt in targets)
					{
						var property = SAC11(sender, p, pt, isPassive);
						if (property != null) addBuff(pt, property);
					}
					break;
				}
				case "13":
				{
					List<Pet> targets = SAC13(sender, p);
					foreach(var pt in targets)
					{
						var property = SAC13(sender, p, pt);
						if (property != null) {
							// The buff goes on the sender, not on pt, once per target, and
							// WhenRenewTargets runs only after it is attached.
							addBuff(sender, property);
							property.WhenRenewTargets();
						}
					}
					break;
				}
				case "14":
				{
					List<Pet> targets = SAC14(sender, p);
					foreach(var pt in targets)
					{
						var buff = SAC14(sender, p, pt);
						if (buff != null)
							addBuff(pt, buff);
					}
					break;
				}
				case "30":
				{
					// A false result from SAC30 marks this call as a pet skill, which at the end
					// returns a non-passive player sender's game to GAME_PLAYING.
					if (!SAC30(sender, p))
						isPetSkill = true;
					break;
				}
				case "31":
				{
					var buff = SAC31(sender, p);
					if (buff != null) addBuff(sender, buff);
					break;
				}
				case "40":
				{
					List<Pet> pets = SAC40(sender, p);
					foreach(Pet pet in pets)
					{
						int result = SAC40(sender, p, pet, isPassive);
						// Only a positive result triggers RemoveEndedBuffs on that pet.
						if (result > 0) pet.RemoveEndedBuffs();
					}
					break;
				}
				case "50":
				{
					List<Pet> targets = SAC50(sender, p);
					if (targets.Count > 0)
					{
						// The heal is computed once and shared by all targets, plus the kizuna
						// boost when the sender has kizunaOpen. For example, 100 with a boost of
						// 20 heals each target by 120. WillDeadThisRound runs once after all
						// targets are healed.
						float heal = SAC50Heal(sender, p);
						if (sender.kizunaOpen) {
							heal += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.Heal>(sender, heal);
						}
						foreach (Pet pet in targets)
						{
							if (pet.IsEnemy)
								healOnPet(heal, pet, true);
							else
								healOnPlayer(heal, pet);
						}
						WillDeadThisRound();
					}
					break;
				}
				case "51":
				{
					List<Pet> pets = SAC51(sender, p);
					foreach(Pet pet in pets)
					{
						int result = SAC51(sender, p, pet, isPassive);
						if (result > 0) pet.RemoveEndedBuffs();
					}
					break;
				}
				case "52":
				{
					var buff = SAC52(sender, p);
					if (buff != null) addBuff(sender, buff);
					break;
				}
				case "106":
				{
					var buff = SAC106(sender, p);
					// Type "106" always queues its trigger as active, whatever isPassive says.
					AddBlockDestroyBuff(buff, false);
					break;
				}
				case "113":
				{
					List<Pet> targets = SAC113(sender, p);
					foreach (Pet pet in targets)
					{
						var buff = SAC113(sender, p, pet, isPassive);
						if (buff != null)
							addBuff(pet, buff);
					}
					break;
				}
				case "114":
				{
					SAC114(sender, p);
					break;
				}
				case "115":
				{
					// FloorToInt rounds down, so 2.7 adds 2 turns and -1.2 gives -2.
					int value = Mathf.FloorToInt((float)p.AffectValues[0].Value);
					foreach (Pet pet in SAC115(sender, p))
					{
						pet.IncSkillCD(value, true);
						ResetSkillCDValue(pet);
					}
					break;
				}
				case "116":
				case "2015":
				{
					// Move buffs bypass addBuff: they are bound here and kept in moveStatus only
					// when remain exceeds 1. A player sender also gets buff.extra added at once,
					// so 3 moves left with extra 2 become 5.
					Status_Move buff = SAC116(sender, p);
            		if (buff != null) 
					{
						buff.core = this;
						buff.isPassive = isPassive;
						buff.FirstRound = false;
            			if ((int)buff.remain > 1)
						    moveStatus.Add(buff);
                     	if (sender.IsPlayer)
                       	{
                            int val = MoveGetRemain();
                            val += buff.extra;
                            MoveSetRemain(val, true);
                       	}
					}
					break;
				}
				case "118":
				{
					// Abs makes this always a reduction: 2.5 floors to 2 and cuts two turns, while
					// -2.5 floors to -3 and cuts three.
					int value = Mathf.Abs(Mathf.FloorToInt((float)p.AffectValues[0].Value));
					foreach (Pet pet in SAC118(sender, p))
					{
						pet.IncSkillCD(-value, false);
						ResetSkillCDValue(pet);
					}
					break;
				}
				case "121":
				{
					List<Pet> pets = SAC121(sender, p);
					// SAC121 receives the whole target list and returns one buff, which is placed
					// on the sender.
					var buff = SAC121(sender, p, pets);
					if (buff != null)
					{
						addBuff(sender, buff);
						buff.WhenRenewTargets();
					}
					break;
				}
				case "202":
				{
					List<Pet> targets = SAC202(sender, p);
					foreach (Pet pt in targets)
					{
						var buff = SAC202(sender, p, pt, isPassive);
						if (buff != null)
						{
							addBuff(pt, buff);
							// isEffect is set only after addBuff, so addBuff's ActiveBuff check
							// sees the buff's earlier value.
							buff.isEffect = true;
						}
					}
					break;
				}
				case "205":
				{
					List<Pet> targets = SAC205(sender, p);
					foreach (Pet pt in targets)
					{
						var buff = SAC205(sender, p, pt, isPassive);
						if (buff != null)
						{
							addBuff(pt, buff);
						}
					}
					break;
				}
				case "206":
				{
					// Self heal: the sender is healed by SAC206's amount plus any kizuna boost,
					// through healOnPet or healOnPlayer by side.
					float value = SAC206(sender, p);
					if (sender.kizunaOpen)
					{
						value += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.Heal>(sender, value);
					}
					if (sender.IsEnemy)
						healOnPet(value, sender, true);
					else
						healOnPlayer(value, sender);

					WillDeadThisRound();
					break;
				}
				case "207":
				{
					List<Pet> targets = SAC207(sender, p);
					foreach(var pt in targets)
					{
						var buff = SAC207(sender, p, pt, isPassive);
						if (buff != null)
						{
							addBuff(pt, buff);
						}
					}
					break;
				}
				case "208":
				{
					List<Pet> targets = SAC208(sender, p);
					foreach(var pt in targets)
					{
						var buff = SAC208(sender, p, pt, isPassive);
						if (buff != null)
						{
							addBuff(pt, buff);
							// CheckOver runs on each buff only after it has been attached to its
							// target.
							buff.CheckOver();
						}
					}
					break;
				}
				case "209":
				{
					// Targets come from SC_FindTargets with fixed arguments rather than from a
					// SAC209 target overload.
					List<Pet> targets = SC_FindTargets(sender, 1, 2, 0, 0);
					foreach(var pt in targets)
					{
						var buff = SAC209(sender, p, pt, isPassive);
						if (buff != null) 
							addBuff(pt, buff);
					}
					break;
				}
				case "210":
				{
					var buff = SAC210(sender, p);
					AddBlockDestroyBuff(buff, isPassive);
					break;
				}
				case "211":
				{
					var buff = SAC211(sender, p);
					if (buff != null) 
						addBuff(sender, buff);
					break;
				}
				case "212":
				{
					var buff = SAC212(sender, p);
					if (buff != null) 
						addBuff(sender, buff);
					break;
				}
				case "213":
				{
					List<Pet> targets = SAC213(sender, p);
					foreach(var pt in targets)
						SAC213(sender, p, pt, isPassive);
					break;
				}
				case "214":
				{
					List<Pet> targets = SAC214(sender, p);
					foreach(var pt in targets)
					{
						var buff = SAC214(sender, p, pt, isPassive);
						if (buff != null)
                            addBuff(pt, buff);
					}
					break;
				}
				case "215":
				{
					List<Pet> targets = SAC215(sender, p);
					foreach(var pt in targets)
					{
						var buff = SAC215(sender, p, pt, isPassive);
						if (buff != null) 
							addBuff(pt, buff);
					}
					break;
				}
				case "801":
				{
					var buff = SAC801(sender, p);
					if (buff != null) addBuff(sender, buff);
					break;
				}
				case "802":
				{
					var buff = SAC802(sender, p);
					if (buff != null) addBuff(sender, buff);
					break;
				}
				case "803":
				{
					var buff = SAC803(sender, p);
					if (buff != null) addBuff(sender, buff);
					break;
				}
				case "2010":
				{
					SAC2010(sender, p);
					break;
				}
				case "2012":
				{
					SAC2012(sender, p);
					break;
				}
                case "2021":
				{
					var buff = SAC2021(sender, p);
					AddBlockDestroyBuff(buff, isPassive);
					break;
				}
                case "2022":
				{
					var buff = SAC2022(sender, p);
					AddBlockDestroyBuff(buff, isPassive);
					break;
				}
                case "2023":
				{
					var buff = SAC2023(sender, p);
					AddBlockDestroyBuff(buff, isPassive);
					break;
				}
                case "9999":
                    {
                        List<Pet> targets = SAC9999(sender, p);
                        foreach (Pet pt in targets)
                        {
                            var buff = SAC9999(sender, p, pt, isPassive);
                            if (buff != null)
                                addBuff(pt, buff);
                        }
                    }
                    break;
                case "98009201":
                    {
                        var buff = SAC98009201(sender, p);
                        if (buff != null) AddBlockDestroyBuff(buff, isPassive);
                        break;
                    }

            }
		}

		// After all properties are applied, JustAdd is cleared on the buffs GetAllBuffs returns
		// for each living pet on both teams.
		foreach (Pet pt in GetTeam())
			foreach (var buff in pt.GetAllBuffs<Status_Buff>(false, true, false))
				buff.JustAdd = false;


		if (buffSound.Count > 0)
		{
			List<string> filterSound = new List<string>();
			// Sounds play from filterSound, which is filled through AddUnqiue. IDs match s1 to s4
			// case-insensitively, and empty or other IDs play nothing.
			filterSound.AddUnqiue(buffSound);
			foreach (var str in filterSound)
			{
				if (string.IsNullOrEmpty(str)) continue;
				switch (str.ToLower())
				{
					case "s1":
						SoundManger.PlaySound(SoundManger.SoundEffectType.battle_buff01);
						break;
					case "s2":
						SoundManger.PlaySound(SoundManger.SoundEffectType.battle_debuff01);
						break;
					case "s3":
						SoundManger.PlaySound(SoundManger.SoundEffectType.battle_buff02);
						break;
					case "s4":
						SoundManger.PlaySound(SoundManger.SoundEffectType.battle_debuff02);
						break;
				}
			}
		}

		// The state change happens only on non-passive calls with a player sender after SAC30
		// returned false.
		if (!isPassive)
		{
			if (isPetSkill && !sender.IsEnemy)
				changeGameState(GameState.GAME_PLAYING);
		}
	}

	/// <summary>
	/// Stamps isPassive on the trigger and routes it to blockDestroyPassive or blockDestroyActives;
	/// a null trigger is ignored.
	/// </summary>
	private void AddBlockDestroyBuff(BlockDestroyTrigger buff, bool isPassive)
	{
		if (buff != null)
		{
			buff.isPassive = isPassive;
			if (isPassive) blockDestroyPassive.Add(buff);
			else blockDestroyActives.Add(buff);
		}
	}
	#endregion


		#region UI

		/// <summary>
		/// The panel arrives through a callback. Its Pet is bound to this core, its skill is set
		/// up, and its finish, idle-resume, will-die and cooldown callbacks are wired before result
		/// receives the panel.
		/// </summary>
		protected virtual void createPetPanelObject(PetSerializedData_v2 petData, bool isPlayer, Action<PetPanel> result)
		{
			AssetsManager.CreatePetPanelObject(petData, isPlayer, this._PetHoldPanel, delegate(PetPanel panel)
			{
				Pet pet = panel._petObject.GetComponent<Pet>();
				pet.core = this;
				pet.SetupSkill();
				pet.Finish = new Pet.OnFinished(this.OnFinishedPetAnim);
				pet.ShouldResumeIdlePlay = new Pet.OnPetShouldResumeIdlePlay(this.PetShouldResumeIdlePlay);
				pet.WillDie = new Pet.WillDieDelegate(this.WillDie);
				pet.OnPetSkillCDChanged = new Pet.OnSkillCDChangedDelegate(this.OnPetSkillCDChanged);
				result(panel);
			});
		}

		/// <summary>
		/// Uses the same wiring as pets, but without SetupSkill or a cooldown-changed callback.
		/// </summary>
		protected internal virtual void createGodPanelObject(GodSerializedData godData, bool isPlayer, Action<PetPanel> result)
		{
			AssetBundle assetBundle = AssetsManager.CreateGodPanelObject(godData, isPlayer, this._PetHoldPanel, delegate(PetPanel panel)
			{
				PetPanel panel2 = panel;
				Pet component = panel2._petObject.GetComponent<Pet>();
				component.core = this;
				component.Finish = new Pet.OnFinished(this.OnFinishedPetAnim);
				component.ShouldResumeIdlePlay = new Pet.OnPetShouldResumeIdlePlay(this.PetShouldResumeIdlePlay);
				component.WillDie = new Pet.WillDieDelegate(this.WillDie);
				result(panel);
			});
		}
		#endregion

		#region UIControll
		protected void OnPetSkillCDChanged(Pet sender)
		{
			if (!sender.IsEnemy)
			{
				// Enemy cooldown changes are ignored here, and player icons are looked up by the
				// pet's SerialId.
				_petIconControllers[sender.PetData.SerialId].SetSkillCDValue(sender.GetSkillCD());
			}
		}
		#endregion





		/// <summary>
		/// Lazily yields non-null player pets, skipping dead ones when aliveOnly is true.
		/// </summary>
		public IEnumerable<Pet> GetPlayerTeam(bool aliveOnly = true)
		{
			foreach(Pet pt in _playerPets)
				if (pt != null)
				{
					if (aliveOnly && pt.IsDead()) continue;
					yield return pt;
				}
		}

		public IEnumerable<Pet> GetEnemyTeam(bool aliveOnly = true)
		{
			foreach(Pet pt in _enemyPets)
				if (pt != null)
				{
					if (aliveOnly && pt.IsDead()) continue;
					yield return pt;
				}
		}

		/// <summary>
		/// Player pets are yielded before enemies, and with both flags false nothing is yielded.
		/// </summary>
		public IEnumerable<Pet> GetTeam(bool player = true, bool enemy = true, bool aliveOnly = true)
		{
			if (player)
			{
				foreach(Pet pt in GetPlayerTeam(aliveOnly))
					yield return pt;
			}
			if (enemy)
			{
				foreach(Pet pt in GetEnemyTeam(aliveOnly))
					yield return pt;
			}
		}

		/// <summary>
		/// Returns all living pets when count covers them. Otherwise taunting pets are taken first,
		/// up to count, and the rest are random draws from _arcR that are retried on a null, dead
		/// or already chosen pet. Example: with five living pets, count 2 and one taunter, the
		/// taunter plus one other living pet is returned.
		/// </summary>
		protected List<Pet> randomTargetPets(List<Pet> pets, int count)
		{
			int targetCount = 0;
			List<Pet> targets = new List<Pet>();
			foreach (Pet pet in pets) 
			{
				if (pet == null) continue;
				if (pet.IsAlive()) {
					targetCount++;
					targets.Add(pet);
				}
			}
			if (count >= targetCount) return targets;
			
			targets.Clear();
			foreach (Pet pet in pets) 
			{
				if (pet == null) continue;
				if (pet.IsAlive()) {
					if (pet.negative.Taunt) 
						targets.Add(pet);
					if (targets.Count >= count) break;
				}
			}

			for(int c = targets.Count; c < count; c++)
			{
				int index = _arcR.Next(pets.Count, "Attack");
				Pet pet = pets[index];
				if (pet != null && pet.IsAlive() && !targets.Contains(pet))
					targets.Add(pet);
				else c--;
			}

			return targets;
		}
		
		/// <summary>
		/// Tries the first living pet in targetedPets first. Next it tries the enemy at the pet's
		/// first preTargetEnemy index, if that index is in range and the enemy is alive. Otherwise
		/// it returns the first living enemy, or null when none is alive.
		/// </summary>
		protected Pet currentTargetEnemyPet(Pet pet) 
		{
			foreach (Pet p in targetedPets) 
			{
				if (p != null && p.IsAlive()) return p;
			}
			
			int targetIndex = pet.preTargetEnemy.First<int>();
			if (targetIndex < _enemyPets.Count) 
			{
				if (_enemyPets[targetIndex] != null && _enemyPets[targetIndex].IsAlive())
					return _enemyPets[targetIndex];
			}
			
			foreach (Pet p in GetEnemyTeam()) {
				return p;
			}
			
			return null;
		}

		/// <summary>
		/// The skill turn label is updated only for enemies with a skill, and the attack turn label
		/// for every non-null enemy.
		/// </summary>
		internal void updateTurnUI()
		{
			foreach(Pet pet in _enemyPets)
				if (pet != null)
				{
					if (pet.runtimeSkill.HasSkill)
						pet._skillTurnLabel.text = pet.GetSkillCD().ToString();

					pet._turnLabel.text = pet.PetData.AttackCD.ToString();
				}
		}

		internal protected void decreaseTurn() 
		{
			// In a guild boss fight, a RaidFreeze.Attack raid buff stops the enemy attack
			// countdown for this call.
			bool isNew = true;
			if (IsGuildBoss)
				foreach(var buff in modeGuildBoss.GetRaidBuffs<RaidFreeze>())
				if (buff is RaidFreeze.Attack)
			{
				isNew = false;
				break;
			}

			if (isNew)
			foreach(Pet pet in _enemyPets)
				if (pet != null)
				{
					// Counts down by one and clamps at zero, so 1 becomes 0 and 0 stays 0.
					int turn = (int)pet.PetData.AttackCD - 1;
					if (turn < 0) turn = 0;
					pet.PetData.AttackCD.Value = turn;
				}
		}

		protected void decreaseSkillCdTurn() {
			// Player cooldowns tick before enemy ones.
			descreasePlayerPetsSkillTurn();
			descreaseEnemyPetsSkillTurn();
		}
	
		protected virtual void descreasePlayerPetsSkillTurn() {
			foreach (Pet pet in _playerPets)
				if (pet != null && pet.runtimeSkill.HasSkill)
				{
					pet.IncSkillCD(-1, false);
					// Each player pet with a skill loses one cooldown turn, and its icon, keyed by
					// SerialId, shows the new value.
					_petIconControllers[pet.PetData.SerialId].SetSkillCDValue(pet.GetSkillCD());
				}
		}

		internal virtual void descreaseEnemyPetsSkillTurn()
		{
			// A RaidFreeze.Skill raid buff stops the countdown. Otherwise every non-null enemy
			// loses one turn, and outside PVP so does the enemy god pet.
			bool isNew = true;
			if (IsGuildBoss)
				foreach(var buff in modeGuildBoss.GetRaidBuffs<RaidFreeze>())
				if (buff is RaidFreeze.Skill)
			{
				isNew = false;
				break;
			}

			if (isNew){
			foreach (Pet pet in _enemyPets)
				if (pet != null)
					pet.IncSkillCD(-1, false);
			if (!IsPVP && _enemyGodPet != null)
				_enemyGodPet.IncSkillCD(-1, false);
			}
		}




		protected IEnumerator replaceBlockBySkill(float delayTime, BlockType t, Block fromBlock, 
                                                  bool shouldShowDestroyEffect = true, float destroyDelay = 0, 
		                                          GameState nextState = GameState.GAME_PLAYING)
		{
			yield return new WaitForSeconds(delayTime);
			
			// Waits delayTime, then uses a special block when t is above 200 and a color block
			// otherwise, so exactly 200 counts as color here; it then switches to nextState.
			if ((int)t > 200) 
				replaceWithBlock(pushNewSpecialBlockObjectForType(t), fromBlock, shouldShowDestroyEffect, destroyDelay);
			else 
				replaceWithBlock(pushNewColorBlock((int)t, false), fromBlock, shouldShowDestroyEffect, destroyDelay);
			
			changeGameState(nextState);
			displayAvailableBlocks();
		}

		/// <summary>
		/// Puts blockObj into fromBlock's board slot by copying its position, move target and
		/// enabled state, and wires enemy block callbacks. fromBlock is then destroyed after
		/// destroyDelay, and the new block is stored in _tiles. A null blockObj leaves the board
		/// unchanged.
		/// </summary>
		public void replaceWithBlock(GameObject blockObj, Block fromBlock, bool shouldShowDestroyEffect = true, float destroyDelay = 0, bool coopSignal = false)
		{
			if (blockObj != null)
			{
				blockObj.transform.localPosition = fromBlock._moveTo;
				Block block = blockObj.GetComponent<Block>();
				block.SetPosition(fromBlock.x, fromBlock.y);
				block._moveTo = fromBlock._moveTo;
				block.setEnabled(fromBlock.IsEnabled, false);
				block.StackReset();

				if (block.isEnemyBlock()) {
					(block as EnemyBlock).OnTriggerBlock = new EnemyBlock.EnemyBlockDelegate(this.triggerEnemyBlockEffect);
					(block as EnemyBlock).OnDestroyBlock = new EnemyBlock.EnemyBlockDelegate(this.destroyEnemyBlock);
					(block as EnemyBlock).OnDestructBlock = new EnemyBlock.EnemyBlockDelegate(this.destructEnemyBlock);
				}

				// An empty block takes over the old sprite and plays Entry on track 1, then a
				// looping Idle on track 0 once track 1 ends. It records the replaced type under
				// root_type and shows no destroy effect.
				if (block._type == (int)BlockType.EMPTY_BLOCK)
				{
					block._sprite.atlas = fromBlock._sprite.atlas;
					block._sprite.spriteName = block.spriteName = fromBlock.spriteName;

					SkeletonAnimation skillEffectSkeleltonAnim = block.GetComponentInChildren<SkeletonAnimation>();
					if(skillEffectSkeleltonAnim) {
						skillEffectSkeleltonAnim.state.SetAnimation(1, "Entry", false);
						skillEffectSkeleltonAnim.state.Event+=new Spine.AnimationState.EventDelegate(this.Event);
						skillEffectSkeleltonAnim.state.End += delegate(Spine.AnimationState state, int trackIndex) {
							if (trackIndex == 1)
							skillEffectSkeleltonAnim.state.SetAnimation(0, "Idle", true);
						};
					}
					
					(block as EnemyBlock).CustomInfo.Add("root_type", (BlockType)fromBlock._type);
				}
				else if (shouldShowDestroyEffect) 
				{
					destroyBlockEffect(fromBlock);
				}

				fromBlock.transform.parent = transBlocks;
				GameObject.Destroy(fromBlock.gameObject, destroyDelay);
				int xIndex = (int)block._posInBoard.x;
				int yIndex = (int)block._posInBoard.y;
				_tiles[xIndex, yIndex] = block;

				// With coopSignal set, the same coordinates, type and effect settings are also
				// sent through Coop_ReplaceBlock.
				if (coopSignal)
					Coop_ReplaceBlock(xIndex, yIndex, block._type, shouldShowDestroyEffect, destroyDelay);
			}
		}

		public void replaceWithSpecialBlockType(BlockType t, Block b, bool shouldShowDestroyEffect = true, float destroyDelay = 0)
		{
			GameObject obj = pushNewSpecialBlockObjectForType(t);
			replaceWithBlock(obj, b, shouldShowDestroyEffect, destroyDelay);
		}	

		protected void replaceWithNewBlockType(BlockType t, Block b, 
		                                       bool shouldShowDestroyEffect = true, float destroyDelay = 0, bool coopSignal = false)
		{
			GameObject obj;
			// Here a type below 200 becomes a color block, so exactly 200 takes the special-block
			// path.
			if ((int)t < 200) {
				obj = pushNewColorBlock((int)t, false);
			} else {
				obj = pushNewSpecialBlockObjectForType(t);
			}
			replaceWithBlock(obj, b, shouldShowDestroyEffect, destroyDelay, coopSignal);
		}

		public GameObject pushNewSpecialBlockObjectForType(BlockType t, 
		                                                   BlockItemGroup sbg = BlockItemGroup.SBG_UNKNOWN, 
		                                                   bool forceNew = false)
		{
			// An unknown group is resolved from the block type. The new object is parented to
			// groupBlocks at local (0, 0, 10) with scale 1 and stamped with its type and group,
			// and a null from specialBlockObject is returned as is.
			if (sbg == BlockItemGroup.SBG_UNKNOWN) sbg = findItemGrounpWithBlockType(t);
			
			GameObject block = specialBlockObject(t, sbg, forceNew);
			if (block != null) 
			{
				block.transform.parent = groupBlocks.transform;
				block.transform.localPosition = new Vector3(0f, 0, 10);
				block.transform.localScale = new Vector2(1, 1);
				
				Block b = block.GetComponent<Block>();
				b._type = (int)t;
				b._specialBlockGroup = sbg;
			}
			
			return block;
		}
	}
