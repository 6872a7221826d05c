/*
 * Implements pet-battle skill effects: choosing target pets by side, count, colour property and
 * clan; destroying rune blocks on the board; and turning effect parameters into damage or value
 * numbers. Each effect method reads indexed entries from an EffectProperty_v2 record and calls
 * SC_FindTargets to pick pets, some adding them to a list the caller passes in. Several methods
 * also set the rune type through a ref parameter, taken from SC_RuneSP or from the caster's own
 * property. Methods that call SC_Devote change the board, because the blocks they count are
 * destroyed and recycled. SDC200_Damage takes the count that SDC200_Devote returns.
 */
using UnityEngine;

public partial class CoreGameSystem : MonoBehaviour {

/// <summary>
/// A null pet never matches. Values 1 to 5 each require one colour, so p = 2 accepts only
/// COLOR_BLUE pets. Any other value, including 0 or a negative number, accepts every non-null pet.
/// </summary>
protected bool SC_FindTypePet(Pet pet, int p) {
	if (pet != null) {
		if (p >= 1 && p <= 5) {
			BlockType property = pet.GetProperty(true);

			if (p == 1) return property == BlockType.COLOR_RED;
			if (p == 2) return property == BlockType.COLOR_BLUE;
			if (p == 3) return property == BlockType.COLOR_GREEN;
			if (p == 4) return property == BlockType.COLOR_YELLOW;
			if (p == 5) return property == BlockType.COLOR_DARK;
		} else {
			return true;
		}
	}
	return false;
}

/// <summary>
/// A pet without PetData is rejected. c of 0 or less, or c = 6, accepts every pet. Values 1 to 4
/// require that exact clan ID. Values 7 to 10 exclude clan c − 6, so c = 8 accepts every clan
/// except 2. Values 5 and above 10 reject every pet.
/// </summary>
protected bool SC_FindClanPet(Pet pet, int c) {
	if (pet != null && pet.PetData != null) {
		if (c <= 0 || c == 6) return true;

		int _clanID = pet.GetClan(true).ID;

		if (c >= 1 && c <= 4) return _clanID == c;
		if (c == 7) return _clanID != 1;
		if (c == 8) return _clanID != 2;
		if (c == 9) return _clanID != 3;
		if (c == 10) return _clanID != 4;
	}
	return false;
}

/// <summary>
/// "Player" and "enemy" lists are swapped by IsEnemy, so p_player is always the caster's own team.
/// f picks the side: 1 is own, 2 is opposing, 3 is both, and 4 is only the caster. m picks how
/// many: 1 is the first, 2 is all, 3 is the first two, 4 is the first three, and 5 adds the caster.
/// Candidates keep the order of the pet's slot lists, so "first" means the first qualifying slot in
/// mySide or enSide order.
/// </summary>
protected System.Collections.Generic.List<Pet> SC_FindTargets(Pet pet, int f, int m, int p = 0, int c = 0) {
	System.Collections.Generic.List<Pet> targets = new System.Collections.Generic.List<Pet>();
	System.Collections.Generic.List<Pet> p_player = pet.IsEnemy ? _enemyPets : _playerPets;
	System.Collections.Generic.List<Pet> p_enemy = pet.IsEnemy ? _playerPets : _enemyPets;
	System.Collections.Generic.List<Pet> p_player_target = new System.Collections.Generic.List<Pet>();
	System.Collections.Generic.List<Pet> p_enemy_target = new System.Collections.Generic.List<Pet>();

	// Outside PVP, slot lists with fewer than eight entries are given indices 0 to 7 through
	// AddUnqiue. In PVP, mySide and enSide are used exactly as they already stand.
	if (!IsPVPBattle) {
		// Default mySide setup(For 8 face side to choose target.)
		if (pet.mySide.Count < 8) pet.mySide.AddUnqiue(new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
		if (pet.enSide.Count < 8) pet.enSide.AddUnqiue(new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
	}

	// Player Target
	foreach (int i in pet.mySide) {
		// Slot indices beyond the team list are skipped, so eight slots against a team of three
		// just yields at most three candidates.
		if (i >= 0 && i < p_player.Count) {
			Pet tmp = p_player[i];
			if (tmp != null && tmp.IsAlive()) {
				bool allow = true;

				// Filters apply only when their code is positive, so the default p = 0 and c = 0
				// keep every living pet.
				if (p > 0) allow &= SC_FindTypePet(tmp, p);
				if (c > 0) allow &= SC_FindClanPet(tmp, c);
				if (allow) p_player_target.Add(tmp);
			}
		}
	}

	// Enemy Target
	foreach (int i in pet.enSide) {
		if (i >= 0 && i < p_enemy.Count) {
			Pet tmp = p_enemy[i];
			if (tmp != null && tmp.IsAlive()) {
				bool allow = true;

				if (p > 0) allow &= SC_FindTypePet(tmp, p);
				if (c > 0) allow &= SC_FindClanPet(tmp, c);
				if (allow) p_enemy_target.Add(tmp);
			}
		}
	}

	// Self Effect
	if (f == 4 || m == 5) targets.Add(pet);

	// Player Effect
	if (p_player_target.Count > 0) {
		// m = 5 has no case here, so f = 1 with m = 5 yields only the caster, added above.
		// Example: with m = 3 and only one qualifying pet, the bound check adds that one pet and
		// stops.
		if (f == 1 || f == 3) {
			switch (m) {
			case 1: targets.Add(p_player_target[0]); break;
			case 2: targets.AddRange(p_player_target); break;
			case 3: for (int i = 0; i < 2; i++) if (i < p_player_target.Count) targets.Add(p_player_target[i]); break;
			case 4: for (int i = 0; i < 3; i++) if (i < p_player_target.Count) targets.Add(p_player_target[i]); break;
			}
		}
	}

	// Enemy Effect
	if (p_enemy_target.Count > 0) {
		if (f == 2 || f == 3) {
			switch (m) {
			// For a single opposing target, an enemy-side caster takes the first qualifying pet. A
			// player-side caster prefers a qualifying pet whose instance ID is a key in
			// AttackOnTarget, and otherwise uses currentTargetEnemyPet.
			case 1:
				if (pet.IsEnemy)
					targets.Add(p_enemy_target[0]);
				else {
					if (pet.AttackOnTarget.Count > 0)
						targets.Add(p_enemy_target.Find(e => pet.AttackOnTarget.ContainsKey(e.GetInstanceID())) ?? currentTargetEnemyPet(pet));
					else
						targets.Add(currentTargetEnemyPet(pet));
				}
				break;
			case 2: targets.AddRange(p_enemy_target); break;
			case 3: for (int i = 0; i < 2; i++) if (i < p_enemy_target.Count) targets.Add(p_enemy_target[i]); break;
			case 4: for (int i = 0; i < 3; i++) if (i < p_enemy_target.Count) targets.Add(p_enemy_target[i]); break;
			}
		}
	}

	// The list can be empty, for example when no pet passes the filters or when m is outside 1 to
	// 5 and f is not 4.
	return targets;
}

/// <summary>
/// A block held by a locker that cannot be destroyed is skipped and not counted. A destroyable
/// locker is broken and its block is destroyed in the same pass. The result counts only the blocks
/// actually removed and recycled.
/// </summary>
protected int SC_Devote(Pet pet, System.Collections.Generic.List<Block> list) {
	int count = 0;
	foreach (Block b in list) {
		var lock_status = blocks.appendage.GetLocker(b);

		if (lock_status != null) {
			if (lock_status.AbleDestroy()) {
				lock_status.LockBreak();
			} else {
				continue;
			}
		}

		destroyBlockEffect(b);
		destroyBlockAttackParticle(b, true, pet, true);
		godball.primaryBranch.Block(b);
		RecycleBlock(b);
		count++;
	}

	return count;
}

/// <summary>
/// Scales the caster's own ability by the affect value. Example: ability 200, unit 1 and value 150
/// give 200 × 150 / 100 = 300. Targets are added to the caller's list, and the rune type is
/// returned through ref.
/// </summary>
protected int SDC1(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, System.Collections.Generic.List<Pet> targets, ref BlockType rune) {
	int f_index = pp.AffectFactions[0].ID; // Faction Target
	int c_index = pp.AffectCharacteristics[0].ID; // Characteristic
	int f_index_2 = pp.AffectFactions[1].ID; // Faction Attack Origin
	int a_index = pp.AffectAbilityValues[0].ID; // Ability
	SecretFloat value = pp.AffectValues[0].Value; // Affect Value
	int u_index = pp.AffectUnits[0].ID; // Unit
	if (pp.AffectPropertys != null && pp.AffectPropertys.Count > 0) {
		rune = SC_RuneSP(pp.AffectPropertys[0].ID);
	} else {
		rune = pet.GetProperty(true);
	}

	targets.AddUnqiue(SC_FindTargets(pet, f_index, c_index, 0, 0));

	// Support Pet !
	float total = SC_PetAbility(pet, a_index, true);

	// Unit 1 treats the value as a percentage and unit 2 as a plain multiplier. Any other unit
	// code leaves the total unscaled. The same rule recurs in the methods below.
	if (u_index == 1) {
		total *= (float)value / 100f;
	} else if (u_index == 2) {
		total *= (float)value;
	}

	return Mathf.FloorToInt(total);
}

protected System.Collections.Generic.List<Pet> SDC3_Target(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int f_index = pp.AffectFactions[0].ID; // Faction Target
	int c_index = pp.AffectCharacteristics[0].ID; // Characteristic

	var targets = SC_FindTargets(pet, f_index, c_index, 0, 0);

	return targets;
}

/// <summary>
/// Picks up to affect_value random rune blocks of type r and destroys them. It then scales the
/// Force ability by entry 1 if any block was destroyed, or by entry 2 if none were. Example: value
/// 3 with five runes on the board picks three; if all three are under undestroyable locks, the
/// none-eaten entries apply.
/// </summary>
protected float SDC3_Damage(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int r = pp.AffectRunes[0].ID; // Rune
	SecretFloat affect_value = pp.AffectValues[0].Value; // Count of eat(Fixed Value)

	// Attack
	System.Collections.Generic.List<Block> list_attack = new System.Collections.Generic.List<Block>();
	System.Collections.Generic.List<Block> list_rune_in_baord = SC_RunesInBoard(r, false);

	// Eat
	for (int i = 0; i < (float)affect_value && list_rune_in_baord.Count > 0; i++) {
		// Each picked block is removed from the candidate list, so no block is chosen twice. The
		// loop ends early when the board holds fewer runes than requested.
		int pick = _arcR.Next(list_rune_in_baord.Count, string.Empty);
		list_attack.Add(list_rune_in_baord[pick]);
		list_rune_in_baord.RemoveAt(pick);
	}

	// Value
	float total = SC_PetAbility(pet, 1, true); // Force Ability
	int value_type = 2;
	float value = 1.0f;

	if (SC_Devote(pet, list_attack) > 0) {
		value = (float)pp.AffectValues[1].Value; // Value For Have Eaten
		value_type = pp.AffectUnits[1].ID; // Unit For Have Eaten
	} else {
		value = (float)pp.AffectValues[2].Value; // Value For None Eaten
		value_type = pp.AffectUnits[2].ID; // Unit For None Eaten
	}

	// Calculate Damage
	if (value_type == 1) {
		total *= (float)value / 100.0f; // Value %
	} else if (value_type == 2) {
		total *= (float)value; // Value Unit
	}

	return total;
}


protected System.Collections.Generic.List<Pet> SDC4_Target(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int f_index = pp.AffectFactions[0].ID; // Faction Target
	int c_index = pp.AffectCharacteristics[0].ID; // Characteristic

	var targets = SC_FindTargets(pet, f_index, c_index, 0, 0);

	return targets;
}

/// <summary>
/// The base is a side's HP. With f = 1 the caster's own side is used, and with any other f the
/// opposite side. Example: a player-side caster with f = 1 and player HP 5000, unit 1 and value 10,
/// returns 500. The result is not floored.
/// </summary>
protected float SDC4_Damage(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int f_index = pp.AffectFactions[0].ID; // Faction Target
	SecretFloat affect_value = pp.AffectValues[0].Value; // Affect Value
	int u_index = pp.AffectUnits[0].ID; // Unit
	float total = ((f_index == 1) != pet.IsEnemy) ? currentMode.GetPlayerHP() : currentMode.GetEnemyHP();

	if (u_index == 1) {
		total *= (float)affect_value / 100f;
	} else if (u_index == 2) {
		total *= (float)affect_value;
	}

	return total;
}

protected System.Collections.Generic.List<Pet> SDC5_Target(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int f_index = pp.AffectFactions[0].ID; // Faction Target
	int c_index = pp.AffectCharacteristics[0].ID; // Characteristic

	var targets = SC_FindTargets(pet, f_index, c_index, 0, 0);

	return targets;
}

protected float SDC5_Damage(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int f_index_2 = pp.AffectFactions[1].ID; // Faction Attack Origin
	int c_index_2 = pp.AffectCharacteristics[1].ID; // Characteristic Attack Origin
	int p_index = pp.AffectPropertys[0].ID; // Property(Target)
	int a_index = pp.AffectAbilityValues[0].ID; // Ability
	SecretFloat affect_value = pp.AffectValues[0].Value; // Affect Value
	int u_index = pp.AffectUnits[0].ID; // Unit

	// The attack-origin pets are filtered by colour property, so only codes 1 to 5 narrow the set,
	// and their abilities are summed.
	System.Collections.Generic.List<Pet> targets = SC_FindTargets(pet, f_index_2, c_index_2, p_index, 0);

	// Value
	float total = 0.0f;

	foreach (var t in targets) {
		total += SC_PetAbility(t, a_index, true);
	}

	if (u_index == 1) {
		total *= (float)affect_value / 100f;
	} else if (u_index == 2) {
		total *= (float)affect_value;
	}

	return total;
}

protected BlockType SDC5_Rune(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	// Only For Self Property
	if (pp.AffectPropertys != null && pp.AffectPropertys.Count > 0)
		return SC_RuneSP(pp.AffectPropertys[0].ID);
	return pet.GetProperty(true);
}

/// <summary>
/// Destroys every destroyable rune of type r on the board. The count it returns is the devote
/// argument of SDC200_Damage.
/// </summary>
protected int SDC200_Devote(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int r = pp.AffectRunes[0].ID; // Rune
	System.Collections.Generic.List<Block> list_rune_in_baord = SC_RunesInBoard(r, false);

	return SC_Devote(pet, list_rune_in_baord);
}

protected System.Collections.Generic.List<Pet> SDC200_Targets(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int f_index = pp.AffectFactions[0].ID; // Faction Target
	int c_index = pp.AffectCharacteristics[0].ID; // Characteristic

	var targets = SC_FindTargets(pet, f_index, c_index, 0, 0);

	return targets;
}

protected BlockType SDC200_Rune(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	// Only For Self Property
	if (pp.AffectPropertys != null && pp.AffectPropertys.Count > 0) {
		return SC_RuneSP(pp.AffectPropertys[0].ID);
	} else {
		return pet.GetProperty(true);
	}
}

/// <summary>
/// The batch count must be at least 1, because the integer division below throws on zero. Example:
/// devote 7, batch 3 and rate 50 give 7 / 3 = 2 batches, so 100.
/// </summary>
protected float SDC200_Damage(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, int devote) {
	int batch = Mathf.FloorToInt((float)pp.AffectValues[0].Value); // Count For 1 Time
	SecretFloat rate = pp.AffectValues[1].Value; // Damage Increase Value(+XXX% Damage)

	float rate_devote = (float)rate;
	devote /= batch;
	rate_devote *= (float)devote;

	return Mathf.FloorToInt(rate_devote);
}

/// <summary>
/// Targets come from the first faction and characteristic pair. The value is the summed ability of
/// pets chosen by the second pair, so the pets hit and the pets supplying the value can differ.
/// </summary>
protected int SDC201(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, System.Collections.Generic.List<Pet> targets, ref BlockType rune) {
	int f_index_1 = pp.AffectFactions[0].ID; // Faction Target
	int c_index_1 = pp.AffectCharacteristics[0].ID; // Characteristic Target

	int f_index_2 = pp.AffectFactions[1].ID; // Faction Attack Origin
	int c_index_2 = pp.AffectCharacteristics[1].ID; // Characteristic Attack Origin
	int a_index = pp.AffectAbilityValues[0].ID; // Ability
	SecretFloat affect_value = pp.AffectValues[0].Value; // Affect Value
	int u_index = pp.AffectUnits[0].ID; // Unit

	if (pp.AffectPropertys != null && pp.AffectPropertys.Count > 0) {
		rune = SC_RuneSP(pp.AffectPropertys[0].ID);
	} else {
		rune = pet.GetProperty(true);
	}

	targets.AddUnqiue(SC_FindTargets(pet, f_index_1, c_index_1, 0, 0)); // Property, Clan

	// Value
	float total = 0.0f;

	var o_targets = SC_FindTargets(pet, f_index_2, c_index_2, 0, 0); // Property, Clan

	foreach (var t in o_targets) {
		total += SC_PetAbility(t, a_index, true); // Support Pet !
	}

	if (u_index == 1) {
		total *= (float)affect_value / 100f;
	} else if (u_index == 2) {
		total *= (float)affect_value;
	}

	return Mathf.FloorToInt(total);
}

/// <summary>
/// Gives a fixed value per batch of destroyed runes, counting at least one batch, and caps it at
/// the limit, which a Kizuna boost may raise. Example: batch 5, value 100 and limit 400 give 100
/// for devote 0, 200 for devote 12, and 400 for devote 30 (600 capped).
/// </summary>
protected int SDC203(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, System.Collections.Generic.List<Pet> targets, ref BlockType rune) {
	int r = pp.AffectRunes[0].ID; // Rune

	int f_index = pp.AffectFactions[0].ID; // Faction Target
	int c_index = pp.AffectCharacteristics[0].ID; // Characteristic
	int batch = Mathf.FloorToInt((float)pp.AffectValues[0].Value); // Count For 1 Time
	SecretFloat affect_value = pp.AffectValues[1].Value; // Affect Value
	SecretFloat limit = pp.AffectValues[2].Value; // Upper Limit

	if (pet.kizunaOpen)
		limit += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageLimit>(pet, (float)limit);

	if (pp.AffectPropertys != null && pp.AffectPropertys.Count > 0) {
		rune = SC_RuneSP(pp.AffectPropertys[0].ID);
	} else {
		rune = pet.GetProperty(true);
	}

	targets.AddUnqiue(SC_FindTargets(pet, f_index, c_index, 0, 0)); // Property, Clan

	// Attack
	System.Collections.Generic.List<Block> list_rune_in_baord = SC_RunesInBoard(r, false);

	// Value
	float total = (float)affect_value;
	int devote = SC_Devote(pet, list_rune_in_baord);

	devote /= batch;
	if (devote < 1) devote = 1;
	total *= (float)devote;
	if (total.CompareTo((float)limit) > 0) total = (float)limit; // Limit Damage
	return Mathf.FloorToInt(total);
}

/// <summary>
/// Multiplies the caster's ability by a rate that grows with destroyed runes. The division here is
/// in floats, so partial batches count, and a devote of 0 leaves the rate unscaled. The cap applies
/// to the rate, not to the final total.
/// </summary>
protected int SDC204(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, System.Collections.Generic.List<Pet> targets, ref BlockType rune) {
	int r = pp.AffectRunes[0].ID; // Rune

	int a_index = pp.AffectAbilityValues[0].ID; // Ability
	int f_index = pp.AffectFactions[0].ID; // Faction Target
	int c_index = pp.AffectCharacteristics[0].ID; // Characteristic
	SecretFloat Batch = pp.AffectValues[0].Value; // Count For 1 Time
	int u_index = pp.AffectUnits[0].ID; // Unit(Batch)
	SecretFloat affect_value = pp.AffectValues[1].Value; // Affect Value
	int u_index_2 = pp.AffectUnits[1].ID; // Unit(Affect Value)
	SecretFloat limit = pp.AffectValues[2].Value; // Upper Limit
	int u_index_3 = pp.AffectUnits[2].ID; // Unit(Upper Limit)

	if (pet.kizunaOpen)
		limit += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageLimit>(pet, (float)limit);

	if (pp.AffectPropertys != null && pp.AffectPropertys.Count > 0) {
		rune = SC_RuneSP(pp.AffectPropertys[0].ID);
	} else {
		rune = pet.GetProperty(true);
	}

	targets.AddUnqiue(SC_FindTargets(pet, f_index, c_index, 0, 0)); // Property, Clan

	// Attack
	System.Collections.Generic.List<Block> list_rune_in_baord = SC_RunesInBoard(r, false);

	// Value
	float total = SC_PetAbility(pet, a_index, true);
	float total_value = (float)affect_value;
	int devote = SC_Devote(pet, list_rune_in_baord);

	if (devote > 0) {
		total_value *= devote / (float)Batch;
	}
	// The rate and the limit are converted from percentages separately, after any Kizuna boost.
	// Example: ability 1000, value 20 (unit 1), batch 10 and devote 15 give a rate of 0.3, which a
	// limit of 25 (unit 1) caps at 0.25, so the result is 250.
	if (u_index_2 == 1) total_value /= 100f;
	if (u_index_3 == 1) limit = (float)limit / 100f;

	// Limit Value
	if (total_value.CompareTo((float)limit) > 0) total_value = (float)limit;
	total *= total_value;

	return Mathf.FloorToInt(total);
}

protected System.Collections.Generic.List<Pet> SDC217_Targets(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int f_index = pp.AffectFactions[0].ID; // Faction Target
	int c_index = pp.AffectCharacteristics[0].ID; // Characteristic

	var targets = SC_FindTargets(pet, f_index, c_index, 0, 0);

	return targets;
}

protected BlockType SDC217_Rune(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	// Only For Self Property
	if (pp.AffectPropertys != null && pp.AffectPropertys.Count > 0) {
		return SC_RuneSP(pp.AffectPropertys[0].ID);
	} else {
		return pet.GetProperty(true);
	}
}

/// <summary>
/// Does the value half of SDC201 alone: it sums the ability of the attack-origin pets, scales by
/// unit and floors. SDC217_Targets and SDC217_Rune supply the targets and the rune separately.
/// </summary>
protected float SDC217_Damage(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp) {
	int f_index_2 = pp.AffectFactions[1].ID; // Faction Attack Origin
	int c_index_2 = pp.AffectCharacteristics[1].ID; // Characteristic Attack Origin
	int a_index = pp.AffectAbilityValues[0].ID; // Ability
	SecretFloat affect_value = pp.AffectValues[0].Value; // Affect Value
	int u_index = pp.AffectUnits[0].ID; // Unit

	var o_targets = SC_FindTargets(pet, f_index_2, c_index_2, 0, 0); // Property, Clan

	// Value
	float total = 0.0f;

	foreach (var t in o_targets) {
		total += SC_PetAbility(t, a_index, true); // Support Pet !
	}

	if (u_index == 1) {
		total *= (float)affect_value / 100f;
	} else if (u_index == 2) {
		total *= (float)affect_value;
	}

	return Mathf.FloorToInt(total);
}

}
