/*
 * Pairs a numeric ID with a property name, both fixed at construction; ToString returns only the
 * name, while the ID feeds property sorting and the skill rune slot index elsewhere.
 */
namespace GameEngine_Pet
{
    /// <summary>
    /// Character property.
    /// </summary>
    public class CharacterProperty
    {
        private int id;
        private string property;

        public CharacterProperty(int id, string property)
        {
            this.id = id;
            this.property = property;
        }

        public int ID
        {
            get { return id; }
        }

        public string Property
        {
            get { return property; }
        }

        public override string ToString()
        {
            return property;
        }
    }
}
