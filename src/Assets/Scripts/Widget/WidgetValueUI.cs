/*
 * Keeps a container sized to a title and a value set side by side: its width is the sum of their
 * widths and its height the larger of their heights, checked every frame.
 */
using UnityEngine;

public class WidgetValueUI : MonoBehaviour
{
    public delegate void ResizeDelegate();
    public ResizeDelegate valueUIResized;

	public UIWidget container;
	[SerializeField]
	protected UIWidget title;
	[SerializeField]
	protected UIWidget value;
	
	private void Start()
    {
	}

	private void Update ()
    {
		// Example: a title of 120x30 and a value of 80x40 give a 200x40 container.
		if (container.width != (title.width + value.width) ||
		    container.height != Mathf.Max(title.height, value.height))
        {
            resize();
		}		
	}

    public void resize()
    {
        container.width = title.width + value.width;
        container.height = Mathf.Max(title.height, value.height);

        // Listeners are told after every resize, whether Update triggered it or it was called
        // directly.
        if (valueUIResized != null)
        {
            valueUIResized();
        }
    }
}
