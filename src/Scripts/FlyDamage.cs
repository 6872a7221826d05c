/*
 * Floating number that rises while fading in. Show sizes the label a frame after setting its text,
 * then scales it by kind. Totals shown while Config.damageShowTotal is set get a yellow gradient
 * and an optional 0.2 s delay. The label then moves up and fades in over 0.5 s and holds for 0.3
 * s. The fade-out is triggered by the base class deadline, and the overridden FadeOut fades over
 * 0.5 s by curveFadeOut before destroying the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyDamage : DamageDisplayer
{
	const float durIn = 0.5f;

	const float durWait = 0.3f;

	const float durOut = 0.5f;

	const float delayOnTotal = 0.2f;

	public AnimationCurve curveMove;

	public AnimationCurve curveFadeIn;

	public AnimationCurve curveFadeOut;

	public bool isTotal;

	public bool shouldDelay;

	public Vector3 moveTo = Vector3.zero;

	public Vector3 scaleBase = Vector3.one;

	protected override void Start()
	{
		base.Start();
		
		// destroyAfter becomes 0.3 s, or 0.55 s for totals. The base deadline uses whatever value
		// destroyAfter holds when a Show method is called.
		destroyAfter = durWait;
		if (isTotal)
		{
			destroyAfter += 0.25f;
		}
	}

	protected override IEnumerator Show()
	{
		label.overflowMethod = UILabel.Overflow.ResizeFreely;

		SetLabel();

		label.alpha = 0f;

		// Waiting one frame lets the label rebuild with its new text before MakePixelPerfect sizes
		// it.
		yield return new WaitForEndOfFrame();

		label.MakePixelPerfect();
		label.MarkAsChanged();

		if (!justText)
		{
			if(!isHeal)
			{
				// Damage shows at 0.7 of scaleBase and heals at 0.95. Plain text keeps its current
				// scale.
				transform.localScale = scaleBase * 0.7f;
			}
			else
			{
				transform.localScale = scaleBase * 0.95f;
			}
		}

		if (Config.damageShowTotal && isTotal && !isHeal)
		{
			transform.localScale = scaleBase;
			label.color = new Color32((byte)255, (byte)255, (byte)0, (byte)255);
			label.gradientBottom = new Color32((byte)255, (byte)170, (byte)170, (byte)255);
			label.gradientTop = new Color32((byte)255, (byte)255, (byte)255, (byte)255);
			label.applyGradient = true;
			label.alpha = 0f;

			if (shouldDelay)
			{
				// The deadline is pushed back by the delay so the wait does not eat into the
				// visible hold time.
				timeForceDestroy = Time.time + destroyAfter + delayOnTotal;
				yield return new WaitForSeconds(delayOnTotal);
			}
		}

		// The Vector2 cast drops z, so the label moves in the plane at z 0.
		moveTo = (Vector2)transform.localPosition;
		if(isHeal)
		{
			// Random.Range with int arguments excludes its maximum, so heals rise 15 to 34 units
			// and damage rises 80 to 99.
			moveTo += Vector3.up * UnityEngine.Random.Range(15, 35);
		}
		else
		{
			moveTo += Vector3.up * UnityEngine.Random.Range(80, 100);
		}

		yield return StartCoroutine(step1(this.label));

		yield return new WaitForSeconds(durWait);
    }

	IEnumerator step1(UILabel label)
	{
		var trans = label.transform;

		Vector3 va = (Vector2)trans.localPosition;

		var vb = moveTo;

		trans.localPosition = va;

		var s = Time.time;
		var e = s + (durIn);
		while (Time.time.CompareTo(e) < 0)
		{
			var t = Mathf.InverseLerp(s, e, Time.time);

			label.alpha = curveFadeIn.Evaluate(t);

			trans.localPosition = Vector3.LerpUnclamped(va, vb, curveMove.Evaluate(t));

			yield return eof;
		}

		label.alpha = 1f;
		// This transform is the same one as label.transform, because SetLabel takes label from
		// this GameObject.
		transform.localPosition = vb;
	}

	IEnumerator step2(UILabel label)
	{
		var s = Time.time;
		var e = s + (durOut);
		while (Time.time.CompareTo(e) < 0)
		{
			var t = Mathf.InverseLerp(s, e, Time.time);

			label.alpha = 1f - curveFadeOut.Evaluate(t);

			yield return eof;
		}
	}

	protected override IEnumerator FadeOut()
	{
		yield return StartCoroutine(step2(this.label));

		Destroy(this.gameObject);
	}
}
