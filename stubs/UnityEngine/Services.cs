// Stand-in for Unity's engine: Time, Debug, Application, PlayerPrefs, Screen, Random and LayerMask.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Russian = 30,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            // No cap is applied here, while Unity limits deltaTime to Time.maximumDeltaTime, so
            // one long step gives a larger deltaTime in this stub.
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            // This moves only when a frame is advanced here, while Unity's realtimeSinceStartup
            // reads the real clock and so also changes within a frame.
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        private static readonly ConcurrentQueue<(string, string, LogType)> s_pending = new ConcurrentQueue<(string, string, LogType)>();

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Emit(exception.GetType().Name + ": " + exception.Message, exception.ToString(), LogType.Exception);
        }

        private static void Write(LogType type, object message)
        {
            var trace = type == LogType.Log ? "" : new System.Diagnostics.StackTrace(2, true).ToString();
            Emit(message == null ? "Null" : message.ToString(), trace, type);
        }

        // Writes the line, raises the threaded event at once and the main-thread event on the main thread.
        private static void Emit(string condition, string trace, LogType type)
        {
            var prefix = type == LogType.Log ? "" : type + ": ";
            Console.Out.WriteLine(prefix + (type == LogType.Exception ? trace : condition));
            Application.RaiseThreaded(condition, trace, type);
            if (Host.IsMainThread)
                Application.RaiseMain(condition, trace, type);
            else
                s_pending.Enqueue((condition, trace, type));
        }

        internal static void FlushMainThreadLogs()
        {
            while (s_pending.TryDequeue(out var e))
                Application.RaiseMain(e.Item1, e.Item2, e.Item3);
        }
    }

    public static class Application
    {
        // The folder of the app's own data; the environment variable points runs and tests at a folder of their own.
        public const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event LowMemoryCallback lowMemory;
        public static event Action quitting;

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static string version
        {
            // This is a fixed value here, while Unity returns the version set in the Player
            // Settings.
            get { return "1.0.0"; }
        }

        public static string productName
        {
            // This is a fixed value here, while Unity returns the product name from the Player
            // Settings; the default persistentDataPath folder below is named after it.
            get { return "Assembly-CSharp"; }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                var lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                switch (lang)
                {
                    case "zh": return SystemLanguage.ChineseSimplified;
                    case "ja": return SystemLanguage.Japanese;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "ru": return SystemLanguage.Russian;
                    // Any language other than these five gives English here, while Unity reports
                    // the system's own language, and Chinese always gives the simplified value in
                    // this stub.
                    default: return SystemLanguage.English;
                }
            }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                    return RuntimePlatform.WindowsPlayer;
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName);
                path = Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory.Replace('\\', '/').TrimEnd('/'); }
        }

        public static void Quit()
        {
            quitting?.Invoke();
            Host.Quit();
        }

        internal static void RaiseThreaded(string condition, string trace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, trace, type);
        }

        internal static void RaiseMain(string condition, string trace, LogType type)
        {
            logMessageReceived?.Invoke(condition, trace, type);
        }

        // Lets the host report low memory, as the operating system would.
    }

    // Kept in PlayerPrefs.json under persistentDataPath, written at each change.
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;
        private static string s_file;

        private static Dictionary<string, object> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_values == null || s_file != file)
                {
                    s_file = file;
                    s_values = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_values;
            }
        }

        internal static void Reload()
        {
            s_values = null;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = (long)value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && (v is long || v is double) ? Convert.ToInt32(v) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static void Save()
        {
            if (s_values != null)
                File.WriteAllText(s_file, JsonConvert.SerializeObject(s_values, Formatting.Indented));
        }
    }

    // A fixed desktop screen.
    public static class Screen
    {
        /// <summary>
        /// Width and height can be set here, while in Unity they are read-only and the resolution
        /// changes through Screen.SetResolution.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; }

        public static Rect safeArea
        {
            get { return new Rect(0, 0, width, height); }
        }

    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static float value
        {
            // NextDouble never returns 1, so the value falls in [0, 1) here, while Unity's
            // Random.value can also return 1.0.
            get { return (float)s_random.NextDouble(); }
        }

        public static float Range(float min, float max)
        {
            // Because of that, the result never reaches max here, while Unity's float Range
            // includes both ends.
            return min + (float)s_random.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : s_random.Next(min, max);
        }
    }

    public struct LayerMask
    {
        private static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Avatar", "MeshSplit" };

        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { value = intVal };
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames)
            {
                var l = NameToLayer(n);
                if (l >= 0)
                    mask |= 1 << l;
            }
            return mask;
        }
    }
}
