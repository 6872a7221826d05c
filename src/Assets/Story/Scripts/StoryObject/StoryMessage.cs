using UnityEngine;

// The text of the story's message box, in its scrolling panel.
public class StoryMessage : MonoBehaviour
{
    public UILabel message;
    public UIPanel msgPanel;
    public UIScrollBar msgScroll;
}
