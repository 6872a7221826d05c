/*
 * Immutable rarity record holding an id, a display name, a base level-up cost and an evolution
 * cost, with ToString returning the name. All values come from the constructor and can only be
 * read.
 */
namespace GameEngine_Pet
{
    public class PetRarity
    {
        private int id;
        private string rarity;
        private int level_up_cost_base;
        /// <summary>
        /// The -1 default is always replaced, because the only constructor assigns evolutionCost.
        /// </summary>
        private int evolutionCost = -1;

        public PetRarity(int id, string rarity, int level_up_cost_base,int evolutionCost)
        {
            this.id = id;
            this.rarity = rarity;
            this.level_up_cost_base = level_up_cost_base;
			this.evolutionCost = evolutionCost;
        }

        public int ID
        {
            get { return id; }
        }

        public string Rarity
        {
            get { return rarity; }
        }

        public int LevelUpCostBase
        {
            get { return level_up_cost_base; }
        }

		public int EvolutionCost
		{
			get{ return evolutionCost; }
		}

        public override string ToString()
        {
            return rarity;
        }
    }
}
