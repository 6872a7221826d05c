/*
 * Holds one skill type: its id, name, priority, description template and icon reference, either
 * looked up by id in the skill-type mapping table or passed in directly. Because it derives from
 * SkillTypeParameter, it carries an SQL column name and exposes its template through Description,
 * which SkillTypeDescription scans for placeholders.
 */
using LitJson;

namespace GameEngine_Pet.Classes
{
    public class SkillType : SkillTypeParameter
    {
		protected string id;
		protected string name;
		protected int priority;
		protected string description;
        protected string icon_url;

        /// <summary>
        /// The id must parse as an integer and have a mapping entry holding priority, name,
        /// description and icon; priority must parse as an integer too.
        /// </summary>
        public SkillType(string id) 
        {
            this.id = id;
			priority = int.Parse(PetSkillMapping.SkillTypeMapping[int.Parse(id)]["priority"]);
			name = PetSkillMapping.SkillTypeMapping[int.Parse(id)]["name"];
			description = PetSkillMapping.SkillTypeMapping[int.Parse(id)]["description"];
			icon_url = PetSkillMapping.SkillTypeMapping[int.Parse(id)]["icon"];
        }

        public SkillType(string id, string name, int priority, string description, string icon_url)
        {
            this.id = id;
            this.name = name;
            this.priority = priority;
            this.description = description;
            this.icon_url = icon_url;
        }

        public string ID { get { return id; } }
        public int Priority { get { return priority; } }
        public string Name { get { return name; } }
        public override string Description { get { return description; } }
        public string IconUrl { get { return icon_url; } }

        public override string ToString()
        {
            string str = string.Empty;
            str += ID.ToString() + ". " + Name;
            return str;
        }
    }
}
