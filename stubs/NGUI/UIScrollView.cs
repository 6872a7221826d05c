// Stand-in for NGUI's UIScrollView, UIDragScrollView, UICenterOnChild, UICenterOnClick and UIWrapContent: a scroll view moves its panel's content (there is no dragging here, only the calls).
using System.Collections.Generic;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public bool disableDragIfFits;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    public OnDragNotification onDragStarted;

    Vector3 mStartPosition;
    Vector2 mStartOffset;
    bool mStartKept;
    GameObject mScrollRect;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    // No finger drags the view here.
    public bool isDragging { get { return false; } }
    // The longest drag of the current press.
    public float maxDragRange { get { return 0f; } }

    // A scroll view always has its panel.
    void Awake()
    {
        if (GetComponent<UIPanel>() == null) gameObject.AddComponent<UIPanel>();
        KeepStart();
    }

    void KeepStart()
    {
        if (mStartKept) return;
        mStartKept = true;
        mStartPosition = transform.localPosition;
        UIPanel p = panel;
        if (p != null) mStartOffset = p.clipOffset;
    }

    // Moves the content by the amount: the panel moves and its clip area moves back, as a drag does.
    internal void MoveRelative(Vector3 relative)
    {
        KeepStart();
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
    }

    // Back to where the content started.
    public void ResetPosition()
    {
        KeepStart();
        transform.localPosition = mStartPosition;
        UIPanel p = panel;
        if (p != null) p.clipOffset = mStartOffset;
    }
    public void ResetScrollView() { ResetPosition(); }
    public void ScrollBackToTop() { ResetPosition(); }

    // Adds (once) a widget covering the panel that drags this view from its empty space.
    public void AddScrollRect()
    {
        if (mScrollRect != null) return;
        mScrollRect = NGUITools.AddChild(gameObject);
        mScrollRect.name = "ScrollRect";
        mScrollRect.AddComponent<UIWidget>();
        mScrollRect.AddComponent<BoxCollider>();
        mScrollRect.AddComponent<UIDragScrollView>().scrollView = this;
        UpdateChildSize();
    }

    public bool ScrollRectActivate
    {
        get { return mScrollRect != null && mScrollRect.activeSelf; }
        set { if (mScrollRect != null) mScrollRect.SetActive(value); }
    }

    // Fits the scroll rect to the panel's clip area.
    public void UpdateChildSize()
    {
        if (mScrollRect == null) return;
        UIPanel p = panel;
        UIWidget w = mScrollRect.GetComponent<UIWidget>();
        if (p == null || w == null) return;
        Vector4 r = p.finalClipRegion;
        mScrollRect.transform.localPosition = new Vector3(r.x, r.y, 0f);
        w.SetDimensions(Mathf.RoundToInt(r.z), Mathf.RoundToInt(r.w));
        w.depth = -1;
        w.ResizeCollider();
    }
}

public class UIDragScrollView : MonoBehaviour
{
    // The scroll view dragged from this object; the nearest one above it when not given.
    [HideInInspector] public UIScrollView scrollView;

    void Start()
    {
        if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public OnCenterCallback onCenter;

    void Start() { Recenter(); }

    // Centers the active child nearest to the panel's center.
    public void Recenter()
    {
        UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel p = view != null ? view.panel : null;
        Transform nearest = null;
        float best = float.MaxValue;
        Vector3 center = p != null ? Center(p) : transform.position;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf) continue;
            float d = (child.position - center).sqrMagnitude;
            if (d < best) { best = d; nearest = child; }
        }
        if (nearest != null) CenterOn(nearest);
    }

    // Moves the scroll view so the target sits at the panel's center, then calls onCenter.
    public void CenterOn(Transform target)
    {
        if (target == null) return;
        UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel p = view != null ? view.panel : null;
        if (p != null)
        {
            Transform pt = p.transform;
            Vector3 offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint(Center(p));
            if (view.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
            else if (view.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
            offset.z = 0f;
            view.MoveRelative(-offset);
        }
        if (onCenter != null) onCenter(target.gameObject);
    }

    static Vector3 Center(UIPanel p)
    {
        Vector4 r = p.finalClipRegion;
        return p.clipping == UIDrawCall.Clipping.None ? p.transform.position : p.transform.TransformPoint(new Vector3(r.x, r.y, 0f));
    }
}

// A tap on a child of a centering grid centers it.
public class UICenterOnClick : MonoBehaviour
{
    void OnClick()
    {
        UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(gameObject);
        if (center != null && center.enabled) center.CenterOn(transform);
    }
}

public class UIWrapContent : MonoBehaviour
{
    public int itemSize = 100;

    // Orders the children along the scroll view's direction and lays them out itemSize apart.
    public void SortBasedOnScrollMovement()
    {
        UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
        bool horizontal = view == null || view.movement != UIScrollView.Movement.Vertical;
        List<Transform> list = new List<Transform>();
        foreach (Transform child in transform) list.Add(child);
        if (horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        else list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        for (int i = 0; i < list.Count; i++)
        {
            Vector3 p = list[i].localPosition;
            list[i].localPosition = horizontal ? new Vector3(i * itemSize, p.y, p.z) : new Vector3(p.x, -i * itemSize, p.z);
            list[i].SetSiblingIndex(i);
        }
    }
}
