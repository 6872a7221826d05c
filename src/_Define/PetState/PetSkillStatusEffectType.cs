/*
 * Declares an effect type enum with no members.
 */
namespace GameEngine_Pet.Classes
{
	public enum PetSkillStatusEffectType { }
}
