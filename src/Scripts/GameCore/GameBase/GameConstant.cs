/*
 * Shared battle definitions: animation event names as string constants with a check for which
 * events finish an animation, a holder for one round's attack values and buff and debuff
 * permissions, and a serializable set of status flags with a reset.
 */
using UnityEngine;

public class PetAnimationEvent {
    public const string AttackEnd = "AttackEnd"; //攻击动画结束
	public const string AttackedEnd = "AttackedEnd"; //被攻击动画结束
	public const string SkillCastEnd = "SkillCastEnd"; //技能咏唱结束
	public const string SkillEffectShow = "SkillEffectShow"; //技能特效出现
	public const string EffectShowEnd = "EffectShowEnd"; //技能特效动画结束
	public const string DieEnd = "DieEnd"; //全部结束, 自动回收
	public const string TransformEnd = "TransformEnd"; //被变身
	public const string CriticalAttackedEnd = "CriticalAttackedEnd"; //要害被击
	public const string SkipAniAttack = "SkipAniAttack"; // when skip animation is, 讯息直接传至BaseEnemyController, 不传至PetController.
	public const string SkipAniHit = "SkipAniHit";
	public const string EntryEnd = "EntryEnd"; // 登场式动画结束
	public const string WalkingEnd = "WalkingEnd"; // 移动动画结束
	public const string IdleEnd = "IdleEnd"; // 站立待机动画结束

//===============================================================	
	public const string Hit = "Hit";
	public const string CriticalHit = "CriticalHit";
	public const string Move = "Move";
	public const string Shake = "Shake";
	public const string Tackle = "Tackle";
	public const string SlowMotionOn = "SlowMotionOn";
	public const string SlowMotionOff = "SlowMotionOff";
	public const string PlaySound = "PlaySound";

    /// <summary>
    /// Exact, case-sensitive match against the end events. SkillEffectShow counts as one even
    /// though its name lacks End, while the skip events, the second group below and null all return
    /// false.
    /// </summary>
    public static bool IsEndEvent(string eventName)
    {
        switch (eventName)
        {
            case PetAnimationEvent.AttackEnd:
            case PetAnimationEvent.AttackedEnd:
            case PetAnimationEvent.SkillCastEnd:
            case PetAnimationEvent.SkillEffectShow:
		    case PetAnimationEvent.EffectShowEnd:
		    case PetAnimationEvent.DieEnd:
		    case PetAnimationEvent.TransformEnd:
		    case PetAnimationEvent.CriticalAttackedEnd:
		    case PetAnimationEvent.EntryEnd:
		    case PetAnimationEvent.WalkingEnd:
		    case PetAnimationEvent.IdleEnd:
                return true;
            default:
                return false;
        }
    }
}

/// <summary>
/// All four permission flags start true and the secret numeric fields start at 0.
/// </summary>
public class CurrentRoundAttack {
	public SecretFloat x = 0;
	public SecretInt y = 0;
	public SecretInt z = 0;
    public bool couldSelfBuff = true;
    public bool couldSelfDeBuff = true;
    public bool couldTargetBuff = true;
    public bool couldTargetDeBuff = true;
}

/// <summary>
/// Marked serializable so Unity can serialize the flag values.
/// </summary>
[System.Serializable]
public class StatusBoolean {
	public bool Silenced;
	public bool Poisoned;
	public bool Corruption;
	public bool Burning;
	public bool Sleep;
	public bool Darkening;
	public bool Paralysis;
	public bool Taunt;
    public bool Gravity;
    public bool Death;

    /// <summary>
    /// Clears all ten flags; a flag added to the class also needs a line here.
    /// </summary>
    public void Reset()
    {
        this.Silenced = false;
        this.Poisoned = false;
        this.Corruption = false;
        this.Burning = false;
        this.Sleep = false;
        this.Darkening = false;
        this.Paralysis = false;
        this.Taunt = false;
        this.Gravity = false;
        this.Death = false;
    }
}
