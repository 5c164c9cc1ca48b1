// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The one static world and its frame: Start, Update, coroutines, delayed tasks, LateUpdate, destroys.
    // Messages are instance methods (any access, base classes included) found by name, cached per type.
    internal static class PlayerLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        static readonly List<(Action action, int frame, double due)> delayed = new List<(Action, int, double)>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly LoopSynchronizationContext context = new LoopSynchronizationContext();
        internal static bool inFrame;
        internal static double time;

        // Hooks for the other stand-ins (same assembly): input devices and async operations run in earlyUpdate,
        // physics (trigger messages) in fixedUpdate, both before Update; onReset when EngineHost.Start resets the world.
        internal static event Action earlyUpdate, fixedUpdate, onReset;

        internal static void Register(GameObject go) => objects.Add(go);
        internal static void Register(Component c) => components.Add(c);

        internal static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            foreach (var c in components) c.destroyed = true;
            objects.Clear(); components.Clear(); pendingDestroys.Clear(); delayed.Clear();
            while (posted.TryDequeue(out _)) { }
            Coroutines.Reset();
            inFrame = false; time = 0;
            RunHook(onReset);
        }

        // ---- messages ----

        internal static MethodInfo FindMessage(Type type, string message)
        {
            lock (messageCache)
            {
                if (messageCache.TryGetValue((type, message), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (candidate.Name == message && !candidate.IsGenericMethodDefinition && candidate.GetParameters().Length <= 1) { m = candidate; break; }
                messageCache[(type, message)] = m;
                return m;
            }
        }

        // Sends a message to one component: calls its method of that name if it has one (a parameterless one is
        // called without the argument). An IEnumerator result runs as a coroutine, as Unity does. Exceptions are
        // logged (Unity logs them and goes on). Returns whether the component had the method.
        internal static bool Send(Component c, string message, object arg = null)
        {
            if (c.destroyed) return false;
            var m = FindMessage(c.GetType(), message);
            if (m == null) return false;
            try
            {
                var args = m.GetParameters().Length == 0 ? null : new[] { arg };
                var result = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (result is IEnumerator routine && c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    Coroutines.Start(mb, routine);
            }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        // Sends a message to every component of the object (disabled behaviours included, as Unity does for
        // trigger and collision messages), e.g. SendToAll(go, "OnTriggerEnter", otherCollider).
        internal static void SendToAll(GameObject go, string message, object arg = null)
        {
            if (go == null) return;
            foreach (var c in go.components.ToArray()) Send(c, message, arg);
        }

        // ---- activation: brings every component of the subtree to the state its object and flag ask for ----

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Refresh(Component c)
        {
            if (c.destroyed) return;
            var go = c.gameObject;
            bool active = go.InWorld && go.activeInHierarchy;
            if (active && !c.awoken) { c.awoken = true; Send(c, "Awake"); }
            bool enable = !c.destroyed && go.InWorld && go.activeInHierarchy && c.WantsEnabled;
            if (enable && !c.enableCalled) { c.enableCalled = true; Send(c, "OnEnable"); }
            else if (!enable && c.enableCalled) { c.enableCalled = false; Send(c, "OnDisable"); }
            if (!go.activeInHierarchy && c is MonoBehaviour mb) Coroutines.Stop(mb, null);
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            // Outside a frame, a zero delay destroys the object at once. Unity always defers
            // Destroy until after the current update loop.
            if (t <= 0 && !inFrame) DestroyNow(obj);
            else pendingDestroys.Add((obj, time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                Collect(go, tree);
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray())
                        if (c.enableCalled) { c.enableCalled = false; Send(c, "OnDisable"); }
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray())
                    {
                        if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
                        if (c is MonoBehaviour mb) Coroutines.Stop(mb, null);
                        c.destroyed = true;
                    }
                foreach (var g in tree) g.destroyed = true;
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c.enableCalled) { c.enableCalled = false; Send(c, "OnDisable"); }
                if (c.awoken) Send(c, "OnDestroy");
                if (c is MonoBehaviour mb) Coroutines.Stop(mb, null);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, list);
        }

        // ---- delayed work: Awaitable continuations, SynchronizationContext posts ----

        internal static void NextFrame(Action action) => delayed.Add((action, Time.frameCount, double.NaN));
        internal static void AfterSeconds(Action action, float seconds) => delayed.Add((action, -1, time + seconds));
        internal static void Post(Action action) => posted.Enqueue(action);

        static void RunDelayed()
        {
            var due = new List<Action>();
            for (int i = 0; i < delayed.Count; i++)
            {
                var d = delayed[i];
                if (double.IsNaN(d.due) ? d.frame < Time.frameCount : d.due <= time + 1e-6) { due.Add(d.action); delayed.RemoveAt(i--); }
            }
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--) due.Add(a);
            foreach (var a in due)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- the frame ----

        static void RunHook(Action hook)
        {
            if (hook == null) return;
            foreach (Action handler in hook.GetInvocationList())
            {
                try { handler(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Frame(float dt)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            context.loopThread = Thread.CurrentThread;
            inFrame = true;
            try
            {
                time += dt;
                Time.deltaTime = dt;
                Time.time = (float)time;
                Time.frameCount++;
                RunHook(earlyUpdate);
                var snapshot = components.ToArray();
                foreach (var c in snapshot)
                    if (!c.destroyed && !c.started && c.enableCalled) { c.started = true; Send(c, "Start"); }
                // Physics runs through this hook exactly once per frame, and scripts never get a
                // FixedUpdate message. Unity runs its fixed step zero or more times per frame at a
                // fixed timestep and calls FixedUpdate on each enabled script.
                RunHook(fixedUpdate);
                foreach (var c in snapshot)
                    if (!c.destroyed && c.started && c.enableCalled) Send(c, "Update");
                Coroutines.Step();
                RunDelayed();
                snapshot = components.ToArray();
                foreach (var c in snapshot)
                    if (!c.destroyed && c.started && c.enableCalled) Send(c, "LateUpdate");
            }
            finally
            {
                inFrame = false;
            }
            while (true)
            {
                int i = pendingDestroys.FindIndex(p => p.due <= time + 1e-6);
                if (i < 0) break;
                var obj = pendingDestroys[i].obj;
                pendingDestroys.RemoveAt(i);
                DestroyNow(obj);
            }
            components.RemoveAll(c => c.destroyed);
            objects.RemoveAll(g => g.destroyed);
        }
    }

    // Continuations of awaited Tasks resume on the player loop (as under Unity's UnitySynchronizationContext).
    internal sealed class LoopSynchronizationContext : SynchronizationContext
    {
        internal Thread loopThread;
        public override void Post(SendOrPostCallback d, object state) => PlayerLoop.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == loopThread) d(state);
            else { using var done = new ManualResetEventSlim(); PlayerLoop.Post(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
        }
        public override SynchronizationContext CreateCopy() => this;
    }
}
