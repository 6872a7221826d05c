using UnityEngine;

// On a team plate: tells the plate which two pet icons the player swapped by dragging.
public class TeamSwapIconController : MonoBehaviour
{
	public System.Action<int, int> OnItemSwaped;
}
