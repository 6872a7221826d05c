using UnityEngine;
using System.Collections;

// Abstract class: unconnected tweening for slide left and right, from position A to B
public abstract class NavTweenSlide: NavTween 
{

    // Referenciado en coroutines al padre
    // tipo de entrada por defecto arriba
    public bool isOnScreenBottom = false;
    protected Vector3 posUpIn;
    protected Vector3 posUpOut;
    protected Vector3 posDnIn;
    protected Vector3 posDnOut;

    public override Vector3 Position // by default lets us know if it works in world space, or in local or canvas mode
    {
        get { return this.transform.localPosition; }
        set { this.transform.localPosition = value; }
    }

     public override float TweenDuration {
        get { return Config.navLeftRightDuration; }
    }

    public override void Visible(bool show, bool withTween = true)
    {
        // SetDock runs before the base tween reads posA and posB.
        SetDock(isOnScreenBottom);
        base.Visible(show, withTween);
    }

    public abstract void SetDock(bool onBottom = false);

    public override IEnumerator MoveIn()
    {
        // Endpoints are picked again on every call because MoveVertical overwrites posA and posB.
        if(isOnScreenBottom) {
            posA = posDnIn;
            posB = posDnOut;
        } else {
            posA = posUpIn;
            posB = posUpOut;
        }

        yield return StartCoroutine(base.MoveIn());
    }

    public override IEnumerator MoveOut()
    {
        if(isOnScreenBottom) {
            posA = posDnIn;
            posB = posDnOut;
        } else {
            posA = posUpIn;
            posB = posUpOut;
        }

        yield return StartCoroutine(base.MoveOut());
    }

    public IEnumerator MoveVertical()
    {
        // Travel between the two off-screen positions: Forward ends at posDnOut, Backward at
        // posUpOut.
        posA = posUpOut;
        posB = posDnOut;

        if(isOnScreenBottom) {
            yield return StartCoroutine(Forward());
        } else {
            yield return StartCoroutine(Backward());
        }
    }

    public override float InLerp()
    {
        // With equal y the y-based InverseLerp would always give 0, so horizontal slides are
        // measured on x.
        if (posA.y.CompareTo(posB.y) == 0) // only x evaluation
        {
            float c = Position.x;
            float a = posA.x;
            float b = posB.x;
            return Mathf.InverseLerp(a, b, c);
        }
        else // only y evaluation
        {
            float c = Position.y;
            float a = posA.y;
            float b = posB.y;
            return Mathf.InverseLerp(a, b, c);
        }
    }
}
