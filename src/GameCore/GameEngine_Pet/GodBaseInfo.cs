/*
 * Extends the base character record with a level material type and per-star skill rune costs, then
 * re-reads a few god-specific JSON keys after the shared parsing has run.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet {
	public class GodBaseInfo : CharacterBaseInfo_v2 {
		public string levelMaterialType;
		public Dictionary<int, SkillConsum> skillConsum = new Dictionary<int, SkillConsum>();

		public GodBaseInfo(JSONNode dataNode) : base(dataNode) {
		}

        /// <summary>
        /// Rune amounts stored in skillConsum keyed by star data ID; GodSerializedData copies them
        /// into skill GCD slots 1 to 4.
        /// </summary>
        public class SkillConsum {
            public SecretInt runeR;
            public SecretInt runeB;
            public SecretInt runeG;
            public SecretInt runeY;
        }

		public override void setupData (SimpleJSON.JSONNode petDataNode = null) {
			base.setupData(petDataNode);

			// pet_god_id, when present and not the text "null", overrides the pet_id the base
			// parsed.
			if (petDataNode ["pet_god_id"] != null && !petDataNode ["pet_god_id"].Value.Equals ("null")) {
				pet_id = petDataNode ["pet_god_id"].Value;
			}
			if (petDataNode ["level_material_type"] != null && !petDataNode ["level_material_type"].Value.Equals ("null")) {
				levelMaterialType = (petDataNode ["level_material_type"] != null) ? petDataNode ["level_material_type"].Value : string.Empty;
			}
			// default_star replaces the value the base took from rarity.
			if (petDataNode["default_star"] != null) {
				defaultStar = petDataNode["default_star"].AsInt;
			}
		}
	}
}
