/// <summary>
/// One member, skill_base_info, which is also the default value 0.
/// </summary>
public enum SkillSettings { skill_base_info }
