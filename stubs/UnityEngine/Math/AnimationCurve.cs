// Stand-in for the Unity engine: AnimationCurve, Keyframe and WrapMode; curves evaluate as Hermite splines of their keys' tangents.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    public enum WeightedMode
    {
        None = 0,
        Both = 3,
    }

    public struct Keyframe
    {
        float m_Time, m_Value, m_InTangent, m_OutTangent, m_InWeight, m_OutWeight;
        WeightedMode m_WeightedMode;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
            m_InWeight = 1f / 3f; m_OutWeight = 1f / 3f; m_WeightedMode = WeightedMode.None;
        }
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
            m_InWeight = inWeight; m_OutWeight = outWeight; m_WeightedMode = WeightedMode.Both;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        readonly List<Keyframe> _keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public Keyframe[] keys
        {
            get => _keys.ToArray();
            set
            {
                _keys.Clear();
                if (value != null) _keys.AddRange(value);
                _keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }
        public int length => _keys.Count;
        public Keyframe this[int index] => _keys[index];

        public float Evaluate(float time)
        {
            int n = _keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return _keys[0].value;
            float start = _keys[0].time, end = _keys[n - 1].time, len = end - start;
            if (time < start) time = Wrap(preWrapMode, time, start, len);
            else if (time > end) time = Wrap(postWrapMode, time, start, len);
            if (time <= start) return _keys[0].value;
            if (time >= end) return _keys[n - 1].value;
            int i = 0;
            while (i < n - 2 && time >= _keys[i + 1].time) i++;
            return Hermite(_keys[i], _keys[i + 1], time);
        }

        static float Wrap(WrapMode mode, float time, float start, float len)
        {
            if (len <= 0f) return start;
            switch (mode)
            {
                case WrapMode.Loop: return start + Mathf.Repeat(time - start, len);
                case WrapMode.PingPong: return start + Mathf.PingPong(time - start, len);
                default: return time;
            }
        }

        /// <summary>
        /// Key weights are ignored here, so every segment is a cubic Hermite of the two tangents,
        /// whereas Unity evaluates keys with weighted tangents as weighted curves.
        /// </summary>
        static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k0.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other._keys.Count != _keys.Count || preWrapMode != other.preWrapMode || postWrapMode != other.postWrapMode) return false;
            for (int i = 0; i < _keys.Count; i++) if (!_keys[i].Equals(other._keys[i])) return false;
            return true;
        }
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => _keys.Count.GetHashCode();
    }
}
