/// <summary>
/// Two destruction kinds; None is 0, the default value.
/// </summary>
public enum DestructionType { None, ReachBottom }
