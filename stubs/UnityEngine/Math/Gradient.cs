// Stand-in for the Unity engine: Gradient with colour and alpha keys, evaluated by linear blending.
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set
            {
                _colorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(_colorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set
            {
                _alphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(_alphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = _colorKeys.Length;
            if (n > 0)
            {
                if (time <= _colorKeys[0].time) c = _colorKeys[0].color;
                else if (time >= _colorKeys[n - 1].time) c = _colorKeys[n - 1].color;
                else
                {
                    int i = 0;
                    while (i < n - 2 && time >= _colorKeys[i + 1].time) i++;
                    GradientColorKey a = _colorKeys[i], b = _colorKeys[i + 1];
                    float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f;
                    c = Color.LerpUnclamped(a.color, b.color, t);
                }
            }
            float alpha = 1f;
            int m = _alphaKeys.Length;
            if (m > 0)
            {
                if (time <= _alphaKeys[0].time) alpha = _alphaKeys[0].alpha;
                else if (time >= _alphaKeys[m - 1].time) alpha = _alphaKeys[m - 1].alpha;
                else
                {
                    int i = 0;
                    while (i < m - 2 && time >= _alphaKeys[i + 1].time) i++;
                    GradientAlphaKey a = _alphaKeys[i], b = _alphaKeys[i + 1];
                    float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f;
                    alpha = a.alpha + (b.alpha - a.alpha) * t;
                }
            }
            c.a = alpha;
            return c;
        }

        public bool Equals(Gradient other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (_colorKeys.Length != other._colorKeys.Length || _alphaKeys.Length != other._alphaKeys.Length) return false;
            for (int i = 0; i < _colorKeys.Length; i++)
                if (_colorKeys[i].time != other._colorKeys[i].time || !_colorKeys[i].color.Equals(other._colorKeys[i].color)) return false;
            for (int i = 0; i < _alphaKeys.Length; i++)
                if (_alphaKeys[i].time != other._alphaKeys[i].time || _alphaKeys[i].alpha != other._alphaKeys[i].alpha) return false;
            return true;
        }
        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => _colorKeys.Length ^ (_alphaKeys.Length << 4);
    }
}
