// Stand-in for NGUI's UILabel: text with size, color and effects; its printed size and glyph quads are estimated (no font is rasterized).
using System.Collections.Generic;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Outline, Outline8 }
    public enum Overflow { ShrinkContent, ResizeFreely, ResizeHeight }

    [SerializeField] protected string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Font mTrueTypeFont;
    [SerializeField] FontStyle mFontStyle = FontStyle.Normal;
    [SerializeField] Effect mEffectStyle = Effect.None;
    [SerializeField] Color mEffectColor = Color.black;
    [SerializeField] Vector2 mEffectDistance = Vector2.one;
    [SerializeField] bool mApplyGradient;
    [SerializeField] Color mGradientTop = Color.white;
    [SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    [SerializeField] int mSpacingX;
    [SerializeField] int mSpacingY;

    // The font size the text was printed at.
    [System.NonSerialized] protected int mPrintedSize;
    [System.NonSerialized] Vector2 mCalculatedSize;
    [System.NonSerialized] bool mChanged = true;

    public virtual string text
    {
        get { return mText; }
        set
        {
            if (mText == value) return;
            mText = value ?? "";
            MarkAsChanged();
            ProcessAndRequest();
            if (autoResizeBoxCollider) ResizeCollider();
        }
    }

    public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); MarkAsChanged(); } }
    public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; MarkAsChanged(); } }
    public FontStyle fontStyle { get { return mFontStyle; } set { mFontStyle = value; MarkAsChanged(); } }
    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
    public Vector2 effectDistance { get { return mEffectDistance; } set { mEffectDistance = value; } }
    public bool applyGradient { get { return mApplyGradient; } set { mApplyGradient = value; } }
    public Color gradientTop { get { return mGradientTop; } set { mGradientTop = value; } }
    public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; MarkAsChanged(); } }
    public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; MarkAsChanged(); } }
    public int spacingX { get { return mSpacingX; } set { mSpacingX = value; MarkAsChanged(); } }

    // The size the text takes when printed.
    public Vector2 printedSize { get { if (mChanged) ProcessText(); return mCalculatedSize; } }

    public override void MarkAsChanged() { mChanged = true; }

    // Processes the text now: the printed size, the glyph quads, and the label's size where its overflow follows the text.
    public void ProcessAndRequest() { ProcessText(); }

    protected override void OnStart() { ProcessText(); }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) return;
        Vector2 size = printedSize;
        SetDimensions(Mathf.CeilToInt(size.x), Mathf.CeilToInt(size.y));
    }

    // Labels are redrawn from their text when the text system's fonts change: all active labels process again.
    public static void RebuildTTF()
    {
        foreach (UILabel label in Object.FindObjectsOfType<UILabel>()) label.ProcessText();
    }

    void ProcessText()
    {
        mChanged = false;
        mPrintedSize = mFontSize;
        NGUIText.fontSize = mFontSize;
        NGUIText.dynamicFont = mTrueTypeFont;
        string shown = NGUIText.StripSymbols(mText);
        float wrapWidth = mOverflow == Overflow.ResizeFreely ? float.MaxValue : mWidth;

        // Lay the characters out in lines, wrapping at the label's width.
        List<float> lineWidths = new List<float>();
        List<Vector2> origins = new List<Vector2>();
        List<float> advances = new List<float>();
        List<int> lineOf = new List<int>();
        float x = 0f, lineHeight = mFontSize + mSpacingY;
        int line = 0;
        for (int i = 0; i < shown.Length; i++)
        {
            char ch = shown[i];
            if (ch == '\n') { lineWidths.Add(x); x = 0f; line++; continue; }
            // Each glyph is taken as half or all of the font size wide, whatever the font, style
            // or preceding character, while NGUI's NGUIText measures each glyph from the font
            // itself.
            float w = NGUIText.GetGlyphWidth(ch, 0) + (x > 0f ? mSpacingX : 0);
            if (x > 0f && x + w > wrapWidth) { lineWidths.Add(x); x = 0f; line++; w -= mSpacingX; }
            origins.Add(new Vector2(x, line)); advances.Add(w); lineOf.Add(line);
            x += w;
        }
        lineWidths.Add(x);
        float printedWidth = 0f;
        foreach (float lw in lineWidths) printedWidth = Mathf.Max(printedWidth, lw);
        mCalculatedSize = new Vector2(printedWidth, shown.Length == 0 ? 0f : lineWidths.Count * lineHeight - mSpacingY);

        if (mOverflow == Overflow.ResizeFreely) SetSize(Mathf.CeilToInt(mCalculatedSize.x), Mathf.CeilToInt(mCalculatedSize.y));
        else if (mOverflow == Overflow.ResizeHeight) SetSize(mWidth, Mathf.CeilToInt(mCalculatedSize.y));

        // Four vertices per printed character (a line break has none), bottom-left first, in the widget's space.
        geometry.verts.Clear();
        Vector4 d = drawingDimensions;
        // Each character gets one quad here, whatever effectStyle says, while NGUI's UILabel adds
        // shifted copies of the glyph vertices for its outline effects.
        for (int i = 0; i < origins.Count; i++)
        {
            float lw = lineWidths[lineOf[i]];
            float offset = mAlignment == NGUIText.Alignment.Center ? (d.z - d.x - lw) * 0.5f : mAlignment == NGUIText.Alignment.Right ? d.z - d.x - lw : 0f;
            float left = d.x + offset + origins[i].x, top = d.w - origins[i].y * lineHeight, bottom = top - mFontSize;
            geometry.verts.Add(new Vector3(left, bottom));
            geometry.verts.Add(new Vector3(left, top));
            geometry.verts.Add(new Vector3(left + advances[i], top));
            geometry.verts.Add(new Vector3(left + advances[i], bottom));
        }
    }

    void SetSize(int w, int h)
    {
        mWidth = Mathf.Max(2, w);
        mHeight = Mathf.Max(2, h);
    }
}
