/// <summary>
/// Buff and status kinds; BD_NONE comes first, so it is the default value 0.
/// </summary>
public enum BuffType { BD_NONE, BD_AttackBuff, BD_ReduceDmg, BD_Burnt, BD_Recover, BD_Poisoned }
