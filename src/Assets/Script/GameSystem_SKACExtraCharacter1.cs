/*
 * Turns the configured parameters of passive effects (lists of factions, characteristics,
 * properties, clans, values, units, runes and buffs in an EffectProperty_v2) into target lists,
 * status objects, or direct changes to the board and to buffs. Many passives come as two
 * overloads: one takes only the pet and parameters and returns candidates from SC_FindTargets, and
 * the other takes a single target and builds or applies the effect. Numeric values are floored to
 * int before use, and durations are set with SetTiming(value, unit). Some methods change shared
 * state rather than return a buff: board runes through SC_RuneSwap/SC_RuneSwapAuto, buffs already
 * on a target through isEnd or SetRemain, and skill_114.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameStruct;
using GameEngine;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using GameEngine_Skill;

public partial class CoreGameSystem : MonoBehaviour
{
  /// <summary>
  /// Builds a fresh status for id b. Each negative variant is created only while the target's
  /// matching negativeImmune flag is false; when the flag is set, the case breaks and falls through
  /// to null. Positive variants have no immunity check. For example, b=3 on a poison-immune target
  /// returns null, while b=4 always returns BuffPositive.Poison. Ids with no case also give null.
  /// </summary>
  private static StatusLimit BuffFromID(Pet target, int b)
  {
    switch (b)
    {
      case 1:
        if (!target.negativeImmune.Burning)
          return new BuffNegative.Burn();
        break;
      case 2:
        return new BuffPositive.Burn();
      case 3:
        if (!target.negativeImmune.Poisoned)
          return new BuffNegative.Poison();
        break;
      case 4:// 中毒回复
        return new BuffPositive.Poison();
      
      case 7:
        if (!target.negativeImmune.Silenced)
          return new BuffNegative.Silence();
        break;
      case 74:
        return new BuffPositive.Silence();
      
      case 31:  // 染血
        if (!target.negativeImmune.Corruption)
          return new BuffNegative.Corruption();
        break;
      case 32 :// 沉眠
        return new BuffPositive.Sleep();
      
      case 1050:  // 深度睡眠
        if (!target.negativeImmune.Sleep)
          return new BuffNegative.Sleep();
        break;
      case 1051:  // 正面深度睡眠
        return new BuffPositive.Sleep();
      
      case 64:
        if (!target.negativeImmune.Darkening)
          return new BuffNegative.Darkness();
        break;
      case 76:
        return new BuffPositive.Darkness();
      
      case 66:
        if (!target.negativeImmune.Paralysis)
          return new BuffNegative.Paralysis();
        break;
      case 75:
        return new BuffPositive.Paralysis();
      
      case 55:
        if (!target.negativeImmune.Taunt)
          return new BuffNegative.Taunt();
        break;
      case 56: // 嘲讽
        return new BuffPositive.Taunt();
      
      case 65:  // 重力
        if (!target.negativeImmune.Gravity)
          return new BuffNegative.Gravity();
        break;
      
      // The vampire percentage is fixed here at 0.1f and does not come from any parameter.
      case 85:
        return new BuffPositive.Vampire{percent = 0.1f};
     
      case 54:// 死亡
        return new BuffPositive.Death();
      
      // Ids 87 to 90 map in order to combos 3 to 6. For example, id 89 gives combo = 5.
      case 87:
        return new BuffPositive.Combo{combo = 3};
      
      case 88:
        return new BuffPositive.Combo{combo = 4};
      
      case 89:
        return new BuffPositive.Combo{combo = 5};
      
      case 90:
        return new BuffPositive.Combo {combo = 6};
      
      // Ids 80 to 84 replace the pet's property with a fixed colour: 80 blue, 81 red, 82 green, 83
      // yellow, 84 dark.
      case 80:
        return new StatusPetProperty.Replace {property = BlockType.COLOR_BLUE};
      
      case 81:
        return new StatusPetProperty.Replace{property = BlockType.COLOR_RED};
      
      case 82:
        return new StatusPetProperty.Replace{property = BlockType.COLOR_GREEN};
      
      case 83:
        return new StatusPetProperty.Replace{property = BlockType.COLOR_YELLOW};
      
      case 84:
        return new StatusPetProperty.Replace{property = BlockType.COLOR_DARK};

      case 91: // 自动攻击附加自己 怒气同步
        return new BuffDamageCharger {onlyMe = true};
      
      case 93: // 自动攻击不附加 怒气同步
        var x = new BuffDamageCharger();
        x.onlyMe = false;
        return x;

      // Id 95 builds the same status as id 54, but marks it couldNotRemoveBySkill. SAC40 skips
      // statuses with that mark when it picks buffs to end.
      case 94:
        return new BuffNoDebuff();
      
      case 95:
        return new BuffPositive.Death {couldNotRemoveBySkill = true};
    }
    // Reached for immune targets and for unmapped ids alike, so a caller cannot tell the two cases
    // apart from the null.
    return null;
  }
	
  // Passive 13
  protected List<Pet> SAC13(Pet pet, EffectProperty_v2 pp)
  {
    // Only the first entry of each list is read. An empty list throws on the [0] index instead of
    // returning no targets.
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
    return SC_FindTargets(pet, factio, chara);
  }
  
  /// <summary>
  /// The forced target is the caster's own listIndex, not the target argument. The duration is the
  /// floored first value, so 2.7 with unit u3 becomes SetTiming(2, u3).
  /// </summary>
  protected BuffTargeting.ForceTarget SAC13(Pet pet, EffectProperty_v2 pp, Pet target)
  {
    int p3 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u3 = pp.AffectUnits[0].ID;
    
    var b = new BuffTargeting.ForceTarget();
    b.SetTiming(p3, u3);
    b.targets.Add(pet.listIndex);
    b.isEffect = true;
    return b;
  }
  // Passive 14
  protected List<Pet> SAC14(Pet pet, EffectProperty_v2 pp)
  {
    // Merges two independent searches, built from entries 0 and 1 of each filter list, so all four
    // lists need at least two entries.
    var target = new List<Pet>();
    
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
    int property1 = pp.AffectPropertys[0].ID;
    int clan1 = pp.AffectClans[0].ID;
		target.AddUnqiue(SC_FindTargets(pet, factio, chara, property1, clan1));
    
    int factio1 = pp.AffectFactions[1].ID;
    int chara1 = pp.AffectCharacteristics[1].ID;
    int property = pp.AffectPropertys[1].ID;
    int clan = pp.AffectClans[1].ID;
    target.AddUnqiue(SC_FindTargets(pet, factio1, chara1, property, clan));
    return target;
  }
  
  /// <summary>
  /// The duration comes from value/unit index 1, while the buff's own magnitude uses index 0
  /// together with AffectBuffs[0]. This calls a five-argument BuffFromID rather than the
  /// two-argument one above.
  /// </summary>
  protected StatusLimit SAC14(Pet pet, EffectProperty_v2 pp, Pet target)
  {
    int p3 = Mathf.FloorToInt(pp.AffectValues[1].Value);
    int u3 = pp.AffectUnits[1].ID;
		
    int id = pp.AffectBuffs[0].ID;
    float v = pp.AffectValues[0].Value;
    int unit = pp.AffectUnits[0].ID;
    var ha = BuffFromID(pet, target, id, v, unit);
    
    // A null result is returned untouched, so callers must handle the case where no status was
    // created.
    if (ha != null)
    {
      ha.SetTiming(p3, u3);
      ha.affectId = id;
      ha.isEffect = true;
    }
    return ha;
  }
  
  // Passive 30
  protected bool SAC30(Pet pet, EffectProperty_v2 pp)
  {
    // Returns false before touching the board when SC_RuneSR gives BlockType.NONE for the result
    // rune.
    int mode = pp.AffectPlayerActions[0].ID;
    int x10 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u10 = pp.AffectUnits[0].ID;
    int r10 = pp.AffectRunes[0].ID;
    int r11 = pp.AffectRunes[1].ID;
    
    var currentRune = SC_RunesInBoard(r10);
    var resultR = SC_RuneSR(r11);
    if (resultR == BlockType.NONE )
      return false;
    
    bool isEffect = false;
    
    // Enemy pets always take the automatic path, whatever player action the data configures.
    if (pet.IsEnemy )
      mode = 2;
    
    if (mode == 1) // 玩家自选换符文
      isEffect = SC_RuneSwap(pet, currentRune, x10, resultR);
    else if (mode == 2) // AI/Auto 换
    {
      // The automatic path reports success even if SC_RuneSwapAuto changed nothing. A mode other
      // than 1 or 2 leaves isEffect false.
      SC_RuneSwapAuto(pet, currentRune, x10, resultR);
      isEffect = true;
    }
    return isEffect;
  }
  
  // Passive 31
  protected BuffBlockExchange.Round SAC31(Pet pet, EffectProperty_v2 pp)
  {
    // Builds a round-based rune exchange without changing the board now. Its duration uses
    // value/unit index 1, while index 0 gives the count.
    int mode = pp.AffectPlayerActions[0].ID;
    int x10 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int r10 = pp.AffectRunes[0].ID;
    int r11 = pp.AffectRunes[1].ID;
    
    int targetTime = Mathf.FloorToInt(pp.AffectValues[1].Value);
    int targetUnit = pp.AffectUnits[1].ID;
    
    var b = new BuffBlockExchange.Round();
    b.SetTiming(targetTime, targetUnit);
    // isSelf is true only for a player-owned pet configured with mode 1. An enemy pet or any other
    // mode gives false.
    b.isSelf = (mode == 1 && pet.IsPlayer);
    b.howMany = x10;
    b.blockFrom = r10;
    b.blockTo = r11;
    return b;
  }
  
  
  // Passive 40
  protected List<Pet> SAC40(Pet pet, EffectProperty_v2 pp)
  {
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
    int property = pp.AffectPropertys[0].ID;
    return SC_FindTargets(pet, factio, chara, property);
  }
  
  /// <summary>
  /// Ends up to baToAll randomly chosen buffs that can be removed and returns the requested count,
  /// not the number actually ended. For example, baToAll=3 with two removable buffs marks both,
  /// stops when the list empties, and still returns 3. A value of 0 or less removes nothing.
  /// </summary>
  protected int SAC40(Pet pet, EffectProperty_v2 pp, Pet target, 
     bool isPassive)
  {
    int baToAll = Mathf.FloorToInt(pp.AffectValues[1].Value);
    if (baToAll > 0 )
    {
      var buffs  = new List<Status_Buff>();
			foreach(var b in target.GetAllBuffs<Status_Buff>())// 找出全部Buff
        if (!b.couldNotRemoveBySkill)
          buffs.Add(b);
      for(int i = 0; i < baToAll && buffs.Count > 0; i++)
      {
        // Removing the pick from the local list keeps one buff from being drawn twice. Marking
        // isEnd leaves the actual removal to whatever processes ended buffs.
        int index = _arcR.Next(buffs.Count);
        var pick = buffs[index];
        pick.isEnd = true; // 移除Buff
        buffs.RemoveAt(index);
      }
    }
    return baToAll;
  }
  
  // Passive 50
  protected List<Pet> SAC50(Pet pet, EffectProperty_v2 pp)
  {
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
 		return SC_FindTargets(pet, factio, chara);
  }
  
  /// <summary>
  /// Unit 1 treats x1 as a percentage of the ability, unit 2 as a multiplier, and unit 3 as a flat
  /// amount. For example, ability 500 with x1=20 gives 100, 10000 and 20 for those units. Any other
  /// unit gives 0.
  /// </summary>
  protected float SAC50Heal(Pet pet, EffectProperty_v2 pp)
  {
    int aa1 = pp.AffectAbilityValues[0].ID;
    int x1 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u1 = pp.AffectUnits[0].ID;
			
    float abia = SC_PetAbility(pet, aa1);
    if (u1 == 1)
      return (abia * x1) / 100f;
    if (u1 == 2)
      return (abia * x1);
    if (u1 == 3)
      return (x1);

    return 0f;
  }
  
  // Passive 51
  protected List<Pet> SAC51(Pet pet, EffectProperty_v2 pp)
  {
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
    int property = pp.AffectPropertys[0].ID;
    int x3 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u3 = pp.AffectUnits[0].ID;
    return SC_FindTargets(pet, factio, chara, property);
  }
  
  /// <summary>
  /// Ends negative buffs in GetAllBuffs order until x3 have been ended, and returns how many were
  /// ended.
  /// </summary>
  protected int SAC51(Pet pet, EffectProperty_v2 pp, Pet target, 
    bool isPassive)
  {
    int x3 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    // The kizuna boost is computed from the base x3 and added to it, so the removal limit grows
    // only while kizunaOpen is set.
    if (pet.kizunaOpen)
      x3 += (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.RemoveNegative>(pet, x3);
    
    int succ = 0;
    foreach(var b in target.GetAllBuffs<Status_Buff>())
    {
      if ( b.isNegative )
      {
        b.isEnd = true;
        succ++;
        // The limit is checked after counting, so an x3 of 0 or less still ends the first negative
        // buff found and returns 1.
        if (succ >= x3)
          break;
      }
    }
    return succ;
  }
  
  // Passive 52
  protected Buff52 SAC52(Pet pet, EffectProperty_v2 pp)
  {
    // The duration is always SetTiming(1, 4) regardless of data. The combo step comes from value
    // 0, and the amount from value 1 with unit 0.
    var b = new Buff52();
    b.SetTiming(1, 4);
    b.eachCombo = Mathf.FloorToInt(pp.AffectValues[0].Value);
    b.v = pp.AffectValues[1].Value;
    b.u = pp.AffectUnits[0].ID;
    return b;
  }
  
  // Passive 106
  protected BlockComboMultiple SAC106(Pet pet, EffectProperty_v2 pp)
  {
    int x = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u = pp.AffectUnits[0].ID;
    
    int x1 = Mathf.FloorToInt(pp.AffectValues[1].Value);
    int u1 = pp.AffectUnits[1].ID;
    
    var b = new BlockComboMultiple();
    // The as-cast makes core null when this system is not a GameSystem_LinkMatch, instead of
    // throwing.
    b.core = this as GameSystem_LinkMatch;
    b.once = false;
    b.v = x;
    b.u = u;
    
    // Value/unit 0 set the multiplier, and value/unit 1 set the duration.
    b.SetTiming(x1, u1);
    return b;
  }
  
  // Pvp Passive 801
  protected BuffBlockExchange.Round SAC801(Pet pet, EffectProperty_v2 pp)
  {
    // Has no SetTiming call. The buff is tied to the Battle condition and holds lockTurn from
    // value 1. It differs from SAC802 only in setting addRock instead of addChain.
    int x10 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int lockTurn = Mathf.FloorToInt(pp.AffectValues[1].Value);
        
    var b = new BuffBlockExchange.Round();
    b.when = SkillConditionUnit.Battle;
		b.isSelf = false; // 创造石头是对手
    b.howMany = x10;
    b.isSpecial = true; // 在8块的时候会增加石头
    b.addRock = true;
    b.lockTurn = lockTurn;
    return b;
  }
  
  // Pvp Passive 802
  protected BuffBlockExchange.Round SAC802(Pet pet, EffectProperty_v2 pp)
  {
    int x10 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int lockTurn = Mathf.FloorToInt(pp.AffectValues[1].Value);
    
    var b = new BuffBlockExchange.Round();
    b.when = SkillConditionUnit.Battle;
    b.isSelf = false; // 创造石头是对手
    b.howMany = x10;
    b.isSpecial = true; // 在8块的时候会增加石头
    b.addChain = true;
    b.lockTurn = lockTurn;
    return b;
  }
  
  // Pvp Passive 803
  protected BuffBlockExchange.Round SAC803(Pet pet, EffectProperty_v2 pp)
  {
    // The source and target rune types come from data, but the count is fixed at 35 and, as in
    // SAC801/802, applies to the opponent.
    int r1 = pp.AffectRunes[0].ID;
    int r2 = pp.AffectRunes[1].ID;
        
    var b = new BuffBlockExchange.Round();
    b.when = SkillConditionUnit.Battle;
    b.isSelf = false; // 创造石头是对手
    b.howMany = 35; // 最多只能35块
    b.blockFrom = r1;
    b.blockTo = r2;
    return b;
  }
  
  // Pvp Passive 2010
  protected bool SAC2010(Pet pet, EffectProperty_v2 pp)
  {
    // Gathers candidate blocks of two rune types into one list and converts them to the type from
    // the third rune entry.
    int mode = pp.AffectPlayerActions[0].ID;
    int x10 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int r10 = pp.AffectRunes[0].ID;
    int r11 = pp.AffectRunes[1].ID;
    int r12 = pp.AffectRunes[2].ID;
    
    var currentRune = new List<Block>();
    currentRune.AddRange(SC_RunesInBoard(r10));
    currentRune.AddRange(SC_RunesInBoard(r11));
    var resultR = SC_RuneSR(r12);
    if (resultR == BlockType.NONE )
      return false;
    
    bool isEffect = false;
    // Unlike SAC30, there is no enemy override, and the automatic path returns the real result of
    // SC_RuneSwapAuto. Other modes return false.
    if (mode == 1) // 玩家自选换符文
      isEffect = SC_RuneSwap(pet, currentRune, x10, resultR);
    else if (mode == 2) // AI/Auto 换
      isEffect = SC_RuneSwapAuto(pet, currentRune, x10, resultR);
    return isEffect;
  }
  
  // Pvp Passive 2012
  protected bool SAC2012(Pet pet, EffectProperty_v2 pp)
  {
    int r1 = pp.AffectRunes[0].ID;
    int r2 = pp.AffectRunes[1].ID;
    
    // 玩家自选Auto
    var currentRune = SC_RunesInBoard(r1);
    var resultR = SC_RuneSR(r2);
    if (resultR == BlockType.NONE )
      return false;
    
    // Passing currentRune.Count makes every block of type r1 currently on the board a candidate
    // for conversion.
    return SC_RuneSwapAuto(pet, currentRune, currentRune.Count, resultR);
  }
  
  // Passive 2015相位跳跃
  protected Status_Move SAC2015(Pet pet, EffectProperty_v2 pp)
  {
    // Shares SAC116's parameter layout, so the same data produces the same move status.
    return SAC116(pet, pp);
  }
  
  // Passive 113
  protected List<Pet> SAC113(Pet pet, EffectProperty_v2 pp)
  {
    int factio = pp.AffectFactions[0].ID;
    // The faction comes from data, but the characteristic argument is fixed at 2.
    return SC_FindTargets(pet, factio, 2);
  }
  protected BuffExtraAccept SAC113(Pet pet, EffectProperty_v2 pp, Pet target, bool isPassive)
  {
    int p3 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u3 = pp.AffectUnits[0].ID;
    int r1 = pp.AffectRunes[0].ID;
    var accept = new List<BlockType>();
    string desc = string.Empty;
    // Maps the rune id to accepted colours. Ids 1–4 and 51–54 each give one colour, 5 and 7 give
    // all four, and 37–40 give every colour except one. For example, 38 gives blue, green and
    // yellow. An id outside these cases leaves both the list and desc empty.
    switch (r1)
    {
			default:
        break;
			
      case 1: case 51:
        desc = "火屬性符文";
        accept.Add(BlockType.COLOR_RED);
        break;
      
      case 2: case 52:
        desc = "水屬性符文";
        accept.Add(BlockType.COLOR_BLUE);
        break;
      
      case 3: case 53:
        desc = "木屬性符文";
        accept.Add(BlockType.COLOR_GREEN);
        break;
      
      case 4: case 54:
        desc = "雷屬性符文";
        accept.Add(BlockType.COLOR_YELLOW);
        break;

      case 5:
      case 7:
        desc = "所有屬性";
        accept.Add(BlockType.COLOR_RED);
        accept.Add(BlockType.COLOR_BLUE);
        accept.Add(BlockType.COLOR_GREEN);
        accept.Add(BlockType.COLOR_YELLOW);
        break;
      
      case 37: desc = "水屬性以外屬性";
        accept.Add(BlockType.COLOR_RED);
        accept.Add(BlockType.COLOR_GREEN);
        accept.Add(BlockType.COLOR_YELLOW);
        break;
      
      case 38: desc = "火屬性以外屬性"; 
        accept.Add(BlockType.COLOR_BLUE);
        accept.Add(BlockType.COLOR_GREEN);
        accept.Add(BlockType.COLOR_YELLOW);
        break;
      
      case 39: desc = "風屬性以外屬性";
        accept.Add(BlockType.COLOR_RED);
        accept.Add(BlockType.COLOR_BLUE);
        accept.Add(BlockType.COLOR_YELLOW);
        break;
      
      case 40 : desc = "雷屬性以外屬性";
        accept.Add(BlockType.COLOR_RED);
        accept.Add(BlockType.COLOR_BLUE);
        accept.Add(BlockType.COLOR_GREEN);
        break;
    }
    var b = new BuffExtraAccept();
    b.SetTiming(p3, u3);
    b.SetAccept(accept);
    b.runeDesc = desc;
    return b;
  }
  
  // Passive 114
  protected void SAC114(Pet pet, EffectProperty_v2 pp)
  {
    // Sets the shared skill_114 value to 1 regardless of pet or pp, so its effect lives wherever
    // skill_114 is read.
    skill_114.Value = 1;
  }
  // Passive 115
  protected List<Pet> SAC115(Pet pet, EffectProperty_v2 pp)
  {
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
    return SC_FindTargets(pet, factio, chara);
  }
  
  // Passive 118
  protected List<Pet> SAC118(Pet pet, EffectProperty_v2 pp)
  {
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
    int x = Mathf.Abs(Mathf.FloorToInt(pp.AffectValues[0].Value));
    return SC_FindTargets(pet, factio, chara);
  }
  
  // Passive 116
  protected Status_Move SAC116(Pet pet, EffectProperty_v2 pp)
  {
    // The extra move count comes from value 0, while the duration pairs value 1 with unit 0.
    int x3 = Mathf.FloorToInt(pp.AffectValues[1].Value);
    int u3 = pp.AffectUnits[0].ID;
    int x = Mathf.FloorToInt(pp.AffectValues[0].Value);
    
    // The kizuna boost is cast to int and added. For example, x=2 with a boost of 1.7 gives 3.
    if (pet.kizunaOpen)
      x += (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.ExtraMove>(pet, x);

    var b = new Status_Move();
		b.extra = x;
    b.SetTiming(x3, u3);
    return b;
  }
  
  // Passive 121
  protected List<Pet> SAC121(Pet pet, EffectProperty_v2 pp)
  {
    int property = pp.AffectPropertys[0].ID;
    int clan = pp.AffectClans[0].ID;
		// The faction and characteristic are fixed at 2 and 1. Only the property and clan come
		// from data.
		return SC_FindTargets(pet, 2, 1, property, clan);
  }
  
  protected BuffTargeting.FirstTarget SAC121(Pet pet, EffectProperty_v2 pp, List<Pet> targets)
  {
    int p3 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u3 = pp.AffectUnits[0].ID;

    var b = new BuffTargeting.FirstTarget();
    b.SetTiming(p3, u3);
    
    // Records target indices in the order the list gives them, so the list order decides which one
    // is first.
    foreach(var one in targets)
      b.first.Add(one.listIndex);
    b.isEffect = true;
    return b;
  }
  
  // Passive 202
  protected List<Pet> SAC202(Pet pet, EffectProperty_v2 pp)
  {
    int property = pp.AffectPropertys[0].ID;
		// Faction 1 and characteristic 2 are fixed, and only the property filter comes from data.
		return SC_FindTargets(pet, 1, 2, property);
  }
  
  protected Buff202 SAC202(Pet pet, EffectProperty_v2 pp, Pet target, bool isPassive)
  {
    // The duration reads value index 4 with unit index 3. The combo step, amount and cap read
    // values 1 to 3, and the unit reads index 1.
    int p3 = Mathf.FloorToInt(pp.AffectValues[4].Value);
    int u3 = pp.AffectUnits[3].ID;
    
    var b = new Buff202();
    b.SetTiming(p3, u3);
    b.eachCombo  = Mathf.FloorToInt(pp.AffectValues[1].Value);
    b.v = Mathf.FloorToInt(pp.AffectValues[2].Value);
    b.u = pp.AffectUnits[1].ID;
    b.upper = Mathf.FloorToInt(pp.AffectValues[3].Value);
    b.isEffect = true;
    return b;
  }
  
  // Passive 205
  protected List<Pet> SAC205(Pet pet, EffectProperty_v2 pp)
  {
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
		return SC_FindTargets(pet, factio, chara);
  }
  
  protected Buff205 SAC205(Pet pet, EffectProperty_v2 pp, Pet target, bool isPassive)
  {
    // The duration uses value/unit index 2, the step and amount use indices 0 and 1, and the
    // ability id is cast directly to BuffAbility.Which.
    int p3 = Mathf.FloorToInt(pp.AffectValues[2].Value);
    int u3 = pp.AffectUnits[2].ID;
    
    var b = new Buff205();
    b.SetTiming(p3, u3);
    
    b.baseAbility = (BuffAbility.Which)(pp.AffectAbilityValues[0].ID);
    b.each =  Mathf.FloorToInt(pp.AffectValues[0].Value);
    b.v = pp.AffectValues[1].Value;
    b.u = pp.AffectUnits[1].ID;
    b.isEffect = true;
    return b;
  }
  
  // Passive 206
  protected float SAC206(Pet pet, EffectProperty_v2 pp)
  {
    // Despite the variable names, these are the faction, property and clan filters, read in that
    // order and passed in those argument positions.
    int aa1 = pp.AffectFactions[0].ID;
    int x1 = pp.AffectPropertys[0].ID;
    int u1 = pp.AffectClans[0].ID;
    SecretFloat y1 = pp.AffectValues[0].Value;
    int v1 = pp.AffectUnits[0].ID;
    
    SecretFloat y2 = pp.AffectValues[1].Value;
    int v2 = pp.AffectUnits[1].ID;
		var target = SC_FindTargets(pet, aa1, 2, x1, u1);
    
    // The per-target percentage times the target count is clamped to [0, y2] and then divided by
    // 100. For example, y1=5 with 4 targets and y2=15 clamps 20 to 15, giving 15% of the player's
    // maximum HP.
    float heal = Mathf.Clamp((float)(y1) * target.Count, 0f, y2) / 100f;
 		return currentMode.GetPlayerHPMax(true) * heal;
  }
  
  // Passive 207
  protected List<Pet> SAC207(Pet pet, EffectProperty_v2 pp)
  {
    // Despite its name, factio holds the characteristic id and goes in the characteristic
    // position, while the faction is fixed at 1.
    int factio = pp.AffectCharacteristics[0].ID;
    int property = pp.AffectPropertys[0].ID;
    int clan = pp.AffectClans[0].ID;
    return SC_FindTargets(pet, 1, factio, property, clan);
  }
  
  protected Buff207 SAC207(Pet pet, EffectProperty_v2 pp, Pet target, bool isPassive)
  {
    // Has no SetTiming call, so the buff's duration stays at whatever Buff207 starts with.
    var b = new Buff207();
    b.whichAbility = (BuffAbility.Which)(pp.AffectAbilityValues[0].ID);
    b.v = pp.AffectValues[0].Value;
    b.u = pp.AffectUnits[0].ID;
    b.isPositive = true;
    b.isEffect = true;
    return b;
  }
  
  // Passive 208
  protected List<Pet> SAC208(Pet pet, EffectProperty_v2 pp)
  {
    int property = pp.AffectPropertys[0].ID;		
    int clan = pp.AffectClans[0].ID;
    int v = Mathf.FloorToInt(pp.AffectValues[0].Value);
    var targets = SC_FindTargets(pet, 1, 2, property, clan);
    return targets;
  }
  protected Buff208 SAC208(Pet pet, EffectProperty_v2 pp, Pet target, bool isPassive)
  {
    int shit = Mathf.FloorToInt(pp.AffectValues[0].Value);
    // The floored value is negated, so a configured 2 becomes incCD = -2.
    return new Buff208{incCD = -shit, isEffect = true};
  }
  // Passive 209
  protected Buff209 SAC209(Pet pet, EffectProperty_v2 pp, Pet target, bool isPassive)
  {
    int shit = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u = pp.AffectUnits[0].ID;
    // Both v and u come from index 0, and this buff is the only one in this section flagged
    // isPassive.
    return new Buff209 {v = Mathf.FloorToInt(pp.AffectValues[0].Value), u = pp.AffectUnits[0].ID, isEffect = true, 
      isPositive = true, isPassive = true};
  }
  // Passive 210
  protected BlockComboMultiple SAC210(Pet pet, EffectProperty_v2 pp)
  {
    int x = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u = pp.AffectUnits[0].ID;
    // Same construction as SAC106, but with no SetTiming call and with isEffect set.
    var b = new BlockComboMultiple();
    b.core = this as GameSystem_LinkMatch;
    b.once = false;
    b.v = x;
    b.u = u;
    b.isEffect = true;
    return b;
  }
  
  // Passive 211
  protected BuffBlockExchange.Attack SAC211(Pet pet, EffectProperty_v2 pp)
  {
    // The duration pairs value 2 with unit 0, and values 0 and 1 give the attack interval and the
    // block count.
    int p3 = Mathf.FloorToInt(pp.AffectValues[2].Value);
    int u3 = pp.AffectUnits[0].ID;
    
    var b = new BuffBlockExchange.Attack();
    b.SetTiming(p3, u3);
    b.eachAttack = Mathf.FloorToInt(pp.AffectValues[0].Value);
    b.howMany = Mathf.FloorToInt(pp.AffectValues[1].Value);
    b.blockFrom = pp.AffectRunes[0].ID;
    b.blockTo = pp.AffectRunes[1].ID;
    b.isEffect = true;
    return b;
  }
  
  // Passive 212 連寶連靈
  protected Buff212 SAC212(Pet pet, EffectProperty_v2 pp)
  {
    int p3 = Mathf.FloorToInt(pp.AffectValues[1].Value);
    int u3 = pp.AffectUnits[1].ID;
		int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
		int aa1 = pp.AffectAbilityValues[0].ID;
    
    var b = new Buff212();
    b.SetTiming(p3, u3);
    b.v = pp.AffectValues[0].Value;
    b.u = pp.AffectUnits[0].ID;
    
    // heal is summed once, when the buff is built, over every matching pet's ability aa1. When no
    // pets match, nothing is added.
    var target = SC_FindTargets(pet, factio, chara);
		foreach (var pp2 in target)
    {
      b.heal  += SC_PetAbility(pp2, aa1);
    }
    return b;
  }
  
  // Passive 213
  protected List<Pet> SAC213(Pet pet, EffectProperty_v2 pp)
  {
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
    int property = pp.AffectPropertys[0].ID;
    return SC_FindTargets(pet, factio, chara, property);
  }
  protected bool SAC213(Pet pet, EffectProperty_v2 pp, Pet target, bool isPassive)
  {
    int timer = Mathf.FloorToInt(pp.AffectValues[0].Value);
    bool b3 = false;
    // Adds timer to the remaining time of each positive status that was not just added, and
    // returns true if any was extended. For example, remaining 2 with timer 3 becomes 5. A
    // negative timer shortens them instead.
    foreach ( var b in target.GetAllBuffs<StatusLimit>())
      if (b.isPositive 
          && !b.JustAdd)
      {
        int remain = b.GetRemain();
        remain += timer;
        b.SetRemain(remain);
        b3 = true;
      }
    return b3;
  }
  
  // Passive 214
  protected List<Pet> SAC214(Pet pet, EffectProperty_v2 pp)
  {
    int property = pp.AffectPropertys[0].ID;
 		return SC_FindTargets(pet, 1, 2, property);
  }
  protected Buff214 SAC214(Pet pet, EffectProperty_v2 pp, Pet target, bool isPassive)
  {
    // The duration uses value/unit 0. The needed times, needed combo and amount come from values 1
    // to 3 with unit 1.
    int p3 = Mathf.FloorToInt(pp.AffectValues[0].Value);
    int u3 = pp.AffectUnits[0].ID;
    
    var b = new Buff214();
    b.SetTiming(p3, u3);
    b.needTimes = Mathf.FloorToInt(pp.AffectValues[1].Value);
    b.needCombo = Mathf.FloorToInt(pp.AffectValues[2].Value);
    b.v = Mathf.FloorToInt(pp.AffectValues[3].Value);
    b.u = pp.AffectUnits[1].ID;
    return b;
  }
  
  // Passive 215 
  protected List<Pet> SAC215(Pet pet, EffectProperty_v2 pp)
  {
    // Selects targets by faction and characteristic only.
    int factio = pp.AffectFactions[0].ID;
    int chara = pp.AffectCharacteristics[0].ID;
		return SC_FindTargets(pet, factio, chara);
  }
}
