// Stand-in for the Unity engine's device side: Screen, Application, SystemInfo, Input, the on-screen
// keyboard, PlayerPrefs (kept in a file in the data folder) and Debug (printed to standard output).
// The host sets the device's values and feeds the input each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { Android, IPhonePlayer, WP8Player }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Chinese, Dutch, English, French, German, Italian, Portuguese, Russian, Spanish, Unknown }
    public enum KeyCode { Escape }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi { get; set; } = 320;
        public static bool fullScreen { get; set; }
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string identifier { get; set; } = "com.party.coloring";
        public static string persistentDataPath { get; set; } = Path.GetFullPath("data");
        public static bool isPlaying => true;
        /// <summary>Set by Quit; the host ends the run when it sees it.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>
        /// Only prints the address to standard output, whereas Unity hands it to the device to
        /// open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("url: " + url);

        public static void Quit()
        {
            Console.WriteLine("quit");
            QuitRequested = true;
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get; set; } = "Android OS 9 / API-28";
        public static int systemMemorySize { get; set; } = 3000;
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool buttonDown, buttonHeld, buttonUp;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetMouseButtonDown(int button) => button == 0 && buttonDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && buttonUp;
        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always read false here, unlike Unity, which
        /// also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && buttonHeld;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>The host's input for the coming frame.</summary>
        public static void Feed(Vector2 mouse, bool down, bool held, bool up, IEnumerable<Touch> frameTouches, params KeyCode[] keys)
        {
            mousePosition = new Vector3(mouse.x, mouse.y, 0);
            buttonDown = down;
            buttonHeld = held;
            buttonUp = up;
            touches.Clear();
            if (frameTouches != null) touches.AddRange(frameTouches);
            keysDown.Clear();
            foreach (KeyCode k in keys) keysDown.Add(k);
        }
    }

    /// <summary>The on-screen keyboard: opened by the game, typed into and closed by the host.</summary>
    public sealed class TouchScreenKeyboard
    {
        public string text { get; set; }
        public bool active { get; set; } = true;
        public bool done { get; set; }
        public static TouchScreenKeyboard Current { get; private set; }

        public static TouchScreenKeyboard Open(string text)
        {
            Console.WriteLine("keyboard: open \"" + text + "\"");
            return Current = new TouchScreenKeyboard { text = text };
        }

        public void Close()
        {
            active = false;
            done = true;
            if (Current == this) Current = null;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                        }
                }
                return values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

        /// <summary>
        /// Each change is written to the file at once, unlike Unity, which keeps changes in memory
        /// until PlayerPrefs.Save or the application quits; this stub has no public Save.
        /// </summary>
        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static float GetFloat(string key) =>
            Values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0f;
        public static string GetString(string key) => Values.TryGetValue(key, out var v) ? v : "";

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }
}
