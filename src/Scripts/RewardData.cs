/*
 * Holds one reward entry, made up of a type, an asset id and an amount, and resolves it against
 * the server's base-data tables. Both constructors cache the item definition in _setting for Item
 * rewards; the JSON constructor takes the id from the first key present among asset_id, pet_id and
 * pet_god_id. Static helpers look up pet, god or item definitions, or read the amount for one
 * currency type, returning null or 0 when the reward is of another type. FindItemCurrentValue
 * reads how much of an asset the current player already holds.
 */
using UnityEngine;
using System;
using SimpleJSON;
using GameEngine_Pet;

[Serializable]
public class RewardData {

    /// <summary>
    /// Cast from a plain int, so any number is accepted even when no member matches it.
    /// </summary>
    public RewardType RewardType;
    public string AssetId;
    public int Value;

    private object _setting; //reward物品资料，可以根据类型决定是什么
    public bool isExtra;

    public RewardData() {

    }

    public RewardData(JSONNode dataNode) {
        RewardType = (RewardType)dataNode["asset_type"].AsInt;

        // The keys are tried in this order, so a node that has both asset_id and pet_id uses
        // asset_id. With none of them present, AssetId keeps its default of null.
        if (dataNode["asset_id"] != null) {
            AssetId = dataNode["asset_id"].Value;
        }
        else if (dataNode["pet_id"] != null) {
            AssetId = dataNode["pet_id"].Value;
        }
        else if (dataNode["pet_god_id"] != null) {
            AssetId = dataNode["pet_god_id"].Value;
        }

        Value = dataNode["value"].AsInt;

        // Resolved once here. Only Item rewards get a non-null setting, and an unknown item id
        // logs a trace and leaves it null.
        _setting = FindDataByRewardTypeID(RewardType, AssetId);

        // isExtra stays false when extra_reward is missing.
        if (dataNode["extra_reward"] != null)
        {
            isExtra = dataNode["extra_reward"].AsBool;
        }
    }

    public RewardData(RewardType type, string assetID, int value = 0) {
        RewardType = type;
        AssetId = assetID;
        Value = value;

        _setting = FindDataByRewardTypeID(RewardType, AssetId);
    }

    /// <summary>
    /// A whole pet and a pet fragment both resolve to the pet definition keyed by AssetId. Any
    /// other type, or an id not in the table, gives null.
    /// </summary>
    public static CharacterBaseInfo_v2 FindPetDataByRewardData(RewardData rewardData) {
        if (rewardData.RewardType == RewardType.Pet || rewardData.RewardType == RewardType.PetFragment) {
            if (ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey(rewardData.AssetId)) {
                return ServerSettingManager.SharedManager.dict_AllPetBaseInfo[rewardData.AssetId];
            }
            else {
                return null;
            }
        }
        else {
            return null;
        }
    }

    public static GodBaseInfo FindGodDataByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.GodPet || rewardData.RewardType == RewardType.GodFragment)
        {
            if (ServerSettingManager.SharedManager.dict_AllGodBaseInfo.ContainsKey(rewardData.AssetId)) {
                return ServerSettingManager.SharedManager.dict_AllGodBaseInfo[rewardData.AssetId];
            }
            else {
                return null;
            }
        }
        else {
            return null;
        }
    }

    /// <summary>
    /// Only Item is handled; every other type falls to default and yields null, which is why
    /// Setting is null for non-item rewards.
    /// </summary>
    public static object FindDataByRewardTypeID(RewardType type, string id) {
        switch (type) {
            case RewardType.Item: {
                    if (ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey(id)) {
                        return ServerSettingManager.SharedManager.dict_AllItemBaseInfo[id];
                    } else {
                        Utility.Trace("[Server Error] item id not found [" + id + "]");
                        return null;
                    }
                }
            default:
                return null;
        }
    }

    public static ItemData FindItemDataByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.Item)
        {
            if (ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey(rewardData.AssetId))
            {
                return ServerSettingManager.SharedManager.dict_AllItemBaseInfo[rewardData.AssetId];
            }
            else {
                return null;
            }
        }
        else {
            return null;
        }
    }

    /// <summary>
    /// Each of the four amount helpers returns Value only for its own type. For example, a Gem
    /// reward of 50 gives 50 from FindGemValueByRewardData and 0 from the coin, AP and BP helpers.
    /// </summary>
    public static int FindCoinValueByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.Coin)
        {
            return rewardData.Value;
        }
        else
        {
            return 0;
        }
    }

    public static int FindGemValueByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.Gem)
        {
            return rewardData.Value;
        }
        else
        {
            return 0;
        }
    }

    public static int FindAPValueByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.AP)
        {
            return rewardData.Value;
        }
        else
        {
            return 0;
        }
    }

    public static int FindBPValueByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.BP)
        {
            return rewardData.Value;
        }
        else
        {
            return 0;
        }
    }
    /// <summary>
    /// Reads the player's current holdings from the running game's playerInfo. assetID matters only
    /// for Item, where a missing entry counts as 0. Types other than Coin, Gem, Item and GuildCoin
    /// return 0.
    /// </summary>
    public static int FindItemCurrentValue(RewardType assetType, string assetID = "") {
        int value = 0;
        switch (assetType) {
            case RewardType.Coin:
                value = MainGameController.RunningGame.playerInfo.CoinsAmount;
                break;
            case RewardType.Gem:
                value = MainGameController.RunningGame.playerInfo.GemsAmount;
                break;
            case RewardType.Item:
                value = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(assetID) ? MainGameController.RunningGame.playerInfo.itemDict[assetID].ItemQTY : 0;
                break;
            case RewardType.GuildCoin:
                value = MainGameController.RunningGame.playerInfo.GuildCoin;
                break;
        }
        return value;
    }


    /// <summary>
    /// Read-only view of the definition cached at construction: an ItemData for Item rewards,
    /// otherwise null.
    /// </summary>
    public object Setting {
        get { return _setting; }
    }      
}
