/*
 * Fades a colored sprite: at start it is shown, tinted and made the fade target, its scale follows
 * the tween, and after a forward run it stays active only if asked.
 */
using UnityEngine;

public class colorScreenFade : StoryFade
{
    public UISprite screen;
    public Color color;
    private Color c1;
    public Vector3 scaleFrom = Vector3.one;
    public Vector3 scaleTo = Vector3.one;
    public bool keepActive;

    public colorScreenFade()
    {
    }

    protected override void StartTween(bool forward)
    {
        this.c1 = this.screen.color;
        // Set before the base start so the base fade acts on this sprite.
        this.widget = this.screen;
        this.screen.gameObject.SetActive(true);
        this.screen.color = this.color;
        base.StartTween(forward);
    }

    protected override void EndTween(bool forward)
    {
        base.EndTween(forward);
        if (forward)
        {
            this.screen.gameObject.SetActive(this.keepActive);
        }
    }

    protected override void Lerp(float t)
    {
        base.Lerp(t);
        this.widget.transform.localScale = Vector3.LerpUnclamped(this.scaleFrom, this.scaleTo, t);
    }
}
