using UnityEngine;

// The picture behind the story.
public class StoryBackground : MonoBehaviour
{
    public UIWidget background;
}
