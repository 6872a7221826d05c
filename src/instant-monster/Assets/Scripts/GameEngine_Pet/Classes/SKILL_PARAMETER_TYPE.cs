/*
 * Enum of seven skill parameter kinds.
 */
namespace GameEngine_Pet.Classes
{
	public enum SKILL_PARAMETER_TYPE { Characteristic, Property, Rune, Value, PlayerAction, AbilityValue, Buff }
}
