using UnityEngine;

// The picture behind the story: it rides the effects meant for the background.
public class StoryBackground : StoryElement
{
    public UIWidget background;

    public override StoryTween.Target element
    {
        get
        {
            return StoryTween.Target.Background;
        }
    }

    public override StoryTween RideEffect(GameObject prefab)
    {
        StoryTween storyTween = base.RideEffect(prefab);
        if (storyTween != null) storyTween.SetBackground(this);
        return storyTween;
    }
}
