/*
 * Damage display played in three timed phases. The label scales from 0.5 to 0.65 over 0.5 s shaped
 * by curveScale, holds for 0.75 s, then fades over scaleDur using the same curve. It then clears
 * the pet's damageDisplay reference and destroys itself. final keeps a float running total
 * alongside the base class's displayDamage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FeverDamage : DamageDisplayer
{
	const float scaleFrom = 0.5f;

	const float scaleTo = 0.65f;

	const float scaleDur = 0.5f;

	const float holdDur = 0.75f;
	
	const float fadeDur = 0.25f;

	public Pet pet;

	public AnimationCurve curveScale;

	public AnimationCurve curveFade;

	public float final;

	public override void ShowDamage(int damage)
	{
		base.ShowDamage(damage);
		final += damage;
	}

	protected override IEnumerator Show()
	{
		SetLabel();

		yield return StartCoroutine(step1(label.transform));

		yield return StartCoroutine(step2());

		yield return StartCoroutine(step3(label));

		// The reference is cleared before Destroy so the pet no longer holds this instance once it
		// is gone.
		pet.damageDisplay = null;
		Destroy(this.gameObject);
	}

	IEnumerator step1(Transform trans)
	{
		var sa = new Vector3(scaleFrom, scaleFrom, 1f);
		var sb = new Vector3(scaleTo, scaleTo, 1f);
		trans.localScale = sa;

		var s = Time.time;
		var e = s + (scaleDur);
		while (Time.time.CompareTo(e) < 0)
		{
			var t = Mathf.InverseLerp(s, e, Time.time);
			t = curveScale.Evaluate(t);
			// LerpUnclamped lets the scale overshoot beyond 0.65 wherever curveScale goes above 1.
			// The value is snapped to 0.65 after the loop.
			trans.localScale = Vector3.LerpUnclamped(sa, sb, t);

			yield return eof;
		}

		trans.localScale = sb;
	}

	IEnumerator step2()
	{
		yield return new WaitForSeconds(holdDur);
	}

	IEnumerator step3(UILabel label)
	{
		var s = Time.time;
		var e = s + (scaleDur);
		while (Time.time.CompareTo(e) < 0)
		{
			var t = Mathf.InverseLerp(s, e, Time.time);
			t = curveScale.Evaluate(t);
			label.alpha = Mathf.Lerp(1f, 0f, t);

			yield return eof;
		}

		label.alpha = 0f;
	}
}
