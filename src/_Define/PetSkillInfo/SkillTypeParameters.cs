/*
 * Seven SkillTypeParameter subclasses, each wrapping an id and a description. When no description
 * is passed in, it is read from the matching PetSkillMapping table by id. String ids are parsed to
 * int for the lookup but stored unchanged. ToString gives "id. description", and SkillAffectBuff
 * also appends a buff or debuff tag and reads its status type from the buff table.
 */
using System.Linq;
using SimpleJSON;

// strong type, all property deduce from a skillTypeParameter

namespace GameEngine_Pet.Classes
{
	public class SkillAffectAbilityValue : SkillTypeParameter
    {
        public SkillAffectAbilityValue(int id, string description = null)
        {
            this.id = id;
            if (description != null)
                this.description = description;
            else
            {
                this.description = PetSkillMapping.SkillAffectAbilityValue[id];
            }
        }

        private int id;

        public int ID
        {
            get { return id; }
        }

        private string description;

        public override string Description
        {
            get { return description; }
        }

        public override string ToString()
        {
            // Starting with an empty string makes the + operators build a string, for example "12.
            // description".
            return "" + ID + ". " + Description;
        }
    }

    public class SkillAffectBuff : SkillTypeParameter
    {
        public enum StatusEffect { buff, debuff, passive }
        /// <summary>
        /// buff_type is always read from the buff table, even when a description is supplied, so
        /// the id must exist there. A stored 1 becomes debuff and a 2 becomes passive.
        /// </summary>
        public SkillAffectBuff(int id, StatusEffect statusEffect = StatusEffect.buff, string description = null)
        {
            this.id = id;
            if (description != null)
                this.description = description;
            else
            {
                this.description = PetSkillMapping.SkillAffectBuffMapping[id]["description"].ToString();
            }

            this.statusEffect = (StatusEffect)(int)PetSkillMapping.SkillAffectBuffMapping[id]["buff_type"];
        }

        private int id;

        public int ID
        {
            get { return id; }
        }

        private string description;

        public override string Description
        {
            get { return description; }
        }

        private StatusEffect statusEffect;

        public StatusEffect Status
        {
            get { return statusEffect; }
        }

        public override string ToString()
        {
            // Any status other than buff, passive included, gets the "[減益]" tag. For example, "3.
            // description [增益]" is shown for a buff.
            return "" + ID + ". " + Description + (statusEffect == StatusEffect.buff ? " [增益]" : " [減益]");
        }
    }

    public class SkillAffectCharacteristic : SkillTypeParameter
    {
        public SkillAffectCharacteristic(int id, string description = null)
        {
            this.id = id;
            if (description != null)
                this.description = description;
            else
            {
                this.description = PetSkillMapping.SkillAffectCharacteristicMapping[id];
            }
        }

        private int id;

        public int ID
        {
            get { return id; }
            // Changing the ID does not refresh the description, which still matches the original
            // id.
            set { id = value; }
        }

        private string description;

        public override string Description
        {
            get { return description; }
        }

        public override string ToString()
        {
            return "" + ID + ". " + Description;
        }
    }

    public class SkillAffectPlayerAction : SkillTypeParameter
    {
        public SkillAffectPlayerAction(int id, string description = null)
        {
            this.id = id;
            if (description != null)
                this.description = description;
            else
            {
                this.description = PetSkillMapping.SkillAffectPlayerActionMapping[id];
            }
        }

        private int id;

        public int ID
        {
            get { return id; }
        }

        private string description;

        public override string Description
        {
            get { return description; }
        }

        public override string ToString()
        {
            return "" + ID + ". " + Description;
        }
    }

    public class SkillAffectProperty : SkillTypeParameter
    {
        public SkillAffectProperty(string id, string description = null)
        {
            this.id = id;
            if (description != null)
                this.description = description;
            else
            {
                // int.Parse turns the id into the table key and throws a FormatException on
                // non-numeric text. An id of "07" looks up 7 but still prints as "07".
                this.description = PetSkillMapping.SkillAffectPropertyMapping[int.Parse(id)];
            }
        }

        private string id;

        public string ID
        {
            get { return id; }
        }

        private string description;

        public override string Description
        {
            get { return description; }
        }

        public override string ToString()
        {
            return "" + ID + ". " + Description;
        }
    }

    public class SkillAffectRune : SkillTypeParameter
    {
        public SkillAffectRune(string id, string description = null)
        {
            this.id = id;
            if (description != null)
                this.description = description;
            else
            {
                // The same parsing applies here: the key is the integer value, and the stored id
                // keeps its original text.
                this.description = PetSkillMapping.SkillAffectRuneMapping[int.Parse(id)];
            }
        }

        private string id;

        public string ID
        {
            get { return id; }
        }

        private string description;

        public override string Description
        {
            get { return description; }
        }

        public override string ToString()
        {
            return "" + ID + ". " + Description;
        }
    }

    public class SkillAffectType : SkillTypeParameter
    {
        public SkillAffectType(string id, string description = null)
        {
            this.id = id;
            if (description != null)
                this.description = description;
            else
            {
                // Affect-type ids follow the same rule: they are parsed for the lookup and kept as
                // text for display.
                this.description = PetSkillMapping.SkillAffectTypeMapping[int.Parse(id)];
            }
        }

        private string id;

        public string ID
        {
            get { return id; }
        }

        private string description;

        public override string Description
        {
            get { return description; }
        }

        public override string ToString()
        {
            return "" + ID + ". " + Description;
        }
    }
}
