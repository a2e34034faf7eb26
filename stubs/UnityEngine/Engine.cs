// Stand-in for Unity (UnityEngine): the player loop (messages, coroutines, destroys), time, input, screen, logs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UniRx")]

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal double resumeAt;
        internal int frame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    static class Core
    {
        internal const float FixedStep = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        static readonly Queue<MonoBehaviour> pendingStart = new Queue<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool loaded, inFixed, quit;
        internal static int building, frame, errors, version;
        internal static double time, fixedOwed;
        internal static float dt = 1 / 60f;

        internal static MethodInfo Message(Type type, string name, Type arg)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            var args = arg == null ? Type.EmptyTypes : new[] { arg };
            for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
            return messages[(type, name)] = m;
        }

        /// Sends a message by name to the most derived declaration, private or public; an exception is logged.
        internal static void Send(MonoBehaviour b, string name, object arg = null, Type argType = null)
        {
            var m = Message(b.GetType(), name, argType);
            if (m == null) return;
            try { m.Invoke(b, argType == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Error(e.InnerException); }
        }

        internal static void Error(Exception e)
        {
            errors++;
            Debug.LogError(e);
        }

        /// Brings every behaviour under go in line with its activity: Awake once, OnEnable/OnDisable on change.
        internal static void Refresh(GameObject go)
        {
            version++;
            if (!loaded || building > 0 || go.prefab) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b) Sync(b);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.go);
        }

        internal static void Sync(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || !loaded || building > 0 || b.go.prefab || b.destroyed) return;
            bool active = b.go.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed) return;
                active = b.go.activeInHierarchy;
            }
            bool live = active && b.enabled;
            if (!active) foreach (var c in coroutines) if (c.owner == b) c.done = true;
            if (live == b.live) return;
            b.live = live;
            if (live)
            {
                Send(b, "OnEnable");
                if (!b.started) pendingStart.Enqueue(b);
            }
            else Send(b, "OnDisable");
        }

        internal static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var b = pendingStart.Dequeue();
                if (b.started || !b.live || b.destroyed) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && b.live && !b.destroyed) Send(b, message);
        }

        internal static void Step()
        {
            frame++;
            // Unity measures each frame's real duration for deltaTime. Here every frame lasts
            // exactly 1/targetFrameRate seconds of game time, or 1/60 when no positive rate is
            // set.
            dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            time += dt;
            RunStarts();
            for (fixedOwed += dt; fixedOwed >= FixedStep - 1e-6; fixedOwed -= FixedStep)
            {
                inFixed = true;
                Broadcast("FixedUpdate");
                Physics.Step(FixedStep);
                inFixed = false;
                RunStarts();
            }
            Broadcast("Update");
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.frame < frame && Ready(c)) Advance(c);
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame) Advance(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var entry in destroyQueue.ToArray())
                if (entry.at <= time + 1e-6)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.obj);
                }
            Input.EndFrame();
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds _: return time >= c.resumeAt - 1e-6;
                case WaitUntil u: return u.predicate();
                case WaitForEndOfFrame _: return false;
                default: return true;
            }
        }

        internal static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e)
            {
                c.done = true;
                Error(e);
                return;
            }
            c.wait = c.routine.Current;
            c.frame = frame;
            if (c.wait is WaitForSeconds w) c.resumeAt = time + w.seconds;
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.go);
                foreach (var c in go.components.ToArray()) DestroyNow(c);
                go.transform.Adopt(null);
                go.destroyed = true;
                objects.Remove(go);
                version++;
                return;
            }
            if (obj is MonoBehaviour b)
            {
                if (b.live) Send(b, "OnDisable");
                if (b.awoken) Send(b, "OnDestroy");
                foreach (var c in coroutines) if (c.owner == b) c.done = true;
                behaviours.Remove(b);
            }
            if (obj is Component comp && !(obj is Transform)) comp.go.components.Remove(comp);
            obj.destroyed = true;
        }
    }

    /// Host-side calls of the stand-in: loading the built scene, running frames, input, layers, prefabs.
    public static class EngineHost
    {
        /// Wakes every scene object built so far, as Unity does when the scene is loaded.
        public static void Load()
        {
            Core.loaded = true;
            foreach (var go in Core.objects.ToArray()) if (go.transform.parentTransform == null) Core.Refresh(go);
        }

        public static void Step() => Core.Step();

        /// Runs frames until the given game time has passed or the game asked to quit.
        public static void Run(float seconds)
        {
            var end = Core.time + seconds - 1e-6;
            while (Core.time < end && !Core.quit) Core.Step();
        }

        public static float Time => (float)Core.time;
        public static int ErrorCount => Core.errors;
        public static bool QuitRequested => Core.quit;
        public static IEnumerable<GameObject> Objects => Core.objects.Where(o => o && !o.prefab).ToArray();

        /// Marks a built hierarchy as a prefab: a template that gets no messages and is not in the scene.
        public static void MakePrefab(GameObject root)
        {
            root.prefab = true;
            Core.objects.Remove(root);
            Core.version++;
            foreach (var child in root.transform.children) MakePrefab(child.go);
        }

        public static void DefineLayer(int index, string name) => LayerMask.names[index] = name;
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
        public static void PointerDown(Vector2 position) { Input.position = position; Input.held = Input.down = true; }
        public static void PointerMove(Vector2 position) => Input.position = position;
        public static void PointerUp() { Input.held = false; Input.up = true; }
        public static void KeyDown(KeyCode key) => Input.keys.Add(key);
    }

    public static class Time
    {
        public static float deltaTime => Core.inFixed ? Core.FixedStep : Core.dt;
    }

    public static class Screen
    {
        /// <summary>
        /// Unity reports the actual screen or window size. Here the size is fixed at 1080 by 1920
        /// unless EngineHost.SetScreen changes it.
        /// </summary>
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Unity returns a per-platform application folder. This stub uses the PERSISTENT_DATA_PATH
        /// environment variable when it is set and non-empty, and otherwise a folder under the user
        /// profile.
        /// </summary>
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string p && p != ""
                ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".snowball-standin");
    }

    /// <summary>
    /// Unity's KeyCode has a member for each key. This enum defines only Escape, with the same
    /// value as in Unity.
    /// </summary>
    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        internal static Vector3 position;
        internal static bool held, down, up;
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Vector3 mousePosition => position;
        /// <summary>
        /// Any button other than 0 always gives false here, while Unity also reports buttons 1 and
        /// 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        internal static void EndFrame() { down = up = false; keys.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    /// The project ships no Resources assets, so nothing is found.
    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance) => null;
    }
}
