// Stand-in for the Unity engine: Animator (parameters kept, nothing animated), Animation, AnimationState,
// RuntimeAnimatorController, HumanBodyBones and the animator enums.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1 }

    public enum HumanBodyBones
    {
        Head = 10
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        readonly HashSet<int> _triggers = new HashSet<int>();

        public static int StringToHash(string name) => Shader.PropertyToID(name);

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
        public float speed { get; set; } = 1f;
        /// <summary>No avatar is ever loaded, so no humanoid rig and no bones.</summary>
        public bool isHuman => false;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _floats[id] = value;
        /// <summary>Damped as Unity does it: moves towards the value by deltaTime / dampTime.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float cur = GetFloat(id);
            _floats[id] = dampTime <= 0f ? value : Mathf.Lerp(cur, value, Mathf.Clamp01(deltaTime / dampTime));
        }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0f;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;

        public void SetInteger(string name, int value) => _ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => _ints[id] = value;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// Triggers stay set until ResetTrigger is called; Unity clears a trigger when a transition
        /// consumes it, but nothing consumes one here.
        /// </summary>
        public void SetTrigger(int id) => _triggers.Add(id);
        public void ResetTrigger(string name) => _triggers.Remove(StringToHash(name));
        public void ResetTrigger(int id) => _triggers.Remove(id);

        /// <summary>
        /// Play and CrossFade do nothing in this stub; in Unity they switch the layer's state.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) { }
    }

    /// <summary>A clip's playback state inside an Animation (a tracked reference in Unity, hence the bool test).</summary>
    public sealed class AnimationState
    {
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get; set; }
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }

        public static implicit operator bool(AnimationState s) => !ReferenceEquals(s, null);
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> _states = new List<AnimationState>();
        string _playing;

        /// <summary>
        /// Stays true until Stop is called or another clip is set; Unity reports false once a
        /// non-looping clip has finished.
        /// </summary>
        public bool isPlaying => _playing != null;
        public AnimationState this[string name] => _states.Find(s => s.name == name);
        public IEnumerator GetEnumerator() => _states.GetEnumerator();

        public bool Play(string animation) { if (this[animation] == null) return false; _playing = animation; return true; }
        public void CrossFade(string animation, float fadeLength = 0.3f) { if (this[animation] != null) _playing = animation; }
        public void Stop() => _playing = null;
    }
}
