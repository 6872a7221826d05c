/*
 * Base skill parameter; Description is null unless a subclass overrides it.
 */
namespace GameEngine_Pet.Skill
{
    public class SkillTypeParameter_v2
    {
        public virtual string Description { get; }
    }
}
