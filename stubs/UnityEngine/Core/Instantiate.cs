// Stand-in for the Unity engine: cloning a GameObject hierarchy for Object.Instantiate (fields copied memberwise).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject CloneGameObject(GameObject src, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
            => CloneGameObject(src, parent, worldStays, pos, rot, null, out _);

        internal static GameObject CloneGameObject(GameObject src, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot,
                                                   Component wanted, out Component mapped)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            bool rootActive = src.m_activeSelf;
            var root = Build(src, null, map, pairs);

            // copy the fields now that every object of the clone exists, so references inside the hierarchy can be remapped
            foreach (var (from, to) in pairs) CopyFields(from, to, map);

            // place the root (still asleep)
            root.m_activeSelf = false;
            var srcT = src.m_transform;
            var t = root.m_transform;
            if (pos.HasValue) { t.localPosition = pos.Value; t.localRotation = rot ?? Quaternion.identity; }
            else if (parent == null || worldStays) { t.localPosition = srcT.position; t.localRotation = srcT.rotation; }
            if (parent != null) t.SetParent(parent, pos.HasValue || worldStays);

            // wake it up: Awake/OnEnable down the hierarchy
            root.SetActive(rootActive);

            mapped = wanted != null && map.TryGetValue(wanted, out var m) ? (Component)m : null;
            return root;
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(parent == null ? src.name + "(Clone)" : src.name, true);
            go.m_activeSelf = src.m_activeSelf;
            go.m_activeInHierarchy = false;          // nothing wakes up until the whole clone is made
            go.tag = src.tag; go.layer = src.layer; go.hideFlags = src.hideFlags;
            map[src] = go;
            var st = src.m_transform;
            var t = (Transform)go.Construct(st.GetType());
            go.m_transform = t;
            go.m_components.Add(t);
            map[st] = t;
            t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
            if (st is RectTransform srt) ((RectTransform)t).CopyRect(srt);
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = go.Construct(c.GetType());
                go.m_components.Add(nc);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var ch in st.m_children)
                if (!ch.m_destroyed) Build(ch.m_gameObject, t, map, pairs);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).m_enabled = fb.m_enabled;
            foreach (var f in FieldsOf(from.GetType()))
            {
                // Every non-readonly instance field is copied by reference, private or not, and
                // only Object and Object[] values are remapped into the clone, so a List or a
                // plain class instance stays shared with the original, unlike Unity, which copies
                // serialized fields through serialization into new instances.
                object v = f.GetValue(from);
                if (v is Object o) { if (map.TryGetValue(o, out var n)) v = n; }
                else if (v is Object[] arr && arr.GetType().GetElementType() is Type et)
                {
                    var copy = (Object[])Array.CreateInstance(et, arr.Length);
                    for (int i = 0; i < arr.Length; i++) copy[i] = arr[i] != null && map.TryGetValue(arr[i], out var n2) ? n2 : arr[i];
                    v = copy;
                }
                f.SetValue(to, v);
            }
        }

        /// <summary>Instance fields of the component's own types (below Component/Behaviour/MonoBehaviour).</summary>
        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsLiteral) list.Add(f);
                fs = list.ToArray();
                s_fields[type] = fs;
                return fs;
            }
        }
    }
}
