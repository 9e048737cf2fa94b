// Stand-in for the Unity engine (UnityEngine): the player loop (lifecycle messages found by reflection, coroutines,
// Invoke, deferred Destroy, scene loading) and EngineHost, the stand-in-only class through which a host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static void RegisterScene(string sceneName, Action build) => SceneManagement.SceneManager.Register(sceneName, build);
        public static GameObject CreatePrefab(string name) => new GameObject(name) { asset = true, content = true };
        public static void Frame() => PlayerLoop.Frame();
        public static void Wait(float seconds)
        {
            var sw = Stopwatch.StartNew();
            do PlayerLoop.Frame(); while (sw.Elapsed.TotalSeconds < seconds);
        }
        public static bool RunUntil(Func<bool> cond, float timeoutSeconds)
        {
            var sw = Stopwatch.StartNew();
            while (!cond())
            {
                if (sw.Elapsed.TotalSeconds >= timeoutSeconds) return cond();
                PlayerLoop.Frame();
            }
            return true;
        }
        public static void Pause(bool paused) => PlayerLoop.Pause(paused);
        public static void Reset() => PlayerLoop.Reset();
        public static List<GameObject> Roots() => PlayerLoop.Roots();
        // Set by Application.Quit(); cleared by Reset.
        public static bool QuitRequested { get; internal set; }
    }

    internal static class PlayerLoop
    {
        internal sealed class State { public bool awoken, enabledCalled, started, killed, queued; }
        sealed class Methods { public MethodInfo Awake, OnEnable, OnDisable, Start, Update, LateUpdate, FixedUpdate, OnDestroy, OnApplicationPause, OnGUI; }

        static readonly Dictionary<Type, Methods> _methods = new Dictionary<Type, Methods>();
        static readonly List<GameObject> _roots = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> _startQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> _destroys = new List<(Object, float)>();
        static readonly object NullWait = new object();
        static long _order;
        static double _lastFrame = -1;
        internal static bool Building;

        internal static long NextOrder() => ++_order;

        // ---- hierarchy roots ----
        internal static void AddRoot(GameObject go) { if (!_roots.Contains(go)) _roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => _roots.Remove(go);
        internal static int RootIndex(GameObject go) => _roots.FindAll(r => r.asset == go.asset).IndexOf(go);
        internal static void MoveRoot(GameObject go, int index)
        {
            _roots.Remove(go);
            _roots.Insert(Math.Clamp(index, 0, _roots.Count), go);
        }
        internal static List<GameObject> Roots() => _roots.FindAll(r => !r.asset && !r.destroyed);
        // Every object of the loaded scene and of DontDestroyOnLoad, depth first.
        internal static IEnumerable<GameObject> Live()
        {
            foreach (var r in Roots())
                foreach (var go in Walk(r)) yield return go;
        }
        static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (go.destroyed) yield break;
            yield return go;
            foreach (var ch in go.rectTransform.children.ToArray())
                foreach (var g in Walk(ch.gameObject)) yield return g;
        }

        // ---- lifecycle ----
        static Methods MethodsOf(Type t)
        {
            if (_methods.TryGetValue(t, out var m)) return m;
            m = new Methods
            {
                Awake = FindMethod(t, "Awake"), OnEnable = FindMethod(t, "OnEnable"), OnDisable = FindMethod(t, "OnDisable"),
                Start = FindMethod(t, "Start"), Update = FindMethod(t, "Update"), LateUpdate = FindMethod(t, "LateUpdate"),
                FixedUpdate = FindMethod(t, "FixedUpdate"), OnDestroy = FindMethod(t, "OnDestroy"),
                OnApplicationPause = FindMethod(t, "OnApplicationPause", 1), OnGUI = FindMethod(t, "OnGUI"),
            };
            return _methods[t] = m;
        }
        internal static MethodInfo FindMethod(Type type, string name, int argc = 0)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argc && !m.ContainsGenericParameters) return m;
            return null;
        }
        internal static object Call(object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // Awake (once) and OnEnable (if enabled) for a component of a live object.
        internal static void Wake(MonoBehaviour mb)
        {
            var st = mb.state;
            if (Building || st.killed || mb.destroyed) return;
            if (!st.awoken)
            {
                st.awoken = true;
                _behaviours.Add(mb);
                Call(mb, MethodsOf(mb.GetType()).Awake);
                if (mb.destroyed || !mb.gameObject.Live) return;
            }
            Enable(mb);
        }
        static void Enable(MonoBehaviour mb)
        {
            var st = mb.state;
            if (!mb.enabledRaw || st.enabledCalled) return;
            st.enabledCalled = true;
            if (!st.started && !st.queued) { st.queued = true; _startQueue.Add(mb); }
            Call(mb, MethodsOf(mb.GetType()).OnEnable);
        }
        static void Disable(MonoBehaviour mb)
        {
            if (!mb.state.enabledCalled) return;
            mb.state.enabledCalled = false;
            Call(mb, MethodsOf(mb.GetType()).OnDisable);
        }
        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.state.awoken) return;
            if (mb.enabledRaw) Enable(mb); else Disable(mb);
        }
        // The tree under go has just stopped being live: OnDisable and coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) { Disable(mb); StopAll(mb); }
            foreach (var ch in go.rectTransform.children.ToArray()) Deactivate(ch.gameObject);
        }
        internal static void Kill(MonoBehaviour mb)
        {
            var st = mb.state;
            if (st.killed) return;
            Disable(mb);
            StopAll(mb);
            st.killed = true;
            if (st.awoken) Call(mb, MethodsOf(mb.GetType()).OnDestroy);
            _behaviours.Remove(mb);
            _startQueue.Remove(mb);
        }
        static bool Running(MonoBehaviour mb) => !mb.destroyed && mb.state.enabledCalled && mb.gameObject.Live;

        internal static void Pause(bool paused)
        {
            foreach (var mb in _behaviours.ToArray())
                if (Running(mb)) Call(mb, MethodsOf(mb.GetType()).OnApplicationPause, new object[] { paused });
        }

        static void RunStarts()
        {
            while (_startQueue.Count > 0)
            {
                var batch = _startQueue.ToArray();
                _startQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.state.queued = false;
                    if (mb.state.started || !Running(mb)) continue;
                    mb.state.started = true;
                    if (Call(mb, MethodsOf(mb.GetType()).Start) is IEnumerator e && Running(mb)) Start(mb, e);
                }
            }
        }

        static void Each(Func<Methods, MethodInfo> pick)
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (!Running(mb) || !mb.state.started) continue;
                var m = pick(MethodsOf(mb.GetType()));
                if (m != null) Call(mb, m);
            }
        }

        // ---- the frame ----
        internal static void Frame()
        {
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double now = Time.Clock;
            if (_lastFrame >= 0)
            {
                double wait = 1.0 / fps - (now - _lastFrame);
                if (wait > 0) { Thread.Sleep(TimeSpan.FromSeconds(wait)); now = Time.Clock; }
            }
            float dt = _lastFrame < 0 ? 1f / fps : (float)(now - _lastFrame);
            _lastFrame = now;
            Time.Advance(dt);

            SceneManagement.SceneManager.Tick();
            RunStarts();
            // Unity may run FixedUpdate zero or several times per frame on a fixed timestep. This
            // stub runs it once per frame.
            Each(m => m.FixedUpdate);
            Each(m => m.Update);
            RunCoroutines(false);
            Each(m => m.LateUpdate);
            // OnGUI runs once per frame here. Unity calls it once for each GUI event, so usually
            // more than once per frame.
            Each(m => m.OnGUI);
            RunCoroutines(true);
            RunDestroys();
        }

        // ---- coroutines ----
        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            var co = new Coroutine { owner = mb };
            co.stack.Push(routine);
            _coroutines.Add(co);
            Step(co, false);
            return co;
        }
        internal static void Stop(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var co in _coroutines.ToArray())
                if (co.owner == (object)mb && which(co)) Finish(co);
        }
        static void StopAll(MonoBehaviour mb) => Stop(mb, c => true);
        static void Finish(Coroutine co) { co.done = true; _coroutines.Remove(co); }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToArray())
                if (!co.done && (co.wait is WaitForEndOfFrame) == endOfFrame) Step(co, endOfFrame);
        }
        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var w = co.wait;
            if (w == null) return true;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (Time.frameCount <= co.waitFrame) return false;
            switch (w)
            {
                case WaitForSeconds s: return Time.time >= co.waitUntil;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }
        static void Step(Coroutine co, bool endOfFrame)
        {
            while (!co.done)
            {
                if (co.owner.destroyed || !co.owner.gameObject.Live) { Finish(co); return; }
                if (!Ready(co, endOfFrame)) return;
                co.wait = null;
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = cur ?? NullWait;
                co.waitFrame = Time.frameCount;
                if (cur is WaitForSeconds ws) co.waitUntil = Time.time + ws.seconds;
                return;
            }
        }

        // ---- Destroy ----
        internal static void DestroyLater(Object obj, float t) => _destroys.Add((obj, Time.time + Math.Max(0f, t)));
        static void RunDestroys()
        {
            foreach (var d in _destroys.ToArray())
                if (Time.time >= d.due) { _destroys.Remove(d); Object.DestroyNow(d.obj); }
        }

        // Runs `build` for a scene: objects made inside are scene content and wake together once all are made.
        internal static void Build(Action build)
        {
            var existing = new HashSet<GameObject>(_roots);
            Building = true;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Building = false; }
            foreach (var r in _roots.ToArray())
                if (!existing.Contains(r) && !r.destroyed) r.Activate();
        }

        // Destroys every non-persistent object of the loaded scene (prefabs stay).
        internal static void UnloadScene()
        {
            foreach (var r in _roots.ToArray())
                if (!r.persistent && !r.asset && !r.destroyed) Object.DestroyNow(r);
        }

        internal static void Reset()
        {
            foreach (var r in _roots.ToArray()) Object.DestroyNow(r);
            _roots.Clear(); _behaviours.Clear(); _startQueue.Clear();
            _coroutines.Clear(); _destroys.Clear();
            Building = false;
            EngineHost.QuitRequested = false;
            SceneManagement.SceneManager.ResetState();
            PlayerPrefs.Reload();
        }
    }
}
