// Stand-in for Unity's asset types (Texture, Texture2D, Sprite, Material, Shader, Font, TextAsset, AudioClip, RuntimeAnimatorController): blank placeholders that keep their values; art is never drawn.
using System;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
        byte[] png;

        internal Texture2D() { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }

        // Takes the size of a PNG or JPEG image; false (and no change) for other data.
        public bool LoadImage(byte[] data)
        {
            if (!ImageSize(data, out int w, out int h)) return false;
            width = w; height = h;
            // Only PNG bytes are kept, so after a JPEG is loaded EncodeToPNG gives the blank 1x1
            // PNG, while Unity encodes the decoded pixels.
            png = data[0] == 0x89 ? data : null;
            return true;
        }
        // The PNG last loaded, else a blank 1x1 PNG.
        public byte[] EncodeToPNG() { return png ?? (byte[])BlankPng.Clone(); }

        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length && d[i] == 0xFF;)
            {
                int marker = d[i + 1], length = d[i + 2] << 8 | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The pivot and pixelsPerUnit are dropped here, where Unity keeps them on the sprite.
            return new Sprite { texture = texture, textureRect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Shader shader { get; set; }
        /// <summary>
        /// Both setters drop the value, where Unity stores it on the material.
        /// </summary>
        public void SetFloat(string property, float value) { }
        public void SetColor(string property, Color value) { }
    }

    /// <summary>
    /// Find never gives null here, unlike Unity's, which does for a name it lacks.
    /// </summary>
    public sealed class Shader : Object
    {
        // Every shader is found: a blank one named as asked.
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public sealed class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font { name = fontname }; }
        // Nothing is drawn: no glyphs to prepare.
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }

        public string text
        {
            get
            {
                int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, bom, data.Length - bom);
            }
        }
        public override string ToString() { return text; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class RuntimeAnimatorController : Object { }

    public enum FontStyle { Normal = 0 }
    public enum FilterMode { Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { ARGB32 = 5 }
    public enum AudioType { MPEG = 13, WAV = 20 }
}
