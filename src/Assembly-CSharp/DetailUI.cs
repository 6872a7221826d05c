/*
 * Runs one timed slide coroutine at a time. SlideIn and SlideOut stop any running slide and start
 * Move, which feeds the virtual Lerp hook a curve-shaped value from 0 to 1 over the duration.
 * ShowUI and HideUI also stop it, so a running slide cannot overwrite their instant placement.
 */
using System.Collections;
using UnityEngine;

public abstract class DetailUI : MonoBehaviour
{
	public AnimationCurve curve;
	private Coroutine coUiMove;

	public void StopMove()
	{
		if (coUiMove != null)
		{
			StopCoroutine(coUiMove);
		}
		coUiMove = null;
	}

	public virtual void ShowUI()
	{
		StopMove();
	}

	public virtual void HideUI()
	{
		StopMove();
	}

	public void SlideIn()
	{
		StopMove();
		coUiMove = StartCoroutine(Move(true));
	}

	public void SlideOut()
	{
		StopMove();
		coUiMove = StartCoroutine(Move(false));
	}

	protected virtual IEnumerator Move(bool forward, float dur = 0.3f, 
		float delay = 0f)
	{
		Lerp(forward, 0f);
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		float t0 = Time.time;
		float tf = t0 + dur;
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		while (Time.time < tf)
		{
			float t = Mathf.InverseLerp(t0, tf, Time.time);
			t = curve.Evaluate(t);
			Lerp(forward, t);
			yield return eof;
		}
		// The loop can exit before the curve reaches 1, so this forces the exact end pose.
		Lerp(forward, 1f);
	}

	protected virtual void Lerp(bool forward, float t)
	{
	}
}
