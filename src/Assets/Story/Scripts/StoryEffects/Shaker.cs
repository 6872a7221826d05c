/*
 * Jitters an object around the first local position it saw. Shake moves it once, KeepShake has
 * Update repeat that every few seconds, and Reset stops it and puts it back.
 */
using UnityEngine;

public class Shaker : MonoBehaviour
{
	Vector3 origin;
	bool hasOrigin;
	float every, offset, last;

	public void Shake(float offset)
	{
		// The rest position is taken once and never again, so the random offsets never pile up.
		if (!hasOrigin) { origin = transform.localPosition; hasOrigin = true; }
		transform.localPosition = origin + new Vector3(Random.Range(-offset, offset), Random.Range(-offset, offset), 0f);
	}

	public void KeepShake(float every, float offset)
	{
		this.every = every;
		this.offset = offset;
		enabled = true;
	}

	public void Reset()
	{
		every = 0f;
		if (hasOrigin) transform.localPosition = origin;
	}

	void Update()
	{
		if (every > 0f && (Time.time - last).CompareTo(every) >= 0)
		{
			Shake(offset);
			last = Time.time;
		}
	}
}
