/*
 * Base for skill description values: a settable SQL column name plus abstract display text.
 */
namespace GameEngine_Pet.Classes
{
    public abstract class SkillTypeParameter
	{
        protected SkillTypeParameter() { }
        public string SqlColumnName { get; set; }
        public abstract string Description { get; }
	}
}
