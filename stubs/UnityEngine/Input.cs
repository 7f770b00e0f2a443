// Stand-in for Unity's engine: input, time, the screen, the application, logging and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, KeypadEnter, BackQuote, Tilde,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl,
        Mouse0, Mouse1, Mouse2, Joystick1Button0, Joystick1Button1
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new(), down = new();
        internal static Dictionary<string, float> mouseAxes = new();
        internal static Touch[] fingers = new Touch[0];

        public static bool simulateMouseWithTouches;
        public static bool anyKeyDown => down.Count > 0;
        public static Touch[] touches => fingers.ToArray();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);

        // Raw axes, with Unity's default keys; no smoothing.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                default: return mouseAxes.TryGetValue(axisName, out float value) ? value : 0f;
            }
        }

        static float Axis(KeyCode one, KeyCode other) => held.Contains(one) || held.Contains(other) ? 1f : 0f;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1280 by 720 here; Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application
    {
        internal static bool quitRequested;

        /// <summary>
        /// Only sets a flag here, which Host checks after the frame; in a Unity player, Quit ends
        /// the application.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    // Kept in a plain text file, a line a key: key, type (i, f or s) and value, tab-separated.
    // Its path is the environment variable PLAYERPREFS_FILE (default playerprefs.txt).
    public static class PlayerPrefs
    {
        static Dictionary<string, (char type, string value)> values;

        internal static void Forget() => values = null;

        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";

        static Dictionary<string, (char type, string value)> Values
        {
            get
            {
                if (values != null) return values;
                values = new();
                if (File.Exists(FilePath))
                {
                    foreach (string[] parts in File.ReadAllLines(FilePath).Select(l => l.Split('\t', 3)).Where(p => p.Length == 3))
                    {
                        values[parts[0]] = (parts[1][0], parts[2]);
                    }
                }
                return values;
            }
        }

        static void Set(string key, char type, string value)
        {
            Values[key] = (type, value);
            // Every set rewrites the whole file at once; Unity keeps changes in memory and writes
            // them on quit or on PlayerPrefs.Save.
            File.WriteAllLines(FilePath, values.Select(kv => kv.Key + "\t" + kv.Value.type + "\t" + kv.Value.value));
        }

        static string Get(string key, char type) => Values.TryGetValue(key, out var entry) && entry.type == type ? entry.value : null;

        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, 's', value);
        public static int GetInt(string key, int defaultValue) => Get(key, 'i') is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Get(key, 'f') is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue) => Get(key, 's') ?? defaultValue;
    }
}
