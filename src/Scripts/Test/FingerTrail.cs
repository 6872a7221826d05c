/*
 * Gives pointer feedback for the primary mouse button: a circle burst on press, a trail and angled
 * star tail after dragging far enough, and resting stars while still. Update tells press, hold and
 * release apart by comparing the button with last frame's isPress.
 */
using UnityEngine;

public class FingerTrail : MonoBehaviour
{
	public Camera cam;
	public TrailRenderer trail;
	public ParticleSystem circle;
	public ParticleSystem starsTail;
	public ParticleSystem starsStay;
	
	public bool isPress = false;
	public bool isHold = false;
	public bool isDrag = false;

	public float lastPress = 0f;
	public float dragLen = 0f;
	public float lenAsDrag = 50f;
	public Vector2 startPoint = Vector2.zero;

	void Start ()
	{
		trail.sortingOrder = 250;
		// The drag threshold is a tenth of screen width; e.g. 1080 pixels gives 108.
		lenAsDrag = Screen.width * 0.1f;
	}
    
	void Update ()
	{
		isHold = Input.GetMouseButton (0);
		bool tail = false;
		if (isHold && !isPress) { //single press
			UpdatePosition ();
			circle.Emit (3);
			lastPress = Time.time;
   
			startPoint = this.cam.WorldToScreenPoint (trail.transform.position);
		} else if (isHold) { //hold
			var last = trail.transform.position;
			UpdatePosition ();

			float moveLen = Vector2.Distance (last, trail.transform.position);
   
			dragLen = Vector2.Distance (
				startPoint,
				this.cam.WorldToScreenPoint (trail.transform.position)
			);

			tail = moveLen.CompareTo (0) != 0;

			if (moveLen.CompareTo (0.05f) >= 0) {
				var dir = (trail.transform.position - last).normalized;
				float angle = Vector2.Angle (Vector2.right, dir);
				// Converts the move direction to 0–360 degrees, then adds 180; e.g. moving right
				// gives 180, moving up gives 450.
				if (dir.y.CompareTo (0) > 0) {
					angle = 360f - angle;
				}
				angle += 180f;
				starsTail.transform.rotation = Quaternion.Euler (angle, 90, 90f);
			}
			// isDrag latches once the pointer is lenAsDrag from the press point and clears only on
			// release.
			isDrag |= dragLen.CompareTo (lenAsDrag) >= 0;
		} else { //release
			isDrag = false;
		}
		trail.enabled = isHold && isDrag;
		starsTail.enableEmission = isHold && isDrag && tail;
		starsStay.enableEmission = isHold && !tail;
		isPress = isHold;
	}
    
	void UpdatePosition ()
	{
		Vector3 pos = this.cam.ScreenToViewportPoint (Input.mousePosition);
		var vec = new Vector3 (pos.x, pos.y, -5f);
		trail.transform.position = cam.ViewportToWorldPoint (vec);
	}
}
