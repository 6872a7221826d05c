// Stand-in for NGUI's TweenAlpha, TweenColor, TweenHeight, TweenPosition, TweenRotation and TweenScale: each moves one value of its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
    [Range(0f, 1f)] public float from = 1f;
    [Range(0f, 1f)] public float to = 1f;

    // The widget or panel on the object, else the first one under it.
    UIRect target
    {
        get
        {
            UIRect rect = GetComponent<UIRect>();
            return rect != null ? rect : GetComponentInChildren<UIRect>();
        }
    }

    public float value
    {
        // Without a UIRect on the object or under it, alpha reads as 1 and setting it does nothing
        // in this stub, while NGUI's TweenAlpha falls back to other targets such as a
        // SpriteRenderer or a renderer's material.
        get { UIRect r = target; return r != null ? r.alpha : 1f; }
        set { UIRect r = target; if (r != null) r.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        if (duration <= 0f) comp.value = alpha;
        return comp;
    }

    // Runs from the given alpha to the current one.
    public static TweenAlpha BeginFrom(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.to = comp.value;
        comp.from = alpha;
        comp.value = alpha;
        return comp;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget target
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            return w != null ? w : GetComponentInChildren<UIWidget>();
        }
    }

    public Color value
    {
        // Without a UIWidget on the object or under it, the color reads as white and setting it
        // does nothing in this stub, while NGUI's TweenColor also drives a SpriteRenderer, a
        // renderer's material or a Light.
        get { UIWidget w = target; return w != null ? w.color : Color.white; }
        set { UIWidget w = target; if (w != null) w.color = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        if (duration <= 0f) comp.value = color;
        return comp;
    }
}

public class TweenHeight : UITweener
{
    public int from = 100;
    public int to = 100;

    public int value
    {
        get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.height : 0; }
        set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.height = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.RoundToInt(from * (1f - factor) + to * factor); }

    public static TweenHeight Begin(UIWidget widget, float duration, int height)
    {
        TweenHeight comp = Begin<TweenHeight>(widget.gameObject, duration);
        comp.from = widget.height;
        comp.to = height;
        if (duration <= 0f) comp.value = height;
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) { return Begin(go, duration, pos, false); }
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.worldSpace = worldSpace;
        comp.from = comp.value;
        comp.to = pos;
        if (duration <= 0f) comp.value = pos;
        return comp;
    }

    // Runs from the given position to the current one.
    public static TweenPosition BeginFrom(GameObject go, float duration, Vector3 pos) { return BeginFrom(go, duration, pos, false); }
    public static TweenPosition BeginFrom(GameObject go, float duration, Vector3 pos, bool worldSpace)
    {
        TweenPosition comp = Begin(go, duration, worldSpace ? go.transform.position : go.transform.localPosition, worldSpace);
        comp.from = pos;
        comp.value = pos;
        return comp;
    }
}

public class TweenRotation : UITweener
{
    // Euler angles.
    public Vector3 from;
    public Vector3 to;

    public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
    }

    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation comp = Begin<TweenRotation>(go, duration);
        comp.from = comp.value.eulerAngles;
        comp.to = rot.eulerAngles;
        if (duration <= 0f) comp.value = rot;
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        if (duration <= 0f) comp.value = scale;
        return comp;
    }

    // Runs from the given scale to the current one.
    public static TweenScale BeginFrom(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin(go, duration, go.transform.localScale);
        comp.from = scale;
        comp.value = scale;
        return comp;
    }
}
