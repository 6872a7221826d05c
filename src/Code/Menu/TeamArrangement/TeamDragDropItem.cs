using UnityEngine;

// A pet icon of a team plate that may be dragged onto another (enabled while it holds a pet).
public class TeamDragDropItem : MonoBehaviour
{
}
