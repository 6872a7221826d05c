using UnityEngine;

// A story effect fading a widget's alpha from 'from' to 'to'.
public class StoryFade : StoryTween
{
    public UIWidget widget;
    public float from;
    public float to = 1f;

    protected override void Lerp(float t)
    {
        base.Lerp(t);
        if (widget != null) widget.alpha = Mathf.Lerp(from, to, t);
    }
}
