// Stand-in for the Unity engine's player loop (UnityEngine, UnityEngine.SceneManagement): the frame
// loop with its messages, coroutines and main-thread SynchronizationContext, scenes, Resources,
// Debug, Time, Application and the other plain device values. EngineHost is the host's handle on it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class Scene
    {
        public readonly string name;
        public readonly List<GameObject> roots = new List<GameObject>();
        public Scene(string name) { this.name = name; }
    }

    /// <summary>The main-thread context: work posted from any thread runs on the frame loop.</summary>
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        /// <summary>
        /// Send runs the callback at once on the calling thread. Unity's context runs it on the
        /// main thread and, when called from another thread, waits for it there.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;

        internal void Pump()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    /// <summary>What the host (the example program, or a test) drives the engine with.</summary>
    public static class EngineHost
    {
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<(float time, TaskCompletionSource<bool> tcs)> timers = new List<(float, TaskCompletionSource<bool>)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static Scene activeScene = new Scene("Untitled");
        static Scene loadingScene;
        static string pendingScene;

        internal static Scene DontDestroyScene = new Scene("DontDestroyOnLoad");
        internal static Scene CurrentScene => loadingScene ?? activeScene;
        public static UnitySynchronizationContext Context { get; private set; } = new UnitySynchronizationContext();
        public static string ActiveSceneName => activeScene.name;

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Roots of the active scene, then of DontDestroyOnLoad, inactive ones included.</summary>
        public static IEnumerable<GameObject> Roots() => activeScene.roots.Concat(DontDestroyScene.roots).Where(g => !g.destroyed).ToList();

        internal static IEnumerable<GameObject> AllObjects() => Roots().SelectMany(g => g.SelfAndDescendants());

        /// <summary>Empties the engine and makes the calling thread the main thread.</summary>
        public static void Reset()
        {
            foreach (var go in Roots()) DestroyNow(go);
            behaviours.Clear(); coroutines.Clear(); toDestroy.Clear(); timers.Clear();
            activeScene = new Scene("Untitled");
            DontDestroyScene = new Scene("DontDestroyOnLoad");
            pendingScene = null;
            Context = new UnitySynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(Context);
            Time.time = 0; Time.frameCount = 0;
            Input.Reset();
        }

        /// <summary>Runs one frame: scene load, Start, Update, coroutines, awaits, destruction.</summary>
        public static void Frame(float deltaTime = 1 / 60f)
        {
            if (SynchronizationContext.Current != Context) SynchronizationContext.SetSynchronizationContext(Context);
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            if (pendingScene != null) LoadPending();

            foreach (var mb in behaviours.ToList())
                if (!mb.destroyed && mb.awoken && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            foreach (var mb in behaviours.ToList())
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "Update");

            foreach (var c in coroutines.ToList()) if (Ready(c)) Step(c);
            coroutines.RemoveAll(c => c.done);

            foreach (var t in timers.Where(t => t.time <= Time.time).ToList())
            {
                timers.Remove(t);
                t.tcs.TrySetResult(true);
            }
            Context.Pump();

            foreach (var o in toDestroy.ToList()) DestroyNow(o);
            toDestroy.Clear();
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void Post(Action action) => Context.Post(_ => action(), null);

        /// <summary>A task that completes on the frame loop once the game time has passed.</summary>
        internal static Task Delay(float seconds)
        {
            var tcs = new TaskCompletionSource<bool>();
            timers.Add((Time.time + seconds, tcs));
            return tcs.Task;
        }

        internal static void RequestScene(string name) => pendingScene = name;

        static void LoadPending()
        {
            var name = pendingScene;
            pendingScene = null;
            if (!sceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var go in activeScene.roots.ToList()) DestroyNow(go);
            activeScene = loadingScene = new Scene(name);
            try { build(); }
            finally { loadingScene = null; }
            foreach (var go in activeScene.roots.ToList()) Awaken(go);
        }

        internal static void Added(Component c, bool wake = true)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (wake && loadingScene == null && c.gameObject.activeInHierarchy && c.gameObject.Root.scene != null) Wake(mb);
        }

        /// <summary>Takes a new object out of the scene, as an asset that Instantiate copies.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.scene.roots.Remove(go);
            go.scene = null;
            return go;
        }

        /// <summary>Awake and OnEnable for each behaviour of an active object that hasn't had them.</summary>
        internal static void Awaken(GameObject go)
        {
            if (loadingScene != null) return;
            foreach (var g in go.SelfAndDescendants().Where(g => g.activeInHierarchy).ToList())
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                    if (!mb.awoken) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Send(mb, "Awake");
            if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (loadingScene != null || go.Root.scene == null) return;
            foreach (var mb in Reached(go).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                if (active && !mb.awoken) Wake(mb);
                else if (mb.awoken && mb.enabled) Send(mb, active ? "OnEnable" : "OnDisable");
            }
        }

        static IEnumerable<GameObject> Reached(GameObject g) =>
            new[] { g }.Concat(g.transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => Reached(c.gameObject)));

        /// <summary>Calls a message (Awake, Start, OnValidate...) if the behaviour has it; an exception is logged.</summary>
        public static object Send(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = mb.GetType(); method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try { return method?.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void ScheduleDestroy(Object o)
        {
            if (!ReferenceEquals(o, null) && !toDestroy.Contains(o)) toDestroy.Add(o);
        }

        /// <summary>
        /// Only OnDisable is sent before an object is marked destroyed. OnDestroy is never sent
        /// here, whereas Unity calls OnDestroy on destroyed behaviours.
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var g in go.SelfAndDescendants().Reverse().ToList())
                {
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken && mb.isActiveAndEnabled) Send(mb, "OnDisable");
                    foreach (var c in g.components) c.destroyed = true;
                    g.destroyed = true;
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else go.scene?.roots.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken && mb.isActiveAndEnabled) Send(mb, "OnDisable");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        internal static object MemberwiseCopy(object o) =>
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static bool Ready(Coroutine c)
        {
            if (c.done) return false;
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return false; }
            switch (c.waitFor)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > c.yieldFrame;
            }
        }

        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!moved) { c.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitFor = top.Current;
                c.yieldFrame = Time.frameCount;
                if (c.waitFor is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
            c.done = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1 / 60f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// timeScale is only stored. Frame advances deltaTime and time by the unscaled step, unlike
        /// Unity, where both follow timeScale.
        /// </summary>
        public static float timeScale { get; set; } = 1;
    }

    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string text)
        {
            lock (gate) Console.WriteLine(text);
        }

        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);
        /// <summary>
        /// Only the exception's type name and message are written. Unity logs the exception with
        /// its stack trace.
        /// </summary>
        public static void LogException(Exception exception) => Write(exception.GetType().Name + ": " + exception.Message);
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }

    public static class Application
    {
        static string dataPath;

        /// <summary>
        /// platform and version can be set here, while in Unity both are read-only and come from
        /// the running build.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string version { get; set; } = "1.0";

        /// <summary>A writable folder that is kept between runs.</summary>
        public static string persistentDataPath
        {
            get
            {
                dataPath ??= Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "Viewer");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // This setter exists only in the stub, since Unity's persistentDataPath is read-only.
            // By default the folder is "Viewer" under the local application data folder.
            set => dataPath = value;
        }

        /// <summary>The last address handed to the platform; the stand-in prints it instead of opening it.</summary>
        public static string openedURL { get; private set; }

        public static void OpenURL(string url)
        {
            openedURL = url;
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class SystemInfo
    {
        public static string deviceName => System.Environment.MachineName;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values that the host may set. In Unity, width and height are read-only
        /// and report the real window or screen size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class QualitySettings
    {
        static int level = 1;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
    }

    public static class LayerMask
    {
        /// <summary>The project's layers; the built-in ones, with the host adding its own.</summary>
        public static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => layers.IndexOf(layerName);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal readonly TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
        public bool isDone { get; private set; }

        internal void Complete()
        {
            isDone = true;
            completion.TrySetResult(true);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>Loads from the Resources folder beside the program, by name without extension.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            // Only text loads here. Any T other than TextAsset or Object gives null, and for
            // Object the first file with that name, whatever its extension, comes back as a
            // TextAsset. Unity loads any asset type under that name.
            if (file == null || typeof(T) != typeof(TextAsset) && typeof(T) != typeof(Object)) return null;
            return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The asset is read at once here. The request finishes only when the main-thread queue
            // is next pumped in Frame, not after a background load as in Unity.
            var request = new ResourceRequest { asset = Load<T>(path) };
            EngineHost.Post(request.Complete);
            return request;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the start of the next frame, dropping the old scene's objects but the kept ones.</summary>
        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
    }
}
