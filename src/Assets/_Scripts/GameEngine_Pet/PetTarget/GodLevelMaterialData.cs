/*
 * Parses one level-material row from JSON: material type, target level and up to four required
 * items taken from slots itemID1 to itemID4 with amount1 to amount4. Each item starts from the
 * matching entry in the server's item base info, cloned, with its quantity set from the row.
 * ToString formats the result for logging.
 */
using System;
using System.Collections.Generic;
using GameEngine_Hero;
using SimpleJSON;

public class GodLevelMaterialData
{
	protected string materialType;
	protected int targetLevel;
	protected List<ItemData> requestItemDataList;

	public GodLevelMaterialData(JSONNode dataNode)
	{
		if (dataNode != null)
		{
			if (dataNode["level_material_type"] != null)
			{
				materialType = dataNode["level_material_type"].Value;
			}
			if (dataNode["level"] != null)
			{
				targetLevel = dataNode["level"].AsInt;
			}

			// A slot is skipped when its id or amount is missing, the id is empty, or the id is
			// unknown to the item table. Skipped slots leave no gaps, so with slot 2 skipped, slot
			// 3's item sits at index 1.
			requestItemDataList = new List<ItemData>();
			if (dataNode["itemID1"] != null &&
				dataNode["amount1"] != null &&
				!string.IsNullOrEmpty(dataNode["itemID1"].Value) &&
				ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey(dataNode["itemID1"].Value))
			{
				// The quantity is set on the object returned by Clone, not on the dictionary entry
				// itself.
				ItemData data1 = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[dataNode["itemID1"].Value].Clone();
				data1.ItemQTY = dataNode["amount1"].AsInt;
				requestItemDataList.Add(data1);
			}
			if (dataNode["itemID2"] != null &&
				dataNode["amount2"] != null &&
				!string.IsNullOrEmpty(dataNode["itemID2"].Value) &&
				ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey(dataNode["itemID2"].Value))
			{
				ItemData data2 = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[dataNode["itemID2"].Value].Clone();
				data2.ItemQTY = dataNode["amount2"].AsInt;
				requestItemDataList.Add(data2);
			}
			if (dataNode["itemID3"] != null &&
				dataNode["amount3"] != null &&
				!string.IsNullOrEmpty(dataNode["itemID3"].Value) &&
				ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey(dataNode["itemID3"].Value))
			{
				ItemData data3 = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[dataNode["itemID3"].Value].Clone();
				data3.ItemQTY = dataNode["amount3"].AsInt;
				requestItemDataList.Add(data3);
			}
			if (dataNode["itemID4"] != null &&
				dataNode["amount4"] != null &&
				!string.IsNullOrEmpty(dataNode["itemID4"].Value) &&
				ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey(dataNode["itemID4"].Value))
			{
				ItemData data4 = ServerSettingManager.SharedManager.dict_AllItemBaseInfo[dataNode["itemID4"].Value].Clone();
				data4.ItemQTY = dataNode["amount4"].AsInt;
				requestItemDataList.Add(data4);
			}
		}
	}

	public string MaterialType
	{
		get
		{
			return materialType;
		}
	}

	public int TargetLevel
	{
		get
		{
			return targetLevel;
		}
	}

	public List<ItemData> RequestItemDataList
	{
		get
		{
			return requestItemDataList;
		}
	}

	public override string ToString ()
	{
		// Lists up to four items by count; with one item or none, only the type and level are
		// printed.
		if (requestItemDataList.Count == 4)
		{
			return string.Format ("Material Type:{0}, Level:{1}, item 1:{2}, item 2:{3}, item 3:{4}, item 4:{5}", materialType, targetLevel, requestItemDataList[0], requestItemDataList[1], requestItemDataList[2], requestItemDataList[3]);
		}
		if (requestItemDataList.Count == 3)
		{
			return string.Format ("Material Type:{0}, Level:{1}, item 1:{2}, item 2:{3}, item 3:{4}", materialType, targetLevel, requestItemDataList[0], requestItemDataList[1], requestItemDataList[2]);
		}
		if (requestItemDataList.Count == 2)
		{
			return string.Format ("Material Type:{0}, Level:{1}, item 1:{2}, item 2:{3}", materialType, targetLevel, requestItemDataList[0], requestItemDataList[1]);
		}
		return string.Format ("Material Type:{0}, Level:{1}", materialType, targetLevel);
	}
}
