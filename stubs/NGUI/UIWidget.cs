// Stand-in for NGUI's UIWidget (and UIGeometry): a rectangle with color, alpha, depth, size and pivot; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    public bool autoResizeBoxCollider;
    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
    public float aspectRatio = 1f;

    [System.NonSerialized] public UIGeometry geometry = new UIGeometry();
    bool mVisibleByAlpha = true, mVisibleByPanel = true;

    public Color color { get { return mColor; } set { mColor = value; MarkAsChanged(); } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; MarkAsChanged(); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; MarkAsChanged(); } }

    public virtual int width
    {
        get { return mWidth; }
        set
        {
            mWidth = Mathf.Max(2, value);
            if (keepAspectRatio == AspectRatioSource.BasedOnWidth && aspectRatio > 0f) mHeight = Mathf.Max(2, Mathf.RoundToInt(mWidth / aspectRatio));
            MarkAsChanged();
        }
    }
    public virtual int height
    {
        get { return mHeight; }
        set
        {
            mHeight = Mathf.Max(2, value);
            if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(2, Mathf.RoundToInt(mHeight * aspectRatio));
            MarkAsChanged();
        }
    }
    public void SetDimensions(int w, int h)
    {
        mWidth = Mathf.Max(2, w);
        mHeight = Mathf.Max(2, h);
        MarkAsChanged();
    }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    // Where the pivot sits in the rectangle: x from 0 (left) to 1 (right), y from 0 (bottom) to 1 (top).
    internal static Vector2 PivotOffset(Pivot p)
    {
        int i = (int)p;
        return new Vector2(i % 3 * 0.5f, 1f - i / 3 * 0.5f);
    }

    // The rectangle around the pivot: left, bottom, right, top.
    public virtual Vector4 drawingDimensions
    {
        get
        {
            Vector2 po = PivotOffset(mPivot);
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
            return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
        }
    }

    public override Vector3[] localCorners
    {
        get
        {
            Vector4 d = drawingDimensions;
            return new[] { new Vector3(d.x, d.y), new Vector3(d.x, d.w), new Vector3(d.z, d.w), new Vector3(d.z, d.y) };
        }
    }

    protected override void OnAnchor(float left, float bottom, float right, float top)
    {
        Vector2 po = PivotOffset(mPivot);
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Lerp(left, right, po.x), Mathf.Lerp(bottom, top, po.y), pos.z);
        SetDimensions(Mathf.RoundToInt(right - left), Mathf.RoundToInt(top - bottom));
    }

    public bool isVisible
    {
        get { return mVisibleByAlpha && mVisibleByPanel && enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; }
    }

    // Records whether the alpha and the panel let the widget show; true when that changed.
    public bool UpdateVisibility(bool visibleByAlpha, bool visibleByPanel)
    {
        if (mVisibleByAlpha == visibleByAlpha && mVisibleByPanel == visibleByPanel) return false;
        mVisibleByAlpha = visibleByAlpha;
        mVisibleByPanel = visibleByPanel;
        return true;
    }

    public virtual Material material { get { return null; } set { } }
    public virtual Texture mainTexture { get { Material m = material; return m != null ? m.mainTexture : null; } set { } }

    // Called when something drawn changed; widgets that derive values from their content recompute them.
    public virtual void MarkAsChanged() { }

    public void ParentHasChanged() { MarkAsChanged(); }

    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }

    // Fits the object's BoxCollider to the widget's rectangle.
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Vector4 d = drawingDimensions;
        box.center = new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, box.center.z);
        box.size = new Vector3(d.z - d.x, d.w - d.y, box.size.z);
    }
}

// Stand-in for NGUI's UIGeometry: the vertices a widget would draw, four per quad (bottom-left first).
public class UIGeometry
{
    public List<Vector3> verts = new List<Vector3>();
}
