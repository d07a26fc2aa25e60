// Stand-in for the Unity engine (UnityEngine): the frame loop that Unity's player runs (Awake, OnEnable,
// Start, FixedUpdate, Update, coroutines, deferred destroys, scene loads), Time, Debug, PlayerPrefs,
// JsonUtility and SceneManager. EngineLoop is the host's one public entry for the example and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static string activeScene = "";
        static string pendingScene;
        static bool building;

        /// <summary>Registers the code that builds a scene; SceneManager.LoadScene(name) runs it.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Loads a scene now, as the player does at start-up.</summary>
        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent is null && !go.persistent) DestroyNow(go);
            }
            activeScene = name;
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent is null && go.activeInHierarchy) Wake(go);
            }
        }

        /// <summary>Marks an object as a prefab: kept out of the scene, only copied with Instantiate.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.prefab = true;
            return go;
        }

        /// <summary>Runs the given number of frames of deltaTime seconds each.</summary>
        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            float frameTime = Time.time + deltaTime * Time.timeScale;
            CallStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= frameTime + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time = Time.fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics2D.Simulate();
            }
            Time.time = frameTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            InputSystem.InputSystem.Update();
            CallStarts();
            // No LateUpdate is sent, while Unity calls LateUpdate on every running behaviour after
            // Update and after the coroutines that yielded null.
            Call("Update");
            foreach (AsyncOperation operation in operations.Where(o => o.isDone).ToArray())
            {
                operations.Remove(operation);
                operation.RaiseCompleted();
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.owner.destroyed || coroutine.owner.pendingDestroy || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                }
                else if (coroutine.stepFrame < Time.frameCount && coroutine.Ready())
                {
                    Step(coroutine);
                    if (coroutine.finished) coroutines.Remove(coroutine);
                }
            }
            foreach (Object obj in pendingDestroys.ToArray()) DestroyNow(obj);
            pendingDestroys.Clear();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
            InputSystem.InputSystem.EndFrame();
        }

        /// <summary>Forgets every object, setting, key press and clock, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            objects.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            operations.Clear();
            pendingScene = null;
            activeScene = "";
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Physics2D.ResetCollisionMatrix();
            InputSystem.InputSystem.Reset();
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        internal static IEnumerable<Component> LiveComponents(Type type)
        {
            return objects.Where(go => go.inWorld && go.activeInHierarchy)
                .SelectMany(go => go.components).Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
        }

        /// <summary>Awake, then OnEnable, for the components of an active object and its active children.</summary>
        internal static void Wake(GameObject go)
        {
            if (building || !go.inWorld) return;
            foreach (Transform t in go.transform.Subtree())
            {
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (Behaviour behaviour in t.gameObject.components.OfType<Behaviour>().ToArray()) Wake(behaviour);
            }
        }

        internal static void Wake(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if (building || behaviour == null || !component.gameObject.inWorld) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                CallOn(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.enableCalled && !behaviour.destroyed)
            {
                behaviour.enableCalled = true;
                CallOn(behaviour, "OnEnable");
            }
        }

        static IEnumerable<MonoBehaviour> Running()
        {
            return LiveComponents(typeof(MonoBehaviour)).Cast<MonoBehaviour>().Where(b => b.enabled && b.awoken && !b.pendingDestroy).ToArray();
        }

        static void CallStarts()
        {
            foreach (MonoBehaviour behaviour in Running().Where(b => !b.didStart))
            {
                behaviour.didStart = true;
                CallOn(behaviour, "Start");
            }
        }

        static void Call(string methodName)
        {
            foreach (MonoBehaviour behaviour in Running())
            {
                if (behaviour.didStart && !behaviour.destroyed && !behaviour.pendingDestroy) CallOn(behaviour, methodName);
            }
        }

        static void CallOn(Behaviour behaviour, string methodName)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), methodName);
            // The return value is dropped, so a Start declared as IEnumerator never runs its body
            // here, while Unity runs such a Start as a coroutine.
            if (method != null && method.GetParameters().Length == 0) Invoke(method, behaviour, null);
        }

        /// <summary>A method by name on the type or its bases, private ones included, as Unity finds messages.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            }
            return methods[(type, name)] = found;
        }

        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            coroutine.stepFrame = Time.frameCount;
            if (coroutine.routine.MoveNext()) coroutine.wait = coroutine.routine.Current;
            else coroutine.finished = true;
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform t in go.transform.Subtree().Reverse())
                {
                    foreach (Component c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int stepFrame;
        internal bool finished;

        internal bool Ready()
        {
            switch (wait)
            {
                case WaitUntil until: return until.predicate();
                case AsyncOperation operation: return operation.isDone;
                case Coroutine inner: return inner.finished;
                default: return true;
            }
        }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class AsyncOperation
    {
        public event Action<AsyncOperation> completed;
        public bool isDone { get; internal set; }

        internal void RaiseCompleted() { completed?.Invoke(this); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            time = deltaTime = fixedTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    /// <summary>
    /// Only Error and Log exist here, and Log is 1, while Unity's LogType also has Assert, Warning
    /// and Exception, with Log at 3.
    /// </summary>
    public enum LogType { Error, Log }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug.Log and Debug.LogError.</summary>
        public static event LogCallback logMessageReceived;

        internal static void Log(object message, LogType type)
        {
            // The stack trace argument is always an empty string here, while Unity passes the call
            // stack, at least for errors.
            logMessageReceived?.Invoke(message?.ToString() ?? "Null", "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(message, LogType.Log); }
        public static void LogError(object message) { Application.Log(message, LogType.Error); }
        /// <summary>
        /// Empty body: nothing is drawn, while Unity draws the ray as a line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    /// <summary>Kept in memory for the life of the process.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static float GetFloat(string key, float defaultValue = 0f) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteAll() { values.Clear(); }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>The public fields, in declaration order.</summary>
        public static string ToJson(object obj)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            // Only public fields are written, while Unity's JsonUtility also writes private fields
            // marked [SerializeField].
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken))
            {
                fields[field.Name] = field.GetValue(obj);
            }
            return JsonSerializer.Serialize(fields, options);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = EngineLoop.activeScene }; }

        /// <summary>Loads at the end of the current frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) { EngineLoop.RequestScene(sceneName); }
    }
}
