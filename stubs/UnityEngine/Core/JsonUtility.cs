// Stand-in for the Unity engine: JsonUtility, handed on to System.Text.Json with public fields (and [SerializeField] ones) like Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_compact = MakeOptions(false);
        static readonly JsonSerializerOptions s_pretty = MakeOptions(true);

        static JsonSerializerOptions MakeOptions(bool pretty)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(FieldsOnly);
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = pretty,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver,
            };
        }

        /// <summary>Unity serializes fields, not properties: public ones without [NonSerialized], and private ones with [SerializeField].</summary>
        static void FieldsOnly(JsonTypeInfo ti)
        {
            // Types that are not plain objects are left as they are, so dictionaries are written
            // and read here, while Unity's JsonUtility skips them; nested custom classes also need
            // no [Serializable] attribute here, which Unity requires.
            if (ti.Kind != JsonTypeInfoKind.Object) return;
            for (int i = ti.Properties.Count - 1; i >= 0; i--)
            {
                if (!(ti.Properties[i].AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsStatic) ti.Properties.RemoveAt(i);
            }
            for (var t = ti.Type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = o => f.GetValue(o);
                    p.Set = (o, v) => f.SetValue(o, v);
                    ti.Properties.Add(p);
                }
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_pretty : s_compact);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            try { return JsonSerializer.Deserialize(json, type, s_compact); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
