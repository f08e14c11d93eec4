// Stand-in for the Unity engine: Component and Behaviour (enabled state, lifecycle hooks for engine components).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_live;          // active in hierarchy (and enabled): registered in the engine's per-frame lists
        internal int[] m_slots;        // positions in the engine's per-frame lists

        public Component()
        {
            m_gameObject = GameObject.s_adding;   // set while AddComponent constructs us
        }

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public override string name
        {
            get => m_gameObject != null ? m_gameObject.name : base.name;
            set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
        }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        /// <summary>Once a frame, after Update, for engine components whose type overrides it (active and enabled).</summary>
        internal virtual void EngineUpdate() { }
        /// <summary>Each fixed step, after MonoBehaviour.FixedUpdate, for engine components whose type overrides it.</summary>
        internal virtual void EngineFixedUpdate() { }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public Component GetComponent(string type) => m_gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_gameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_gameObject.GetComponentsInChildren(includeInactive, result);
        public void GetComponentsInChildren<T>(List<T> result) => m_gameObject.GetComponentsInChildren(false, result);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => m_gameObject.GetComponentInParent(type, includeInactive);
        /// <summary>
        /// Unity also has a list-filling GetComponentsInParent&lt;T&gt;(bool, List&lt;T&gt;) and a
        /// Type-based GetComponentsInParent; neither has a counterpart here.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => m_gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => m_gameObject.BroadcastMessage(methodName, parameter, options);

        // ---------- lifecycle (core) ----------

        internal bool ShouldBeLive()
        {
            if (m_gameObject == null || m_destroying || m_destroyed || !m_gameObject.m_activeInHierarchy) return false;
            return !(this is Behaviour b) || b.m_enabled;
        }

        /// <summary>Brings the component's state in line with its GameObject's activity and its enabled flag:
        /// Awake on first activation, OnEnable/OnDisable and the per-frame lists.</summary>
        internal void Refresh()
        {
            if (m_gameObject == null || m_destroyed || m_destroying) return;
            var mb = this as MonoBehaviour;
            if (mb != null && !mb.m_awoken && m_gameObject.m_activeInHierarchy)
            {
                mb.m_awoken = true;
                mb.Send(MonoBehaviour.Msg.Awake);
                if (m_destroyed || m_destroying) return;
            }
            bool should = ShouldBeLive();
            if (should == m_live) return;
            m_live = should;
            if (should)
            {
                Engine.RegisterLive(this);
                if (mb != null) mb.Send(MonoBehaviour.Msg.OnEnable);
            }
            else
            {
                Engine.UnregisterLive(this);
                if (mb != null)
                {
                    if (!m_gameObject.m_activeInHierarchy) mb.StopAllCoroutines();
                    mb.Send(MonoBehaviour.Msg.OnDisable);
                }
            }
        }

        /// <summary>First half of destruction: OnDisable, unregister.</summary>
        internal void DisableForDestroy()
        {
            m_destroying = true;
            if (!m_live) return;
            m_live = false;
            Engine.UnregisterLive(this);
            if (this is MonoBehaviour mb) mb.Send(MonoBehaviour.Msg.OnDisable);
        }

        /// <summary>Second half: OnDestroy (if awoken), coroutines and invokes stopped.</summary>
        internal void SendDestroy()
        {
            if (this is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                Engine.CancelInvokes(mb, null);
                if (mb.m_awoken) mb.Send(MonoBehaviour.Msg.OnDestroy);
            }
        }

        internal void DestroyComponentNow()
        {
            if (m_destroyed || m_destroying) return;
            DisableForDestroy();
            SendDestroy();
            m_gameObject?.m_components.Remove(this);
            MarkDestroyed();
        }
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                Refresh();
            }
        }

        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.m_activeInHierarchy && !m_destroyed;
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
