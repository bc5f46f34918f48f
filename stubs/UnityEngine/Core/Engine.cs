// Stands in for the Unity engine: Debug, Input (nothing pressed), Screen, Application and QualitySettings.
using System;

namespace UnityEngine
{
    // Log lines go to standard error so that the host's screen on standard output stays clean.
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.Error.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.Error.WriteLine("[Error] " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("[Error] " + e);
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, D = 100, S = 115, W = 119,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, LeftShift = 304
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    // No input device: nothing is ever pressed (the host delivers its commands as UI events).
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0;
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size here starts fixed at 1920 by 1080 at 60 Hz, while Unity reports the
        /// display the player actually runs on.
        /// </summary>
        static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution => current;

        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        /// <summary>
        /// The new size is applied at once here, while Unity applies a resolution change only when
        /// the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
            fullScreen = fullscreen;
        }
    }

    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        /// <summary>
        /// This is always English here, while Unity reports the language of the operating system.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Math.Clamp(index, 0, names.Length - 1);
    }
}
