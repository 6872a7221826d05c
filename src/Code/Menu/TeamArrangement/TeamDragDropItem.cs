using UnityEngine;

// Lets a team's pet icon be dragged onto another (NGUI sends OnDrop to the icon under the finger); off for empty slots.
public class TeamDragDropItem : MonoBehaviour
{
	void OnDrop(GameObject dragged)
	{
		TeamDragDropItem other = dragged.GetComponent<TeamDragDropItem>();
		TeamSwapIconController swaper = NGUITools.FindInParents<TeamSwapIconController>(gameObject);
		if (enabled && other != null && other.enabled && swaper != null)
			swaper.Swap(other.GetComponent<TeamPetIconController>(), GetComponent<TeamPetIconController>());
	}
}
