// Stand-in for the Unity engine: UnityEngine.Rendering (pipeline settings, mesh/shadow enums, post-processing volumes
// with their parameters; values kept, no image is processed).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, ShadowsOnly = 3 }
    public enum AmbientMode { Skybox = 0, Trilight = 1 }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        static RenderPipelineAsset _default;

        /// <summary>The project's pipeline: a URP asset, as the game is set up for URP.</summary>
        public static RenderPipelineAsset defaultRenderPipeline
        {
            get => _default ? _default : (_default = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>());
            set => _default = value;
        }

        public static RenderPipelineAsset currentRenderPipeline
            => QualitySettings.renderPipeline ? QualitySettings.renderPipeline : defaultRenderPipeline;
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public VolumeProfile sharedProfile;
        /// <summary>
        /// Here profile is the very object held in sharedProfile; Unity's profile getter makes and
        /// keeps an instantiated copy, so that edits to it do not reach the shared asset.
        /// </summary>
        public VolumeProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (Has<T>()) throw new InvalidOperationException("Component already exists in the volume");
            var c = (T)ScriptableObject.CreateInstance(typeof(T));
            c.SetAllOverridesTo(overrides);
            components.Add(c);
            return c;
        }

        public bool Has<T>() where T : VolumeComponent => components.Exists(c => c is T);

        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
    }

    public class VolumeComponent : ScriptableObject
    {
        /// <summary>Every VolumeParameter field of the component.</summary>
        public IEnumerable<VolumeParameter> parameters
        {
            get
            {
                foreach (var f in GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    if (typeof(VolumeParameter).IsAssignableFrom(f.FieldType) && f.GetValue(this) is VolumeParameter p) yield return p;
            }
        }

        public void SetAllOverridesTo(bool state) { foreach (var p in parameters) p.overrideState = state; }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }

        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T x) { overrideState = true; value = x; }

        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
    }

    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { } }

    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
}
