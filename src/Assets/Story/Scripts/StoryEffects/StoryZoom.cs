/*
 * Scales the object uniformly in x and y between two factors as the tween advances, and sets the z
 * scale to zero.
 */
using UnityEngine;

public class StoryZoom : StoryTween
{
    public float from;

    public float to = 1f;

    public StoryZoom()
    {
    }

    protected override void Lerp(float t)
    {
        base.Lerp(t);
        base.transform.localScale = (Vector3)(Vector2.one * Mathf.Lerp(this.from, this.to, t));
    }
}
