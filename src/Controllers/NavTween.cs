using UnityEngine;
using System.Collections;

// Abstract base class: uncoupled tweening to position A and B to get in and out of the screen
public abstract class NavTween : MonoBehaviour
{
    public bool isShown = false;

    [Range(0,1)]
    public float percent = 0; // position: 0 = negative to viewport, 1 = positive inside viewport
    [HeaderAttribute("In / Out")]
    public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

    // Edit directly in code
    protected Vector3 posA = Vector3.zero;
    protected Vector3 posB = Vector3.zero;

    public virtual Vector3 Position // by default lets us know if it works in world space, or in local or canvas mode
    {
        get { return this.transform.position; }
        set { this.transform.position = value; }
    }

    public virtual float TweenDuration {
        get { return Config.navUpDownDuration; }
    }

    public virtual void Visible(bool show, bool withTween = true)
    {
        if (withTween)
        {
            if (show)
                StartCoroutine(MoveIn());
            else
                StartCoroutine(MoveOut());

            // Set as soon as the coroutine starts, not when the tween ends.
            isShown = show;
        }
        else
        {
            Lerp(show ? 1 : 0);
            isShown = show;
        }
    }

    // Coroutines
    protected IEnumerator Forward()
    {
        float t = InLerp();
        // Start time is backdated by the progress already made, so a tween stopped midway finishes
        // in the remaining share. E.g. duration 0.5, t 0.4: b = now - 0.2, e = now + 0.3.
        float b = Time.time - (TweenDuration * t); // temps d'inici
        float e = b + TweenDuration; // temps d'arribada
        var eof = new WaitForEndOfFrame();

        // tween inversament proporcional (si hem aturat el tween "a mitges", surtirem per aqui respectant mes o menys la velocitat)
        while(Time.time.CompareTo(e) < 0) {
            t = Mathf.Clamp01(Mathf.InverseLerp(b,e,Time.time));
            t = curve.Evaluate( t );
            Lerp(t);
            yield return eof;
        }

        // aseguranos que quedi en el estat desitjat
        Lerp(1);
    }

    protected virtual IEnumerator Backward()
    {
        float t = 1-InLerp();
        float b = Time.time - (TweenDuration * t);
        float e = b + TweenDuration;
        var eof = new WaitForEndOfFrame();

        while(Time.time.CompareTo(e) < 0) {
            t = 1-Mathf.Clamp01(Mathf.InverseLerp(b,e,Time.time));
            t = curve.Evaluate( t );
            Lerp(t);
            yield return eof;
        }

        // The loop exits before t reaches exactly 0, so this snaps to posA.
        Lerp(0);
    }

    public virtual IEnumerator MoveIn()
    {
        isShown = true;
        yield return StartCoroutine(Forward());
    }

    public virtual IEnumerator MoveOut()
    {
        yield return StartCoroutine(Backward());
        isShown = false;
    }

    // tween methods
    public virtual float InLerp()
    {
        float c = Position.y;
        float a = posA.y;
        float b = posB.y;
        // Only y is measured, and Mathf.InverseLerp returns 0 when posA.y equals posB.y, so this
        // expects vertical travel.
        return Mathf.InverseLerp(a, b, c);
    }

    public virtual void Lerp(float t)
    {
        percent = t;
        // Unclamped so curve values outside 0..1 overshoot past A or B.
        Position = Vector3.LerpUnclamped(posA, posB, percent);
    }
}
