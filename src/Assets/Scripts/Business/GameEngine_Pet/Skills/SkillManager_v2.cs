/*
 * Turns skill configuration JSON into effect data. The JSON constructor of EffectProperty_v2 reads
 * an optional skill type id into a SkillType_v2, then fills one list per "affect_*" key, wrapping
 * each array element in its matching type. SkillType_v2 extends the abstract
 * SkillTypeParameter_v2, whose only member is Description, and adds an id, name, priority and icon
 * URL.
 */
using System;
using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// 技能效果的属性
	/// </summary>
	public class EffectProperty_v2
	{
		/// <summary>
		/// Stays null when the parameterless constructor is used, or when skill_type_id holds the
		/// text "null".
		/// </summary>
		public SkillType_v2 Type;

		public List<SkillAffectFaction_v2> AffectFactions = new List<SkillAffectFaction_v2>();
		public List<SkillAffectCharacteristic_v2> AffectCharacteristics = new List<SkillAffectCharacteristic_v2>();
		public List<SkillAffectAbilityValue_v2> AffectAbilityValues = new List<SkillAffectAbilityValue_v2>();
		public List<SkillAffectBuff_v2> AffectBuffs = new List<SkillAffectBuff_v2>();
		public List<SkillAffectProperty_v2> AffectPropertys = new List<SkillAffectProperty_v2>();
		public List<SkillAffectRune_v2> AffectRunes = new List<SkillAffectRune_v2>();
		public List<SkillAffectPurify_v2> AffectPurifies = new List<SkillAffectPurify_v2>();
		public List<SkillAffectValue_v2> AffectValues = new List<SkillAffectValue_v2>();
		public List<SkillAffectUnit_v2> AffectUnits = new List<SkillAffectUnit_v2>();
		public List<SkillAffectPlayerAction_v2> AffectPlayerActions = new List<SkillAffectPlayerAction_v2>();
		public List<SkillAffectProperty_v2> AffectClans = new List<SkillAffectProperty_v2>();
		/// <summary>
		/// Starts as an empty JSON object parsed from "{}", and neither constructor fills it.
		/// </summary>
		public SimpleJSON.JSONNode ConditionMeta = SimpleJSON.JSON.Parse("{}");

		public EffectProperty_v2()
		{
		}

		public EffectProperty_v2(SimpleJSON.JSONNode dataNode)
		{
			// This compares the node's text with the literal "null", so any other text, whatever
			// it is, becomes the id of a new SkillType_v2 built with the id-only constructor.
			if (dataNode["skill_type_id"].Value != "null")
			{
				this.Type = new SkillType_v2(dataNode["skill_type_id"].Value);
			}

			// Every affect block below follows the same pattern: it runs only when the node is not
			// null, and it adds one entry per array element in JSON order, appending to the list
			// already created by its field initializer.
			if (dataNode["affect_values"] != null)
			{
				foreach (var valueNode in dataNode["affect_values"].GetNodes())
				{
					// Only affect_values is read as floats; every other affect key is read as
					// integers.
					this.AffectValues.Add(new SkillAffectValue_v2(valueNode.AsFloat));
				}
			}

			if (dataNode["affect_ability_values"] != null)
			{
				foreach (var abilityNode in dataNode["affect_ability_values"].GetNodes())
				{
					// The second constructor argument is passed as null here, as it is for
					// characteristics, properties, runes, player actions and clans.
					this.AffectAbilityValues.Add(new SkillAffectAbilityValue_v2(abilityNode.AsInt, null));
				}
			}

			if (dataNode["affect_buffs"] != null)
			{
				foreach (var valueNode in dataNode["affect_buffs"].GetNodes())
				{
					this.AffectBuffs.Add(new SkillAffectBuff_v2(valueNode.AsInt));
				}
			}

			if (dataNode["affect_purifies"] != null)
			{
				foreach (var valueNode in dataNode["affect_purifies"].GetNodes())
				{
					this.AffectPurifies.Add(new SkillAffectPurify_v2(valueNode.AsInt));
				}
			}

			if (dataNode["affect_characteristics"] != null)
			{
				foreach (var characteristicNode in dataNode["affect_characteristics"].GetNodes())
				{
					this.AffectCharacteristics.Add(new SkillAffectCharacteristic_v2(characteristicNode.AsInt, null));
				}
			}

			if (dataNode["affect_properties"] != null)
			{
				foreach (var propertyNode in dataNode["affect_properties"].GetNodes())
				{
					this.AffectPropertys.Add(new SkillAffectProperty_v2(propertyNode.AsInt, null));
				}
			}

			if (dataNode["affect_runes"] != null)
			{
				foreach (var propertyNode in dataNode["affect_runes"].GetNodes())
				{
					this.AffectRunes.Add(new SkillAffectRune_v2(propertyNode.AsInt, null));
				}
			}

			if (dataNode["affect_units"] != null)
			{
				foreach (var valueNode in dataNode["affect_units"].GetNodes())
				{
					this.AffectUnits.Add(new SkillAffectUnit_v2(valueNode.AsInt));
				}
			}

			if (dataNode["affect_factions"] != null)
			{
				foreach (var valueNode in dataNode["affect_factions"].GetNodes())
				{
					this.AffectFactions.Add(new SkillAffectFaction_v2(valueNode.AsInt));
				}
			}

			if (dataNode["affect_player_actions"] != null)
			{
				foreach (var valueNode in dataNode["affect_player_actions"].GetNodes())
				{
					this.AffectPlayerActions.Add(new SkillAffectPlayerAction_v2(valueNode.AsInt, null));
				}
			}

			if (dataNode["affect_clans"] != null)
			{
				foreach (var valueNode in dataNode["affect_clans"].GetNodes())
				{
					// Clan entries use the same SkillAffectProperty_v2 type as affect_properties,
					// but they are kept in the separate AffectClans list.
					this.AffectClans.Add(new SkillAffectProperty_v2(valueNode.AsInt, null));
				}
			}
		}
	}

	/// <summary>
	/// Abstract base that only requires a readable Description.
	/// </summary>
	public abstract class SkillTypeParameter_v2
	{
		public abstract string Description
		{
			get;
		}

		protected SkillTypeParameter_v2()
		{
		}
	}

	/// <summary>
	/// 技能类型
	/// </summary>
	public class SkillType_v2 : SkillTypeParameter_v2
	{
		protected string id;
		protected string name;
		protected int priority;
		protected string description;
		protected string icon_url;

		/// <summary>
		/// Leaves name, description and icon_url null and priority 0. The JSON constructor of
		/// EffectProperty_v2 uses this form.
		/// </summary>
		public SkillType_v2(string id)
		{
			this.id = id;
		}

		public SkillType_v2(string id, string name, int priority, string description, string icon_url)
		{
			this.id = id;
			this.name = name;
			this.priority = priority;
			this.description = description;
			this.icon_url = icon_url;
		}

		public string ID
		{
			get { return this.id; }
		}

		public int Priority
		{
			get { return priority; }
		}

		public string Name
		{
			get { return this.name; }
		}

		public override string Description
		{
			get { return description; }
		}

		public string IconUrl
		{
			get { return icon_url; }
		}

		/// <summary>
		/// For example, id "3" and name "Fire" give "3. Fire". With the id-only constructor the
		/// name is null, so the result is "3. ".
		/// </summary>
		public override string ToString()
		{
			return "" + this.ID + ". " + this.Name;
		}
	}
}
