/*
 * Holds a pet quality step: its id, ability addition, active skill level and the material items it
 * needs. PetInspector checks the player's inventory against MaterialList to decide whether a
 * quality-up badge shows.
 */
using SimpleJSON;
using System.Collections.Generic;

public class PetQualityData
{
	protected int id;

	protected int activeSkillLevel;

	protected List<ItemData> materialList;

	protected float abilityAddition;

	public float AbilityAddition
	{
		get
		{
			return abilityAddition;
		}
	}

	public int Id
	{
		get
		{
			return id;
		}
	}

	public int ActiveSkillLevel
	{
		get
		{
			return activeSkillLevel;
		}
	}

	public List<ItemData> MaterialList
	{
		get
		{
			return materialList;
		}
		set
		{
			// The setter always allocates a fresh list that holds Clone() results rather than the
			// caller's items, and a null value yields an empty list.
			materialList = new List<ItemData>();
			if (value != null)
			{
				foreach (ItemData item in value)
				{
					materialList.Add(item.Clone());
				}
			}
		}
	}

	public PetQualityData(JSONNode node)
	{
	}

	public PetQualityData(int id, float abilityAddition, int activeSkillLevel = 1, List<ItemData> materialList = null)
	{
		this.id = id;
		this.abilityAddition = abilityAddition;
		this.activeSkillLevel = activeSkillLevel;
		MaterialList = materialList;
	}

	public PetQualityData Clone()
	{
		// Passing materialList runs through the setter again, so the copy gets its own list of
		// freshly cloned items.
		return new PetQualityData(id, abilityAddition, activeSkillLevel, materialList);
	}

	public override string ToString()
	{
		return $"[Pet Quality Data] id:{id}, 加成:{abilityAddition}";
	}
}
