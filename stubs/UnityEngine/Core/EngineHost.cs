// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The host's entry point (not part of Unity's API): start the one static world, then run frames.
    public static class EngineHost
    {
        internal static string DefaultDataPath =>
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "Arborist");

        static readonly Dictionary<Assembly, List<(MethodInfo method, RuntimeInitializeLoadType type)>> initializers =
            new Dictionary<Assembly, List<(MethodInfo, RuntimeInitializeLoadType)>>();

        // Resets the world: every object is discarded (no OnDisable / OnDestroy: the old world just ends, its objects
        // compare equal to null), coroutines and queued work dropped, time and frameCount 0, Random reseeded (0),
        // screen 1920x1080. Sets Application.persistentDataPath (default: <local app data>/Arborist), creating the
        // folder, makes continuations of awaited Tasks on this thread resume on the player loop, then runs the
        // [RuntimeInitializeOnLoadMethod] methods of the loaded assemblies and those they reference,
        // SubsystemRegistration first and the default AfterSceneLoad last.
        public static void Start(string persistentDataPath = null)
        {
            PlayerLoop.Reset();
            Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0;
            Random.Reset(0);
            Screen.SetResolution(Screen.DefaultWidth, Screen.DefaultHeight, true);
            Application.persistentDataPath = persistentDataPath ?? DefaultDataPath;
            Directory.CreateDirectory(Application.persistentDataPath);
            SynchronizationContext.SetSynchronizationContext(PlayerLoop.context);
            PlayerLoop.context.loopThread = Thread.CurrentThread;
            RunInitializers(Assembly.GetCallingAssembly());
        }

        // One frame of dt seconds: Start, Update, coroutines, awaited continuations, LateUpdate, then deferred destroys.
        public static void Frame(float dt = 1f / 60f) => PlayerLoop.Frame(dt);
        public static void Frames(int count, float dt = 1f / 60f) { for (int i = 0; i < count; i++) PlayerLoop.Frame(dt); }
        public static void Seconds(float seconds, float dt = 1f / 60f) => Frames((int)Math.Ceiling(seconds / dt - 1e-3), dt);

        // A GameObject standing for a prefab asset: it and whatever is built under it stay outside the world
        // (no Awake, OnEnable, Start, Update...). Instantiate it to get a live copy.
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.isAsset = true;
            return go;
        }

        static readonly RuntimeInitializeLoadType[] order =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad,
        };

        static void RunInitializers(Assembly caller)
        {
            var seen = new HashSet<string>();
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Append(caller));
            var found = new List<(MethodInfo method, RuntimeInitializeLoadType type)>();
            while (pending.Count > 0)
            {
                var a = pending.Dequeue();
                if (a.IsDynamic || IsFramework(a.GetName()) || !seen.Add(a.FullName)) continue;
                found.AddRange(Initializers(a));
                foreach (var reference in a.GetReferencedAssemblies())
                {
                    if (IsFramework(reference) || seen.Contains(reference.FullName)) continue;
                    try { pending.Enqueue(Assembly.Load(reference)); } catch (Exception) { }
                }
            }
            foreach (var type in order)
                foreach (var (method, t) in found)
                    if (t == type)
                    {
                        try { method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
        }

        static bool IsFramework(AssemblyName name)
        {
            var n = name.Name ?? "";
            return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard"
                || n.StartsWith("xunit") || n.StartsWith("testhost");
        }

        static List<(MethodInfo, RuntimeInitializeLoadType)> Initializers(Assembly a)
        {
            lock (initializers)
            {
                if (initializers.TryGetValue(a, out var list)) return list;
                list = new List<(MethodInfo, RuntimeInitializeLoadType)>();
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.ContainsGenericParameters) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null && m.GetParameters().Length == 0 && !m.ContainsGenericParameters) list.Add((m, attr.loadType));
                    }
                }
                return initializers[a] = list;
            }
        }
    }
}
