/*
 * Status effects a pet skill can apply, counted from Poisoned as 0.
 */
namespace GameEngine_Pet.Skill
{
	public enum PetSkillStatusEffectType_v2 { Poisoned, AttackBuff, AttackBuff2, DefenseBuff, DefenseBuff2, Burning, HealingBuff }
}
