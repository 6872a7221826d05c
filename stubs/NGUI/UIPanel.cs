// Stand-in for NGUI's UIPanel and UIDrawCall: a panel's alpha, depth, sorting order and clip region (nothing is clipped or drawn).
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] int mSortingOrder;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;
    [SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public int sortingOrder { get { return mSortingOrder; } set { mSortingOrder = value; } }
    public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }
    public override bool canBeAnchored { get { return mClipping != UIDrawCall.Clipping.None; } }
    // Center (x, y) and size (z, w) of the clip area, in the panel's space.
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
    public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

    // The clip area moved by the clip offset, or the screen's area for a panel that does not clip.
    public Vector4 finalClipRegion
    {
        get
        {
            if (mClipping == UIDrawCall.Clipping.None) return new Vector4(0f, 0f, ScreenWidth(), ScreenHeight());
            return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
        }
    }

    public float width { get { return finalClipRegion.z; } }
    public float height { get { return finalClipRegion.w; } }

    float ScreenHeight()
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        return root != null ? root.activeHeight : Screen.height;
    }
    float ScreenWidth() { return ScreenHeight() * Screen.width / Screen.height; }

    public override Vector3[] localCorners
    {
        get
        {
            Vector4 r = finalClipRegion;
            float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = r.x + r.z * 0.5f, y1 = r.y + r.w * 0.5f;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    // Sets the clip area from its center (x, y) and size.
    public void SetRect(float x, float y, float width, float height)
    {
        mClipRange = new Vector4(x, y, Mathf.Max(2f, width), Mathf.Max(2f, height));
    }

    // Anchoring a clipping panel moves its clip area; a panel that does not clip covers the screen.
    protected override void OnAnchor(float left, float bottom, float right, float top)
    {
        if (mClipping == UIDrawCall.Clipping.None) return;
        Vector3 pos = transform.localPosition;
        SetRect((left + right) * 0.5f - pos.x - mClipOffset.x, (bottom + top) * 0.5f - pos.y - mClipOffset.y, right - left, top - bottom);
    }

    // Asks every widget of the panel to recompute what it derives from its content.
    public void Refresh()
    {
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true)) w.MarkAsChanged();
    }
}

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None = 0, SoftClip = 3, ConstrainButDontClip = 4 }
    public delegate void OnRenderCallback(Material mat);
}
