using UnityEngine;

// Sits beside a TeamInfoContainer: a pet icon dropped on another of the team swaps the two slots (off while disabled).
public class TeamSwapIconController : MonoBehaviour
{
	public delegate void ItemSwapedDelegate(int a, int b);
	public ItemSwapedDelegate OnItemSwaped;

	public void Swap(TeamPetIconController dragged, TeamPetIconController target)
	{
		int a = GetComponent<TeamInfoContainer>().PetIconList.IndexOf(dragged), b = GetComponent<TeamInfoContainer>().PetIconList.IndexOf(target);
		if (enabled && a >= 0 && b >= 0 && a != b && OnItemSwaped != null) OnItemSwaped(a, b);
	}
}
