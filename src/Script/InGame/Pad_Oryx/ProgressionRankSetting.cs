using SimpleJSON;

// What a progression level asks: player rank, pets, gods, star-ups and evolutions.
public class ProgressionRankSetting
{
	public int id, rank, totalPets, totalGods, totalStarUp, totalEvolution;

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
