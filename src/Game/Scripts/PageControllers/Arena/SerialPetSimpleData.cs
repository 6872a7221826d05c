using SimpleJSON;

// A pet of another player's team as a helper list sends it: enough to draw its icon.
public class SerialPetSimpleData
{
	public string pet_id;
	public int lv, star;

	public SerialPetSimpleData(JSONNode node)
	{
		pet_id = node["pet_id"].Value;
		lv = node["lv"].AsInt;
		star = node["star"].AsInt;
	}
}
