/*
 * Enum of the fourteen skill parameter import slots.
 */
namespace GameEngine_Pet.Classes
{
	public enum SKILL_PARAMETER_IMPORT { Skill_Type, Affect_Type, Characteristic, Property1, Property2, Rune1, Rune2, Value1, Value2, PlayerAction, AbilityValue1, AbilityValue2, Buff1, Buff2 }
}
