/*
 * Models the raid buffs that are active during a boss fight. RaidBuff holds the id, owner key, end
 * time and the property or clan filters. Create turns a socket boost into a concrete subclass,
 * chosen by the buffType of the matching skill setting. The subclasses compute the effect:
 * RaidAbility returns an attack add-on and RaidDamage a damage delta. Each subclass reports its
 * own type code, and these codes are separate from the setting's buffType numbers.
 */
using UnityEngine;

using SimpleJSON;

public abstract class RaidBuff
{
    public string id = string.Empty;
    public string belong = string.Empty;
    public bool toPlayer = true;
    public bool toEnemy = false;
    public bool allMembers = true;

    public long endTime = 0;
    /// <summary>
    /// Remain becomes negative once endTime has passed; with endTime 1000 and the current time 940
    /// it is 60 seconds. InTime is the expiry test.
    /// </summary>
    public System.TimeSpan Remain { get { return System.TimeSpan.FromSeconds(endTime - GameTime.UnixTime(false, true)); } }
    public bool InTime { get { return GameTime.UnixTime(false, true) < endTime; } }
    /// <summary>
    /// A value of 0 or below in limitProperty or limitClan means no restriction; see IsPassProperty
    /// and IsPassClan.
    /// </summary>
    public int limitProperty = 0;
    public int limitClan = 0;

    public abstract int type { get; }

    /// <summary>
    /// Returns null when the boost id has no setting or the buffType is outside 1 to 10. endTime
    /// and belong are not set here and stay at 0 and empty.
    /// </summary>
    internal static RaidBuff Create(CoopBossSocket.RaidBoost boost)
    {
        var raid = ServerSettingManager.SharedManager.dict_AllGuildRaidSkillSetting;
        if (raid.ContainsKey(boost.id))
        {
            var item = raid[boost.id];
            switch (item.buffType)
            {
                // Types 1 to 6 come in pairs: odd codes set allMembers true and even codes false.
                // Types 3 and 4 limit by property and types 5 and 6 by clan, both through param.
                case 1: return new RaidAbility.Attack { id = boost.id, allMembers = true, multiple = item.value };
                case 2: return new RaidAbility.Attack { id = boost.id, allMembers = false, multiple = item.value };
                case 3: return new RaidAbility.Attack { id = boost.id, allMembers = true, multiple = item.value, limitProperty = item.param, };
                case 4: return new RaidAbility.Attack { id = boost.id, allMembers = false, multiple = item.value, limitProperty = item.param, };
                case 5: return new RaidAbility.Attack { id = boost.id, allMembers = true, multiple = item.value, limitClan = item.param, };
                case 6: return new RaidAbility.Attack { id = boost.id, allMembers = false, multiple = item.value, limitClan = item.param, };

                // The setting's integer value is a percent, so a value of 20 becomes a percent
                // field of 0.2.
                case 7: return new RaidDamage.Down { id = boost.id, allMembers = true, percent = item.value / 100f, };

                case 8: return new RaidBlock.Heart { id = boost.id, allMembers = true, extra = item.value, };

                case 9: return new RaidFreeze.Skill { id = boost.id, allMembers = true, };
                case 10: return new RaidFreeze.Attack { id = boost.id, allMembers = true, };
            }
        }
        return null;
    }
}

public abstract class RaidAbility : RaidBuff
{
    /// <summary>
    /// multiple is a factor applied to the base stat, and the default of 1 yields no add-on.
    /// </summary>
    public float multiple = 1;

    protected bool IsPassProperty(int p)
    {
        return limitProperty <= 0 || p == limitProperty;
    }
    protected bool IsPassClan(int c)
    {
        return limitClan <= 0 || c == limitClan;
    }

    /// <summary>
    /// Returns v only when both the clan filter and the property filter pass, otherwise 0, which
    /// makes the subclasses' product 0 as well.
    /// </summary>
    public virtual float GetAddon(float v, int clan, int property)
    {
        if (IsPassClan(clan) && IsPassProperty(property))
        {
            return v;
        }
        return 0;
    }

    public class Attack : RaidAbility
    {
        public override int type { get { return 1; } }
        /// <summary>
        /// Returns only the extra amount. multiple comes from the integer setting value, so with
        /// multiple 2, an atk of 100 adds 100; if a filter fails, it adds 0.
        /// </summary>
        public override float GetAddon(float atk, int clan, int property)
        {
            atk = base.GetAddon(atk, clan, property);
            return atk * (multiple - 1);
        }
    }

    public class RHP : RaidAbility
    {
        public override int type { get { return 2; } }
        public override float GetAddon(float rhp, int clan, int property)
        {
            rhp = base.GetAddon(rhp, clan, property);
            return rhp * (multiple - 1);
        }
    }
}

public abstract class RaidDamage : RaidBuff
{
    public float percent;
    /// <summary>
    /// ANY_COLOR makes the delta apply to every attack type, and Create never changes this default.
    /// </summary>
    public BlockType rune = BlockType.ANY_COLOR;

    /// <summary>為 rune == BlockType.ANY_COLOR or rune == atkType = 加成 dmg * percent</summary>
    public virtual float GetDelta(float dmg, BlockType atkType)
    {
        // Up and Down inherit this unchanged, so both return the same positive amount, for example
        // 40 for dmg 200 with percent 0.2. Nothing here applies a sign.
        if (rune == BlockType.ANY_COLOR || rune == atkType)
        {
            return dmg * percent;
        }
        return 0;
    }

    public class Up : RaidDamage
    {
        public override int type { get { return 3; } }
    }

    public class Down : RaidDamage
    {
        public override int type { get { return 4; } }
    }
}

public abstract class RaidBlock : RaidBuff
{
    public float extra;
    /// <summary>
    /// For Heart, extra is taken from the setting value in Create, and rune stays NONE.
    /// </summary>
    public BlockType rune = BlockType.NONE;

    public class Heart : RaidBlock
    {
        public override int type { get { return 5; } }
    }
}

/// <summary>
/// The freeze subclasses carry no data beyond RaidBuff, and only their type code tells them apart.
/// </summary>
public abstract class RaidFreeze : RaidBuff
{
    public class Attack : RaidFreeze
    {
        public override int type { get { return 6; } }
    }
    public class Skill : RaidFreeze
    {
        public override int type { get { return 7; } }
    }
}
