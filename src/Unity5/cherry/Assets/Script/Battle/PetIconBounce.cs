/*
 * Makes a pet icon hop: Bounce launches it upward with power unless a hop is running, and Update
 * applies gravity, falling 2.5 times faster than rising, until it lands on ground, which is
 * skillGround with hasSkill and 0 otherwise; an icon left above ground falls too.
 */
using UnityEngine;

public class PetIconBounce : MonoBehaviour {

	public float velocity = 0f;
	public float power = 270f;
	public float sleepThreshold = 0.0025f;
	public float gravity = -1100f;
	public bool isBounce = false;
	public bool hasSkill = false;
	public float skillGround = 10f;
	
	void Update () {
		float ground = (hasSkill) ? skillGround : 0;
		if(isBounce == true || transform.localPosition.y.CompareTo(ground) > 0) {
			// With the defaults the icon rises about 33 units (270 squared over 2200) in about
			// 0.25 seconds.
			float dt = Time.smoothDeltaTime;
			velocity += gravity * dt;
			float move = velocity * dt;
			if(velocity.CompareTo(0) < 0) {
				move *= 2.5f;
			}
			float posY = transform.localPosition.y + move;
			if(posY.CompareTo(ground) > 0 || velocity.CompareTo(0) > 0) {
				transform.localPosition = new Vector3(transform.localPosition.x, posY, transform.localPosition.z);
			} else {
				transform.localPosition = new Vector3(transform.localPosition.x, ground, transform.localPosition.z);
				velocity = 0;
				isBounce = false;
			}
		}
	}

	[ContextMenu("Jump")]
	public void Bounce () {
		if(isBounce == false) {
			isBounce = true;
			velocity = power;
		}
	}
}
