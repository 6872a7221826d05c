// The engine stand-in's frame loop (no Unity counterpart): the MonoBehaviour lifecycle, coroutines, Invoke and Destroy over fixed time steps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        public const float FrameTime = 1f / 30f;
        public static float time { get; private set; }
        public static float realTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float levelLoadTime { get; internal set; }
        public static float timeScale = 1f;
        public static readonly List<string> Errors = new List<string>();

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();
        internal static bool BuildingAsset;

        // Forgets every object and all time, as at the program's start (tests begin from here).
        public static void Reset()
        {
            roots.Clear(); behaviours.Clear(); input.Clear(); routines.Clear(); invokes.Clear(); pendingDestroys.Clear(); Errors.Clear();
            time = realTime = levelLoadTime = 0f; frameCount = 0; timeScale = 1f; BuildingAsset = false;
            ResetScenes();
            lock (requests) requests.Clear();
            QuitRequested = false;
            PlayerPrefs.Forget();
            Random.InitState(0);
        }
        static partial void ResetScenes();

        internal static IEnumerable<GameObject> Roots() { return roots.Where(r => !r.destroyed && !r.isAsset).ToArray(); }
        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }

        // Runs the given number of frames.
        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }
        // Runs frames until the given game time has passed.
        public static void Run(float seconds) { Step(Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 0.001f))); }
        // Runs frames until the condition holds or the time is up; true when it held.
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = time + maxSeconds;
            while (!condition()) { if (time >= end) return false; Frame(); }
            return true;
        }

        static readonly List<Action> input = new List<Action>();
        // Runs the action in the next frame where Unity handles input: after Start, beside the Updates.
        public static void InFrame(Action action) { input.Add(action); }

        // The device sends the app to the background for the given seconds and back. Between frames, as Unity does, every active MonoBehaviour
        // is told OnApplicationPause(true) and OnApplicationFocus(false), one more frame runs; the real clock runs on (game time stands still),
        // moveClocks moves the clocks outside the engine; then OnApplicationFocus(true) and OnApplicationPause(false).
        public static void Away(float seconds, Action moveClocks)
        {
            Tell("OnApplicationPause", true); Tell("OnApplicationFocus", false);
            Frame();
            realTime += seconds;
            moveClocks();
            Tell("OnApplicationFocus", true); Tell("OnApplicationPause", false);
        }

        static void Tell(string message, bool value)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b is MonoBehaviour && !b.destroyed && b.isActiveAndEnabled && FindMethod(b.GetType(), message, value) is MethodInfo m)
                    Invoke(b, m, m.GetParameters().Length == 0 ? null : new object[] { value });
        }

        static void Frame()
        {
            frameCount++;
            time += FrameTime * timeScale;
            realTime += FrameTime;
            RunStarts();
            LoadPendingScenes();
            // FixedUpdate runs exactly once per frame here, on the same fixed 1/30 s step as
            // Update. Unity runs FixedUpdate on its own physics step (0.02 s by default), which
            // can be zero or several times in one rendered frame.
            foreach (Behaviour b in behaviours.ToArray()) if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "FixedUpdate");
            foreach (Action action in input.ToArray())
            {
                input.Remove(action);
                try { action(); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (Behaviour b in behaviours.ToArray()) if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "Update");
            WaitForRequests();
            ResumeRoutines(false);
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.due > time || !invokes.Contains(inv)) continue;
                if (inv.repeat >= 0f) inv.due += Math.Max(inv.repeat, FrameTime); else invokes.Remove(inv);
                if (Object.IsAlive(inv.owner)) Call(inv.owner, inv.method);
            }
            RunStarts();
            foreach (Behaviour b in behaviours.ToArray()) if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "LateUpdate");
            ResumeRoutines(true);
            foreach (var pending in pendingDestroys.ToArray())
                if (pending.Value <= time) { pendingDestroys.Remove(pending); if (Object.IsAlive(pending.Key)) pending.Key.DestroyNow(); }
        }

        // Start for each behaviour made or enabled since; besides the frame's start, a pass before LateUpdate starts what this frame made.
        static void RunStarts()
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
        }

        internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroys.Add(new KeyValuePair<Object, float>(obj, time + Math.Max(0f, delay))); }

        // ---- lifecycle ----
        internal static List<Behaviour> LiveBehaviours(GameObject go)
        {
            List<Behaviour> live = new List<Behaviour>();
            foreach (Transform t in go.transform.AllInHierarchy(true))
                if (t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components) if (c is Behaviour b && !b.destroyed) live.Add(b);
            return live;
        }

        internal static void Register(Behaviour b) { behaviours.Add(b); }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour b && c.gameObject.activeInHierarchy) Activate(b);
        }

        // Called after a change that may have switched objects on or off in the hierarchy under go.
        internal static void ActivationChanged(GameObject go, List<Behaviour> before)
        {
            List<Behaviour> after = LiveBehaviours(go);
            HashSet<Behaviour> wasLive = new HashSet<Behaviour>(before);
            HashSet<Behaviour> isLive = new HashSet<Behaviour>(after);
            foreach (Behaviour b in before) if (!isLive.Contains(b)) { CallOnDisable(b); StopAllCoroutines(b); }
            foreach (Behaviour b in after)
            {
                if (!wasLive.Contains(b)) Activate(b);
            }
        }

        static void Activate(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy) { b.enabledCalled = true; Call(b, "OnEnable"); }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b); else CallOnDisable(b);
        }

        internal static bool IsLive(Behaviour b) { return b.enabledCalled; }
        internal static void CallOnDisable(Behaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            Call(b, "OnDisable");
        }

        internal static void ComponentDestroyed(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                CallOnDisable(b);
                if (b.awoken) Call(b, "OnDestroy");
                StopAllCoroutines(b);
                CancelInvoke(b, null);
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        // ---- reflection ----
        internal static MethodInfo FindMethod(Type type, string name, object arg)
        {
            var key = (type, name, arg?.GetType());
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
                    { found = m; break; }
                }
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        static void Call(Behaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name, null);
            if (m == null || m.GetParameters().Length != 0) return;
            object result = Invoke(b, m, null);
            if (result is IEnumerator routine && b is MonoBehaviour mb && !b.destroyed) StartCoroutine(mb, routine);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(m.IsStatic ? null : target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        // ---- coroutines ----
        internal sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator root;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waitingOn;
            public float resumeAt;
            public int yieldedFrame;
            public bool endOfFrame, done;
            public Coroutine handle;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Routine r = new Routine { owner = owner, root = routine };
            r.handle = new Coroutine(r);
            r.stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        static void Advance(Routine r)
        {
            while (!r.done)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(r); return; }
                if (r.done) return;
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0)
                    {
                        Finish(r);
                        // as in Unity, a routine waiting on this one goes on in the same frame
                        foreach (Routine p in routines.ToArray())
                            if (p.waitingOn == r.handle && Object.IsAlive(p.owner) && p.owner.gameObject.activeInHierarchy) Advance(p);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                r.waitingOn = null; r.endOfFrame = false; r.resumeAt = 0f; r.yieldedFrame = frameCount;
                if (current is WaitForSeconds w) r.resumeAt = time + w.seconds;
                else if (current is WaitForEndOfFrame) r.endOfFrame = true;
                else if (current is Coroutine c) { if (c.routine != null && !c.routine.done) r.waitingOn = c; }
                else if (current is AsyncOperation op) r.waitingOn = op;
                else if (current is IEnumerator nested) { r.stack.Push(nested); continue; }
                return;
            }
        }

        static void Finish(Routine r) { r.done = true; routines.Remove(r); }

        static void ResumeRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToArray())
            {
                if (r.done || r.endOfFrame != endOfFrame) continue;
                if (!endOfFrame && r.yieldedFrame >= frameCount) continue;
                if (r.resumeAt > time) continue;
                if (r.waitingOn is Coroutine c && !c.routine.done) continue;
                if (r.waitingOn is AsyncOperation op && !op.isDone) continue;
                if (!Object.IsAlive(r.owner) || !r.owner.gameObject.activeInHierarchy) { Finish(r); continue; }
                Advance(r);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Routine r in routines.ToArray()) if (r.owner == owner && r.root == routine) Finish(r);
        }
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c)
        {
            if (c != null && c.routine != null && c.routine.owner == owner) Finish(c.routine);
        }
        internal static void StopAllCoroutines(Behaviour owner)
        {
            foreach (Routine r in routines.ToArray()) if (r.owner == owner) Finish(r);
        }

        // ---- Invoke ----
        sealed class Invocation { public MonoBehaviour owner; public string method; public float due, repeat; }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new Invocation { owner = owner, method = method, due = time + Math.Max(0f, delay), repeat = repeat });
        }
        internal static void CancelInvoke(Behaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => i.owner == owner && (method == null || i.method == method));
        }
    }
}
