/// <summary>
/// Drives the message scroll bar with the tween, setting its value to each interpolated step after
/// the base update runs.
/// </summary>
public class MessageScroll : StoryTween
{
    public UIScrollBar bar;

    public MessageScroll()
    {
    }

    public override void SetMessage(StoryMessage msg)
    {
        base.SetMessage(msg);
        this.bar = msg.msgScroll;
    }

    protected override void Lerp(float t)
    {
        base.Lerp(t);
        this.bar.value = t;
    }
}
