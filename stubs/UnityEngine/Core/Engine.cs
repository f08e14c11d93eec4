// Stand-in for the Unity engine: the entry that runs it (scenes, frames, the per-frame lists of live behaviours).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        // ---------- scenes ----------
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static string s_pendingScene;

        /// <summary>The scene loaded last (null before the first load).</summary>
        public static string SceneName { get; private set; }
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }
        public static int ExitCode { get; internal set; }
        /// <summary>When true, an exception thrown by game code in a message or coroutine is thrown on out of Frame
        /// instead of being logged (Unity logs it and goes on).</summary>
        public static bool ThrowExceptions { get; set; }
        /// <summary>Errors and exceptions logged since the last Reset, and the last of them.</summary>
        public static int ErrorCount { get; private set; }
        public static string LastError { get; private set; }

        public static void RegisterScene(string name, Action build)
        {
            if (name == null || build == null) throw new ArgumentNullException(name == null ? nameof(name) : nameof(build));
            s_scenes[name] = build;
        }

        internal static bool HasScene(string name) => name != null && s_scenes.ContainsKey(name);
        internal static void RequestSceneLoad(string name) { s_pendingScene = name; }

        /// <summary>Loads a registered scene now: every object not kept by DontDestroyOnLoad is destroyed, then the scene's factory runs.</summary>
        public static void LoadScene(string name)
        {
            if (!s_scenes.TryGetValue(name ?? "", out var build)) throw new ArgumentException("Scene '" + name + "' is not registered with Engine.RegisterScene.");
            foreach (var g in Object.Registry.All<GameObject>())
                if (!g.m_destroyed && g.m_transform != null && g.m_transform.m_parent == null && !g.m_dontDestroyOnLoad)
                    Object.DestroyNow(g);
            SceneName = name;
            try { build(); }
            catch (Exception e) { ReportException(e); }
            SceneManager.RaiseSceneLoaded(name);
        }

        // ---------- running ----------
        static bool s_inFrame;
        static double s_fixedAccumulator;

        public static void Run(int frames, float dt)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Frame(dt);
        }

        public static void RunSeconds(float seconds, float dt)
        {
            if (dt <= 0f) throw new ArgumentOutOfRangeException(nameof(dt));
            Run((int)Math.Ceiling(seconds / dt - 1e-4), dt);
        }

        /// <summary>Runs one frame of dt seconds (real time; deltaTime is it capped at maximumDeltaTime and scaled by timeScale).</summary>
        public static void Frame(float dt)
        {
            if (s_inFrame) throw new InvalidOperationException("Engine.Frame called from inside a frame.");
            s_inFrame = true;
            try
            {
                InputSystem.InputState.BeginFrame();

                // time
                float udt = dt > 0f ? dt : 0f;
                Time.s_frameCount++;
                Time.s_unscaledDeltaTime = udt;
                Time.s_unscaledTime += udt;
                Time.s_realtime += udt;
                float sdt = Math.Min(udt, Time.maximumDeltaTime) * Time.timeScale;
                Time.s_deltaTime = sdt;
                Time.s_time += sdt;
                Time.s_smoothDeltaTime += (sdt - Time.s_smoothDeltaTime) * 0.2f;

                RunStarts();

                // fixed steps
                s_fixedAccumulator += sdt;
                float fdt = Time.fixedDeltaTime;
                while (s_fixedAccumulator >= fdt - 1e-6)
                {
                    s_fixedAccumulator -= fdt;
                    Time.s_fixedTime += fdt;
                    Time.s_inFixedStep = true;
                    try
                    {
                        RunMessage(s_fixedUpdate, MonoBehaviour.Msg.FixedUpdate);
                        RunEngine(s_engineFixedUpdate, true);
                    }
                    finally { Time.s_inFixedStep = false; }
                }

                RunStarts();
                RunMessage(s_update, MonoBehaviour.Msg.Update);
                RunEngine(s_engineUpdate, false);
                RunCoroutines(false);
                RunInvokes();
                RunMessage(s_lateUpdate, MonoBehaviour.Msg.LateUpdate);

                GUI.BeginFrame();
                try { RunMessage(s_onGUI, MonoBehaviour.Msg.OnGUI); }
                finally { GUI.EndFrame(); }

                // end of frame
                RunCoroutines(true);
                // Queued destroys are carried out only here, after OnGUI and the end-of-frame
                // coroutines, so an object passed to Destroy earlier in the frame still takes part
                // in both. Unity destroys such objects after the Update loop and before rendering,
                // which comes ahead of both.
                ProcessDestroys();
                if (s_pendingScene != null)
                {
                    string name = s_pendingScene;
                    s_pendingScene = null;
                    LoadScene(name);
                }
                InputSystem.InputState.EndFrame();
            }
            finally { s_inFrame = false; }
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too), forgets queued work and resets Time; scenes stay registered.</summary>
        public static void Reset()
        {
            s_inFrame = false;
            Time.s_inFixedStep = false;
            foreach (var g in Object.Registry.All<GameObject>())
                if (!g.m_destroyed && g.m_transform != null && g.m_transform.m_parent == null)
                    try { Object.DestroyNow(g); } catch (Exception e) { Debug.LogException(e); }
            foreach (var o in Object.Registry.All<Object>())
                try { Object.DestroyNow(o); } catch (Exception e) { Debug.LogException(e); }
            s_update.Clear(); s_lateUpdate.Clear(); s_fixedUpdate.Clear(); s_onGUI.Clear();
            s_engineUpdate.Clear(); s_engineFixedUpdate.Clear();
            s_start.Clear(); s_coroutines.Clear(); s_invokes.Clear();
            s_destroyQueue.Clear(); s_queued.Clear(); s_delayed.Clear();
            s_pendingScene = null;
            s_fixedAccumulator = 0;
            SceneName = null; QuitRequested = false; ExitCode = 0;
            ErrorCount = 0; LastError = null;
            Time.Reset(); Cursor.Reset(); Screen.Reset();
            Application.targetFrameRate = -1;
            PlayerPrefs.Flush();
            ResetInput(); ResetUi(); ResetRendering(); ResetPhysics();
        }

        // Other folders may implement these to clear their own static state on Reset.
        static partial void ResetInput();
        static partial void ResetUi();
        static partial void ResetRendering();
        static partial void ResetPhysics();

        /// <summary>Sends OnApplicationPause(paused) to every awake behaviour, as when the app goes to or comes from the background.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var mb in Object.Registry.All<MonoBehaviour>())
                if (mb.m_awoken && !mb.m_destroyed && mb.m_gameObject.m_activeInHierarchy) mb.SendBool("OnApplicationPause", paused);
        }

        /// <summary>Sends OnApplicationFocus(focus) to every awake behaviour.</summary>
        public static void ApplicationFocus(bool focus)
        {
            foreach (var mb in Object.Registry.All<MonoBehaviour>())
                if (mb.m_awoken && !mb.m_destroyed && mb.m_gameObject.m_activeInHierarchy) mb.SendBool("OnApplicationFocus", focus);
        }

        internal static void SendQuit()
        {
            foreach (var mb in Object.Registry.All<MonoBehaviour>())
                if (mb.m_awoken && !mb.m_destroyed && mb.m_gameObject.m_activeInHierarchy) mb.Send(MonoBehaviour.Msg.OnApplicationQuit);
            Application.RaiseQuitting();
            PlayerPrefs.Flush();
        }

        // ---------- errors ----------
        internal static void ReportException(Exception e)
        {
            while (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Debug.LogException(e);
            if (ThrowExceptions) ExceptionDispatchInfo.Capture(e).Throw();
        }

        static readonly object s_logLock = new object();
        internal static void Logged(LogType type, string text)
        {
            if (type == LogType.Log || type == LogType.Warning) return;
            lock (s_logLock) { ErrorCount++; LastError = text; }
        }

        // ---------- per-frame lists ----------
        /// <summary>Components in enable order; removal leaves a hole that is squeezed out before the next pass.</summary>
        sealed class LiveList
        {
            internal readonly List<Component> items = new List<Component>();
            readonly int m_k;
            int m_holes;
            internal LiveList(int k) { m_k = k; }
            internal void Add(Component c) { c.m_slots[m_k] = items.Count; items.Add(c); }
            internal void Remove(Component c)
            {
                int s = c.m_slots[m_k];
                if (s < 0) return;
                if (s < items.Count && ReferenceEquals(items[s], c)) { items[s] = null; m_holes++; }
                c.m_slots[m_k] = -1;
            }
            internal void Compact()
            {
                if (m_holes == 0) return;
                int j = 0;
                for (int i = 0; i < items.Count; i++)
                {
                    var c = items[i];
                    if (c == null) continue;
                    c.m_slots[m_k] = j;
                    items[j++] = c;
                }
                items.RemoveRange(j, items.Count - j);
                m_holes = 0;
            }
            internal void Clear() { foreach (var c in items) if ((object)c != null) c.m_slots[m_k] = -1; items.Clear(); m_holes = 0; }
        }

        static readonly LiveList s_update = new LiveList(0), s_lateUpdate = new LiveList(1), s_fixedUpdate = new LiveList(2),
                                 s_onGUI = new LiveList(3), s_engineUpdate = new LiveList(4), s_engineFixedUpdate = new LiveList(5);
        static readonly List<MonoBehaviour> s_start = new List<MonoBehaviour>();
        static readonly Dictionary<System.Type, (bool update, bool fixedUpdate)> s_engineOverrides = new Dictionary<System.Type, (bool, bool)>();

        static (bool update, bool fixedUpdate) EngineOverrides(System.Type t)
        {
            if (s_engineOverrides.TryGetValue(t, out var r)) return r;
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            r = (t.GetMethod(nameof(Component.EngineUpdate), F, null, System.Type.EmptyTypes, null)?.DeclaringType != typeof(Component),
                 t.GetMethod(nameof(Component.EngineFixedUpdate), F, null, System.Type.EmptyTypes, null)?.DeclaringType != typeof(Component));
            s_engineOverrides[t] = r;
            return r;
        }

        internal static void RegisterLive(Component c)
        {
            c.m_slots ??= new[] { -1, -1, -1, -1, -1, -1 };
            if (c is MonoBehaviour mb)
            {
                if (mb.Has(MonoBehaviour.Msg.Update)) s_update.Add(c);
                if (mb.Has(MonoBehaviour.Msg.LateUpdate)) s_lateUpdate.Add(c);
                if (mb.Has(MonoBehaviour.Msg.FixedUpdate)) s_fixedUpdate.Add(c);
                if (mb.Has(MonoBehaviour.Msg.OnGUI)) s_onGUI.Add(c);
                if (!mb.m_started && !mb.m_startQueued) { mb.m_startQueued = true; s_start.Add(mb); }
            }
            var (u, f) = EngineOverrides(c.GetType());
            if (u) s_engineUpdate.Add(c);
            if (f) s_engineFixedUpdate.Add(c);
        }

        internal static void UnregisterLive(Component c)
        {
            if (c.m_slots == null) return;
            s_update.Remove(c); s_lateUpdate.Remove(c); s_fixedUpdate.Remove(c); s_onGUI.Remove(c);
            s_engineUpdate.Remove(c); s_engineFixedUpdate.Remove(c);
        }

        static void RunStarts()
        {
            for (int round = 0; round < 100 && s_start.Count > 0; round++)
            {
                var batch = s_start.ToArray();
                s_start.Clear();
                foreach (var mb in batch)
                {
                    mb.m_startQueued = false;
                    if (mb.m_started || !mb.m_live || mb.m_destroyed) continue;
                    mb.m_started = true;
                    mb.Send(MonoBehaviour.Msg.Start);
                }
            }
        }

        static void RunMessage(LiveList list, MonoBehaviour.Msg msg)
        {
            list.Compact();
            var items = list.items;
            int n = items.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = (MonoBehaviour)items[i];
                if ((object)mb == null || !mb.m_started) continue;
                mb.Send(msg);
            }
        }

        static void RunEngine(LiveList list, bool fixedStep)
        {
            list.Compact();
            var items = list.items;
            int n = items.Count;
            for (int i = 0; i < n; i++)
            {
                var c = items[i];
                if ((object)c == null) continue;
                try { if (fixedStep) c.EngineFixedUpdate(); else c.EngineUpdate(); }
                catch (Exception e) { ReportException(e); }
            }
        }

        // ---------- coroutines ----------
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static void AddCoroutine(Coroutine co) => s_coroutines.Add(co);

        static void RunCoroutines(bool endOfFrame)
        {
            int n = s_coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var co = s_coroutines[i];
                if (co.m_done) continue;
                var o = co.m_owner;
                if (o.m_destroyed || o.m_destroying || o.m_gameObject == null || !o.m_gameObject.m_activeInHierarchy) { co.Stop(); continue; }
                if (co.Ready(endOfFrame)) co.Advance();
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // ---------- Invoke ----------
        sealed class InvokeEntry
        {
            public MonoBehaviour owner; public string name; public MethodInfo method;
            public double due; public bool cancelled;
        }
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly Dictionary<(System.Type, string), MethodInfo> s_invokeMethods = new Dictionary<(System.Type, string), MethodInfo>();

        internal static void AddInvoke(MonoBehaviour mb, string methodName, float time)
        {
            var key = (mb.GetType(), methodName);
            if (!s_invokeMethods.TryGetValue(key, out var mi))
            {
                mi = MonoBehaviour.MessageTable.FindMethod(mb.GetType(), methodName, System.Type.EmptyTypes);
                s_invokeMethods[key] = mi;
            }
            if (mi == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + methodName + " couldn't be called."); return; }
            s_invokes.Add(new InvokeEntry { owner = mb, name = methodName, method = mi, due = Time.timeAsDouble + Math.Max(0f, time) });
        }

        internal static void CancelInvokes(MonoBehaviour mb, string name)
        {
            foreach (var e in s_invokes)
                if (ReferenceEquals(e.owner, mb) && (name == null || e.name == name)) e.cancelled = true;
        }

        static void RunInvokes()
        {
            double now = Time.timeAsDouble;
            int n = s_invokes.Count;
            for (int i = 0; i < n; i++)
            {
                var e = s_invokes[i];
                if (e.cancelled) continue;
                if (e.owner.m_destroyed || e.owner.m_destroying) { e.cancelled = true; continue; }
                if (e.due > now) continue;
                e.cancelled = true;
                try { e.method.Invoke(e.owner, null); }
                catch (Exception ex) { ReportException(ex); }
            }
            s_invokes.RemoveAll(e => e.cancelled);
        }

        // ---------- destruction ----------
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly HashSet<Object> s_queued = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly List<(Object obj, double at)> s_delayed = new List<(Object, double)>();

        internal static void QueueDestroy(Object obj, double at)
        {
            if (at < 0) { if (s_queued.Add(obj)) s_destroyQueue.Add(obj); }
            else s_delayed.Add((obj, at));
        }

        static void ProcessDestroys()
        {
            if (s_delayed.Count > 0)
            {
                double now = Time.timeAsDouble;
                for (int i = s_delayed.Count - 1; i >= 0; i--)
                {
                    var (obj, at) = s_delayed[i];
                    if (obj.m_destroyed) { s_delayed.RemoveAt(i); continue; }
                    if (at <= now) { s_delayed.RemoveAt(i); QueueDestroy(obj, -1f); }
                }
            }
            for (int round = 0; round < 100 && s_destroyQueue.Count > 0; round++)
            {
                var batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                s_queued.Clear();
                foreach (var o in batch)
                {
                    try { Object.DestroyNow(o); }
                    catch (Exception e) { ReportException(e); }
                }
            }
        }
    }
}
