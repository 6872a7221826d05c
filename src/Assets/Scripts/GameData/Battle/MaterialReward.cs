/*
 * Holds reward data parsed from JSON: CreateFromJSONNode maps the type string and reads the
 * amount, raw data node and optional rate, returning null for a null node. ExpReward builds an EXP
 * reward in code with a fixed 100 percentage, and CoinReward holds only a min and max.
 */
using System;
using SimpleJSON;
using GameEngine_Pet;

namespace GameEngine_Battle {
	public class MaterialReward {
	
		public MaterialType Type;
		
		public int Amount;
		
		public float Percentage;

		public JSONNode DataNode;

		public MaterialReward() {
		}
			
		public static MaterialReward CreateFromJSONNode(JSONNode dataNode) {
			if (dataNode != null) {
				MaterialReward data = new MaterialReward();
				data.Type = materialTypeFromString(dataNode["type"].Value);
				data.Amount = (int)dataNode["value"].AsInt;
				data.DataNode = dataNode["data"];
				if (dataNode["rate"] != null) {
					data.Percentage = dataNode["rate"].AsFloat;
				}
				return data;
			}
			return null;
		}
		
		/// <summary>
		/// Any other string, including other casing, maps to NO_TYPE.
		/// </summary>
		private static MaterialType materialTypeFromString(string typeStr) {
			if (typeStr == "coins")
				return MaterialType.COINS;
			else if (typeStr == "item")
				return MaterialType.Item;
			else if (typeStr == "pet")
				return MaterialType.Pet;
			else
				return MaterialType.NO_TYPE;
		}
	}

	public class ExpReward : MaterialReward {
		
		public ExpReward(int amount) {
			Type = MaterialType.EXP;
			Amount = amount;
			Percentage = 100f;
		}
	}

	public class CoinReward {
	
		public int min;
		public int max;

	}
}
