// Stand-in for the Unity engine: MonoBehaviour (messages found by reflection and cached per type, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_startQueued;
        internal List<Coroutine> m_coroutines;
        internal MessageTable m_msgs;

        public MonoBehaviour() { m_msgs = MessageTable.For(GetType()); }

        /// <summary>
        /// MessageTable looks up only these messages plus OnApplicationPause and
        /// OnApplicationFocus, while Unity also sends others, such as OnValidate and collision or
        /// trigger messages.
        /// </summary>
        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit, Count }

        /// <summary>Calls a parameterless message if the type has it; exceptions are logged as Unity does.</summary>
        internal void Send(Msg m)
        {
            var a = m_msgs.actions[(int)m];
            if (a == null) return;
            try
            {
                object r = a(this);
                if (r is IEnumerator e && m == Msg.Start && m_gameObject != null && m_gameObject.m_activeInHierarchy) StartCoroutine(e);
            }
            catch (Exception ex) { Engine.ReportException(ex); }
        }

        internal bool Has(Msg m) => m_msgs.actions[(int)m] != null;

        internal void SendBool(string name, bool value)
        {
            var a = name == "OnApplicationPause" ? m_msgs.onPause : m_msgs.onFocus;
            if (a == null) return;
            try { a(this, value); } catch (Exception ex) { Engine.ReportException(ex); }
        }

        // ---------- coroutines ----------
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || m_gameObject == null || !m_gameObject.m_activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            (m_coroutines ??= new List<Coroutine>()).Add(co);
            Engine.AddCoroutine(co);
            co.Advance();
            return co;
        }

        public void StopAllCoroutines()
        {
            if (m_coroutines == null || m_coroutines.Count == 0) return;
            foreach (var co in m_coroutines.ToArray()) co.Stop();
            m_coroutines.Clear();
        }

        // ---------- Invoke ----------
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
        public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);

        /// <summary>The messages a MonoBehaviour type has, found once by name (private or public, inherited).</summary>
        internal sealed class MessageTable
        {
            static readonly Dictionary<Type, MessageTable> s_cache = new Dictionary<Type, MessageTable>();
            internal readonly Func<MonoBehaviour, object>[] actions = new Func<MonoBehaviour, object>[(int)Msg.Count];
            internal Action<MonoBehaviour, bool> onPause, onFocus;

            internal static MessageTable For(Type t)
            {
                lock (s_cache)
                {
                    if (s_cache.TryGetValue(t, out var m)) return m;
                    m = new MessageTable();
                    for (int i = 0; i < (int)Msg.Count; i++)
                    {
                        var mi = FindMethod(t, ((Msg)i).ToString(), Type.EmptyTypes);
                        if (mi != null) m.actions[i] = MakeCall(mi);
                    }
                    m.onPause = MakeBoolCall(FindMethod(t, "OnApplicationPause", new[] { typeof(bool) }));
                    m.onFocus = MakeBoolCall(FindMethod(t, "OnApplicationFocus", new[] { typeof(bool) }));
                    s_cache[t] = m;
                    return m;
                }
            }

            internal static MethodInfo FindMethod(Type t, string name, Type[] args)
            {
                const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    var mi = t.GetMethod(name, F, null, args, null);
                    if (mi != null && !mi.IsGenericMethodDefinition) return mi;
                }
                return null;
            }

            static Func<MonoBehaviour, object> MakeCall(MethodInfo mi)
            {
                try
                {
                    var g = typeof(MessageTable).GetMethod(mi.ReturnType == typeof(void) ? nameof(WrapVoid) : nameof(WrapFunc), BindingFlags.NonPublic | BindingFlags.Static);
                    return (Func<MonoBehaviour, object>)g.MakeGenericMethod(mi.DeclaringType, mi.ReturnType == typeof(void) ? typeof(object) : mi.ReturnType).Invoke(null, new object[] { mi });
                }
                catch (Exception)
                {
                    return mb => mi.Invoke(mb, null);
                }
            }

            static Func<MonoBehaviour, object> WrapVoid<T, R>(MethodInfo mi) where T : MonoBehaviour
            {
                var d = (Action<T>)mi.CreateDelegate(typeof(Action<T>));
                return mb => { d((T)mb); return null; };
            }

            static Func<MonoBehaviour, object> WrapFunc<T, R>(MethodInfo mi) where T : MonoBehaviour
            {
                var d = (Func<T, R>)mi.CreateDelegate(typeof(Func<T, R>));
                return mb => d((T)mb);
            }

            static Action<MonoBehaviour, bool> MakeBoolCall(MethodInfo mi)
            {
                if (mi == null) return null;
                return (mb, v) => mi.Invoke(mb, new object[] { v });
            }
        }
    }
}
