/*
 * Fades the story message's label by pointing the inherited fade widget at it.
 */
using UnityEngine;

public class MessageFade : StoryFade
{
    public MessageFade()
    {
    }

    public override void SetMessage(StoryMessage msg)
    {
        base.SetMessage(msg);
        this.widget = msg.message;
    }
}
