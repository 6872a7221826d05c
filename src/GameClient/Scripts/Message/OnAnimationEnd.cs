/*
 * Lets an animation event run an optional callback and then removes this object.
 */
using UnityEngine;
using System.Collections;

public class OnAnimationEnd : MonoBehaviour
{
    public delegate void OnAnimationEndDelegate();
    public OnAnimationEndDelegate onAnimationEnd = null;


    public void OnAnimationEndEvent()
    {
        if (onAnimationEnd != null)
        {
            onAnimationEnd();
        }
        // Unity defers the Destroy until the frame ends, so the callback above still runs while
        // the object exists.
        Destroy(gameObject);
        StartCoroutine(destroyAfterDelay());
    }

    private IEnumerator destroyAfterDelay()
    {
        yield return new WaitForSeconds(1);

        if (gameObject)
        {
            Destroy(gameObject);
        }
    }
}
