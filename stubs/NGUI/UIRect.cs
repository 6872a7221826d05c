// Stand-in for NGUI's UIRect: alpha through the hierarchy and anchoring of a rectangle's edges to other objects.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }
        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            Set(relative, absolute);
        }
    }

    public enum AnchorUpdate { OnEnable, OnUpdate }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    public abstract float alpha { get; set; }

    // The alpha as drawn: this rect's alpha times that of the nearest rect above it.
    public float finalAlpha
    {
        get
        {
            UIRect parent = parentRect;
            return parent != null ? alpha * parent.finalAlpha : alpha;
        }
    }

    UIRect parentRect { get { return transform.parent != null ? NGUITools.FindInParents<UIRect>(transform.parent) : null; } }

    public bool isAnchored
    {
        get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
    }

    // Corners in the rect's own space: bottom-left, top-left, top-right, bottom-right.
    public abstract Vector3[] localCorners { get; }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    public virtual bool canBeAnchored { get { return true; } }

    public void SetAnchor(Transform t)
    {
        leftAnchor.Set(t, 0f, 0f);
        rightAnchor.Set(t, 1f, 0f);
        bottomAnchor.Set(t, 0f, 0f);
        topAnchor.Set(t, 1f, 0f);
        ResetAndUpdateAnchors();
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        Transform t = go != null ? go.transform : null;
        leftAnchor.Set(t, 0f, left);
        rightAnchor.Set(t, 1f, right);
        bottomAnchor.Set(t, 0f, bottom);
        topAnchor.Set(t, 1f, top);
        ResetAndUpdateAnchors();
    }

    public void ResetAndUpdateAnchors() { UpdateAnchors(); }

    // Moves the anchored edges to their targets (in the parent's space); the other edges stay.
    public void UpdateAnchors()
    {
        // The edges are recomputed on every call here, whereas NGUI updates a rect's anchors at
        // most once per frame.
        if (!isAnchored) return;
        Transform parent = transform.parent;
        Vector3[] own = localCorners;
        Vector3 pos = transform.localPosition;
        float left = own[0].x + pos.x, bottom = own[0].y + pos.y, right = own[2].x + pos.x, top = own[2].y + pos.y;
        left = Edge(leftAnchor, parent, true, left);
        right = Edge(rightAnchor, parent, true, right);
        bottom = Edge(bottomAnchor, parent, false, bottom);
        top = Edge(topAnchor, parent, false, top);
        OnAnchor(left, bottom, right, top);
    }

    static float Edge(AnchorPoint a, Transform parent, bool horizontal, float current)
    {
        if (a.target == null) return current;
        UIRect rect = a.target.GetComponent<UIRect>();
        // A target without a UIRect counts as a single point at its position, even when it has a
        // Camera; NGUI anchors to a camera's view edges instead.
        Vector3[] c = rect != null ? rect.worldCorners : new[] { a.target.position, a.target.position, a.target.position, a.target.position };
        Vector3 min = parent != null ? parent.InverseTransformPoint(c[0]) : c[0];
        Vector3 max = parent != null ? parent.InverseTransformPoint(c[2]) : c[2];
        return horizontal ? Mathf.Lerp(min.x, max.x, a.relative) + a.absolute : Mathf.Lerp(min.y, max.y, a.relative) + a.absolute;
    }

    // Places the rect on the given edges, in the parent's space.
    protected abstract void OnAnchor(float left, float bottom, float right, float top);

    protected virtual void OnStart() { }

    protected void OnEnable()
    {
        if (updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors();
    }

    protected void Start()
    {
        OnStart();
        if (updateAnchors != AnchorUpdate.OnUpdate) UpdateAnchors();
    }

    protected void Update()
    {
        if (updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchors();
    }
}
