// Stand-in for NGUI's UIGrid and UITable: they place their active children in cells (a grid) or rows and columns by size (a table).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
    // Cells per line before wrapping; 0 keeps them all on one line.
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    // Set to have the grid reposition itself on its next Update.
    public bool repositionNow;

    // The active children, in the order the sorting gives (hierarchy order for None).
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform child in transform) if (child.gameObject.activeSelf) list.Add(child);
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        return list;
    }

    // Puts the children in cells, line by line, then shifts the block so the pivot corner sits at the grid's origin.
    public void Reposition()
    {
        repositionNow = false;
        List<Transform> list = GetChildList();
        int x = 0, y = 0, maxX = 0, maxY = 0;
        foreach (Transform t in list)
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Vertical ? new Vector3(cellWidth * y, -cellHeight * x, z) : new Vector3(cellWidth * x, -cellHeight * y, z);
            maxX = Mathf.Max(maxX, arrangement == Arrangement.Vertical ? y : x);
            maxY = Mathf.Max(maxY, arrangement == Arrangement.Vertical ? x : y);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
        if (pivot == UIWidget.Pivot.TopLeft || list.Count == 0) return;
        Vector2 po = UIWidget.PivotOffset(pivot);
        float shiftX = -po.x * maxX * cellWidth, shiftY = (1f - po.y) * maxY * cellHeight;
        foreach (Transform t in list) t.localPosition += new Vector3(shiftX, shiftY, 0f);
    }

    public bool RemoveChild(Transform t)
    {
        if (t == null || t.parent != transform) return false;
        Discard(t);
        repositionNow = true;
        return true;
    }

    // Takes every child off the grid and destroys it.
    public void RemoveAllChild()
    {
        foreach (Transform child in transform) Discard(child);
        repositionNow = true;
    }

    // Off at once and out of the hierarchy; destroyed at the end of the frame.
    internal static void Discard(Transform t)
    {
        t.gameObject.SetActive(false);
        t.SetParent(null, false);
        Destroy(t.gameObject);
    }

    void Start() { Reposition(); }
    void Update() { if (repositionNow) Reposition(); }
}

public class UITable : UIWidgetContainer
{
    // Children per row; 0 puts them all in one row.
    public int columns = 1;
    public Vector2 padding = Vector2.zero;
    public bool repositionNow;

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform child in transform) if (child.gameObject.activeSelf) list.Add(child);
        return list;
    }

    public void AddChild(Transform t)
    {
        if (t == null) return;
        t.SetParent(transform, false);
        repositionNow = true;
    }

    // Rows go down and columns right; each column is as wide, each row as tall, as its largest child.
    public void Reposition()
    {
        repositionNow = false;
        List<Transform> list = GetChildList();
        int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
        Vector4[] bounds = new Vector4[list.Count];
        float[] colWidth = new float[cols];
        float[] rowHeight = new float[(list.Count + cols - 1) / cols];
        for (int i = 0; i < list.Count; i++)
        {
            bounds[i] = Bounds(list[i]);
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].z - bounds[i].x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].w - bounds[i].y);
        }
        float top = 0f;
        for (int row = 0, i = 0; row < rowHeight.Length; row++)
        {
            float left = 0f;
            for (int col = 0; col < cols && i < list.Count; col++, i++)
            {
                Vector4 b = bounds[i];
                float z = list[i].localPosition.z;
                list[i].localPosition = new Vector3(left + padding.x - b.x, top - padding.y - b.w, z);
                left += colWidth[col] + padding.x * 2f;
            }
            top -= rowHeight[row] + padding.y * 2f;
        }
    }

    // Left, bottom, right, top of the active widgets under t, in t's space (0 when there are none).
    static Vector4 Bounds(Transform t)
    {
        bool any = false;
        Vector4 b = Vector4.zero;
        foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 p = t.InverseTransformPoint(corner);
                if (!any) { b = new Vector4(p.x, p.y, p.x, p.y); any = true; continue; }
                b = new Vector4(Mathf.Min(b.x, p.x), Mathf.Min(b.y, p.y), Mathf.Max(b.z, p.x), Mathf.Max(b.w, p.y));
            }
        }
        return b;
    }

    void Start() { Reposition(); }
    void Update() { if (repositionNow) Reposition(); }
}
