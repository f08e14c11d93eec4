// Stand-in for the Unity engine: GameObject (components, activity, tag, layer, Find).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_adding;      // the GameObject a component being constructed belongs to

        internal readonly List<Component> m_components = new List<Component>(4);
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_activeInHierarchy = true;
        internal bool m_dontDestroyOnLoad;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = false;
            if (components != null) foreach (var t in components) if (t == typeof(RectTransform)) rect = true;
            m_transform = (Transform)Construct(rect ? typeof(RectTransform) : typeof(Transform));
            m_components.Add(m_transform);
            if (components != null)
                foreach (var t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        /// <summary>A GameObject for the cloner: no Transform yet.</summary>
        internal GameObject(string name, bool bare) { this.name = name; }

        internal Component Construct(Type t)
        {
            var prev = s_adding;
            s_adding = this;
            try { var c = (Component)Activator.CreateInstance(t, true); c.m_gameObject = this; return c; }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
            finally { s_adding = prev; }
        }

        public GameObject gameObject => this;
        public Transform transform => m_transform;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeInHierarchy;
        /// <summary>
        /// This stub keeps any int, whereas Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// This stub accepts any tag and turns null or empty into Untagged, whereas Unity throws
        /// when the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_tag == tag;

        // ---------- components ----------
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (componentType == typeof(Transform)) return m_transform;
            if (componentType == typeof(RectTransform))
            {
                if (m_transform is RectTransform r) return r;
                return ReplaceTransformWithRect();
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var c = Construct(componentType);
            m_components.Add(c);
            c.Refresh();   // Awake + OnEnable at once if the GameObject is active
            return c;
        }

        RectTransform ReplaceTransformWithRect()
        {
            var old = m_transform;
            var rt = (RectTransform)Construct(typeof(RectTransform));
            rt.CopyFrom(old);
            m_transform = rt;
            m_components[m_components.IndexOf(old)] = rt;
            old.m_children.Clear();
            old.m_parent = null;
            old.MarkDestroyed();
            return rt;
        }

        public T GetComponent<T>()
        {
            var list = m_components;
            for (int i = 0; i < list.Count; i++) if (list[i] is T t && !list[i].m_destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            var list = m_components;
            for (int i = 0; i < list.Count; i++) if (type.IsInstanceOfType(list[i]) && !list[i].m_destroyed) return list[i];
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in m_components) if (c.GetType().Name == type && !c.m_destroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components) if (c is T t && !c.m_destroyed) results.Add(t);
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !m_activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var ch in m_transform.m_children)
            {
                var r = ch.m_gameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !m_activeInHierarchy) return null;
            var own = GetComponent(type);
            if (own != null) return own;
            foreach (var ch in m_transform.m_children)
            {
                var r = ch.m_gameObject.GetComponentInChildren(type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); CollectChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            CollectChildren(includeInactive, l);
            return l.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }

        void CollectChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !m_activeInHierarchy) return;
            foreach (var c in m_components) if (c is T t && !c.m_destroyed) results.Add(t);
            foreach (var ch in m_transform.m_children) ch.m_gameObject.CollectChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                var g = t.m_gameObject;
                if (!includeInactive && !g.m_activeInHierarchy) continue;
                var c = g.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                var g = t.m_gameObject;
                if (!includeInactive && !g.m_activeInHierarchy) continue;
                var c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                var g = t.m_gameObject;
                if (!includeInactive && !g.m_activeInHierarchy) continue;
                foreach (var c in g.m_components) if (c is T x && !c.m_destroyed) l.Add(x);
            }
            return l.ToArray();
        }

        // ---------- activity ----------
        public void SetActive(bool value)
        {
            // On a destroyed GameObject this stub returns quietly, whereas Unity throws
            // MissingReferenceException.
            if (m_destroyed || m_activeSelf == value) return;
            m_activeSelf = value;
            UpdateActiveInHierarchy();
        }

        /// <summary>Recomputes activeInHierarchy after activeSelf or the parent changed, and tells components and children.</summary>
        internal void UpdateActiveInHierarchy()
        {
            if (m_destroyed) return;
            var p = m_transform.m_parent;
            bool now = m_activeSelf && (p == null || p.m_gameObject.m_activeInHierarchy);
            if (now == m_activeInHierarchy) return;
            m_activeInHierarchy = now;
            var comps = m_components.ToArray();
            foreach (var c in comps)
            {
                if (m_activeInHierarchy != now) return;   // changed again by a callback: that call finished the job
                c.Refresh();
            }
            foreach (var ch in m_transform.m_children.ToArray())
            {
                if (m_activeInHierarchy != now) return;
                ch.m_gameObject.UpdateActiveInHierarchy();
            }
        }

        // ---------- destruction ----------
        internal void DestroyHierarchyNow()
        {
            if (m_destroyed || m_destroying) return;
            var all = new List<GameObject>();
            Collect(all);
            foreach (var g in all) g.m_destroying = true;
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray()) { try { c.DisableForDestroy(); } catch (Exception e) { Engine.ReportException(e); } }
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray()) { try { c.SendDestroy(); } catch (Exception e) { Engine.ReportException(e); } }
            var parent = m_transform.m_parent;
            if (parent != null && !parent.m_gameObject.m_destroying)
            {
                parent.m_children.Remove(m_transform);
                m_transform.m_parent = null;
            }
            foreach (var g in all)
            {
                foreach (var c in g.m_components.ToArray()) c.MarkDestroyed();
                g.m_activeInHierarchy = false;
                g.MarkDestroyed();
            }
        }

        void Collect(List<GameObject> all)
        {
            if (m_destroyed) return;
            all.Add(this);
            foreach (var ch in m_transform.m_children) ch.m_gameObject.Collect(all);
        }

        // ---------- messages ----------
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) any |= CallByName(mb, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored: every call passes DontRequireReceiver, so no error
            // is logged when nothing receives the message, unlike Unity with RequireReceiver.
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (var ch in m_transform.m_children.ToArray())
                if (ch.m_gameObject.m_activeInHierarchy) ch.m_gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        static bool CallByName(MonoBehaviour mb, string name, object value)
        {
            var mi = MonoBehaviour.MessageTable.FindMethod(mb.GetType(), name, Type.EmptyTypes);
            object[] args = null;
            if (mi == null && value != null) { mi = MonoBehaviour.MessageTable.FindMethod(mb.GetType(), name, new[] { value.GetType() }); args = new[] { value }; }
            if (mi == null) return false;
            try { mi.Invoke(mb, args); } catch (Exception e) { Engine.ReportException(e); }
            return true;
        }

        // ---------- find ----------
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] path = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (path.Length == 0) return null;
            bool fromRoot = name.StartsWith("/");
            string last = path[path.Length - 1];
            var found = Registry.GameObjects(g =>
            {
                if (!g.m_activeInHierarchy || g.name != last) return false;
                var t = g.m_transform;
                for (int i = path.Length - 2; i >= 0; i--)
                {
                    t = t.m_parent;
                    if (t == null || t.m_gameObject.name != path[i]) return false;
                }
                return !fromRoot || t.m_parent == null;
            }, true);
            return found.Count > 0 ? found[0] : null;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
