using GameEngine_Pet.Skill;

// a skill part that waits for its condition over moves, rounds, waves or the battle
public class DelayedSkill
{
	public SkillInfo_v2 skill;
	public SkillConditionUnit when;
	public SecretInt remain = 0;
	public SecretString removeAfterActive = new SecretString();
}
