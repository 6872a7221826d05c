/*
 * Tracks which of the player's pets can be summoned, starred up or quality-upgraded, keyed by
 * pet_id, and turns those sets into badge types for prompt roots. checkPrompts rebuilds all sets
 * from the full pet list and calls broadcastToAllPrompt. checkSpecifyPrompt rechecks a single pet
 * and only bumps refreshVersion, leaving roots to notice on their next check. Both go through
 * checkPetData, which compares star soul with rarity settings and quality materials with the
 * player's item counts.
 */
using System.Collections.Generic;

public class PetInspector : PromptInspector
{
	public Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2> canSummonDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();

	public Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2> canStarUpDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();

	public Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2> canQualityUpDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();

	public override void checkPrompts()
	{
		// Incrementing before the rebuild makes every root's stored version differ, so each root
		// reloads its icons during the broadcast.
		refreshVersion++;
		canSummonDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();
		canStarUpDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();
		canQualityUpDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();
		foreach (GameEngine_Pet.PetSerializedData_v2 value in MainGameController.RunningGame.playerInfo.PetList.Values)
		{
			checkPetData(value);
		}
		broadcastToAllPrompt();
	}

	public override void checkSpecifyPrompt(string key)
	{
		// Unknown keys, and pets without serialized data, leave the sets and the version
		// untouched.
		if (!ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey(key))
		{
			return;
		}
		GameEngine_Pet.CharacterBaseInfo_v2 characterBaseInfo_v = ServerSettingManager.SharedManager.dict_AllPetBaseInfo[key];
		if (characterBaseInfo_v.SerialPetData != null)
		{
			refreshVersion++;
			// The public fields are recreated here if null, because checkPetData reads and adds to
			// them directly.
			if (canSummonDict == null)
			{
				canSummonDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();
			}
			if (canStarUpDict == null)
			{
				canStarUpDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();
			}
			if (canQualityUpDict == null)
			{
				canQualityUpDict = new Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2>();
			}
			checkPetData(characterBaseInfo_v.SerialPetData);
		}
	}

	public override List<PromptType> getPromptSpriteNameList(PromptRoot prompt, PromptRoot.PromptRootType rootType, string key = "", PromptType promptType = PromptType.None)
	{
		List<PromptType> list = new List<PromptType>();
		if (prompt != null)
		{
			switch (rootType)
			{
			case PromptRoot.PromptRootType.NavBarPrompt:
				// Any non-empty set yields one general alert for the nav bar.
				if (canSummonDict.Count > 0 || canStarUpDict.Count > 0 || canQualityUpDict.Count > 0)
				{
					list.Add(PromptType.GeneralAlert);
				}
				break;
			case PromptRoot.PromptRootType.MultiTargetPrompt:
				// Adds at most one badge per set, ordered quality-up, star-up, summon.
				if (canQualityUpDict.Count > 0)
				{
					list.Add(PromptType.Pet_CanQualityUp);
				}
				if (canStarUpDict.Count > 0)
				{
					list.Add(PromptType.Pet_CanStartUp);
				}
				if (canSummonDict.Count > 0)
				{
					list.Add(PromptType.Pet_CanSummon);
				}
				break;
			case PromptRoot.PromptRootType.SingleTargetPrompt:
				// An empty key yields no badges.
				if (!string.IsNullOrEmpty(key))
				{
					if (canQualityUpDict.ContainsKey(key))
					{
						list.Add(PromptType.Pet_CanQualityUp);
					}
					if (canStarUpDict.ContainsKey(key))
					{
						list.Add(PromptType.Pet_CanStartUp);
					}
					if (canSummonDict.ContainsKey(key))
					{
						list.Add(PromptType.Pet_CanSummon);
					}
				}
				break;
			case PromptRoot.PromptRootType.OwnedPrompt:
				// Only the set matching promptType is consulted.
				switch (promptType)
				{
				case PromptType.Pet_CanQualityUp:
					if (canQualityUpDict.ContainsKey(key))
					{
						list.Add(PromptType.Pet_CanQualityUp);
					}
					break;
				case PromptType.Pet_CanStartUp:
					if (canStarUpDict.ContainsKey(key))
					{
						list.Add(PromptType.Pet_CanStartUp);
					}
					break;
				case PromptType.Pet_CanSummon:
					if (canSummonDict.ContainsKey(key))
					{
						list.Add(PromptType.Pet_CanSummon);
					}
					break;
				}
				break;
			}
			// Adding the root lets later broadcasts call its checkPrompt; each root is stored
			// once.
			if (!catchedPromptList.Contains(prompt))
			{
				catchedPromptList.Add(prompt);
			}
		}
		return list;
	}

	protected void checkPetData(GameEngine_Pet.PetSerializedData_v2 petData)
	{
		// Star id -1 only tests the summon threshold, read from the row keyed -1, and returns
		// early without touching the star-up or quality-up sets.
		if (petData.starData.ID == -1)
		{
			if ((int)petData.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings[petData.rarity][-1].PetSpiritNeeded && !canSummonDict.ContainsKey(petData.pet_id))
			{
				canSummonDict.Add(petData.pet_id, (GameEngine_Pet.CharacterBaseInfo_v2)petData);
			}
			return;
		}
		if (canSummonDict.ContainsKey(petData.pet_id))
		{
			canSummonDict.Remove(petData.pet_id);
		}
		// Both conditions must hold: star id below pet_star_limit, and star soul at least
		// PetSpiritNeeded for the current star id. For example, 30 soul against a threshold of 50
		// drops the pet from the set.
		if (petData.starData.ID < ServerSettingManager.SharedManager.pet_star_limit && (int)petData.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings[petData.rarity][petData.starData.ID].PetSpiritNeeded)
		{
			if (!canStarUpDict.ContainsKey(petData.pet_id))
			{
				canStarUpDict.Add(petData.pet_id, (GameEngine_Pet.CharacterBaseInfo_v2)petData);
			}
		}
		else
		{
			canStarUpDict.Remove(petData.pet_id);
		}
		bool flag = true;
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		// Quality-up needs the current quality id below pet_quality_limit and enough of every
		// material. The loop stops at the first shortfall, and an empty material list counts as
		// enough.
		if (petData.QualityData.Id < ServerSettingManager.SharedManager.pet_quality_limit)
		{
			for (int i = 0; i < petData.QualityData.MaterialList.Count; i++)
			{
				ItemData itemData = petData.QualityData.MaterialList[i];
				// An item the player does not hold counts as zero owned.
				int num = 0;
				if (playerInfo.itemDict.ContainsKey(itemData.Item_id))
				{
					num = playerInfo.itemDict[itemData.Item_id].ItemQTY;
				}
				if (num < itemData.ItemQTY)
				{
					flag = false;
					break;
				}
			}
			if (flag)
			{
				if (!canQualityUpDict.ContainsKey(petData.pet_id))
				{
					canQualityUpDict.Add(petData.pet_id, (GameEngine_Pet.CharacterBaseInfo_v2)petData);
				}
			}
			else if (canQualityUpDict.ContainsKey(petData.pet_id))
			{
				canQualityUpDict.Remove(petData.pet_id);
			}
		}
		else if (canQualityUpDict.ContainsKey(petData.pet_id))
		{
			canQualityUpDict.Remove(petData.pet_id);
		}
	}
}
