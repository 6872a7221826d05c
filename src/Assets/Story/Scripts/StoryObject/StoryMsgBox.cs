/*
 * Represents the message box as a story element that only accepts effect prefabs whose tween
 * targets the message box, and binds accepted effects to itself.
 */
using UnityEngine;

public class StoryMsgBox : StoryElement
{
    public UIWidget dialog;

    public StoryMsgBox()
    {
    }

    public override StoryTween.Target element
    {
        get
        {
            return StoryTween.Target.MessageBox;
        }
    }

    public override StoryTween RideEffect(GameObject prefab)
    {
        StoryTween component = prefab.GetComponent<StoryTween>();
        if (component == null || component.target != StoryTween.Target.MessageBox)
        {
            // Any other prefab yields null, so callers must check the result.
            return null;
        }
        StoryTween storyTween = base.RideEffect(prefab);
        storyTween.SetMessageBox(this);
        return storyTween;
    }
}
