/*
 * Defines the runtime status effects attached to a pet in battle. Status_Buff holds the shared
 * flags and overridable hooks for block destruction, move and round boundaries and attacks. It
 * lazily loads its display data from the buff setting named by affectId and plays a staggered
 * on-screen announcement when first activated. StatusLimit adds a remaining count that decrements
 * at each move end or round end, skipping the first one, and ends the effect at zero. The other
 * classes add a cooldown change, extra moves, combo hooks, a forced property or an extra HP
 * percentage.
 */
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet.Classes;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    public abstract class Status_Buff
    {
        public CoreGameSystem core;
        public Pet pet;
        public bool isEffect = true;
        /// <summary>
        /// FirstMove and FirstRound make StatusLimit skip its first countdown; after that they stay
        /// false.
        /// </summary>
        public bool FirstMove = true;
        public bool FirstRound = true;
        public bool isPassive;
        public bool isPositive;
        public bool isNegative;
        public bool isEnd;
        public bool showOnDetail = true;
        public bool couldNotRemoveBySkill;
        public bool JustAdd;
        public bool readyDisplayed;
        public int affectId;
        public bool hitAndRemove;

        /// <summary>
        /// Cache for GetBuffAffect. It is built once from affectId, so a later change to affectId
        /// is not picked up.
        /// </summary>
        private SkillAffectBuff_v2 affectData = null;

        public SkillAffectBuff_v2 GetBuffAffect()
        {
            if (affectData == null)
            {
                this.affectData = new SkillAffectBuff_v2(affectId);
            }
            return affectData;
        }

        public virtual string GetIcon()
        {
            return GetBuffAffect().IconId;
        }

        public virtual string GetDescription()
        {
            return GetBuffAffect().Description;
        }

        public virtual string GetTurnRemain()
        {
            return string.Empty;
        }

        /// <summary>
        /// The first activation starts the announcement coroutine once, guarded by readyDisplayed,
        /// and deactivating after that rebuilds the pet's buff icons. The argument is stored in
        /// isEffect and returned.
        /// </summary>
        public virtual bool ActiveBuff(bool active = true)
        {
            if (active && !readyDisplayed)
            {
                readyDisplayed = true;
                core.StartCoroutine(ShowBuff());
            }
            if (readyDisplayed && !active)
            {
                pet.rebuildBuffIcons();
            }
            return isEffect = active;
        }

        /// <summary>
        /// Staggers announcements by the number already showing. With two showing, it waits 0.2
        /// seconds, counts itself in, shows the text and icon, and counts itself out 0.5 seconds
        /// later, keeping the counter from dropping below zero.
        /// </summary>
        private IEnumerator ShowBuff()
        {
            int cnt = pet.showingBuff;
            yield return new WaitForSeconds(0.1f * cnt);
            pet.showingBuff++;
            core.displayBuffText(GetDescription(), pet, 0f);
            pet.ShowBuffIcon(GetIcon());
            yield return new WaitForSeconds(0.5f);
            pet.showingBuff--;
            if (pet.showingBuff < 0) pet.showingBuff = 0;
        }

        public virtual void LetsDestroyBlocks(List<Block> _stackBlock, bool isTrigger = false) { }
        public virtual void DestroyBlocksFinished() { }
        public virtual void WhenMoveStart() { }
        public virtual void WhenMoveEnd() { }
        public virtual void WhenRoundEnd() { }
        public virtual void BeforeRemove() { }
        public virtual void BeforeAttack(Pet attacker, Pet hitter, ref int damage) { }
        /// <summary>
        /// A hitAndRemove effect deactivates and ends after any attack that passes through this
        /// hook.
        /// </summary>
        public virtual void AfterAttack(Pet attacker, Pet hitter, int damage)
        {
            if (hitAndRemove)
            {
                ActiveBuff(false);
                isEnd = true;
            }
        }

        /// <summary>
        /// A negative cd means the pet's current CD is read. Player pets update their battle icon
        /// and readiness check; other pets show the number only if they have a skill.
        /// </summary>
        protected virtual void UpdatePetCD(int cd = -1)
        {
            if (cd < 0) cd = pet.GetSkillCD();
            if (pet.IsPlayer)
            {
                pet.battleIcon.SetSkillCDValue(cd);
                core.checkPlayerPetsSkillReady(pet);
            }
            else if (pet.runtimeSkill.HasSkill)
            { // 怪獸顯示技能進度，幫助玩家判斷情勢
                pet._skillTurnLabel.text = cd.ToString();
            }
        }

        /// <summary>
        /// Converts v under unit u with a factor. For u 1, v is a percentage (v 150 with factor 200
        /// gives 300). For u 2, the part above 1 is scaled (v 1.5 with factor 200 gives 100). For u
        /// 3, v is returned unchanged, and any other u gives 0.
        /// </summary>
        protected virtual float CalcVU(float v, int u, float factor)
        {
            if (u == 1)
            { // 原本的比例乘上倍數
                return factor * v / 100f;
            }
            else if (u == 2)
            { // 源比例累乘
                return factor * (v - 1);
            }
            else if (u == 3)
            { // 直接換成目標算數值
                return v;
            }
            return 0;
        }

        /// <summary>
        /// Formats v for the same units: u 1 as a whole percentage such as "150%", u 2 with a
        /// multiplier suffix such as "1.5倍", and u 3 with a points suffix such as "30點". Other
        /// units give an empty string.
        /// </summary>
        public virtual string DescVU(float v, int u)
        {
            string desc = string.Empty;
            if (u == 1)
            {
                desc = v.ToString("0") + "%";
            }
            else if (u == 2)
            {
                desc = v + "倍";
            }
            else if (u == 3)
            {
                desc = v + "點";
            }
            return desc;
        }
    }

    public class Status_MaxCD : Status_Buff
    {
        public int incCD;

        public Status_MaxCD() { }

        /// <summary>
        /// On activation, clamps the current CD to the pet's maximum. It returns false whatever the
        /// base result, while isEffect still holds that result.
        /// </summary>
        public override bool ActiveBuff(bool active)
        {
            if (base.ActiveBuff(active))
            {
                CheckOver();
            }
            return false;
        }

        /// <summary>
        /// For example, a current CD of 7 with a maximum of 5 is set to 5 and shown; a CD within
        /// range is written back unchanged.
        /// </summary>
        public void CheckOver()
        {
            int cd = pet.GetSkillCD();
            int maxCD = pet.GetSkillMaxCD(true);
            if (cd > maxCD)
            {
                cd = maxCD;
            }
            pet.SetSkillCD(cd);
            UpdatePetCD(cd);
        }

        /// <summary>
        /// Adds incCD to a cooldown: 5 with an incCD of -2 gives 3.
        /// </summary>
        public virtual int GetCD(int cd)
        {
            return cd + incCD;
        }

        /// <summary>
        /// Sign and absolute value are built separately, so -2 shows as "-2", 3 as "+3" and zero as
        /// "+0".
        /// </summary>
        public override string GetDescription()
        {
            int abs = Mathf.Abs(incCD);
            string pom = incCD < 0 ? "-" : "+";
            return "技能CD" + pom + abs;
        }
    }

    public abstract class StatusLimit : Status_Buff
    {
        /// <summary>
        /// remain is the count left; when chooses whether it counts down at move end or at round
        /// end.
        /// </summary>
        public SecretInt remain = (SecretInt)0;
        public SkillConditionUnit when;

        public override string GetTurnRemain()
        {
            return string.Format("剩餘 {0} 回合", GetRemain());
        }

        /// <summary>
        /// v is the count and u is the unit, cast to SkillConditionUnit; a count of 0 or less ends
        /// the effect immediately.
        /// </summary>
        public void SetTiming(int v, int u)
        {
            SetRemain(v);
            when = (SkillConditionUnit)u;
        }

        public virtual int GetRemain()
        {
            return (int)remain;
        }

        /// <summary>
        /// Reaching 0 or below marks the effect ended and deactivates it.
        /// </summary>
        public virtual void SetRemain(int remain)
        {
            this.remain.Value = remain;
            if (remain <= 0)
            {
                isEnd = true;
                ActiveBuff(false);
            }
        }

        /// <summary>
        /// Counts down only for move-timed effects and never at the first move end, so a remain of
        /// 2 ends at the third move end; the count is clamped at 0.
        /// </summary>
        public override void WhenMoveEnd()
        {
            base.WhenMoveEnd();
            if (when == SkillConditionUnit.Move && !FirstMove)
            {
                int left = GetRemain() - 1;
                if (left < 0) left = 0;
                SetRemain(left);
            }
            FirstMove = false;
        }

        /// <summary>
        /// Applies the same countdown to round-timed effects, skipping the first round end.
        /// </summary>
        public override void WhenRoundEnd()
        {
            base.WhenRoundEnd();
            if (when == SkillConditionUnit.Round && !FirstRound)
            {
                int left = GetRemain() - 1;
                if (left < 0) left = 0;
                SetRemain(left);
            }
            FirstRound = false;
        }
    }

    public class Status_Move : StatusLimit
    {
        public int extra;

        public Status_Move() { }

        public int GetExtraMove()
        {
            return extra;
        }
    }

    public class Status_Combo : StatusLimit
    {
        public int eachCombo = 1;

        public Status_Combo() { }
        public virtual void BuffCombo(int combo) { }
    }

    public class StatusPetProperty : StatusLimit
    {
        public StatusPetProperty() { }

        /// <summary>
        /// The base keeps the incoming property; Replace ignores it and returns its own property.
        /// </summary>
        public virtual BlockType GetProperty(Pet pet, BlockType type)
        {
            return type;
        }

        public class Replace : StatusPetProperty
        {
            public BlockType property;

            public Replace() { }

            public override BlockType GetProperty(Pet pet, BlockType type)
            {
                return property;
            }

            public override string GetDescription()
            {
                return string.Format("強制轉為{0}屬性", Block.GetBlockName(property));
            }
        }
    }

    public class StatusHPMax : StatusLimit
    {
        public float extraPercent;

        public StatusHPMax() { }

        /// <summary>
        /// extraPercent is a fraction: a max of 1000 with 0.2 gives 200.
        /// </summary>
        internal float GetExtraHP(float max)
        {
            return max * extraPercent;
        }

        /// <summary>
        /// Appends extraPercent as a percentage with two decimals, so 0.2 becomes "20.00%".
        /// </summary>
        public override string GetDescription()
        {
            return base.GetDescription() + extraPercent.ToString("0.00%");
        }
    }
}
