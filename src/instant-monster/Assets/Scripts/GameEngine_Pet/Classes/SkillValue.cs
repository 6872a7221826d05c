/*
 * A numeric skill parameter stored as SecretFloat, whose display text is that number's ToString.
 */
namespace GameEngine_Pet.Classes
{
    public class SkillValue : SkillTypeParameter
    {
        public SkillValue(float value) { Value = (SecretFloat)value; }
        public SecretFloat Value { get; protected set; }
        public override string Description { get { return Value.ToString(); } }
	}
}
