// Stand-in for the Unity engine: Texture, Texture2D (real pixels in memory), Sprite and their enums.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGBAHalf = 17, RFloat = 18, RGBAFloat = 20, R8 = 63 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] _pixels;
        int _w, _h;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            _w = Math.Max(1, width); _h = Math.Max(1, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(_w, _h), 2)) : 1;
            _pixels = new Color[_w * _h];
        }

        public override int width { get => _w; set => throw new NotSupportedException("Texture2D.width cannot be set"); }
        public override int height { get => _h; set => throw new NotSupportedException("Texture2D.height cannot be set"); }
        public TextureFormat format { get; }
        public int mipmapCount { get; }
        public bool isReadable { get; private set; } = true;

        static Texture2D _white, _black;
        public static Texture2D whiteTexture => _white ? _white : (_white = Filled("UnityWhite", Color.white));
        public static Texture2D blackTexture => _black ? _black : (_black = Filled("UnityBlack", Color.black));

        static Texture2D Filled(string name, Color c)
        {
            var t = new Texture2D(4, 4) { name = name };
            for (int i = 0; i < t._pixels.Length; i++) t._pixels[i] = c;
            return t;
        }

        int Wrap(int i, int n)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Repeat: return ((i % n) + n) % n;
                case TextureWrapMode.Mirror:
                    int p = ((i % (2 * n)) + 2 * n) % (2 * n);
                    return p < n ? p : 2 * n - 1 - p;
                default: return i < 0 ? 0 : i >= n ? n - 1 : i;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= _w || y >= _h) return;
            _pixels[y * _w + x] = color;
        }

        public Color GetPixel(int x, int y) => _pixels[Wrap(y, _h) * _w + Wrap(x, _w)];

        /// <summary>Bilinear sample at normalized coordinates (texel centres at (i + 0.5) / size).</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * _w - 0.5f, y = v * _h - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture");
            colors.CopyTo(_pixels, 0);
        }

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture");
            for (int i = 0; i < colors.Length; i++) _pixels[i] = colors[i];
        }

        public Color32[] GetPixels32()
        {
            var c = new Color32[_pixels.Length];
            for (int i = 0; i < c.Length; i++) c[i] = _pixels[i];
            return c;
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>Pivot in pixels from the rect's bottom-left, as Unity reports it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }
}
