/*
 * Stretches this object's widget over a target transform and caches the nine cell widgets of a
 * three-by-three layout. Awake anchors all four edges of the widget to the target and applies them
 * at once. It then looks up each cell under row children named Top, Middle and Bottom.
 */
using UnityEngine;

public class AnchorNine : MonoBehaviour
{
    // [UnityEditor]
    public Transform target;
    public UIWidget widget;

    public UIWidget TopLeft;
    public UIWidget TopCenter;
    public UIWidget TopRight;
    public UIWidget MiddleLeft;
    public UIWidget MiddleCenter;
    public UIWidget MiddleRight;
    public UIWidget BottomLeft;
    public UIWidget BottomCenter;
    public UIWidget BottomRight;

    // [Method]
    void Awake()
    {

        widget = GetComponent<UIWidget>();
        widget.SetAnchor(target);
        // Relative 0 or 1 with an absolute offset of 0 puts each edge exactly on the matching edge
        // of the target.
        widget.leftAnchor.Set(0f, 0f);
        widget.rightAnchor.Set(1f, 0f);
        widget.bottomAnchor.Set(0f, 0f);
        widget.topAnchor.Set(1f, 0f);
        widget.ResetAndUpdateAnchors();
        // The hierarchy must use these exact names; if a row or cell child is missing, the chained
        // call hits a null reference.
        TopLeft = transform.FindChild("Top").FindChild("Top Left").GetComponent<UIWidget>();
        TopCenter = transform.FindChild("Top").FindChild("Top Center").GetComponent<UIWidget>();
        TopRight = transform.FindChild("Top").FindChild("Top Right").GetComponent<UIWidget>();
        MiddleLeft = transform.FindChild("Middle").FindChild("Middle Left").GetComponent<UIWidget>();
        MiddleCenter = transform.FindChild("Middle").FindChild("Middle Center").GetComponent<UIWidget>();
        MiddleRight = transform.FindChild("Middle").FindChild("Middle Right").GetComponent<UIWidget>();
        BottomLeft = transform.FindChild("Bottom").FindChild("Bottom Left").GetComponent<UIWidget>();
        BottomCenter = transform.FindChild("Bottom").FindChild("Bottom Center").GetComponent<UIWidget>();
        BottomRight = transform.FindChild("Bottom").FindChild("Bottom Right").GetComponent<UIWidget>();
    }
}
