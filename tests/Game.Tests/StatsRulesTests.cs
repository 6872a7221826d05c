/*
 * Calls battle and data rules directly, without driving the game: HP and death, skill cooldown
 * limits, stat growth by level, round-counted buffs, colour attack boosts, ability buffs, target
 * order, skill text templates, skill parsing by star level, and bond boosts read from battle data.
 * Each test builds its objects by hand and checks values traced from its inputs.
 */
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
using GameEngine_Pet.Classes;
using GameEngine_Pet.Skill;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StatsRulesTests : TestWorld
    {
        /// <summary>
        /// Shared Pet used by the cooldown, attack and targeting tests; xUnit builds a fresh
        /// instance for each test.
        /// </summary>
        readonly Pet pet;

        public StatsRulesTests()
        {
            // The host object is deactivated before the Pet is added, so the component is created
            // on an inactive object.
            GameObject off = new GameObject("off");
            off.SetActive(false);
            pet = off.AddComponent<Pet>();
        }

        [Fact]
        public void HpBarFollowsTheHpAndNoHpIsDeath()
        {
            BattleAbility ability = new BattleAbility { hpMax = 1000 };
            ability.SetHP(250);
            Assert.Equal(0.25f, ability.hpPercent);
            Assert.True(ability.IsAlive());
            // 1500 is above hpMax 1000, and the bar is expected to stop at 1.
            ability.SetHP(1500);
            Assert.Equal(1f, ability.hpPercent);
            ability.SetHP(0);
            Assert.True(ability.IsDead() && !ability.IsAlive() && ability.hpPercent == 0f);
        }

        [Fact]
        public void SkillCooldownStaysWithinAMaxThatBuffsAndGravityRaise()
        {
            SkillInfo_v2 info = new SkillInfo_v2(1);
            info.cdMax.Value = 5;
            BattleSkill skill = pet.runtimeSkill = new BattleSkill { skill = info, pet = pet };
            skill.SetSkillCD(3);
            // Raising a cooldown of 3 by 4 would give 7, but the result is capped at the max of 5.
            Assert.Equal(5, skill.IncSkillCD(4));
            pet.buffPassive.Add(new Buff208 { incCD = 2 });
            // Buff208 with incCD 2 lifts the cap to 7, so the same raise now stops at 7; lowering
            // by 9 stops at 0, which counts as ready.
            Assert.Equal(7, skill.IncSkillCD(4));
            Assert.Equal(0, skill.IncSkillCD(-9));
            Assert.True(skill.IsSkillReady());
            // With true as the second argument the result reaches 9, past the cap of 7; with
            // Gravity set, the max is expected as 8 and the current cooldown as 10, one more each.
            Assert.Equal(9, skill.IncSkillCD(9, true));
            pet.negative.Gravity = true;
            Assert.Equal(8, skill.GetSkillMaxCD());
            Assert.Equal(10, skill.GetSkillCD());
        }

        [Fact]
        public void StatsRiseFromBaseAtLevelOneToMaxAtTheLimit()
        {
            // Growth is linear from base at level 1 to max at the limit: (1090 - 100) / (100 - 1)
            // = 10 per level, so level 50 gives 100 + 49 × 10 = 590. In the last case, 10 + (20 -
            // 10) / 3 = 13.33 is expected as 13.
            Assert.Equal(100, CharacterBaseInfo_v2.CalcAbility(100, 1090, 1, 1, 100));
            Assert.Equal(590, CharacterBaseInfo_v2.CalcAbility(100, 1090, 50, 1, 100));
            Assert.Equal(1090, CharacterBaseInfo_v2.CalcAbility(100, 1090, 100, 1, 100));
            Assert.Equal(13, CharacterBaseInfo_v2.CalcAbility(10, 20, 2, 1, 4));
        }

        [Fact]
        public void ARoundBuffSkipsTheRoundItStartsInThenEndsWhenItsRoundsRunOut()
        {
            Status_Move buff = new Status_Move();
            // Timed in rounds, so move ends do not count; the first round end belongs to the round
            // the buff started in and still leaves 2.
            buff.SetTiming(2, (int)SkillConditionUnit.Round);
            buff.WhenRoundEnd();
            buff.WhenMoveEnd();
            buff.WhenMoveEnd();
            Assert.Equal(2, buff.GetRemain());
            buff.WhenRoundEnd();
            // The next round end leaves one round, shown in the remaining-rounds text; the round
            // end after that ends the buff and turns its effect off.
            Assert.Equal("剩餘 1 回合", buff.GetTurnRemain());
            Assert.False(buff.isEnd);
            buff.WhenRoundEnd();
            Assert.True(buff.isEnd && !buff.isEffect);
        }

        [Fact]
        public void AColourBoostAddsOnlyToPetsOfThatColour()
        {
            pet.Ability = new BattleAbility { atk = 200 };
            pet.GodAbility = new BattleAbility { atk = 30 };
            pet.buffPassive.Add(new BuffAttack { u = 1, v = 10, block = BlockType.COLOR_RED });
            pet.buffActives.Add(new BuffAttack { u = 1, v = 5 });
            // Red is expected 20 higher than blue, which is 10 percent of the base attack of 200,
            // because the passive boost is limited to red; the last call passes false and expects
            // 230.
            Assert.Equal(260f, pet.GetAttack(true, BlockType.COLOR_RED));
            Assert.Equal(240f, pet.GetAttack(true, BlockType.COLOR_BLUE));
            Assert.Equal(230f, pet.GetAttack(false, BlockType.COLOR_RED));
        }

        [Fact]
        public void AbilityBuffsAddAPercentAMultipleOrFixedPointsToTheirOwnAbility()
        {
            BuffAbility percent = new BuffAbility { whichAbility = BuffAbility.Which.Recovery, v = 50, u = 1 };
            // On a value of 300 the three variants give 150, 600 and a flat 40; the Recovery buff
            // adds nothing to attack or HP.
            Assert.Equal(150f, percent.GetRecovery(300));
            Assert.Equal(600f, new BuffAbility { whichAbility = BuffAbility.Which.Recovery, v = 3, u = 2 }.GetRecovery(300));
            Assert.Equal(40f, new BuffAbility { whichAbility = BuffAbility.Which.HP, v = 40, u = 3 }.GetHp(300));
            Assert.Equal(0f, percent.GetAttack(300) + percent.GetHp(300));
            Assert.Equal("回復力增加50%", new BuffAbility { whichAbility = BuffAbility.Which.Recovery, v = 50, u = 1, isPositive = true }.GetDescription());
        }

        [Fact]
        public void TargetBuffsPutTheirTargetsFirstOrAlone()
        {
            pet.enSide = new List<int> { 0, 1, 2, 3 };
            pet.mySide = new List<int> { 0, 1, 2 };
            // FirstTarget moves 2 to the front and keeps the rest in order; ForceTarget on the own
            // side leaves only 1 there and leaves the enemy list alone.
            new BuffTargeting.FirstTarget { pet = pet, first = new List<int> { 2 } }.WhenRenewTargets();
            Assert.Equal(new[] { 2, 0, 1, 3 }, pet.enSide);
            new BuffTargeting.ForceTarget { pet = pet, enemySide = false, targets = new List<int> { 1 } }.WhenRenewTargets();
            Assert.Equal(new[] { 1 }, pet.mySide);
            Assert.Equal(4, pet.enSide.Count);
        }

        [Fact]
        public void SkillTextFillsItsTypeValueAndProperties()
        {
            SkillTypeDescription text = new SkillTypeDescription
            {
                skillType = new GameEngine_Pet.Classes.SkillType("1", "Blast", 1, "$t: $v% to $p and $p", "i"), skill_t = new SkillAffectType("2", "Fire"),
                skill_v1 = new SkillValue(150), skill_p1 = new SkillAffectProperty("1", "Red"), skill_p2 = new SkillAffectProperty("2", "Blue"),
            };
            Assert.Equal("Fire: 150% to Red and Blue", text.ToString());
            Assert.Equal(SKILL_DESCRIPTION_STAGE.Ready, text.Stage);
            text.skill_p2 = null;
            // Placeholders are filled in order: $t, $v, then each $p in turn. With the second
            // property null, its $p stays in the text and the stage is no longer Ready.
            Assert.Equal("Fire: 150% to Red and $p", text.ToString());
            Assert.NotEqual(SKILL_DESCRIPTION_STAGE.Ready, text.Stage);
        }

        [Fact]
        public void ASkillTakesTheCooldownAndTextOfItsStarLevelAndItsTypedEffects()
        {
            JSONNode json = JSON.Parse("{\"id\":7,\"level_limit\":3,\"cd\":[6,5,4],\"final_description\":[\"a\",\"b\",\"c\"],\"property\":[{\"pair_up_id\":\"1\","
                + "\"conditions\":[{\"skill_type_id\":\"null\"}],\"affects\":[{\"skill_type_id\":\"12\",\"affect_values\":[150]}]}]}");
            // level_limit is 3: star 5 is expected at level 3, with the third cooldown 4 and text
            // c; star 1 is expected at level 2, with cd 5 and text b.
            SkillInfo_v2 top = new SkillInfo_v2(json, 5), second = new SkillInfo_v2(json, 1);
            Assert.Equal(new object[] { 3, 4, "c" }, new object[] { top.lv, (int)top.cdMax, top.Description });
            Assert.Equal(new object[] { 2, 5, "b" }, new object[] { second.lv, (int)second.cd, second.Description });
            SkillProperty_v2 property = top.Properties.Single();
            Assert.Empty(property.Conditions);
            Assert.Equal("12", property.Affects.Single().Type.ID);
        }

        [Fact]
        public void BondBoostsSentWithABattleAreReadBackSkippingUnknownOnes()
        {
            JSONNode sent = JSON.Parse("{\"1001\":[{\"a\":2,\"v\":[10,5]},{\"a\":99,\"v\":[1]},{\"a\":3,\"v\":[]}]}");
            // Three entries are sent for key 1001, but only the first is read back, as DamageUp
            // with values 10 and 5; a key with no entry gives none.
            Kizuna.Battle bond = KizunaManager.GetActive("1001", sent).Single();
            Assert.IsType<KizunaAffect.AffectSkill.DamageUp>(bond.affect);
            Assert.Equal(new[] { 10f, 5f }, bond.value);
            Assert.Empty(KizunaManager.GetActive("2002", sent));
        }
    }
}
