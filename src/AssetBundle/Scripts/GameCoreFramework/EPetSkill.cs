// the ids of the skill condition types
public static class EPetSkill
{
	/// <summary>
	/// Ids are strings, so they are matched as text: "060" or " 60" does not equal
	/// SKILL_TYPE_CHARS_ON_STAGE. All twelve values are distinct.
	/// </summary>
	public const string SKILL_TYPE_CHARS_ON_STAGE = "60";
	public const string SKILL_TYPE_ACTION_DEL_GLYPH = "101";
	public const string SKILL_TYPE_TEAM_PROPERTY = "102";
	public const string SKILL_TYPE_ATTACK_EXCLUDE_PET = "103";
	public const string SKILL_TYPE_ROUND_PET_STATUS = "104";
	public const string SKILL_TYPE_COMBO_IN_ROUND = "105";
	public const string SKILL_TYPE_TARGET_PROPERTY_PET = "107";
	public const string SKILL_TYPE_BLOCK_DEL_COUNT_ONCE = "108";
	public const string SKILL_TYPE_GLYPH_DEL_EVERY = "109";
	public const string SKILL_TYPE_GLYPH_DEL_ONCE = "110";
	public const string SKILL_TYPE_BLOCK_DEL_2_PROP = "111";
	public const string SKILL_TYPE_BLOCK_DEL_4_PROP = "112";
}
