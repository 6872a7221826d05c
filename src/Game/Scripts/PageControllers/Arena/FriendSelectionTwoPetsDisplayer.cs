using System.Collections.Generic;

// A helper cell that shows two pets of the helper's team besides the leader.
public class FriendSelectionTwoPetsDisplayer : FriendSelectionBase
{
	public List<SerialPetDispalyer> serialPets = new List<SerialPetDispalyer>();
}
