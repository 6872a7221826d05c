/*
 * Rescales the message object at tween start, to the set scale when played forward or back to unit
 * scale when played backward, then nudges the label to re-layout.
 */
using UnityEngine;

public class MessageSize : StoryTween
{
    public UILabel label;

    public float scale = 1f;

    public MessageSize()
    {
    }

    public override void SetMessage(StoryMessage msg)
    {
        base.SetMessage(msg);
        this.label = msg.message;
        // Duration is forced to zero whatever was configured.
        this.duration = 0f;
    }

    protected override void StartTween(bool forward)
    {
        if (forward)
        {
            base.transform.localScale = Vector3.one * this.scale;
        }
        else
        {
            base.transform.localScale = Vector3.one;
        }
        this.label.text += " ";
        this.label.UpdateAnchors();
    }

    public override void PlayBackward()
    {
        // Reverting skips any configured delay.
        this.delay = 0f;
        base.PlayBackward();
    }
}
