// Stand-in for the Unity engine: Texture, Texture2D (real pixels in memory), Sprite and their enums.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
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

        static Texture2D _white;
        public static Texture2D whiteTexture => _white ? _white : (_white = Filled("UnityWhite", Color.white));

        static Texture2D Filled(string name, Color c)
        {
            var t = new Texture2D(4, 4) { name = name };
            for (int i = 0; i < t._pixels.Length; i++) t._pixels[i] = c;
            return t;
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped here; Unity clamps or repeats them by
            // the texture's wrap mode.
            if (x < 0 || y < 0 || x >= _w || y >= _h) return;
            _pixels[y * _w + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture");
            colors.CopyTo(_pixels, 0);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture");
            for (int i = 0; i < colors.Length; i++) _pixels[i] = colors[i];
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // Only the readable flag changes here, and writes are still accepted afterwards; Unity
            // uploads the pixels to the GPU, rebuilds the mipmaps, and rejects pixel access once
            // the texture is no longer readable.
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
