/*
 * Reads one progression rank row from a JSON node as integers. SimpleJSON's AsInt gives 0 for any
 * field that is missing.
 */
using SimpleJSON;

public class ProgressionRankSetting
{
	public int id;
	public int rank;
	public int totalPets;
	public int totalGods;
	public int totalStarUp;
	public int totalEvolution;

	public ProgressionRankSetting(JSONNode node)
	{
		id = node["id"].AsInt;
		rank = node["rank"].AsInt;
		totalPets = node["total_pets"].AsInt;
		totalGods = node["total_pet_gods"].AsInt;
		totalStarUp = node["total_star_ups"].AsInt;
		totalEvolution = node["total_evolutions"].AsInt;
	}
}
