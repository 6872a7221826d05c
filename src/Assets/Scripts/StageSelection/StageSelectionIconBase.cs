/*
 * Holds the StageObject reference shared by stage icon components.
 */
using UnityEngine;

public class StageSelectionIconBase : MonoBehaviour
{
	public StageObject StageObj;
}
