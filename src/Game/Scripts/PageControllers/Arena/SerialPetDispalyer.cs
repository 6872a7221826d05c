using UnityEngine;

// Shows one pet of a teammate's team as an icon.
public class SerialPetDispalyer : MonoBehaviour
{
	public PetIconController_v2 petIcon;

	public void LoadWithDataContainer(object owner, SerialPetDataContainer container, bool checkPrompt)
	{
		petIcon.setupIcon(container.petData, PetIconController_v2.Mode.Normal, false, checkPrompt);
	}
}
