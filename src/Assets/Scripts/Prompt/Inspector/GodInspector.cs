/*
 * Tracks which of the player's gods can be summoned, starred up or levelled up, keyed by pet_id,
 * and answers prompt roots with the badge types to show. checkPrompts rebuilds all three sets from
 * the whole god list and broadcasts. checkSpecifyPrompt rechecks one god and only bumps
 * refreshVersion, so roots refresh on their next check. Both feed checkGodData, which reads
 * thresholds from the server settings and item counts from the player's inventory.
 */
using System.Collections.Generic;
using UnityEngine;

public class GodInspector : PromptInspector
{
	/// <summary>
	/// These dictionaries act as sets: the value is the god's info, and every lookup is by key
	/// only.
	/// </summary>
	public Dictionary<string, GameEngine_Pet.GodBaseInfo> canSummonDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();

	public Dictionary<string, GameEngine_Pet.GodBaseInfo> canStarUpDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();

	public Dictionary<string, GameEngine_Pet.GodBaseInfo> canLevelUpDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();

	public override void checkPrompts()
	{
		// Bumping the version marks every registered root's cached icons as stale.
		refreshVersion++;
		canSummonDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();
		canStarUpDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();
		canLevelUpDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();
		foreach (GameEngine_Pet.GodSerializedData value in MainGameController.RunningGame.playerInfo.GodPetList.Values)
		{
			checkGodData(value);
		}
		broadcastToAllPrompt();
	}

	public override void checkSpecifyPrompt(string key)
	{
		if (!ServerSettingManager.SharedManager.dict_AllGodBaseInfo.ContainsKey(key))
		{
			return;
		}
		GameEngine_Pet.GodBaseInfo godBaseInfo = ServerSettingManager.SharedManager.dict_AllGodBaseInfo[key];
		// Skipped when the info has no serialized god data, leaving the sets and version
		// unchanged.
		if (godBaseInfo.SerialGodData != null)
		{
			refreshVersion++;
			if (canSummonDict == null)
			{
				canSummonDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();
			}
			if (canStarUpDict == null)
			{
				canStarUpDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();
			}
			if (canLevelUpDict == null)
			{
				canLevelUpDict = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();
			}
			checkGodData(godBaseInfo.SerialGodData);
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
				// The nav bar shows a single general alert whenever any god qualifies for
				// anything.
				if (canSummonDict.Count > 0 || canStarUpDict.Count > 0 || canLevelUpDict.Count > 0)
				{
					list.Add(PromptType.GeneralAlert);
				}
				break;
			case PromptRoot.PromptRootType.MultiTargetPrompt:
				// Adds one badge per non-empty set, in the order level-up, star-up, summon.
				if (canLevelUpDict.Count > 0)
				{
					list.Add(PromptType.God_CanLevelUp);
				}
				if (canStarUpDict.Count > 0)
				{
					list.Add(PromptType.God_CanStartUp);
				}
				if (canSummonDict.Count > 0)
				{
					list.Add(PromptType.God_CanSummon);
				}
				break;
			case PromptRoot.PromptRootType.SingleTargetPrompt:
				if (!string.IsNullOrEmpty(key))
				{
					if (canLevelUpDict.ContainsKey(key))
					{
						list.Add(PromptType.God_CanLevelUp);
					}
					if (canStarUpDict.ContainsKey(key))
					{
						list.Add(PromptType.God_CanStartUp);
					}
					if (canSummonDict.ContainsKey(key))
					{
						list.Add(PromptType.God_CanSummon);
					}
				}
				break;
			case PromptRoot.PromptRootType.OwnedPrompt:
				// Only the requested promptType is tested, so at most one badge results.
				switch (promptType)
				{
				case PromptType.God_CanLevelUp:
					if (canLevelUpDict.ContainsKey(key))
					{
						list.Add(PromptType.God_CanLevelUp);
					}
					break;
				case PromptType.God_CanStartUp:
					if (canStarUpDict.ContainsKey(key))
					{
						list.Add(PromptType.God_CanStartUp);
					}
					break;
				case PromptType.God_CanSummon:
					if (canSummonDict.ContainsKey(key))
					{
						list.Add(PromptType.God_CanSummon);
					}
					break;
				}
				break;
			}
			// Registering the root lets broadcastToAllPrompt reach it later. A null prompt gets an
			// empty list and is not registered.
			if (!catchedPromptList.Contains(prompt))
			{
				catchedPromptList.Add(prompt);
			}
		}
		return list;
	}

	protected void checkGodData(GameEngine_Pet.GodSerializedData godData)
	{
		// A star id of -1 only checks the summon threshold, looked up under star id -1, and
		// returns before the star-up and level-up checks.
		if (godData.starData.Id == -1)
		{
			if ((int)godData.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings[godData.rarity][godData.starData.Id].PetGodSpiritNeeded && !canSummonDict.ContainsKey(godData.pet_id))
			{
				canSummonDict.Add(godData.pet_id, (GameEngine_Pet.GodBaseInfo)godData);
			}
			return;
		}
		// Once the star id is not -1, the god is dropped from the summon set.
		if (canSummonDict.ContainsKey(godData.pet_id))
		{
			canSummonDict.Remove(godData.pet_id);
		}
		// Star-up needs the star id below god_star_limit and star soul at least the threshold
		// stored for the current star id. Otherwise any earlier entry is removed.
		if (godData.starData.Id < ServerSettingManager.SharedManager.god_star_limit)
		{
			if ((int)godData.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings[godData.rarity][godData.starData.Id].PetGodSpiritNeeded)
			{
				if (!canStarUpDict.ContainsKey(godData.pet_id))
				{
					canStarUpDict.Add(godData.pet_id, (GameEngine_Pet.GodBaseInfo)godData);
				}
			}
			else
			{
				canStarUpDict.Remove(godData.pet_id);
			}
		}
		else
		{
			canStarUpDict.Remove(godData.pet_id);
		}
		if ((int)godData.currentLv >= godData.maxLv)
		{
			canLevelUpDict.Remove(godData.pet_id);
			return;
		}
		bool flag = true;
		GodLevelUpAreaData areaData = godData.AreaData;
		// This is the level being reached: currentLv 12 gives 13, and currentLv 9 gives 10.
		int num = Mathf.Min((int)godData.currentLv + 1, godData.maxLv);
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		// Levels that are multiples of 10 skip the material check, so flag stays true. Reaching 10
		// from 9 is always offered, while reaching 13 needs every item in getMaterialData(13).
		if (num % 10 != 0)
		{
			GodLevelMaterialData materialData = godData.LevelUpMaterialTypeSetting.getMaterialData(num);
			for (int i = 0; i < materialData.RequestItemDataList.Count; i++)
			{
				ItemData itemData = materialData.RequestItemDataList[i];
				int num2 = 0;
				if (playerInfo.itemDict.ContainsKey(itemData.Item_id))
				{
					num2 = playerInfo.itemDict[itemData.Item_id].ItemQTY;
				}
				// There is no early break: every item is scanned, but a single shortfall is enough
				// to clear the flag.
				if (num2 < itemData.ItemQTY)
				{
					flag = false;
				}
			}
		}
		if (flag)
		{
			if (!canLevelUpDict.ContainsKey(godData.pet_id))
			{
				canLevelUpDict.Add(godData.pet_id, (GameEngine_Pet.GodBaseInfo)godData);
			}
		}
		else
		{
			canLevelUpDict.Remove(godData.pet_id);
		}
	}
}
