/*
 * Holds the nav back button's four slide positions, which SetDock fills in each time, along with
 * its start and end pair. The isEnable property switches only the collider, so taps can be turned
 * off while the widget stays drawn.
 */
using UnityEngine;

public class NavBackButton : NavTweenSlide {

	public UIWidget widget;
	public BoxCollider box;
	public UIEventTrigger eventTrigger;

	public override void SetDock(bool onBottom = false) {
		Transform bottomLeft = MainSceneController.Instance.ScreenAnchor.BottomLeft.transform;

		Vector3 oldpos = this.transform.position;

		posUpIn = new Vector3 (-435, -428, 0);
		posUpOut = new Vector3 (-320, -428, 0);
		posDnIn = new Vector3 (-435, -533, 0);
		posDnOut = new Vector3 (-320, -533, 0);

		this.transform.position = oldpos;

		// A zero vector means "not yet chosen", so only unset endpoints fall back to the upper
		// pair and an earlier choice survives redocking.
		if (posA == Vector3.zero)
			posA = posUpIn;

		if (posB == Vector3.zero)
			posB = posUpOut;

		isOnScreenBottom = onBottom;
	}

	public bool isEnable {
		set { box.enabled = value; }
		get { return box.enabled; }
	}
}
