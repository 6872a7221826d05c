namespace GameEngine_Pet {
	using System;
	using System.Collections.Generic;
	using SimpleJSON;
	using UnityEngine;

	/// <summary>
	/// Character base info.
	/// </summary>
	public class CharacterBaseInfo_v2 {
		#region members

		public string pet_id = "-1";
		public DateTime create_time;
		public DateTime last_update_time;
        public string Name;
        public PetExpType ExpType;
		public List<CharacterProperty> PropertyList = new List<CharacterProperty>();
		public List<PetClan> ClanList = new List<PetClan>();
		public float HP_growth;
		public float RHP_growth;
		public float ATK_growth;
		public float balance_parameter;
		public float base_hp;
		public float base_rhp;
		public float base_atk;
		public float max_hp;
		public float max_rhp;
		public float max_atk;
		public int starSoul;
		public string solid_passive_skill_id;
        public string qualityType;
        public string evolve_itemID1;
        public string evolve_itemID2;
		public int clan_set;
		public bool is_enemy;
        public int defaultStar;
		public Rarity rarity = Rarity.N;

		#endregion
		#region public methods

		/// <summary>
		/// Initializes a new instance of the <see cref="GameEngine_Pet.CharacterBaseInfo_v2"/> class.
		/// </summary>
		/// <param name="petDataNode">Pet data node.</param>
		public CharacterBaseInfo_v2(JSONNode petDataNode = null) {
            // setupData is virtual, so a subclass override runs from this base constructor.
            // Derived field initializers have already run at that point, but derived constructor
            // bodies have not.
            this.setupData(petDataNode);
		}

		/// <summary>
		/// Gets the serialized pet data.
		/// </summary>
		/// <value>The serial pet data.</value>
		public PetSerializedData_v2 SerialPetData {
			get {
				// This is an exact type match, so an instance of a subclass of
				// PetSerializedData_v2 yields null here.
				return (this.GetType () == typeof(PetSerializedData_v2)) ? (this as PetSerializedData_v2) : null;
			}
		}

		/// <summary>
		/// Gets the serialized god data.
		/// </summary>
		/// <value>The serial god data.</value>
		public GodSerializedData SerialGodData {
			get {
				return (this.GetType () == typeof(GodSerializedData)) ? (this as GodSerializedData) : null;
			}
		}

		/// <summary>
		/// Gets the god basic data.
		/// </summary>
		/// <value>The god basic data.</value>
		public GodBaseInfo GodBasicData {
			get {
				// Only exact GodBaseInfo or GodSerializedData instances qualify; any other
				// subclass yields null.
				if ((this.GetType() == typeof(GodBaseInfo)) || (this.GetType() == typeof(GodSerializedData)))
					return this as GodBaseInfo;
				return null;
			}
		}

        /// <summary>
        /// Generate instance with JSONNode.
        /// </summary>
        /// <param name="petDataNode">Pet data node.</param>
        public virtual void setupData(JSONNode petDataNode = null)
        {
            // A null node, or one whose value is the literal "null", leaves the defaults: pet_id
            // "-1", rarity N and empty lists.
            if (petDataNode != null && petDataNode.Value != "null") {
				if (petDataNode ["pet_id"] != null) {
					this.pet_id = petDataNode ["pet_id"].Value;
				}
				if (petDataNode ["name"] != null) {
					this.Name = petDataNode ["name"].Value;
				}
                // Each call appends clan 1 and property mapping 1, so calling setupData twice on
                // one object leaves duplicate entries.
                this.ClanList.Add (PetClan.Get (1));
                this.PropertyList.Add (ServerSetingDefaultValue.CharacterPropertyMapping [1]);
				this.ExpType = ServerSetingDefaultValue.PetDefaultExpType;
				this.HP_growth = petDataNode ["hp_growth_parameter"].AsFloat;
				this.ATK_growth = petDataNode ["atk_growth_parameter"].AsFloat;
				this.RHP_growth = petDataNode ["rhp_growth_parameter"].AsFloat;
                this.base_hp = petDataNode ["base_hp"].AsFloat;
				this.base_atk = petDataNode ["base_atk"].AsFloat;
				this.base_rhp = petDataNode ["base_rhp"].AsFloat;
				this.max_hp = petDataNode ["max_hp"].AsFloat;
				this.max_atk = petDataNode ["max_atk"].AsFloat;
				this.max_rhp = petDataNode ["max_rhp"].AsFloat;
                this.qualityType = petDataNode["quality_type"].Value;
                this.evolve_itemID1 = petDataNode["evolve_itemID1"].Value;
                this.evolve_itemID2 = petDataNode["evolve_itemID2"].Value;
                this.clan_set = petDataNode["clan_set"].AsInt;
                this.solid_passive_skill_id = petDataNode["solid_passive_skill_id"].Value;
                // Any non-zero is_enemy value counts as an enemy.
                this.is_enemy = !(petDataNode["is_enemy"].AsInt == 0);
                if (petDataNode ["rarity"] != null) {
                    // defaultStar keeps the raw rarity number even outside 2–5. The switch maps
                    // only 2–5 to R–UR; every other value becomes N.
                    this.defaultStar = petDataNode["rarity"].AsInt;
                    switch (petDataNode ["rarity"].AsInt) {
                    case 2:		
						this.rarity = Rarity.R;
						break;
					case 3:		
						this.rarity = Rarity.SR;
						break;
					case 4:		
						this.rarity = Rarity.SSR;
						break;
					case 5:		
						this.rarity = Rarity.UR;
						break;
					default:	
						this.rarity = Rarity.N;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="GameEngine_Pet.CharacterBaseInfo_v2"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="GameEngine_Pet.CharacterBaseInfo_v2"/>.</returns>
		public override string ToString ()
		{
			return string.Format ("[PetBaseInfo_v2: pet_id={0}, Name={1}, starSoul={2}, is_enemy={3}]", this.pet_id, this.Name, this.starSoul, this.is_enemy);
		}

		/// <summary>
		/// Calculate ability.
		/// </summary>
		/// <param name="base">Base.</param>
		/// <param name="max">Max.</param>
		/// <param name="lv">Lv.</param>
		/// <param name="growth">Growth.</param>
		/// <param name="limit">Limit.</param>
		public static int CalcAbility (float @base, float max, int lv, float growth, int limit) {
			// Level 1 returns base. Each later level adds ((max - base) / (limit - 1)) ^ growth.
			// For example, base 100, max 1000, limit 10 and growth 1 give a step of 100, so lv 5
			// gives 500. limit must be greater than 1.
			return Mathf.RoundToInt (@base + (lv - 1) * Mathf.Pow ((max - @base) / (limit - 1), growth));
		}

		#endregion
	}

}
