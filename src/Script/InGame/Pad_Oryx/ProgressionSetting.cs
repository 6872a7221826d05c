using SimpleJSON;

// What a progression level grants: explore time cut, stage coin and item keys.
public class ProgressionSetting
{
	public int id, exploreTime, stageCoinKey, stageItemKey;

	public ProgressionSetting(JSONNode node)
	{
		id = node["id"].AsInt;
		exploreTime = node["explore_time"].AsInt;
		stageCoinKey = node["stage_coin_key"].AsInt;
		stageItemKey = node["stage_item_key"].AsInt;
	}
}
