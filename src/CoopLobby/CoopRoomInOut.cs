/*
 * Plays a short entrance for a panel. After a delay, the panel fades from alpha 0 to 1, and then
 * the buttons slide up from y -150 to 0. The two steps run one after the other, so FadeIn takes
 * 0.15 + 0.15 + 0.15 = 0.45 seconds in all.
 */
using UnityEngine;
using System.Collections;

public class CoopRoomInOut : MonoBehaviour {
    public UIPanel panel;
    public Transform buttons;

    public void FadeIn() {
        panel.alpha = 0f;
        buttons.localPosition = new Vector3 (0, -150f, 0);
        StartCoroutine(EffectIn(0.15f,0.15f));
    }

    public IEnumerator EffectIn (float delay, float dur) {
        yield return new WaitForSeconds(delay);
        yield return StartCoroutine(PanelFadeIn(dur));
        yield return StartCoroutine(ButtonsMoveIn(dur));
    }

    /// <summary>
    /// The alpha is eased from the elapsed fraction of the duration. For example, 0.075 seconds
    /// into a 0.15 second fade gives t = 0.5 and alpha 0.5. The value is set to exactly 1 after the
    /// loop, because the last frame can stop short of it.
    /// </summary>
    IEnumerator PanelFadeIn (float dur) {
        var eof = new WaitForEndOfFrame();
        float s = Time.time;
        float e = s + dur;
        panel.alpha = 0f;
        while (Time.time.CompareTo(e) < 0) {
            float t = Mathf.Clamp01(Mathf.InverseLerp(s, e, Time.time));
            panel.alpha = Mathf.Lerp(0f, 1f, t);
            yield return eof;
        }
        panel.alpha = 1f;
    }

    /// <summary>
    /// Same timing as the fade, but it interpolates the position and snaps to zero at the end.
    /// </summary>
    IEnumerator ButtonsMoveIn (float dur) {
        var eof = new WaitForEndOfFrame();
        float s = Time.time;
        float e = s + dur;
        Vector3 from = new Vector3(0f, -150f, 0f);
        Vector3 to = Vector3.zero;
        buttons.localPosition = from;
        while (Time.time.CompareTo(e) < 0) {
            float t = Mathf.Clamp01(Mathf.InverseLerp(s, e, Time.time));
            buttons.localPosition = Vector3.Lerp(from, to, t);
            yield return eof;
        }
        buttons.localPosition = to;
    }
}
