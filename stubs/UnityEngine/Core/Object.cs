// Stand-in for the Unity engine: Object, the base of everything the engine owns (ids, destruction, Instantiate, Find*).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Only None is defined in this stub, unlike Unity, whose HideFlags has further flags.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0 }

    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public partial class Object
    {
        static int s_nextId;
        internal int m_id;
        internal bool m_destroyed;      // really destroyed: compares equal to null
        internal bool m_destroying;     // OnDisable/OnDestroy running or queued for the end of the frame
        string m_name = "";

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            m_id = Interlocked.Increment(ref s_nextId);
            Registry.Add(this);
        }

        public virtual string name { get => m_name; set => m_name = value ?? ""; }

        public override int GetHashCode() => m_id;
        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_destroyed;
        }
        public override string ToString() => m_destroyed ? "null" : name + " (" + GetType().FullName + ")";

        /// <summary>Called by core when the Object is really destroyed (after OnDestroy), so a subsystem can unregister.</summary>
        protected internal virtual void OnEngineDestroy() { }

        static bool IsNull(Object o) => (object)o == null || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---------- destruction ----------
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead."); return; }
            if (t > 0f) Engine.QueueDestroy(obj, Time.time + t);
            else Engine.QueueDestroy(obj, -1f);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// The allowDestroyingAssets argument is ignored here and everything is destroyed at once,
        /// unlike Unity, which refuses to destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead."); return; }
            DestroyNow(obj);
        }

        /// <summary>Destroys at once: a GameObject with its hierarchy, a component, or a plain object.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyHierarchyNow();
            else if (obj is Component c) c.DestroyComponentNow();
            else obj.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            if (m_destroyed) return;
            m_destroying = true;
            m_destroyed = true;
            Registry.Remove(this);
            try { OnEngineDestroy(); } catch (Exception e) { Debug.LogException(e); }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        // ---------- Instantiate ----------
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false, null, null);

        static Object CloneObject(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return Cloner.CloneGameObject(go, parent, worldStays, pos, rot);
            if (original is Component c)
            {
                var cloneGo = Cloner.CloneGameObject(c.gameObject, parent, worldStays, pos, rot, c, out Component mapped);
                return mapped ?? (Object)cloneGo;
            }
            // A plain Object that is neither a GameObject nor a Component is cloned shallowly with
            // MemberwiseClone, so its reference-type fields stay shared with the original, unlike
            // Unity, which copies its serialized data into the clone.
            var copy = (Object)original.MemberwiseClone();
            copy.m_id = Interlocked.Increment(ref s_nextId);
            copy.m_destroyed = false; copy.m_destroying = false;
            copy.m_name = original.m_name + "(Clone)";
            Registry.Add(copy);
            return copy;
        }

        // ---------- Find ----------
        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)Registry.FindOne(typeof(T), findObjectsInactive == FindObjectsInactive.Include, false);

        public static T[] FindObjectsByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var list = Registry.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, sortMode == FindObjectsSortMode.InstanceID);
            var arr = new T[list.Count];
            for (int i = 0; i < arr.Length; i++) arr[i] = (T)list[i];
            return arr;
        }

        /// <summary>Live objects, kept per exact type; Find* scan the sets of the types assignable to the asked one.</summary>
        internal static class Registry
        {
            internal static readonly object Lock = new object();
            static readonly Dictionary<Type, HashSet<Object>> s_byType = new Dictionary<Type, HashSet<Object>>();
            static readonly Dictionary<Type, List<HashSet<Object>>> s_assignable = new Dictionary<Type, List<HashSet<Object>>>();

            internal static void Add(Object o)
            {
                lock (Lock)
                {
                    var t = o.GetType();
                    if (!s_byType.TryGetValue(t, out var set))
                    {
                        set = new HashSet<Object>(ReferenceEqualityComparer.Instance);
                        s_byType[t] = set;
                        foreach (var kv in s_assignable)
                            if (kv.Key.IsAssignableFrom(t)) kv.Value.Add(set);
                    }
                    set.Add(o);
                }
            }

            internal static void Remove(Object o)
            {
                lock (Lock)
                {
                    if (s_byType.TryGetValue(o.GetType(), out var set)) set.Remove(o);
                }
            }

            static List<HashSet<Object>> SetsFor(Type type)
            {
                if (!s_assignable.TryGetValue(type, out var sets))
                {
                    sets = new List<HashSet<Object>>();
                    foreach (var kv in s_byType)
                        if (type.IsAssignableFrom(kv.Key)) sets.Add(kv.Value);
                    s_assignable[type] = sets;
                }
                return sets;
            }

            internal static bool Passes(Object o, bool includeInactive)
            {
                if (o.m_destroyed) return false;
                if (includeInactive) return true;
                if (o is GameObject g) return g.m_activeInHierarchy;
                if (o is Component c) return c.m_gameObject != null && c.m_gameObject.m_activeInHierarchy;
                return true;
            }

            internal static Object FindOne(Type type, bool includeInactive, bool lowestId)
            {
                lock (Lock)
                {
                    Object best = null;
                    foreach (var set in SetsFor(type))
                        foreach (var o in set)
                        {
                            if (!Passes(o, includeInactive)) continue;
                            if (!lowestId) return o;
                            if (best == null || o.m_id < best.m_id) best = o;
                        }
                    return best;
                }
            }

            internal static List<Object> FindAll(Type type, bool includeInactive, bool sort)
            {
                var list = new List<Object>();
                lock (Lock)
                {
                    foreach (var set in SetsFor(type))
                        foreach (var o in set)
                            if (Passes(o, includeInactive)) list.Add(o);
                }
                if (sort) list.Sort((a, b) => a.m_id.CompareTo(b.m_id));
                return list;
            }

            /// <summary>Every live object of the type (active or not), as a snapshot.</summary>
            internal static List<T> All<T>() where T : Object
            {
                var list = new List<T>();
                lock (Lock)
                {
                    foreach (var set in SetsFor(typeof(T)))
                        foreach (var o in set) if (!o.m_destroyed) list.Add((T)o);
                }
                return list;
            }

            /// <summary>The live GameObjects passing the test, scanned in place (the test must not touch the registry).</summary>
            internal static List<GameObject> GameObjects(Func<GameObject, bool> test, bool firstOnly)
            {
                var list = new List<GameObject>();
                lock (Lock)
                {
                    if (!s_byType.TryGetValue(typeof(GameObject), out var set)) return list;
                    foreach (var o in set)
                    {
                        var g = (GameObject)o;
                        if (g.m_destroyed || !test(g)) continue;
                        if (firstOnly && list.Count > 0) { if (g.m_id < list[0].m_id) list[0] = g; }
                        else list.Add(g);
                    }
                }
                return list;
            }
        }
    }
}
