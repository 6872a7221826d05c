/*
 * Turns skill table rows into effect objects and checks skill trigger conditions for a match-block
 * battle, as one part of the partial CoreGameSystem class. The SAC methods read an
 * EffectProperty_v2 row, flooring its AffectValues to ints and taking IDs from AffectRunes,
 * AffectUnits and AffectBuffs. They return a configured trigger or buff, with the position of each
 * value in the row fixed per method. The SCC methods evaluate conditions against the block
 * counters on Mode, cast to BattleMode_LinkGame, or against pet property lists. SkillDelayTiming
 * and SkillDelayTurns say when and how often those checks run. Rune code 55 in any condition is
 * replaced by a fresh draw from SC_RandomBaseRune, which uses the shared _arcR generator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using GameStruct;
using GameEnum;
using GameInit;
using static Utility;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using GameEngine_Pet.Equip;
using GameDataTable_Pet;
using GameUtility_v2;
using GameMenuUtils;
using GamePlatform;
using GameSound;
using GameBase.Network;

public partial class CoreGameSystem : MonoBehaviour {

  #region 數值攻換屬性
  /// <summary>
  /// Builds a Buff215 from fixed row positions: values 0 to 3 give need, extra, extraLimit and the
  /// timing count, unit 2 is the timing unit and unit 0 goes to u. Rune 0 is passed through
  /// SC_RuneSR before it is stored. Each value is floored, so 2.9 becomes 2 and -0.5 becomes -1.
  /// </summary>
  protected Buff215 SAC215(Pet pet, EffectProperty_v2 pp, Pet target, Boolean isPassive)
  {
      // The timing count sits in the fourth value slot, not the first, so rows for this effect
      // need at least four values or the indexer fails.
      int times = Mathf.FloorToInt((float)pp.AffectValues[3].Value);
      int unit = pp.AffectUnits[2].ID;
      Buff215 sc = new Buff215();
      sc.SetTiming(times, unit);
      sc.need     = Mathf.FloorToInt((float)pp.AffectValues[0].Value);
      // needBlock stores the result of SC_RuneSR rather than the raw rune ID, unlike the
      // BlockSwapTrigger builders below, which pass rune IDs straight through.
      sc.needBlock    = SC_RuneSR(pp.AffectRunes[0].ID);
      sc.extra    = Mathf.FloorToInt((float)pp.AffectValues[1].Value);
      sc.u        = pp.AffectUnits[0].ID;
      sc.extraLimit   = Mathf.FloorToInt((float)pp.AffectValues[2].Value);
      return sc;
  }


  /// <summary>
  /// Builds a one-shot BlockSwapTrigger: value 0 with rune 0 is the acceptance condition, value 1
  /// with runes 1 and 2 describes the change, and value 2 with unit 2 sets its duration.
  /// </summary>
  protected BlockSwapTrigger SAC2021(Pet pet, EffectProperty_v2 pp)
  {
      int needValue = Mathf.FloorToInt((float)pp.AffectValues[0].Value);
      int needBlock = pp.AffectRunes[0].ID;
      int changeValue = Mathf.FloorToInt((float)pp.AffectValues[1].Value);
      int changeBlock = pp.AffectRunes[1].ID;
      int givenBlock = pp.AffectRunes[2].ID;
      int duration = Mathf.FloorToInt((float)pp.AffectValues[2].Value);
      int unit = pp.AffectUnits[2].ID;
      BlockSwapTrigger sc = new BlockSwapTrigger();
      // If this instance is not a GameSystem_LinkMatch, the as cast stores null in core.
      sc.core = this as GameSystem_LinkMatch;
      // once is the only field that differs from SAC2022, which builds the same trigger as
      // repeatable.
      sc.once = true;
      sc.SetTiming(duration, unit);
      sc.SetAccept(needValue, needBlock);
      sc.SetChange(changeValue, changeBlock, givenBlock);
      sc.isEffect = true;
      return sc;
  }


  /// <summary>
  /// Same row layout and trigger as SAC2021, but once is false, so the trigger can fire more than
  /// once within its duration.
  /// </summary>
  protected BlockSwapTrigger SAC2022(Pet pet, EffectProperty_v2 pp)
  {
      int needValue = Mathf.FloorToInt((float)pp.AffectValues[0].Value);
      int needBlock = pp.AffectRunes[0].ID;
      int changeValue = Mathf.FloorToInt((float)pp.AffectValues[1].Value);
      int changeBlock = pp.AffectRunes[1].ID;
      int givenBlock = pp.AffectRunes[2].ID;
      int duration = Mathf.FloorToInt((float)pp.AffectValues[2].Value);
      int unit = pp.AffectUnits[2].ID;
      BlockSwapTrigger sc = new BlockSwapTrigger();
      sc.core = this as GameSystem_LinkMatch;
      sc.once = false;
      sc.SetTiming(duration, unit);
      sc.SetAccept(needValue, needBlock);
      sc.SetChange(changeValue, changeBlock, givenBlock);
      sc.isEffect = true;
      return sc;
  }


  /// <summary>
  /// Repeatable BlockSwapTrigger like SAC2022, except that timing ignores the row's duration value
  /// and unit. Instead it always passes the fixed arguments 1 and 12 to SetTiming. Only runes 0 to
  /// 2 and values 0 and 1 are read from the row.
  /// </summary>
  protected BlockSwapTrigger SAC2023(Pet pet, EffectProperty_v2 pp)
  {
      int needValue = Mathf.FloorToInt((float)pp.AffectValues[0].Value);
      int needBlock = pp.AffectRunes[0].ID;
      int changeValue = Mathf.FloorToInt((float)pp.AffectValues[1].Value);
      int changeBlock = pp.AffectRunes[1].ID;
      int givenBlock = pp.AffectRunes[2].ID;
      BlockSwapTrigger sc = new BlockSwapTrigger();
      sc.core = this as GameSystem_LinkMatch;
      sc.once = false;
      sc.SetTiming(1, 12);
      sc.SetAccept(needValue, needBlock);
      sc.SetChange(changeValue, changeBlock, givenBlock);
      sc.isEffect = true;
      return sc;
  }


  #endregion

  #region 狀態
  /// <summary>依照當前場上與會戰進度尋找目標。可指定陣營與對象特徵。</summary>
  protected List<Pet> SAC9999(Pet pet, EffectProperty_v2 pp)
  {
      // Only the first faction and the first characteristic are used. The two trailing zeros are
      // passed unchanged to SC_FindTargets.
      int faction = pp.AffectFactions[0].ID;
      int character = pp.AffectCharacteristics[0].ID;
      return SC_FindTargets(pet, faction, character, 0, 0);
  }

  /// <summary>限制型狀態</summary>
  protected Status_Buff SAC9999(
    Pet pet, EffectProperty_v2 pp, Pet target, Boolean isPassive)
  {
      // Timing comes from value 1 and unit 1, while the buff ID is buff 0. The first value slot is
      // not read here.
      int times = Mathf.FloorToInt((float)pp.AffectValues[1].Value);
      int unit = pp.AffectUnits[1].ID;
      int buffId = pp.AffectBuffs[0].ID;
      // BuffFromID builds the status for this target and buff ID. When it returns null, the timing
      // and flags are skipped and null is returned to the caller.
      StatusLimit sc = BuffFromID(target, buffId);
      
      if(sc != null)
      {
          sc.SetTiming(times, unit);
          // affectId keeps the table buff ID on the status so later code can identify which row
          // produced it.
          sc.affectId = buffId;
          sc.isEffect = true;
      }
      return sc;
  }
  #endregion

  #region 規則改變

  /// <summary>
  /// Builds a passive, one-shot BlockBonusTrigger: value 0 is the combo requirement, value 1 the
  /// bonus and rune 0 the block it applies to.
  /// </summary>
  protected BlockBonusTrigger SAC98009201(Pet pet, EffectProperty_v2 pp){
      int combo = Mathf.FloorToInt((float)pp.AffectValues[0].Value);
      int bonus = Mathf.FloorToInt((float)pp.AffectValues[1].Value);
      int block = pp.AffectRunes[0].ID;
      BlockBonusTrigger sc = new BlockBonusTrigger();
      sc.core = this as GameSystem_LinkMatch;
      sc.once = true;
      sc.isPassive= true;
      sc.combo = combo;
      sc.bonus = bonus;
      sc.r = block;
      // Int32.MaxValue as the remaining count means the trigger is not exhausted by counting down
      // in any realistic battle.
      sc.SetRemain(Int32.MaxValue);
      sc.isEffect = true;
      return sc;
  }
  #endregion



  #region 實體轉換函式

  /// <summary>
  /// Adds one to the draw from _arcR.Next(4, "Affect"), so a draw of 0 gives rune 1. The condition
  /// checks use it to replace rune code 55, and each call draws again.
  /// </summary>
  public int SC_RandomBaseRune() {
      return _arcR.Next(4, "Affect") + 1;
  }

  /// <summary>
  /// Maps a condition type ID to the unit of time at which it is checked. Type "101" takes its unit
  /// from the row itself by casting unit 0 to SkillConditionUnit, the same number SCC101 compares
  /// against. Any unlisted type gives Unknown.
  /// </summary>
  public SkillConditionUnit SkillDelayTiming(EffectProperty_v2 codi) {
      switch(codi.Type.ID) {
      case "101":   // 消除數量與類型
          return (SkillConditionUnit)codi.AffectUnits[0].ID;
      case "105":   // 一回合內combo
          return SkillConditionUnit.Round;
      case "109":   // 當回合Combo數是回合數的n倍
          return SkillConditionUnit.Move;
      case "110":   // 一個方塊消除數量大於n
          return SkillConditionUnit.Move;
      default:
          return SkillConditionUnit.Unknown;
      }
  }

  /// <summary>
  /// Companion to SkillDelayTiming: type "101" uses its floored first value as the turn count, and
  /// every other type, listed or not, gives 1.
  /// </summary>
  public int SkillDelayTurns(EffectProperty_v2 codi) {
      switch(codi.Type.ID) {
      case "101": // 消除數量與類型
          return Mathf.FloorToInt((float)codi.AffectValues[0].Value);
      case "105": // 一回合內combo
      case "109": // 當回合Combo數是回合數的n倍
      case "110": // 一個方塊消除數量大於n
      default:
          return 1;
      }
  }
  
  public bool SCC60(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when) {
      if(codi == null)
          return false;

      return false;
  }

  /// <summary>
  /// True when, over the last n entries of the counter matching the check time, a colour count
  /// reaches the threshold in value 1. The check runs only when the current time equals unit 0 from
  /// the row. Property 0 picks the test: 1 to 4 test a single colour, 7 passes if any one colour
  /// reaches it, and 8 tests the sum of all four colours. For example, with red 3, blue 2 and
  /// threshold 4, case 7 fails but case 8 passes.
  /// </summary>
  public bool SCC101(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when) {
      if(codi == null)
          return false;

      int n = Mathf.FloorToInt((float)codi.AffectValues[0].Value);
      int tm = codi.AffectUnits[0].ID;
      int _ = Mathf.FloorToInt((float)codi.AffectValues[1].Value);
      int et = codi.AffectPropertys[0].ID;

      // A window of zero or fewer entries makes the condition false before any counter is read.
      if(n <= 0)
          return false;

      if((int)when == tm) {
          BlockCounter sum = null;
          if(when == SkillConditionUnit.Move) {
              // Requires Mode to be a BattleMode_LinkGame; otherwise the as cast yields null and
              // reading the counter throws.
              sum = (Mode as BattleMode_LinkGame).blocksThisMove;
          } else if(when == SkillConditionUnit.Round) {
              sum = (Mode as BattleMode_LinkGame).blocksThisRound;
          } else if(when == SkillConditionUnit.Wave) {
              sum = (Mode as BattleMode_LinkGame).blocksThisWave;
          } else if(when == SkillConditionUnit.Battle) {
              sum = (Mode as BattleMode_LinkGame).blocksThisBattle;
          }
          // Times other than Move, Round, Wave and Battle leave sum null, so the method falls
          // through to false.
          if(sum != null) {
              int red   = sum.SumLast(n, (d) => d.r);
              int blue  = sum.SumLast(n, (d) => d.b);
              int green = sum.SumLast(n, (d) => d.g);
              int yello = sum.SumLast(n, (d) => d.y);
              switch(et) {
              case 1: { return red >= _;    }
              case 2: { return blue >= _;   }
              case 3: { return green >= _;  }
              case 4: { return yello >= _;  }
              case 7: { return red>=_ || blue>=_ || green>=_ || yello>=_;  }
              case 8: { return red+blue+green+yello >= _;   }
              }
          }
      }
      return false;
  }

  /// <summary>
  /// Counts property IDs 1 to 4 across every pet in _myTeam.PetList and compares the counts with n
  /// from value 0. Each matching property entry adds one, so a pet holding two entries with the
  /// same ID counts twice. The check-time argument and unit 0 are read but do not gate the result.
  /// </summary>
  public bool SCC102(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when) {
      if(codi == null)
          return false;

      int n = Mathf.FloorToInt((float)codi.AffectValues[0].Value);
      int tm = codi.AffectUnits[0].ID;
      int et = codi.AffectPropertys[0].ID;

      if(n <= 0)
          return false;

      int red = 0;
      int blue = 0;
      int green = 0;
      int yello = 0;

      foreach(PetSerializedData_v2 p in _myTeam.PetList) {
          foreach(CharacterProperty c in p.PropertyList) {
              if(c.ID == 1) {
                  red ++;
              } else if(c.ID == 2) {
                  blue ++;
              } else if(c.ID == 3) {
                  green ++;
              } else if(c.ID == 4) {
                  yello ++;
              }
          }
      }

      // Case 7 needs one property to reach n on its own, while case 8 adds all four. For example,
      // with n 3, red 2 and blue 2, case 7 fails and case 8 passes.
      switch(et) {
      case 1: { return red >= n;    }
      case 2: { return blue >= n;   }
      case 3: { return green >= n;  }
      case 4: { return yello >= n;  }
      case 7: { return red>=n || blue>=n || green>=n || yello>=n; }
      case 8: { return red+blue+green+yello >= n;     }
      }

      return false;
  }

  /// <summary>
  /// Negative property test on one target: true when the target lacks the chosen property. Case 7
  /// is true only if the target has none of IDs 1 to 4. Case 8 is true if at least one of the four
  /// is missing. A null row, target or PetData gives false.
  /// </summary>
  public bool SCC103(GameEngine_Pet.Skill.EffectProperty_v2 codi, Pet target) {
      if(codi == null || target == null || target.PetData == null)
          return false;

      int et = codi.AffectPropertys[0].ID;

      bool red = false;
      bool blue = false;
      bool green = false;
      bool yello = false;

      foreach(CharacterProperty c in target.PetData.PropertyList) {
          red     |= (c.ID == 1);
          blue    |= (c.ID == 2);
          green   |= (c.ID == 3);
          yello   |= (c.ID == 4);
      }

      switch(et) {
      case 1: { return !red;    }
      case 2: { return !blue;   }
      case 3: { return !green;  }
      case 4: { return !yello;  }
      case 7: { return !(red|blue|green|yello); }
      case 8: { return !(red&blue&green&yello); }
      }

      return false;
  }

  /// <summary>
  /// Only a Move-time check can pass; it is true when Mode.MaxComboInRound() is at least the
  /// floored value 0.
  /// </summary>
  public bool SCC105(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when) {
      if(codi == null)
          return false;
      
      if(when == SkillConditionUnit.Move) {
          int n = Mathf.FloorToInt((float)codi.AffectValues[0].Value);
          int m = Mode.MaxComboInRound();

          return m >= n;
      }

      return false;
  }

  /// <summary>
  /// Positive mirror of SCC103: true when the target has the chosen property. Case 7 needs any one
  /// of IDs 1 to 4, and case 8 needs all four.
  /// </summary>
  public bool SCC107(GameEngine_Pet.Skill.EffectProperty_v2 codi, Pet target) {
      if(codi == null || target == null || target.PetData == null)
          return false;

      int et = codi.AffectPropertys[0].ID;

      bool red = false;
      bool blue = false;
      bool green = false;
      bool yello = false;

      foreach(CharacterProperty c in target.PetData.PropertyList) {
          red |= (c.ID == 1);
          blue |= (c.ID == 2);
          green |= (c.ID == 3);
          yello |= (c.ID == 4);
      }

      switch(et) {
      case 1: { return red;    }
      case 2: { return blue;   }
      case 3: { return green;  }
      case 4: { return yello;  }
      case 7: { return red|blue|green|yello; }
      case 8: { return red&blue&green&yello; }
      }

      return false;
  }
  /// <summary>
  /// Compares counts from the last n entries of the time-matched counter with the threshold in
  /// value 1, using rune 0 to pick which counts are tested. Codes 51 to 54 behave like 1 to 4, and
  /// 5 sums the four colours. Code 7 sums all sixteen counts, and 37 to 40 each sum three colours,
  /// leaving out yellow, red, green and blue in turn. Code 41 sums line1, bomb1, thunder1 and
  /// heal1. Unlisted codes give false, and unlike SCC101 there is no guard on n.
  /// </summary>
  public bool SCC108(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when) {
      if(codi == null)
          return false;

      int n = Mathf.FloorToInt((float)codi.AffectValues[0].Value);
      int tm = codi.AffectUnits[0].ID;
      int et = codi.AffectRunes[0].ID;
      int v = Mathf.FloorToInt((float)codi.AffectValues[1].Value);

      if((int)when == tm) {
          BlockCounter sum = null;
          if(when == SkillConditionUnit.Move) {
              sum = (Mode as BattleMode_LinkGame).blocksThisMove;
          } else if(when == SkillConditionUnit.Round) {
              sum = (Mode as BattleMode_LinkGame).blocksThisRound;
          } else if(when == SkillConditionUnit.Wave) {
              sum = (Mode as BattleMode_LinkGame).blocksThisWave;
          } else if(when == SkillConditionUnit.Battle) {
              sum = (Mode as BattleMode_LinkGame).blocksThisBattle;
          }
          if(sum != null) {
              // SumLast(n) returns all counters for the window at once, so every case below works
              // from the same totals.
              BlockCounter.CountSet _ = sum.SumLast(n);
              int br = _.r;
              int bb = _.b;
              int bg = _.g;
              int by = _.y;
              int l1 = _.line1;
              int l2 = _.line2;
              int l3 = _.line3;
              int y1 = _.bomb1;
              int y2 = _.bomb2;
              int y3 = _.bomb3;
              int l4 = _.thunder1;
              int l5 = _.thunder2;
              int l6 = _.thunder3;
              int w1 = _.heal1;
              int w2 = _.heal2;
              int w3 = _.heal3;


              // Code 55 is resolved before the switch, so it behaves like one of codes 1 to 4
              // chosen at random on each evaluation.
              if(et == 55)
                  et = SC_RandomBaseRune();

              switch(et) {
              case 1: case 51: { return br >= v; }
              case 2: case 52: { return bb >= v; }
              case 3: case 53: { return bg >= v; }
              case 4: case 54: { return by >= v; }
              case 5: { return br+bb+bg+by >= v; }
              case 7: { return br+bb+bg+by+l1+l2+l3+y1+y2+y3+l4+l5+l6+w1+w2+w3 >= v; }

              case 9: { return w1 >= v; }
              case 10: { return w2 >= v; }
              case 11: { return w3 >= v; }

              case 12: { return l1 >= v; }
              case 13: { return l2 >= v; }
              case 14: { return l3 >= v; }

              case 15: { return l4 >= v; }
              case 16: { return l5 >= v; }
              case 17: { return l6 >= v; }

              // The bomb codes are not sequential: 21 reads bomb1, 32 reads bomb2 and 22 reads
              // bomb3.
              case 21: { return y1 >= v; }
              case 32: { return y2 >= v; }
              case 22: { return y3 >= v; }

              case 37: { return br + bg + by >= v; }
              case 38: { return bb + bg + by >= v; }
              case 39: { return br + bb + by >= v; }
              case 40: { return br + bb + bg >= v; }

              case 41: { return l1 + y1 + l4 + w1 >= v; }
              }
          }
      }

      return false;
  }
  /// <summary>
  /// Returns how many whole multiples of n the chosen count reaches in the current move, using
  /// blocksThisMove.current regardless of the check time or unit 0. Rune codes match SCC108. For
  /// example, red 7 with n 3 gives 2. Unlisted codes give 0.
  /// </summary>
  public int SCC109(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when) {
      if(codi == null)
          return 0;

      // n must be non-zero: every case divides by it with integer division, which throws on zero.
      int n = Mathf.FloorToInt((float)codi.AffectValues[0].Value);
      int tm = codi.AffectUnits[0].ID;
      int et = codi.AffectRunes[0].ID;
      var sum = (Mode as BattleMode_LinkGame).blocksThisMove;
      int br = sum.current.r;
      int bb = sum.current.b;
      int bg = sum.current.g;
      int by = sum.current.y;
      int l1 = sum.current.line1;
      int l2 = sum.current.line2;
      int l3 = sum.current.line3;
      int y1 = sum.current.bomb1;
      int y2 = sum.current.bomb2;
      int y3 = sum.current.bomb3;
      int l4 = sum.current.thunder1;
      int l5 = sum.current.thunder2;
      int l6 = sum.current.thunder3;
      int w1 = sum.current.heal1;
      int w2 = sum.current.heal2;
      int w3 = sum.current.heal3;
      if(et == 55)
          et = SC_RandomBaseRune();
      switch(et) {
      case 1: case 51: { return br/n; }
      case 2: case 52: { return bb/n; }
      case 3: case 53: { return bg/n; }
      case 4: case 54: { return by/n; }
      case 5: { return (br+bb+bg+by)/n; }
      case 7: { return (br+bb+bg+by+l1+l2+l3+y1+y2+y3+l4+l5+l6+w1+w2+w3)/n; }

      case 9: { return w1/n; }
      case 10: { return w2/n; }
      case 11: { return w3/n; }

      case 12: { return l1/n; }
      case 13: { return l2/n; }
      case 14: { return l3/n; }

      case 15: { return l4/n; }
      case 16: { return l5/n; }
      case 17: { return l6/n; }

      case 21: { return y1/n; }
      case 32: { return y2/n; }
      case 22: { return y3/n; }

      case 37: { return (br + bg + by)/n; }
      case 38: { return (bb + bg + by)/n; }
      case 39: { return (br + bb + by)/n; }
      case 40: { return (br + bb + bg)/n; }

      case 41: { return (l1 + y1 + l4 + w1)/n; }
      }

      return 0;
  }

    /// <summary>
    /// Threshold form of SCC109: reads the same current-move counts and returns true when the
    /// chosen count is at least n from value 0. The check time and unit 0 are read but do not gate
    /// the result. Unlisted rune codes give false.
    /// </summary>
    public bool SCC110(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when)
    {
        if (codi == null)
            return false;

        int n = Mathf.FloorToInt((float)codi.AffectValues[0].Value);
        int tm = codi.AffectUnits[0].ID;
        int et = codi.AffectRunes[0].ID;
        var sum = (Mode as BattleMode_LinkGame).blocksThisMove;

        int br = sum.current.r;
        int bb = sum.current.b;
        int bg = sum.current.g;
        int by = sum.current.y;
        int l1 = sum.current.line1;
        int l2 = sum.current.line2;
        int l3 = sum.current.line3;
        int y1 = sum.current.bomb1;
        int y2 = sum.current.bomb2;
        int y3 = sum.current.bomb3;
        int l4 = sum.current.thunder1;
        int l5 = sum.current.thunder2;
        int l6 = sum.current.thunder3;
        int w1 = sum.current.heal1;
        int w2 = sum.current.heal2;
        int w3 = sum.current.heal3;
        if (et == 55)
            et = SC_RandomBaseRune();

        switch (et)
        {
            case 1: case 51: { return br >= n; }
            case 2: case 52: { return bb >= n; }
            case 3: case 53: { return bg >= n; }
            case 4: case 54: { return by >= n; }
            case 5: { return br + bb + bg + by >= n; }
            case 7: { return br + bb + bg + by + l1 + l2 + l3 + y1 + y2 + y3 + l4 + l5 + l6 + w1 + w2 + w3 >= n; }

            case 9: { return w1 >= n; }
            case 10: { return w2 >= n; }
            case 11: { return w3 >= n; }

            case 12: { return l1 >= n; }
            case 13: { return l2 >= n; }
            case 14: { return l3 >= n; }

            case 15: { return l4 >= n; }
            case 16: { return l5 >= n; }
            case 17: { return l6 >= n; }

            case 21: { return y1 >= n; }
            case 32: { return y2 >= n; }
            case 22: { return y3 >= n; }

            case 37: { return br + bg + by >= n; }
            case 38: { return bb + bg + by >= n; }
            case 39: { return br + bb + by >= n; }
            case 40: { return br + bb + bg >= n; }

            case 41: { return l1 + y1 + l4 + w1 >= n; }
        }

        return false;
    }

  /// <summary>
  /// Two-rune version of SCC108: both runes 0 and 1 must reach the threshold in value 1 over the
  /// last n entries of the time-matched counter.
  /// </summary>
  public bool SCC111(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when) {
      if(codi == null)
          return false;

      int n = Mathf.FloorToInt((float)codi.AffectValues[0].Value);
      int tm = codi.AffectUnits[0].ID;
      int et1 = codi.AffectRunes[0].ID;
      int et2 = codi.AffectRunes[1].ID;
      int v = Mathf.FloorToInt((float)codi.AffectValues[1].Value);

      if((int)when == tm) {
          BlockCounter sum = null;
          if(when == SkillConditionUnit.Move) {
              sum = (Mode as BattleMode_LinkGame).blocksThisMove;
          } else if(when == SkillConditionUnit.Round) {
              sum = (Mode as BattleMode_LinkGame).blocksThisRound;
          } else if(when == SkillConditionUnit.Wave) {
              sum = (Mode as BattleMode_LinkGame).blocksThisWave;
          } else if(when == SkillConditionUnit.Battle) {
              sum = (Mode as BattleMode_LinkGame).blocksThisBattle;
          }
          if(sum != null) {
              BlockCounter.CountSet _ = sum.SumLast(n);
              int br = _.r;
              int bb = _.b;
              int bg = _.g;
              int by = _.y;
              int l1 = _.line1;
              int l2 = _.line2;
              int l3 = _.line3;
              int y1 = _.bomb1;
              int y2 = _.bomb2;
              int y3 = _.bomb3;
              int l4 = _.thunder1;
              int l5 = _.thunder2;
              int l6 = _.thunder3;
              int w1 = _.heal1;
              int w2 = _.heal2;
              int w3 = _.heal3;
              // res starts false; the first switch ORs in the first test and the second switch
              // ANDs in the second. The result is true only if both pass, and an unlisted first
              // code leaves res false whatever the second says.
              Boolean res = false;

              // Each code 55 draws separately, so the two runes can resolve to different colours
              // or to the same one.
              if(et1 == 55)
                  et1 = SC_RandomBaseRune();

              if(et2 == 55)
                  et2 = SC_RandomBaseRune();

              switch(et1) {
              case 1: case 51: { res |= br >= v; break;}
              case 2: case 52: { res |= bb >= v; break;}
              case 3: case 53: { res |= bg >= v; break;}
              case 4: case 54: { res |= by >= v; break;}
              case 5: { res |= br+bb+bg+by >= v; break;}
              case 7: { res |= br+bb+bg+by+l1+l2+l3+y1+y2+y3+l4+l5+l6+w1+w2+w3 >= v; break;}

              case 9: { res |= w1 >= v; break;}
              case 10: { res |= w2 >= v; break;}
              case 11: { res |= w3 >= v; break;}

              case 12: { res |= l1 >= v; break;}
              case 13: { res |= l2 >= v; break;}
              case 14: { res |= l3 >= v; break;}

              case 15: { res |= l4 >= v; break;}
              case 16: { res |= l5 >= v; break;}
              case 17: { res |= l6 >= v; break;}

              case 21: { res |= y1 >= v; break;}
              case 32: { res |= y2 >= v; break;}
              case 22: { res |= y3 >= v; break;}

              case 37: { res |= br + bg + by >= v; break;}
              case 38: { res |= bb + bg + by >= v; break;}
              case 39: { res |= br + bb + by >= v; break;}
              case 40: { res |= br + bb + bg >= v; break;}

              case 41: { res |=  l1 + y1 + l4 + w1 >= v; break;}
              }
              switch(et2) {
              case 1: case 51: { res &= br >= v; break;}
              case 2: case 52: { res &= bb >= v; break;}
              case 3: case 53: { res &= bg >= v; break;}
              case 4: case 54: { res &= by >= v; break;}
              case 5: { res &= br+bb+bg+by >= v; break;}
              case 7: { res &= br+bb+bg+by+l1+l2+l3+y1+y2+y3+l4+l5+l6+w1+w2+w3 >= v; break;}

              case 9: { res &= w1 >= v; break;}
              case 10: { res &= w2 >= v; break;}
              case 11: { res &= w3 >= v; break;}

              case 12: { res &= l1 >= v; break;}
              case 13: { res &= l2 >= v; break;}
              case 14: { res &= l3 >= v; break;}

              case 15: { res &= l4 >= v; break;}
              case 16: { res &= l5 >= v; break;}
              case 17: { res &= l6 >= v; break;}

              case 21: { res &= y1 >= v; break;}
              case 32: { res &= y2 >= v; break;}
              case 22: { res &= y3 >= v; break;}

              case 37: { res &= br + bg + by >= v; break;}
              case 38: { res &= bb + bg + by >= v; break;}
              case 39: { res &= br + bb + by >= v; break;}
              case 40: { res &= br + bb + bg >= v; break;}

              case 41: { res &= l1 + y1 + l4 + w1 >= v; break;}
              }

              return res;
          }
      }

      return false;
  }

  /// <summary>
  /// Four-rune version of SCC111: runes 0 to 3 must all reach the threshold in value 1 over the
  /// last n entries of the time-matched counter.
  /// </summary>
  public bool SCC112(GameEngine_Pet.Skill.EffectProperty_v2 codi, SkillConditionUnit when) {
      if(codi == null)
          return false;

      int n = Mathf.FloorToInt((float)codi.AffectValues[0].Value);
      int tm = codi.AffectUnits[0].ID;
      int et1 = codi.AffectRunes[0].ID;
      int et2 = codi.AffectRunes[1].ID;
      int et3 = codi.AffectRunes[2].ID;
      int et4 = codi.AffectRunes[3].ID;
      int v = Mathf.FloorToInt((float)codi.AffectValues[1].Value);

      if((int)when == tm) {
          BlockCounter sum = null;
          if(when == SkillConditionUnit.Move) {
              sum = (Mode as BattleMode_LinkGame).blocksThisMove;
          } else if(when == SkillConditionUnit.Round) {
              sum = (Mode as BattleMode_LinkGame).blocksThisRound;
          } else if(when == SkillConditionUnit.Wave) {
              sum = (Mode as BattleMode_LinkGame).blocksThisWave;
          } else if(when == SkillConditionUnit.Battle) {
              sum = (Mode as BattleMode_LinkGame).blocksThisBattle;
          }
          if(sum != null) {
              BlockCounter.CountSet _ = sum.SumLast(n);
              int br = _.r;
              int bb = _.b;
              int bg = _.g;
              int by = _.y;
              int l1 = _.line1;
              int l2 = _.line2;
              int l3 = _.line3;
              int y1 = _.bomb1;
              int y2 = _.bomb2;
              int y3 = _.bomb3;
              int l4 = _.thunder1;
              int l5 = _.thunder2;
              int l6 = _.thunder3;
              int w1 = _.heal1;
              int w2 = _.heal2;
              int w3 = _.heal3;
              Boolean res = false;

              if(et1 == 55)
                  et1 = SC_RandomBaseRune();

              if(et2 == 55)
                  et2 = SC_RandomBaseRune();

              if(et3 == 55)
                  et3 = SC_RandomBaseRune();

              if(et4 == 55)
                  et4 = SC_RandomBaseRune();

              // The first test is ORed into a false res and the other three are ANDed, so one
              // failing or unlisted code makes the result false. For example, with red 5, blue 5,
              // green 2, yellow 5 and threshold 4, codes 1, 2, 3 and 4 give false because of
              // green.
              switch(et1) {
              case 1: case 51: { res |= br >= v; break;}
              case 2: case 52: { res |= bb >= v; break;}
              case 3: case 53: { res |= bg >= v; break;}
              case 4: case 54: { res |= by >= v; break;}
              case 5: { res |= br+bb+bg+by >= v; break;}
              case 7: { res |= br+bb+bg+by+l1+l2+l3+y1+y2+y3+l4+l5+l6+w1+w2+w3 >= v; break;}

              case 9: { res |= w1 >= v; break;}
              case 10: { res |= w2 >= v; break;}
              case 11: { res |= w3 >= v; break;}

              case 12: { res |= l1 >= v; break;}
              case 13: { res |= l2 >= v; break;}
              case 14: { res |= l3 >= v; break;}

              case 15: { res |= l4 >= v; break;}
              case 16: { res |= l5 >= v; break;}
              case 17: { res |= l6 >= v; break;}

              case 21: { res |= y1 >= v; break;}
              case 32: { res |= y2 >= v; break;}
              case 22: { res |= y3 >= v; break;}

              case 37: { res |= br + bg + by >= v; break;}
              case 38: { res |= bb + bg + by >= v; break;}
              case 39: { res |= br + bb + by >= v; break;}
              case 40: { res |= br + bb + bg >= v; break;}

              case 41: { res |=  l1 + y1 + l4 + w1 >= v; break;}
              }
              switch(et2) {
              case 1: case 51: { res &= br >= v; break;}
              case 2: case 52: { res &= bb >= v; break;}
              case 3: case 53: { res &= bg >= v; break;}
              case 4: case 54: { res &= by >= v; break;}
              case 5: { res &= br+bb+bg+by >= v; break;}
              case 7: { res &= br+bb+bg+by+l1+l2+l3+y1+y2+y3+l4+l5+l6+w1+w2+w3 >= v; break;}

              case 9: { res &= w1 >= v; break;}
              case 10: { res &= w2 >= v; break;}
              case 11: { res &= w3 >= v; break;}

              case 12: { res &= l1 >= v; break;}
              case 13: { res &= l2 >= v; break;}
              case 14: { res &= l3 >= v; break;}

              case 15: { res &= l4 >= v; break;}
              case 16: { res &= l5 >= v; break;}
              case 17: { res &= l6 >= v; break;}

              case 21: { res &= y1 >= v; break;}
              case 32: { res &= y2 >= v; break;}
              case 22: { res &= y3 >= v; break;}

              case 37: { res &= br + bg + by >= v; break;}
              case 38: { res &= bb + bg + by >= v; break;}
              case 39: { res &= br + bb + by >= v; break;}
              case 40: { res &= br + bb + bg >= v; break;}

              case 41: { res &= l1 + y1 + l4 + w1 >= v; break;}
              }
              switch(et3) {
              case 1: case 51: { res &= br >= v; break;}
              case 2: case 52: { res &= bb >= v; break;}
              case 3: case 53: { res &= bg >= v; break;}
              case 4: case 54: { res &= by >= v; break;}
              case 5: { res &= br+bb+bg+by >= v; break;}
              case 7: { res &= br+bb+bg+by+l1+l2+l3+y1+y2+y3+l4+l5+l6+w1+w2+w3 >= v; break;}

              case 9: { res &= w1 >= v; break;}
              case 10: { res &= w2 >= v; break;}
              case 11: { res &= w3 >= v; break;}

              case 12: { res &= l1 >= v; break;}
              case 13: { res &= l2 >= v; break;}
              case 14: { res &= l3 >= v; break;}

              case 15: { res &= l4 >= v; break;}
              case 16: { res &= l5 >= v; break;}
              case 17: { res &= l6 >= v; break;}

              case 21: { res &= y1 >= v; break;}
              case 32: { res &= y2 >= v; break;}
              case 22: { res &= y3 >= v; break;}

              case 37: { res &= br + bg + by >= v; break;}
              case 38: { res &= bb + bg + by >= v; break;}
              case 39: { res &= br + bb + by >= v; break;}
              case 40: { res &= br + bb + bg >= v; break;}

              case 41: { res &= l1 + y1 + l4 + w1 >= v; break;}
              }
              switch(et4) {
              case 1: case 51: { res &= br >= v; break;}
              case 2: case 52: { res &= bb >= v; break;}
              case 3: case 53: { res &= bg >= v; break;}
              case 4: case 54: { res &= by >= v; break;}
              case 5: { res &= br+bb+bg+by >= v; break;}
              case 7: { res &= br+bb+bg+by+l1+l2+l3+y1+y2+y3+l4+l5+l6+w1+w2+w3 >= v; break;}

              case 9: { res &= w1 >= v; break;}
              case 10: { res &= w2 >= v; break;}
              case 11: { res &= w3 >= v; break;}

              case 12: { res &= l1 >= v; break;}
              case 13: { res &= l2 >= v; break;}
              case 14: { res &= l3 >= v; break;}

              case 15: { res &= l4 >= v; break;}
              case 16: { res &= l5 >= v; break;}
              case 17: { res &= l6 >= v; break;}

              case 21: { res &= y1 >= v; break;}
              case 32: { res &= y2 >= v; break;}
              case 22: { res &= y3 >= v; break;}

              case 37: { res &= br + bg + by >= v; break;}
              case 38: { res &= bb + bg + by >= v; break;}
              case 39: { res &= br + bb + by >= v; break;}
              case 40: { res &= br + bb + bg >= v; break;}

              case 41: { res &= l1 + y1 + l4 + w1 >= v; break;}
              }

              return res;
          }
      }

      return false;
  }

  /// <summary>
  /// Maps a rune code to a BlockType: 1 to 5 give the five colour types, 7 gives MATCHED_HEAL1, and
  /// 8 and 9 both give ANY_COLOR. Any other code, including 6, gives NONE. The default label is
  /// listed first, but in C# its position does not change which case matches.
  /// </summary>
  protected BlockType SC_RuneSP(int p) {
      switch(p) {
      default:                      return BlockType.NONE;
      case 1:                       return BlockType.COLOR_RED;
      case 2:                       return BlockType.COLOR_BLUE;
      case 3:                       return BlockType.COLOR_GREEN;
      case 4:                       return BlockType.COLOR_YELLOW;
      case 5:                       return BlockType.COLOR_DARK;
      case 7:                       return BlockType.MATCHED_HEAL1;
      case 8: case 9:               return BlockType.ANY_COLOR;  // 轉換成合作
      }
  }
  #endregion
}
