/*
 * Scrolls the front layer's texture, and the middle layer's at half that rate, for duration
 * seconds after a transition starts, then calls Finish. The tint flags are kept apart, so clearing
 * one shows whatever the other still asks for.
 */
using UnityEngine;

// the battle's scrolling background: walks the team to the next wave, darkens for skills, flashes red when HP runs low
public class Field : MonoBehaviour
{
	public Renderer _frontRenderer, _middleRenderer, _backRenderer;
	public System.Action Finish;
	public float duration = 1.5f;
	public float speed = 0.3f;
	float remain;
	bool moving, dark, red;

	public void transitionOn(bool on)
	{
		// Only a stopped timer is refilled. A second call mid-walk keeps the remaining time, and
		// transitionOn(false) pauses the walk with the rest of the time kept.
		if (on && remain <= 0f) remain = duration;
		moving = on;
	}

	public void darkPlay() { dark = true; Tint(); }
	public void resumeDarkPlay() { dark = false; Tint(); }
	public void RedPlay() { red = true; Tint(); }
	public void StopRedPlay() { red = false; Tint(); }

	void Tint()
	{
		// Dark wins over red. With both flags set the layers stay at 0.3 grey until
		// resumeDarkPlay, and then turn red if red is still set.
		Color c = dark ? new Color(0.3f, 0.3f, 0.3f, 1f) : red ? new Color(1f, 0.5f, 0.5f, 1f) : Color.white;
		foreach (Renderer r in new[] { _frontRenderer, _middleRenderer, _backRenderer })
			if (r != null) r.material.SetColor("_Color", c);
	}

	void Update()
	{
		if (!moving) return;
		float step = Time.deltaTime * speed;
		if (_frontRenderer != null) _frontRenderer.material.mainTextureOffset += new Vector2(step, 0f);
		// The back layer never scrolls. For example, speed 0.3 at 60 fps moves the front 0.005 and
		// the middle 0.0025 each frame.
		if (_middleRenderer != null) _middleRenderer.material.mainTextureOffset += new Vector2(step * 0.5f, 0f);
		remain -= Time.deltaTime;
		if (remain <= 0f)
		{
			moving = false;
			if (Finish != null) Finish();
		}
	}
}
