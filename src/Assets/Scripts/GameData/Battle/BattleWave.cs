/*
 * Builds one battle wave from a JSON node: every entry under pets becomes an enemy, and god pets,
 * rewards and the boss flag are read only when present. IsAllDead reports whether each enemy's HP,
 * cast to int, is at or below zero.
 */
using System;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;


namespace GameEngine_Battle
{
	public class BattleWave
	{
		public List<PetSerializedData_v2> Enemies = new List<PetSerializedData_v2>();
		public List<GodSerializedData> GodPets = new List<GodSerializedData>();
		public List<RewardData> Rewards = new List<RewardData>();
		public bool isBossWave = false;
		
		public BattleWave(JSONNode waveNode)
		{
			foreach (JSONNode petNode in waveNode["pets"].AsArray)
			{
				PetSerializedData_v2 petData = new PetSerializedData_v2(petNode);
				Enemies.Add(petData);
			}
			if (waveNode["pet_gods"] != null)
			{
				foreach (JSONNode godNode in waveNode["pet_gods"].AsArray)
				{
					GodSerializedData godData = new GodSerializedData(godNode);
					this.GodPets.Add(godData);
				}
			}
			if (waveNode["rewards"] != null )
			{
				foreach (JSONNode rewardNode in waveNode["rewards"].AsArray)
				{
					Rewards.Add(new RewardData(rewardNode));
				}
			}
			if (waveNode["setting"]["is_boss_wave"] != null)
			{
				isBossWave = waveNode["setting"]["is_boss_wave"].AsBool;
			}
		}
		
		internal bool IsAllDead()
		{
			Boolean tmp = true;
			foreach (var pet in Enemies) 
			{
				// Starts true and ANDs in each enemy, so a wave with no enemies counts as all
				// dead.
				tmp &= ((int)pet.CurrentHP <= 0);
			}
			return tmp;
		}
		
	}
}
