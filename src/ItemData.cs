using System;
using SimpleJSON;

// One entry of the server's item_setting.game_item table; ItemQTY is the player's count of it.
public class ItemData
{
	public enum ItemType { normal, material, system_start, god_level_up_item, loot_merge }

	public string Item_id, ItemName, Description, ItemIconPath;
	public ItemType Item_Type;
	public int ItemQuality, ItemQTY;

	public ItemData(JSONNode node)
	{
		Item_id = node["item_id"].Value;
		ItemName = node["name"].Value;
		Description = node["description"].Value;
		Item_Type = (ItemType)Enum.Parse(typeof(ItemType), node["item_type"].Value);
		ItemQuality = node["quality"].AsInt;
		ItemIconPath = "/items/" + Item_id + ".png";
	}

	public ItemData Clone() { return (ItemData)MemberwiseClone(); }
}
