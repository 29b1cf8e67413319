// Stand-in for the Unity engine (UnityEngine): the player loop, scenes, time and the small engine services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The host's side of the engine: it calls Frame once per frame.
    public static class Player
    {
        public const float FrameTime = 0.05f;
        internal static List<Action> later = new List<Action>();
        internal static Action beforeUpdate;

        /// <summary>
        /// Each frame runs only Start, Update, coroutines and OnGUI; Unity also calls LateUpdate,
        /// FixedUpdate and other messages.
        /// </summary>
        public static void Frame()
        {
            Time.time += FrameTime;
            // Real time advances by the same fixed step as game time; in Unity it follows the wall
            // clock.
            Time.realtimeSinceStartup += FrameTime;
            // Coroutines started during this frame first resume in the next one.
            var routines = Object.FindObjectsOfType<MonoBehaviour>().SelectMany(b => b.coroutines.Select(r => (b, r))).ToList();
            List<Action> due = later;
            later = new List<Action>();
            due.ForEach(Run);
            beforeUpdate?.Invoke();
            MonoBehaviour[] live = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in live.Where(b => !b.started && !b.destroyed))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in live.Where(b => !b.destroyed)) { Call(b, "Update"); }
            foreach ((MonoBehaviour b, IEnumerator routine) in routines)
            {
                if (!b.destroyed && b.gameObject.activeInHierarchy && b.coroutines.Contains(routine) && !Step(routine))
                {
                    b.coroutines.Remove(routine);
                }
            }
            DG.Tweening.DOTween.Update(FrameTime);
            GUI.drawn.Clear();
            // OnGUI is called once per frame; Unity calls it for each GUI event, at least once for
            // layout and once for repaint.
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) { Call(b, "OnGUI"); }
            GUI.queued.Clear();
            SceneManager.LoadPending();
        }

        internal static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Call(Component c, string method)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || m.GetParameters().Length > 0) { return; }
            Run(() =>
            {
                if (m.Invoke(c, null) is IEnumerator routine) { ((MonoBehaviour)c).StartCoroutine(routine); }
            });
        }

        // Runs a coroutine up to its next yield; false once it has ended.
        internal static bool Step(IEnumerator routine)
        {
            if (routine.Current is WaitForSeconds wait && Time.time < wait.until) { return true; }
            bool more = false;
            Run(() => more = routine.MoveNext());
            return more;
        }

        // Clears the engine's static state (tests share it).
        public static void Reset()
        {
            GameObject.roots.ToList().ForEach(Object.Destroy);
            later.Clear();
            GUI.drawn.Clear();
            GUI.queued.Clear();
            Application.opened.Clear();
            Application.quitting = false;
            Application.logCallbacks = null;
            Resources.prefabs.Clear();
            SceneManager.Reset();
            DG.Tweening.DOTween.tweens.Clear();
            PlayerPrefs.Load();
        }
    }

    public static class Time
    {
        public static float time;
        public static float realtimeSinceStartup;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }

        public static void LogWarning(object message) { Write(message, LogType.Warning); }

        public static void LogError(object message) { Write(message, LogType.Error); }

        public static void LogException(Exception e)
        {
            e = e is TargetInvocationException t ? t.InnerException : e;
            Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace);
        }

        private static void Write(object message, LogType type, string stackTrace = null)
        {
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
            // For messages that are not exceptions, the callback gets only the caller's type and
            // method, not a full stack trace like Unity's.
            var frame = new System.Diagnostics.StackTrace(2).GetFrame(0)?.GetMethod();
            Application.logCallbacks?.Invoke(message?.ToString(), stackTrace ?? frame?.DeclaringType?.Name + ":" + frame?.Name + "()", type);
        }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, WindowsEditor }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback logCallbacks;
        public static List<string> opened = new List<string>();
        public static bool quitting;
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static string identifier = "com.example.game";
        public static string version = "1.0";
        public static bool isPlaying { get { return true; } }

        public static void RegisterLogCallback(LogCallback handler) { logCallbacks += handler; }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            opened.Add(url);
        }

        /// <summary>
        /// Only sets a flag; Unity closes the application.
        /// </summary>
        public static void Quit() { quitting = true; }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values = new Dictionary<string, string>();

        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.json"; }
        }

        internal static void Load()
        {
            values = File.Exists(FilePath) ? JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        static PlayerPrefs() { Load(); }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out string v) ? v : defaultValue;
        }

        /// <summary>
        /// Every change is written to the file at once; Unity writes on Save or when the
        /// application quits.
        /// </summary>
        public static void SetString(string key, string value)
        {
            values[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;
        }

        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }

        public static bool HasKey(string key) { return values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonMapper.ToJson(values)); }
    }

    public static class Resources
    {
        public static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // The host's side: a prefab is an asset, outside every scene.
        public static GameObject Add(string path, GameObject prefab)
        {
            prefab.transform.SetParent(null);
            GameObject.roots.Remove(prefab);
            return prefabs[path] = prefab;
        }

        public static T Load<T>(string path) where T : Object
        {
            if (prefabs.TryGetValue(path, out GameObject go))
            {
                return go as T ?? go.GetComponent<T>();
            }
            // A missing path yields a new empty Sprite or Texture2D named after the path, and null
            // for other types; Unity returns null for any missing asset.
            if (typeof(T) == typeof(Sprite)) { return new Sprite { name = path, texture = new Texture2D { name = path } } as T; }
            return typeof(T) == typeof(Texture2D) ? new Texture2D { name = path } as T : null;
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) where T : new()
        {
            JsonData data = JsonMapper.ToObject(json);
            T result = new T();
            // Only public fields of string or primitive type are filled; Unity also fills
            // serialized private fields, nested objects, arrays and enums.
            foreach (FieldInfo f in typeof(T).GetFields())
            {
                if (!data.ContainsKey(f.Name) || data[f.Name] == null) { continue; }
                Type t = f.FieldType;
                if (t == typeof(string)) { f.SetValue(result, data[f.Name].ToString()); }
                else if (t.IsPrimitive) { f.SetValue(result, Convert.ChangeType(data[f.Name].ToString(), t)); }
            }
            return result;
        }
    }

    public class AndroidJavaObject
    {
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();

        /// <summary>
        /// Only java.util.HashMap is accepted, and put and get work on a local dictionary; no Java
        /// runs.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            if (className != "java.util.HashMap") { throw new NotSupportedException(className); }
        }

        public T Call<T>(string methodName, params object[] args)
        {
            map.TryGetValue(args[0].ToString(), out object previous);
            if (methodName == "put") { map[args[0].ToString()] = args[1]; }
            else if (methodName != "get") { throw new NotSupportedException(methodName); }
            return (T)previous;
        }
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Only sets a flag that stays true until Stop; in Unity isPlaying turns false when the
        /// clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color green { get { return new Color(0, 1, 0); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }

        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 one { get { return new Vector2(1, 1); } }

        public static Vector2 operator *(Vector2 v, float f) { return new Vector2(v.x * f, v.y * f); }

        public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }

        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        // The host's side: one builder per scene name.
        public static Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string active = string.Empty;
        private static List<(string, LoadSceneMode)> pending = new List<(string, LoadSceneMode)>();

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            pending.Add((sceneName, mode));
        }

        internal static void LoadPending()
        {
            var loads = pending.ToList();
            pending.Clear();
            foreach ((string sceneName, LoadSceneMode mode) in loads)
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject root in GameObject.roots.Where(r => !r.kept).ToList()) { Object.Destroy(root); }
                    active = sceneName;
                }
                // The scene is built by the host's builder for that name, and an unknown name
                // throws KeyNotFoundException; Unity loads the scene asset.
                builders[sceneName]();
            }
        }

        internal static void Reset()
        {
            active = string.Empty;
            pending.Clear();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
