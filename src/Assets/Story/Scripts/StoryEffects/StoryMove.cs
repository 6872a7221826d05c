/*
 * Moves the object between two local XY points as the tween advances, with z fixed at zero; t
 * outside 0..1 overshoots.
 */
using UnityEngine;

public class StoryMove : StoryTween
{
    public Vector2 from = Vector2.zero;

    public Vector2 to = Vector2.zero;

    public StoryMove()
    {
    }

    protected override void Lerp(float t)
    {
        base.Lerp(t);
        base.transform.localPosition = Vector3.LerpUnclamped(new Vector3(from.x, from.y, 0), new Vector3(to.x, to.y, 0), t);
    }
}
