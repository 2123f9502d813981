// Stand-in for UnityEngine's platform classes (Time, Application, Input, Screen, SystemInfo, Debug, PlayerPrefs,
// Resources) and attributes. Working replacement for the clock, logging, saved prefs and prefab loading; fixed values
// for the device. Settings (environment variables): PLAYER_DATA_DIR (persistentDataPath), PLAYER_APP_VERSION
// (Application.version), PLAYER_OFFLINE=1 (no internet reachability).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class Time
    {
        static float s_time;
        static float s_unscaledTime;
        static float s_deltaTime;
        static float s_unscaledDeltaTime;
        static float s_timeScale = 1f;

        public static float time { get { return s_time; } }
        /// <summary>
        /// Never restarts on a scene load here, so it always equals time, while Unity restarts it
        /// when a level loads.
        /// </summary>
        public static float timeSinceLevelLoad { get { return s_time; } }
        /// <summary>
        /// Sums the frame steps passed to Advance, while Unity's realtimeSinceStartup follows real
        /// elapsed time.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_unscaledTime; } }
        public static float deltaTime { get { return s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = Math.Max(0f, value); }
        }

        internal static void Advance(float dt)
        {
            s_unscaledDeltaTime = dt;
            s_deltaTime = dt * s_timeScale;
            s_unscaledTime += dt;
            s_time += s_deltaTime;
        }

        internal static void ResetClock()
        {
            s_time = s_unscaledTime = s_deltaTime = s_unscaledDeltaTime = 0f;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum RuntimePlatform
    {
        Android = 11,
        IPhonePlayer = 8
    }

    public class Application
    {
        public static string version
        {
            get { return Environment.GetEnvironmentVariable("PLAYER_APP_VERSION") ?? "1.0.0"; }
        }

        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PLAYER_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Path.GetTempPath(), "player-data");
                }
                Directory.CreateDirectory(dir);
                return Path.GetFullPath(dir);
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return Environment.GetEnvironmentVariable("PLAYER_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.RequestQuit();
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL, while Unity opens it in the browser or a matching app.
            Debug.Log("Application.OpenURL: " + url);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    /// <summary>Touch and keys are set by the start (host/) or a test; one finger, mirrored on mouse button 0.</summary>
    public class Input
    {
        static bool s_down;
        static bool s_prevDown;
        static Vector2 s_position = new Vector2(540f, 960f);
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_prevKeys = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;

        public static void SetTouch(bool down)
        {
            s_down = down;
        }

        public static void SetTouch(bool down, Vector2 position)
        {
            s_down = down;
            s_position = position;
        }

        public static int touchCount
        {
            get { return s_down || s_prevDown ? 1 : 0; }
        }

        public static Vector3 mousePosition
        {
            get { return s_position; }
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && s_down;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_down && !s_prevDown;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keys.Contains(key) && !s_prevKeys.Contains(key);
        }

        internal static void EndFrame()
        {
            s_prevDown = s_down;
            s_prevKeys.Clear();
            s_prevKeys.UnionWith(s_keys);
        }

        internal static void ResetState()
        {
            s_down = s_prevDown = false;
            s_keys.Clear();
            s_prevKeys.Clear();
        }
    }

    public sealed class Screen
    {
        public static int width { get { return 1080; } }
    }

    public sealed class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Device"; } }
        public static string operatingSystem { get { return "Android OS"; } }
    }

    public class Debug
    {
        const int RECENT = 1000;

        /// <summary>The latest lines logged, newest last (for the start and tests to read back).</summary>
        public static readonly List<string> Recent = new List<string>();

        static void Write(string line)
        {
            lock (Recent)
            {
                Recent.Add(line);
                if (Recent.Count > RECENT)
                {
                    Recent.RemoveAt(0);
                }
            }
            if (Environment.GetEnvironmentVariable("PLAYER_QUIET") != "1")
            {
                Console.WriteLine(line);
            }
        }

        public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Write("Warning: " + message); }

        public static void LogError(object message)
        {
            string line = "Error: " + message;
            lock (EngineLoop.Errors)
            {
                EngineLoop.Errors.Add(line);
            }
            Write(line);
        }

        /// <summary>
        /// The context object is dropped here, while Unity links the console entry to that object.
        /// </summary>
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { LogError(exception.ToString()); }
    }

    /// <summary>Saved in prefs.json under Application.persistentDataPath; written on Save and at quit.</summary>
    public class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_values;
        static readonly Dictionary<string, object> s_pending = new Dictionary<string, object>();
        static string s_path;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "prefs.json"); }
        }

        static void Load()
        {
            string path = FilePath;
            if (s_values != null && s_path == path)
            {
                return;
            }
            s_path = path;
            s_pending.Clear();
            s_values = new Dictionary<string, JsonElement>();
            if (File.Exists(path))
            {
                s_values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
            }
        }

        static bool TryGet(string key, out object value)
        {
            Load();
            if (s_pending.TryGetValue(key, out value))
            {
                return true;
            }
            if (s_values.TryGetValue(key, out JsonElement e))
            {
                value = e.ValueKind == JsonValueKind.String ? (object)e.GetString() : e.TryGetInt32(out int i) ? (object)i : (object)e.GetSingle();
                return true;
            }
            return false;
        }

        static void Set(string key, object value)
        {
            Load();
            s_pending[key] = value;
        }

        /// <summary>
        /// Only int and string setters exist here, while Unity also has SetFloat, GetFloat, HasKey
        /// and DeleteAll.
        /// </summary>
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return TryGet(key, out object v) && v is int i ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return TryGet(key, out object v) && v is string s ? s : defaultValue;
        }

        public static void DeleteKey(string key)
        {
            Load();
            s_pending.Remove(key);
            s_values.Remove(key);
        }

        public static void Save()
        {
            Load();
            foreach (KeyValuePair<string, object> pair in s_pending)
            {
                s_values[pair.Key] = JsonSerializer.SerializeToElement(pair.Value);
            }
            s_pending.Clear();
            File.WriteAllText(s_path, JsonSerializer.Serialize(s_values));
        }
    }

    public sealed class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        /// <summary>A prefab of T built once per path (see Prefabs.Build); art is a blank placeholder.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).FullName + ":" + path;
            // Any path yields an asset here, while Unity's Resources.Load returns null when
            // nothing exists at the path.
            if (!s_loaded.TryGetValue(key, out Object asset) || Object.IsDead(asset))
            {
                if (typeof(Component).IsAssignableFrom(typeof(T)))
                {
                    asset = Prefabs.Build(typeof(T), Path.GetFileName(path));
                }
                else if (typeof(T) == typeof(GameObject))
                {
                    asset = new GameObject(Path.GetFileName(path), true);
                }
                else
                {
                    asset = (Object)Activator.CreateInstance(typeof(T) == typeof(Texture) || typeof(T) == typeof(Object) ? typeof(Texture2D) : typeof(T), true);
                    asset.name = Path.GetFileName(path);
                }
                s_loaded[key] = asset;
            }
            return (T)asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Frees nothing here, while Unity unloads assets that are no longer referenced.
            return new AsyncOperation();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        /// <summary>
        /// The text is dropped here, while Unity keeps it in a public tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// min and max are dropped here, while Unity keeps them in public min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute()
        {
        }

        /// <summary>
        /// height is dropped here, while Unity keeps it in a public height field.
        /// </summary>
        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : PropertyAttribute
    {
        public TextAreaAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only one type per attribute here, while Unity also has two- and three-type constructors
        /// that fill m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
