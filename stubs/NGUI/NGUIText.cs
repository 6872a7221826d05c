// Stand-in for NGUI's NGUIText: text alignment, markup and an estimate of glyph widths (no font is ever rasterized).
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right }

    // The font and size of the label processed last.
    public static Font dynamicFont;
    public static int fontSize = 16;

    static readonly Regex Markup = new Regex(@"\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?[bisu]|/?sub|/?sup|/?url(?:=[^\]]*)?|c|/c)\]");

    // The text as printed: without its colour and style codes.
    public static string StripSymbols(string text) { return Markup.Replace(text ?? "", ""); }

    // Full-width characters (CJK, kana, emoji, wide spaces) take the whole size, the others half of it.
    public static float GetGlyphWidth(int ch, int prev)
    {
        return IsWide(ch) ? fontSize : fontSize * 0.5f;
    }

    internal static bool IsWide(int ch)
    {
        return ch >= 0x1100 && (ch <= 0x115F || ch >= 0x2000 && ch <= 0x200B || ch >= 0x2E80 && ch <= 0xA4CF
            || ch >= 0xAC00 && ch <= 0xD7A3 || ch >= 0xD800 && ch <= 0xDFFF || ch >= 0xF900 && ch <= 0xFAFF || ch >= 0xFE30 && ch <= 0xFE4F
            || ch >= 0xFF00 && ch <= 0xFF60 || ch >= 0xFFE0 && ch <= 0xFFE6);
    }
}
