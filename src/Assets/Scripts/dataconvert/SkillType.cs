/*
 * Four skill kinds; as a plain enum, their values run from zero to three in the order declared.
 */
namespace GameEngine_Pet.Skill
{
	public enum SkillType { Active, Passive, Resonance, PVP }
}
