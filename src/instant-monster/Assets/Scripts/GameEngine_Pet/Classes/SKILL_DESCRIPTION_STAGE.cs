/*
 * Enum of five skill description stages, in declared order.
 */
namespace GameEngine_Pet.Classes
{
	public enum SKILL_DESCRIPTION_STAGE { Need_Skill_Type, Need_Skill_t, Skill_t_Need_Other_Parameter, Need_Parameter_With_NO_Skill_t, Ready }
}
