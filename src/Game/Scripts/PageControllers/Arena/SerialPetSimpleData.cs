using SimpleJSON;

// A pet of another player's team, as the server lists it with the player.
public class SerialPetSimpleData : GameEngine_Pet.PetSerializedData_v2
{
	public SerialPetSimpleData(JSONNode node) : base(node)
	{
	}
}
