// Stand-in for Unity's runtime services (Unity can't be had here): Time, Input fed by the host, Debug, PlayerPrefs kept in a
// file, Application, Screen, Display, Cursor, QualitySettings, GUIUtility, JsonUtility, LayerMask, Resources, SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)(Engine._inFixed ? Engine._fixedTime : Engine._time);
        public static float deltaTime => Engine._inFixed ? fixedDeltaTime : Engine.FrameTime;
        public static float fixedDeltaTime = 0.02f;
    }

    public enum TouchPhase { Began, Moved, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    // Input is fed by the host between frames (Set* are stand-in-only); edges are taken at the start of each frame.
    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _was = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        private static readonly HashSet<string> _buttons = new HashSet<string>(), _buttonsWas = new HashSet<string>(), _buttonsDown = new HashSet<string>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static Vector2 _scrollNext;
        private static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool anyKeyDown => _down.Count > 0 || _buttonsDown.Count > 0;
        public static int touchCount => _touches.Length;
        public static Touch GetTouch(int index) => _touches[index];

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetButton(string name) => _buttons.Contains(name) || (name == "Jump" && GetKey(KeyCode.Space));
        public static bool GetButtonDown(string name) => _buttonsDown.Contains(name) || (name == "Jump" && GetKeyDown(KeyCode.Space));

        /// <summary>
        /// Axis values come back unsmoothed in this stub, unlike Unity, where GetAxis eases
        /// keyboard axes toward their target by the axis's sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string name) => GetAxisRaw(name);
        public static float GetAxisRaw(string name)
        {
            if (_axes.TryGetValue(name, out var value)) return value;
            switch (name)
            {
                case "Horizontal": return Keys(KeyCode.D, KeyCode.RightArrow) - Keys(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Keys(KeyCode.W, KeyCode.UpArrow) - Keys(KeyCode.S, KeyCode.DownArrow);
                // An axis name that isn't known gives 0 here, whereas Unity throws an
                // ArgumentException for an axis that is not set up in the input manager.
                default: return 0f;
            }
        }

        private static float Keys(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) _held.Add(key);
            else _held.Remove(key);
        }

        public static void SetButton(string name, bool held)
        {
            if (held) _buttons.Add(name);
            else _buttons.Remove(name);
        }

        public static void SetAxis(string name, float value)
        {
            if (value == 0) _axes.Remove(name);
            else _axes[name] = value;
        }

        public static void Scroll(Vector2 delta) => _scrollNext += delta;
        public static void SetTouches(params Touch[] touches) => _touches = touches;

        internal static void NextFrame()
        {
            _down.Clear();
            _down.UnionWith(_held.Except(_was));
            _was.Clear();
            _was.UnionWith(_held);
            _buttonsDown.Clear();
            _buttonsDown.UnionWith(_buttons.Except(_buttonsWas));
            _buttonsWas.Clear();
            _buttonsWas.UnionWith(_buttons);
            mouseScrollDelta = _scrollNext;
            _scrollNext = Vector2.zero;
        }

        internal static void Reset()
        {
            foreach (var set in new[] { _held, _was, _down }) set.Clear();
            _buttons.Clear();
            _buttonsWas.Clear();
            _buttonsDown.Clear();
            _axes.Clear();
            _scrollNext = Vector2.zero;
            mouseScrollDelta = Vector2.zero;
            _touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public static class Debug
    {
        // Stand-in-only: every line logged, and whether it also goes to the console.
        public static readonly List<string> Lines = new List<string>();
        public static bool Echo = true;

        private static void Write(string line)
        {
            Lines.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogException(Exception exception) => Write("Exception: " + exception);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        private static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")
                                          ?? Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, object> Values => _values ??= Read();

        private static Dictionary<string, object> Read()
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return values;
            // An empty file holds no prefs.
            var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>();
            foreach (var pair in stored)
                values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : pair.Value;
            return values;
        }

        // Stand-in-only: forget what is in memory, so the next read comes from the file, as after a restart.
        public static void Reload() => _values = null;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Every set writes the whole file at once in this stub, whereas Unity keeps changes in
            // memory until Save is called or the application quits.
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
    }

    public static class Application
    {
        public static bool isMobilePlatform { get; set; }
        public static int targetFrameRate = -1;
        // Stand-in-only: set by Quit, and the host's loop ends on it.
        public static bool quitRequested;
        public static string persistentDataPath => Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-player");
        public static void Quit() => quitRequested = true;
        /// <summary>
        /// The URL is only logged here, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void Reset()
        {
            targetFrameRate = -1;
            quitRequested = false;
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public enum FullScreenMode { FullScreenWindow = 1, Windowed = 3 }

    public static class Screen
    {
        // Stand-in-only: the desktop the window lives on.
        public static Resolution desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static int width { get; internal set; }
        public static int height { get; internal set; }
        public static Resolution currentResolution => desktop;
        public static FullScreenMode fullScreenMode { get; set; }
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static void SetResolution(int w, int h, bool full) => SetResolution(w, h, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        /// <summary>
        /// The new size and mode apply at once in this stub, whereas Unity applies a resolution
        /// change only when the current frame is finished.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }

        internal static void Reset() => SetResolution(desktop.width, desktop.height, FullScreenMode.FullScreenWindow);
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => Screen.desktop.width;
        public int systemHeight => Screen.desktop.height;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class QualitySettings
    {
        private static int _level = 5;
        public static int vSyncCount;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = index;

        internal static void Reset()
        {
            _level = 5;
            vSyncCount = 1;
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = "";
    }

    public static class JsonUtility
    {
        private class Fields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new Fields() };
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };

        public static int NameToLayer(string layerName) => Layers.TryGetValue(layerName, out var layer) ? layer : -1;
        // Stand-in-only: the project's own layer names, as set in its tag manager.
        public static void Register(string layerName, int layer) => Layers[layerName] = layer;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Engine.LoadResource(path) as T;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);

        internal static void Loaded(Scene old, Scene scene)
        {
            // Each handler's exception is logged and the others still run, as in Unity.
            foreach (var handler in activeSceneChanged?.GetInvocationList() ?? new Delegate[0]) Guard(() => handler.DynamicInvoke(old, scene));
            foreach (var handler in sceneLoaded?.GetInvocationList() ?? new Delegate[0]) Guard(() => handler.DynamicInvoke(scene, LoadSceneMode.Single));
        }

        private static void Guard(Action call)
        {
            try { call(); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void ClearHandlers()
        {
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
