/*
 * 提供星靈進階用的素材
 * 根據不同的 Quality 設定不同的素材
 */

using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using GameStruct;
using GameEngine_Pet;

public class PetQualityMaterialGenerator
{
    /// <summary>
    /// Walks the pet setting config through pet_quality_advance_materials, then the pet id, then
    /// the current quality id, then items. It returns one item per known entry, with ItemQTY set to
    /// that entry's value. A missing level on the checked path yields an empty list.
    /// </summary>
    public static List<ItemData> GeneratePetQualityMaterials(PetSerializedData_v2 petData)
    {
        List<ItemData> data = new List<ItemData>();

        JSONNode pet_setting_ = Config.CurrentSetting[ConfigKey.kPetSetting]["pet_setting"];
        if (pet_setting_ != null)
        {
            var pet_quality_advance_materials_ = pet_setting_["pet_quality_advance_materials"];
            if (pet_quality_advance_materials_ != null)
            {
                pet_quality_advance_materials_ = pet_quality_advance_materials_[petData.pet_id];
                if (pet_quality_advance_materials_ != null)
                {
                    pet_quality_advance_materials_ = pet_quality_advance_materials_[petData.QualityData.Id];
                    if (pet_quality_advance_materials_ != null)
                    {
                        pet_quality_advance_materials_ = pet_quality_advance_materials_["items"];
                        if (pet_quality_advance_materials_ != null)
                        {
                            foreach (JSONNode item in pet_quality_advance_materials_.AsArray)
                            {
                                // Entries without item_id or value are skipped without a trace.
                                if (item["item_id"] != null && item["value"] != null)
                                {
                                    if (ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey(item["item_id"].Value))
                                    {
                                        var itemdata = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[item["item_id"].Value].Clone();
                                        // A config entry with value 5 gives a returned item whose
                                        // ItemQTY is 5, the required amount.
                                        itemdata.ItemQTY = item["value"].AsInt;
                                        data.Add(itemdata);
                                    }
                                    else
                                    {
                                        // Unknown item ids are logged and dropped, so the list can
                                        // be shorter than the config's items array.
                                        Utility.Trace("[Data Error] Item data (" + item["item_id"].Value + ") not found in \" pet_quality_advance_common_materials \"");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return data;
    }
}
