/*
 * Reads a progression row's id, explore time and two stage key amounts from a JSON node as
 * integers.
 */
using SimpleJSON;

public class ProgressionSetting
{
	public int id;
	public int exploreTime;
	public int stageCoinKey;
	public int stageItemKey;

	public ProgressionSetting(JSONNode node)
	{
		id = node["id"].AsInt;
		exploreTime = node["explore_time"].AsInt;
		stageCoinKey = node["stage_coin_key"].AsInt;
		stageItemKey = node["stage_item_key"].AsInt;
	}
}
