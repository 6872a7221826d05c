/*
 * Shakes a Shaker during a tween, triggering a shake only once the set interval has passed since
 * the last one, with strength scaled by progress, and either resetting it or leaving it shaking
 * when the tween ends.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class StoryShake : StoryTween
{
    public Shaker shaker;

    public float frequently;

    public bool keepItShake;

    private float last;

    public float offset = 25f;

    public StoryShake()
    {
    }

    protected override void StartTween(bool forward)
    {
        // Without a shaker the base tween is not started at all.
        if (this.shaker == null)
        {
            return;
        }
        base.StartTween(forward);
        this.shaker.Reset();
    }

    protected override void EndTween(bool forward)
    {
        if (this.shaker == null)
        {
            return;
        }
        base.EndTween(forward);
        if (this.keepItShake)
        {
            this.shaker.KeepShake(this.frequently, this.offset);
            return;
        }
        this.shaker.Reset();
    }

    protected override void Lerp(float t)
    {
        base.Lerp(t);
        if ((Time.time - this.last).CompareTo(this.frequently) >= 0)
        {
            // Offset 25 at t 0.4 shakes by 10.
            this.shaker.Shake(this.offset * t);
            this.last = Time.time;
        }
    }
}
