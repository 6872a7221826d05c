/*
 * One tappable chapter area on the world map. It renames its object to its chapter id, which
 * WorldMap loads by, and raises onClick when a 2D raycast at a mouse press hits its own collider.
 * It also picks a name tag from the player's progress.
 */
using UnityEngine;

public class WorldMapArea : MonoBehaviour
{
    private Camera cam;

    public UIWidget widget;

    public UILabel nameTag;
    public string chapterName = string.Empty;
    public string chapterHidden = string.Empty;
    public int chapterId;

    public Vector3 zoomPosition = Vector3.zero;
    public Vector3 zoomScale = Vector3.one;

    public UnityEngine.Events.UnityEvent onClick;

    void Start()
    {
        cam = GetComponentInParent<Camera>();
        if (cam == null)
        {
            Debug.Log("Could not get camera");
        }

        name = chapterId.ToString();
    }

    void Update()
    {
		if (Input.GetMouseButtonDown(0) && cam != null)
		{
			Vector2 pos = cam.ScreenToWorldPoint(Input.mousePosition);
			RaycastHit2D hit = Physics2D.Raycast(pos, Vector2.zero);
			if (hit.collider != null && hit.transform == transform)
			{
                if (onClick!= null)
                    onClick.Invoke();
			}
		}
    }

    internal void ShowNameTag(int finished)
    {
        // Chapters up to and including the finished id show their name and later ones the hidden
        // text, so finished 2 names chapters 1 and 2.
        if (finished >= chapterId)
        {
            nameTag.text = chapterName;
        }
        else
        {
            nameTag.text = chapterHidden;
        }
    }
}
