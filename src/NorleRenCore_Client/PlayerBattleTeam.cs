/*
 * Builds a battle team of pets and gods and sums its pets' HP. The team comes either straight from
 * a team JSON node or by looking up ID arrays in dictionaries the caller supplies. Each pet added
 * has its TeamData set to this team; gods get no such link.
 */
using UnityEngine;
using GameEngine_Pet;
using System.Collections.Generic;
using SimpleJSON;

public class PlayerBattleTeam {
	public List<PetSerializedData_v2> PetList = new List<PetSerializedData_v2>();
	public List<GodSerializedData> GodList = new List<GodSerializedData>();
	
	public PlayerBattleTeam()
	{
	}
	
	public PlayerBattleTeam(JSONNode teamNode)
	{
		// Either array may be missing, which leaves the matching list empty.
		if (teamNode["pets"] != null)
		{
			foreach (JSONNode petNode in teamNode["pets"].AsArray) 
			{
				PetSerializedData_v2 newPet = new PetSerializedData_v2(petNode);
				PetList.Add(newPet);
				newPet.TeamData = this;
			}
		}
		
		if (teamNode["pet_gods"] != null)
		{
			foreach (JSONNode petGodNode in teamNode["pet_gods"].AsArray) 
			{
				GodSerializedData newGod = new GodSerializedData(petGodNode);
				GodList.Add (newGod);
			}	
		}
	}
	
	/// <summary>
	/// Both a data node and its dictionary must be non-null, or that list stays empty. IDs with no
	/// dictionary entry are skipped without notice, and matched entries keep the order of the ID
	/// array.
	/// </summary>
	public PlayerBattleTeam(JSONNode petsDataNode, JSONNode godsDataNode, Dictionary<string, PetSerializedData_v2> petList = null, Dictionary<string, GodSerializedData> godList = null)
	{
		if (petList != null && petsDataNode != null) 
		{
			foreach (JSONNode petIdNode in petsDataNode.AsArray) 
		 	{
				if (petList.ContainsKey(petIdNode.Value))
				{
					PetSerializedData_v2 newPet = petList[petIdNode.Value];
					PetList.Add(newPet);
					newPet.TeamData = this;
				}
		 	}
		}
		
		if (godList != null && godsDataNode != null)
		{
			foreach (JSONNode godIdNode in godsDataNode.AsArray)
			{
				if (godList.ContainsKey(godIdNode.Value))
				{
					GodSerializedData god = godList[godIdNode.Value];
					GodList.Add(god);
				}
			}
		}
	}
	
	public int TotalHP {
		get {
			int sum = 0;
			foreach (PetSerializedData_v2 pet in this.PetList) {
				// Each pet's FullHP is cast to int before it is added, and an empty team totals 0.
				sum += (int)pet.FullHP;
			}
			return sum;
		}
	}
	
	public int totalRHP {
		get {
			int sum = 0;
			foreach (PetSerializedData_v2 pet in this.PetList) {
				sum += (int)pet.RecoveryHP;
			}
			return sum;
		}
	}
}
