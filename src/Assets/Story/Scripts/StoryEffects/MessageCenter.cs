/*
 * Positions the message object at tween start, snapping it to the origin when played forward and
 * to a panel-relative spot when played backward.
 */
using UnityEngine;

public class MessageCenter : StoryTween
{
    public UIPanel panel;
    public UILabel label;

    public MessageCenter()
    {
    }

    public override void SetMessage(StoryMessage msg)
    {
        base.SetMessage(msg);
        this.panel = msg.msgPanel;
        this.label = msg.message;
    }

    protected override void StartTween(bool forward)
    {
        if (forward)
        {
            base.transform.localPosition = new Vector3(0, 0, 0);
        }
        else
        {
            float x = 0;
            float y = 0;
            // Example: clip offset (10, 20) and printed size (200, 40) give position (-90, 60).
            x += panel.baseClipRegion.x;
            y += panel.baseClipRegion.y;
            x -= this.label.printedSize.x / 2;
            y += this.label.printedSize.y;
            base.transform.localPosition = new Vector3(x, y, 0);
        }
    }
}
