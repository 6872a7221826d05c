/*
 * Immutable experience-curve record with an id, a name and ExpValue, whose ToString returns the
 * name. PetSerializedData_v2.levelEXP uses ExpValue to scale the level curve it subtracts from a
 * pet's total experience.
 */
namespace GameEngine_Pet
{
    public class PetExpType
    {
        private int id;
        private long expValue;

        private string name;

        public PetExpType(int id, string name, long expValue)
        {
            this.id = id;
            this.name = name;
            this.expValue = expValue;
        }

        public int ID
        {
            get { return id; }
        }

        public long ExpValue
        {
            get { return expValue; }
        }

        public string Name
        {
            get { return name; }
        }

        override public string ToString()
        {
            return name;
        }
    }
}
