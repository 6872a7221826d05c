/*
 * Base for on-screen notices that fade their widget out, with at most one pending fade at a time,
 * tracked by coFade.
 */
using UnityEngine;
using System.Collections;

public abstract class NoticeBasic : MonoBehaviour
{
    public UIWidget widget;
    public AnimationCurve fadeoutCurve;
    private Coroutine coFade;

    /// <summary>
    /// A call while a fade is pending is ignored, so the first delay wins.
    /// </summary>
    public void FadeOut(float delay = 5f, float dur = 0.5f)
    {
        if (coFade == null)
        {
            coFade = StartCoroutine(FadeAfter(delay, dur));
        }
    }

    private IEnumerator FadeAfter(float delay, float dur)
    {
        yield return new WaitForSeconds(delay);
        yield return StartCoroutine(FadeTo(1f, 0f, dur));
        coFade = null;
    }

    public IEnumerator FadeTo(float a, float b, float dur = 0.5f)
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + dur;
        widget.alpha = a;
        while (Time.time < end)
        {
            // Elapsed time maps to 0..1 and is reshaped by fadeoutCurve; with a linear curve,
            // halfway through a 1 to 0 fade gives alpha 0.5.
            float t = Mathf.InverseLerp(start, end, Time.time);
            t = fadeoutCurve.Evaluate(t);
            widget.alpha = Mathf.Lerp(a, b, t);
            yield return eof;
        }
        widget.alpha = b;
    }
}
