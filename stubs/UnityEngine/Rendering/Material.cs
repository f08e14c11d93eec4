// Stand-in for the Unity engine: Shader (found by name) and Material (keeps every property it is given).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();

        /// <summary>Any name gives a shader object with that name (the same one each time).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (_found.TryGetValue(name, out var s) && s) return s;
            // Unity returns null for a name no shader has, but this stub makes and keeps a shader
            // for any name.
            s = new Shader { name = name };
            _found[name] = s;
            return s;
        }

        /// <summary>
        /// Fixed true here; in Unity it depends on whether the shader runs on the current graphics
        /// device.
        /// </summary>
        public bool isSupported => true;

        /// <summary>Stable id per property name (FNV-1a of the name).</summary>
        public static int PropertyToID(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        /// <summary>The properties a URP Lit-style shader has before anything is set.</summary>
        internal static readonly string[] DefaultProperties =
            { "_BaseColor", "_Color", "_BaseMap", "_MainTex", "_BumpMap", "_EmissionColor", "_Smoothness", "_Metallic", "_Cutoff" };
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, EmissiveIsBlack = 4 }

    public class Material : Object
    {
        readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        readonly Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        readonly HashSet<int> _props = new HashSet<int>();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            // Every material gets this same property list whatever its shader, unlike Unity, where
            // HasProperty reflects the properties the shader declares.
            foreach (var p in Shader.DefaultProperties) _props.Add(Shader.PropertyToID(p));
            SetColor("_BaseColor", Color.white);
            SetColor("_Color", Color.white);
            SetColor("_EmissionColor", Color.black);
            SetFloat("_Smoothness", 0.5f);
            SetFloat("_Cutoff", 0.5f);
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
            enableInstancing = source.enableInstancing;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public bool enableInstancing { get; set; }

        public Color color { get => GetColor("_BaseColor"); set { SetColor("_BaseColor", value); SetColor("_Color", value); } }

        public void CopyPropertiesFromMaterial(Material m)
        {
            foreach (var kv in m._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in m._floats) _floats[kv.Key] = kv.Value;
            foreach (var kv in m._vectors) _vectors[kv.Key] = kv.Value;
            foreach (var kv in m._textures) _textures[kv.Key] = kv.Value;
            _props.UnionWith(m._props);
            _keywords.UnionWith(m._keywords);
        }

        public bool HasProperty(string name) => _props.Contains(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => _props.Contains(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        /// <summary>
        /// Setting a property here also makes HasProperty true for it; in Unity, setting a property
        /// does not add it to the shader's properties.
        /// </summary>
        public void SetColor(int nameID, Color value) { _colors[nameID] = value; _props.Add(nameID); }
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out var c) ? c : new Color(0, 0, 0, 0);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) { _floats[nameID] = value; _props.Add(nameID); }
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out var f) ? f : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) { _vectors[nameID] = value; _props.Add(nameID); }

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) { _textures[nameID] = value; _props.Add(nameID); }
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => _textures.TryGetValue(nameID, out var t) ? t : null;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }
}
