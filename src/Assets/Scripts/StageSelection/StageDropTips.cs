/*
 * Shows a single reward icon for a stage's drop list. The icon is created from a prefab on first
 * use and reused on later calls. The list overload keeps the whole list but passes only its first
 * entry on. The single-reward overload looks up the reward key in the server-supplied pet or god
 * base-info dictionary and hands the match to the icon controller. Any other reward type hides the
 * icon.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using GameEngine_Pet;

public class StageDropTips : MonoBehaviour
{
    public GameObject prefabIcon = null;
    public RewardIconController icon = null;
    public List<BattleReward> rewards = null;
    public BattleReward show;

    public void Set(List<BattleReward> rewards)
    {
        // The stored list is replaced even when it is null or empty, and in that case the icon
        // keeps whatever it showed before.
        this.rewards = rewards;
        // Assume all rewards in list are same
        if (rewards != null && rewards.Count > 0)
        {
            // Only the first reward decides the icon, so a mixed list is shown as its first entry
            // alone.
            Set(rewards.First());
        }
        
    }

    public void Set(BattleReward rewards)
    {
        if (rewards != null)
        {
            // The icon is instantiated once and reused, so repeated Set calls do not stack copies.
            if (icon == null)
            {
                GameObject tempGameObj = null;
                tempGameObj = (GameObject)UnityEngine.Object.Instantiate(prefabIcon);
                
                icon = tempGameObj.GetComponent<RewardIconController>();
                tempGameObj.transform.SetParent(transform);
                tempGameObj.transform.Reset();
                // The render order of this tips hierarchy, now including the new icon, is set to
                // 11 after parenting.
                Utility.ResetRenderOrder(gameObject,11);
            }

            if (icon != null)
            {
                icon.gameObject.SetActive(true);
                
                if (rewards.type == RewardType.PetFragment)
                {
                    Dictionary<string, CharacterBaseInfo_v2> dict = ServerSettingManager.SharedManager.dict_AllPetBaseInfo;
                    // If the key is not found, the icon stays active and still shows its previous
                    // content.
                    if (dict.ContainsKey(rewards.key))
                    {
                        icon.SetPetIcon(dict[rewards.key], true);
                    }
                }
                else if (rewards.type == RewardType.GodFragment)
                {
                    Dictionary<string, GodBaseInfo> dict = ServerSettingManager.SharedManager.dict_AllGodBaseInfo;
                    if (dict.ContainsKey(rewards.key))
                    {
                        GodBaseInfo godInfo = dict[rewards.key];
                        icon.SetGodIcon(godInfo);                        
                    }
                }
                else
                {
                    icon.gameObject.SetActive(false);
                }
            }                        
        }
    }

}
