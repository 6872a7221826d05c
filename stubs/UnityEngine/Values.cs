// Stand-in for UnityEngine.AnimationCurve, Matrix4x4, RectOffset and ColorUtility, and Transform.worldToLocalMatrix.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    // A curve through (time, value) points, straight between them and flat beyond the ends; with no points it is 0.
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Vector2> points = new List<Vector2>();

        internal AnimationCurve AddPoint(float time, float value)
        {
            int i = points.FindIndex(p => p.x > time);
            points.Insert(i < 0 ? points.Count : i, new Vector2(time, value));
            return this;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve().AddPoint(timeStart, valueStart).AddPoint(timeEnd, valueEnd);
        }

        public float Evaluate(float time)
        {
            if (points.Count == 0) return 0f;
            if (time <= points[0].x) return points[0].y;
            for (int i = 1; i < points.Count; i++)
            {
                Vector2 a = points[i - 1], b = points[i];
                if (time <= b.x) return b.x > a.x ? a.y + (b.y - a.y) * (time - a.x) / (b.x - a.x) : b.y;
            }
            return points[points.Count - 1].y;
        }
    }

    // An affine map (the bottom row is taken as 0 0 0 1).
    public struct Matrix4x4
    {
        internal Vector3 column0, column1, column2, translation;

        public Vector3 MultiplyPoint3x4(Vector3 p) { return column0 * p.x + column1 * p.y + column2 * p.z + translation; }
    }

    public partial class Transform
    {
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 origin = InverseTransformPoint(Vector3.zero);
                return new Matrix4x4
                {
                    column0 = InverseTransformPoint(Vector3.right) - origin,
                    column1 = InverseTransformPoint(Vector3.up) - origin,
                    column2 = InverseTransformPoint(Vector3.forward) - origin,
                    translation = origin,
                };
            }
        }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public static class ColorUtility
    {
        // "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            // Unity also parses color names such as "red" without '#'; this stub returns false for
            // any string that does not start with '#'.
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = "";
                foreach (char c in hex) wide += new string(c, 2);
                hex = wide;
            }
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            color = new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }
}
