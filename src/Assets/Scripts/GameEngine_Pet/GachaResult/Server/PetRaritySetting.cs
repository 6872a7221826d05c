/*
 * Reads two spirit thresholds from a JSON node; PetInspector and GodInspector compare a pet's or
 * god's star soul against them.
 */
using SimpleJSON;
using UnityEngine;

public class PetRaritySetting
{
	private int _petSpiritNeeded;

	private int _petGodSpiritNeeded;

	public int PetSpiritNeeded
	{
		get
		{
			return _petSpiritNeeded;
		}
	}

	public int PetGodSpiritNeeded
	{
		get
		{
			return _petGodSpiritNeeded;
		}
	}

	public PetRaritySetting(JSONNode node)
	{
		// Each key is optional, and a missing one leaves its threshold at 0.
		if (node["pet_spirit_needed"] != null)
		{
			_petSpiritNeeded = node["pet_spirit_needed"].AsInt;
		}
		if (node["pet_god_spirit_needed"] != null)
		{
			_petGodSpiritNeeded = node["pet_god_spirit_needed"].AsInt;
		}
	}
}
