/*
 * Slides two widgets toward or away from the centre in mirror image. Move picks the start and end
 * offsets, and each Lerp step places the left widget at minus the offset and the right widget at
 * plus it.
 */
using System.Collections;
using UnityEngine;

public abstract class DetailMiddleUI : DetailUI
{
	public UIWidget left;
	public UIWidget right;
	private float a;
	private float b;

	public override void ShowUI()
	{
		base.ShowUI();
		left.transform.localPosition = Vector3.zero;
		right.transform.localPosition = Vector3.zero;
	}

	public override void HideUI()
	{
		base.HideUI();
		left.transform.localPosition = new Vector3(-320f, 0f, 0f);
		right.transform.localPosition = new Vector3(320f, 0f, 0f);
	}

	protected override IEnumerator Move(bool forward, float dur = 0.3f, 
		float delay = 0f)
	{
		// These fields must be set before the base iterator runs, because its first step calls
		// Lerp at t=0. Forward runs from 320 to 0, so with a linear curve at t=0.5 both widgets
		// sit 160 from the centre.
		a = ((!forward) ? 0f : 320f);
		b = ((!forward) ? 320f : 0f);
		return base.Move(forward, dur, delay);
	}

	protected override void Lerp(bool forward, float t)
	{
		base.Lerp(forward, t);
		float x = Mathf.LerpUnclamped(a, b, t);
		left.transform.localPosition = new Vector3(0f - x, 0f, 0f);
		right.transform.localPosition = new Vector3(x, 0f, 0f);
	}
}
