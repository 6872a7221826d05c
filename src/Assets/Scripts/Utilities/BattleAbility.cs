/*
 * Holds a unit's battle stats and skill cooldown state. BattleAbility stores hp, max hp, atk and
 * rhp, with alive and dead flags that SetHP derives from hp. BattleSkill pairs a skill with its
 * pet and computes cooldowns adjusted by Status_MaxCD buffs and the pet's Gravity debuff.
 */
using UnityEngine;

[System.Serializable]
public class BattleAbility
{
    public float hpPercent = 1.0f;
    public float hpMax;
    public float hp;
    public float atk;
    public float rhp;
    public bool isDead;
    public bool isAlive = true;

    /// <summary>
    /// Copies only the four stats; hpPercent and the alive and dead flags in the target keep their
    /// old values.
    /// </summary>
    public static void CopyTo(BattleAbility from, BattleAbility to)
    {
        to.hp = from.hp;
        to.hpMax = from.hpMax;
        to.atk = from.atk;
        to.rhp = from.rhp;
    }

    /// <summary>
    /// Example: hp 30 with hpMax 120 gives a percent of 0.25. Any hp of 0 or below marks the unit
    /// dead with a percent of 0. A positive hp over an hpMax of 0 divides to infinity, which
    /// Clamp01 turns into 1.
    /// </summary>
    internal void SetHP(float value)
    {
        hp = value;
        isAlive = hp.CompareTo(0) > 0;
        isDead = !isAlive;
        if (isAlive)
        {
            hpPercent = Mathf.Clamp01(hp / hpMax);
        }
        else
        {
            hpPercent = 0;
        }
    }

    internal void SetRHP(float value)
    {
        rhp = value;
    }

    /// <summary>
    /// Checks both the flag and hp, so a direct write to the hp field is still taken into account.
    /// </summary>
    internal bool IsAlive()
    {
        return isAlive && hp.CompareTo(0) > 0;
    }

    internal bool IsDead()
    {
        return isDead || hp.CompareTo(0) <= 0;
    }
}

public class BattleSkill
{
    public GameEngine_Pet.Skill.SkillInfo_v2 skill;
    public Pet pet;
    public bool isSkillReady;
    public SecretInt SkillCD = 0;

    public bool HasSkill
    {
        get
        {
            return skill != null;
        }
    }

    /// <summary>
    /// Starts from cdMax, lets each Status_MaxCD buff transform the value in turn, then adds 1
    /// under Gravity. Passing checkStatus false returns the raw cdMax.
    /// </summary>
    public int GetSkillMaxCD(bool checkStatus = true)
    {
        int val = 0;
        if (HasSkill)
        {
            val = (int)skill.cdMax;

            if (checkStatus && pet != null)
            {
                foreach (var status in pet.GetAllBuffs<GameEngine_Pet.Skill.Status_MaxCD>())
                {
                    val = status.GetCD(val);
                }
                if(pet.negative.Gravity)
                {
                    val++;
                }
            }
        }
        return val;
    }

    /// <summary>
    /// The effective cooldown is the stored value plus 1 while the pet has Gravity.
    /// </summary>
    public int GetSkillCD()
    {
        int skillCD = SkillCD;
        if(pet != null && pet.negative.Gravity)
        {
            skillCD++;
        }
        return skillCD;
    }

    public bool IsSkillReady()
    {
        return isSkillReady && GetSkillCD() <= 0;
    }

    public void SetSkillCD(int cd)
    {
        SkillCD.Value = cd;
        isSkillReady = cd <= 0;
    }

    /// <summary>
    /// Works on the effective cooldown, then stores the result with the Gravity offset removed.
    /// Example: Gravity on, stored 3, cdMax 5 gives original 4; inc -2 gives 2, which is below the
    /// max of 6, so 1 is stored and 2 is returned. The max cap applies only when the cooldown
    /// started below the max.
    /// </summary>
    public int IncSkillCD(int inc, bool couldOver = false)
    {
        int originalCD = GetSkillCD();
        int newCD = originalCD + inc;
        if (newCD < 0)
        {
            newCD = 0;
        }
        if (!couldOver)
        {
            int maxCD = GetSkillMaxCD();
            if (originalCD < maxCD)
            {
                newCD = Mathf.Min(newCD, maxCD);
            }
        }
        SetSkillCD(Mathf.Max(0, newCD - (originalCD - SkillCD)));
        return newCD;
    }

    public bool IsPrioritySkill() { return HasSkill && skill.PetSkillType == GameEngine_Pet.Skill.SkillType.Active; }
    public bool HasOccasionalSkill() { return HasSkill && skill.Properties.Exists(p => p.Conditions.Count > 0); }
    public int BuildUpSkillCD() { return GetSkillCD(); }

    public void RestoreSkillCD()
    {
        SetSkillCD(GetSkillMaxCD());
    }

    public static implicit operator GameEngine_Pet.Skill.SkillInfo_v2(BattleSkill s)
    {
        return s.skill;
    }
}
