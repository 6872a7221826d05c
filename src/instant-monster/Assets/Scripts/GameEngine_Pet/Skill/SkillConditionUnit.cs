/// <summary>
/// Skill condition units with fixed values; Unknown is 99.
/// </summary>
public enum SkillConditionUnit { Passive = 0, Move = 1, Round = 2, Wave = 3, Battle = 4, Unknown = 99 }
