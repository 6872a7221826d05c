/*
 * An ability-value skill parameter identified by an integer id. Its description is the one passed
 * in or, when that is null, the entry for the id in the ability-value mapping table. ToString
 * formats it as the id, a dot and the description.
 */
using LitJson;
using GameEngine_Pet.Classes;

namespace GameEngine_Pet.Skill
{
    public class SkillAffectAbilityValue_v2 : SkillTypeParameter_v2
    {
        private int id;
        private string description;

        public SkillAffectAbilityValue_v2(int id, string description = null)
        {
            this.id = id;
            if (description != null)
            {
                this.description = description;
            }
            else
            {
                this.description = PetSkillMapping.SkillAffectAbilityValue[id];
            }
        }

        public int ID { get { return id; } }
        public override string Description { get { return description; } }
        public override string ToString()
        {
            string str = string.Empty;
            str += ID.ToString() + ". " + Description;
            return str;
        }
    }
}
