/*
 * Pops a speech bubble in with a two-step scale tween, holds it, then fades it out and collapses
 * it to zero scale. saySomthing stops any running show or hide coroutine and disables the object's
 * UITweeners before starting again, so a repeated call restarts the animation from the beginning;
 * hiddenBubble likewise stops the show sequence before fading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatBubble : MonoBehaviour
{
    public UIWidget widget;
    public UILabel message;
    public UISprite bubble;

    /// <summary>
    /// Zero X and Y scale keeps the bubble invisible between messages while Z stays 1.
    /// </summary>
    private readonly Vector3 v0 = new Vector3(0f, 0f, 1f);
    /// <summary>
    /// Overshoot scale reached first, before the bubble settles back to Vector3.one.
    /// </summary>
    private readonly Vector3 v1 = new Vector3(0.8f, 1.2f, 1f);

    /// <summary>
    /// Cached waits, each matching a tween length or the hold time used below.
    /// </summary>
    private readonly WaitForSeconds w015 = new WaitForSeconds(0.15f);
    private readonly WaitForSeconds w305 = new WaitForSeconds(3.05f);
    private readonly WaitForSeconds w050 = new WaitForSeconds(0.5f);

    private void Awake()
    {
        transform.localScale = v0;
        this.widget.alpha = 1;
    }

    public void saySomthing(string msg, int size = 22)
    {
        this.message.fontSize = size;

        StopAllCoroutines();
        foreach (var t in gameObject.GetComponents<UITweener>())
        {
            t.enabled = false;
        }
        StartCoroutine(showMessageAnimation(msg));
    }

    protected virtual IEnumerator showMessageAnimation(string msg)
    {
        widget.alpha = 1f;
        message.text = msg;
        transform.localScale = v0;
        CommonMethod.scaleTo(this.gameObject, v1, 0.15f, 0.0f, UITweener.Style.Once, UITweener.Method.EaseIn, null);
        yield return this.w015;
        CommonMethod.scaleTo(this.gameObject, Vector3.one, 0.05f, 0.0f, UITweener.Style.Once, UITweener.Method.EaseIn, null);
        yield return this.w305;

        hiddenBubble();
    }

    public void hiddenBubble()
    {
        StopAllCoroutines();
        StartCoroutine(hiddenMessageAnimation());
    }

    protected virtual IEnumerator hiddenMessageAnimation()
    {
        CommonMethod.faldInOut(this.gameObject, 0.0f, 0.5f, 0.0f, UITweener.Style.Once, UITweener.Method.EaseIn, null);
        yield return this.w050;
        transform.localScale = this.v0;
    }
}
