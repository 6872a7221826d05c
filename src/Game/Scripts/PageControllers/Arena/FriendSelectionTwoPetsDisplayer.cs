using System.Collections.Generic;

// A helper cell of the friend selection that also shows the helper's team pets (the page adds them).
public class FriendSelectionTwoPetsDisplayer : FriendSelectionBase
{
	public List<SerialPetDispalyer> serialPets = new List<SerialPetDispalyer>();
}
