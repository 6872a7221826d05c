/*
 * Copies three values of one JSON node into plain fields, display_name becoming name and
 * oblation_point donatePoint.
 */
using SimpleJSON;

// One member's row of guild/get_oblation_rank_list.
public class DonateData
{
	public string name;
	public int donatePoint, exp;

	public DonateData(JSONNode node)
	{
		name = node["display_name"].Value;
		donatePoint = node["oblation_point"].AsInt;
		exp = node["exp"].AsInt;
	}
}
