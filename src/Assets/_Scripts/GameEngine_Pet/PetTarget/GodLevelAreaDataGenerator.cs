/*
 * Builds three lookups from the god section of the current config: area type settings by type id,
 * level material settings by material type, and each god's list of level-area entries by pet id.
 * They are built once, lazily, through SharedGenerator. Callers read them through the getters,
 * which return null when a key is missing. getAreaDataByGodData also returns null when the god's
 * level band runs past the end of its list.
 */
using System;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;

// generating all pet level up data and cache it.
public class GodLevelAreaDataGenerator
{
	Dictionary<string, GodLevelUpAreaTypeSetting> dict_areaType = new Dictionary<string, GodLevelUpAreaTypeSetting>();
	Dictionary<string, GodLevelUpMaterialTypeSetting> dict_materialData = new Dictionary<string, GodLevelUpMaterialTypeSetting>();
    Dictionary<string, List<GodLevelUpAreaData>> dict_godAreaData = new Dictionary<string, List<GodLevelUpAreaData>>();
    protected static GodLevelAreaDataGenerator sharedGenerator = null;

    public static GodLevelAreaDataGenerator SharedGenerator
    {
        get
        {
            if (sharedGenerator == null)
            {
				// Created on first access; the constructor reads the config only then, so the
				// cached instance keeps that snapshot.
				sharedGenerator = new GodLevelAreaDataGenerator();
            }
            return sharedGenerator;
        }
    }

    // the serialized data is in the jsonNode.
    protected GodLevelAreaDataGenerator()
    {
		// All three sections are optional; a missing section leaves its dictionary empty.
		JSONNode dataNode = Config.CurrentSetting[ConfigKey.kPetGodSetting]["pet_god_setting"];

        if (dataNode != null)
        {
            // import Area Type Setting
			JSONNode areaTypeNode = dataNode["pet_god_area_type"];
            if (areaTypeNode != null)
            {
                foreach (KeyValuePair<string, JSONNode> kvp in areaTypeNode.JSONDict)
                {
					var data = new GodLevelUpAreaTypeSetting(kvp.Value, kvp.Key);
					if (data != null)
					{
						// Dictionary.Add throws on a repeated key, so each area type id must be
						// unique in the config.
						dict_areaType.Add(data.AreaTypeID, data);
					}
                }
            }

            // import material setting
			JSONNode materialNode = dataNode["pet_god_level_material"];
            if (materialNode != null)
            {
                foreach (KeyValuePair<string, JSONNode> kvp in materialNode.JSONDict)
                {
					var data = new GodLevelUpMaterialTypeSetting(kvp.Value, kvp.Key);
                    if (data != null)
                    {
						// Same rule here: each material type may appear only once.
						dict_materialData.Add(data.MaterialType, data);
                    }
                }
            }

            // import pet Area
			JSONNode areaNode = dataNode["pet_god_area"];
            if (areaNode != null)
            {
                foreach (KeyValuePair<string, JSONNode> kvp in areaNode.JSONDict)
                {
					string petId = kvp.Key;
                    List<GodLevelUpAreaData> dataList = new List<GodLevelUpAreaData>();

                    // Entries keep the enumeration order of the god's JSON object, and
                    // getAreaDataByGodData reads them by position.
                    foreach (KeyValuePair<string, JSONNode> kvpLv in kvp.Value.JSONDict)
                    {
						GodLevelUpAreaData data = new GodLevelUpAreaData(kvpLv.Value);
                        dataList.Add(data);
                    }

					dict_godAreaData.Add(petId, dataList);
                }
            }
        }
    }

    #region Area Type

    public GodLevelUpAreaTypeSetting getAreaTypeSettingByTypeID(string typeID)
    {
        if (dict_areaType.ContainsKey(typeID))
        {
            return dict_areaType[typeID];
        }
        return null;
    }

    public GodLevelUpAreaData getAreaDataByGodData(GodSerializedData godData)
    {
		if (godData != null && dict_godAreaData.ContainsKey(godData.pet_id))
        {
			// Each entry covers ten levels: level 25 gives 25 / 10 = 2, the third entry, and level
			// 9 gives entry 0.
			int lvRea = ((int)godData.currentLv) / 10;
			List<GodLevelUpAreaData> list = dict_godAreaData[godData.pet_id];
            // A level band beyond the list returns null rather than the last entry.
            if (lvRea < list.Count)
            {
                return list[lvRea];
            }
        }
        return null;
    }

    public List<GodLevelUpAreaData> getAreaData(string id)
    {
        if (dict_godAreaData.ContainsKey(id))
        {
            return dict_godAreaData[id];
        }
        return null;
    }

    #endregion

    #region Material Type

    public GodLevelUpMaterialTypeSetting getGodLevelUpMaterialTypeSettingByGodData(GodSerializedData godData)
    {
        // Looked up by the god's levelMaterialType; an unknown type returns null.
        if (dict_materialData.ContainsKey(godData.levelMaterialType))
        {
            return dict_materialData[godData.levelMaterialType];
        }
        return null;
    }

    #endregion
}
