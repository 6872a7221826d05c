using System.Collections.Generic;
using UnityEngine;

namespace SymeniaAPI.NGUI_Editor.Interaction
{
	// Fires onLongPress once when the object is held pressed for longPressTime.
	public class SymeniaEventTrigger : MonoBehaviour
	{
		public List<EventDelegate> onLongPress = new List<EventDelegate>();
		public float longPressTime = 0.5f;
		float pressedAt = -1f;

		void OnPress(bool pressed) { pressedAt = pressed ? Time.time : -1f; }

		void Update()
		{
			if (pressedAt < 0f || Time.time - pressedAt < longPressTime) return;
			pressedAt = -1f;
			EventDelegate.Execute(onLongPress);
		}
	}
}
