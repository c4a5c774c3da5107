// Stand-in for the Unity engine's Time, Input, Screen, Application, Resources and SceneManager, fed by the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
        }

        internal static void Reset()
        {
            // frameCount keeps counting, as the engine's never goes back within one process (code caches per frame).
            unscaledTime = unscaledDeltaTime = 0f;
        }
    }

    public static class Input
    {
        static bool _button, _down, _up;
        static readonly HashSet<string> Keys = new HashSet<string>();

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Only button 0 is ever reported as pressed. Unity also reports the right (1) and middle
        /// (2) buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && _button;

        public static bool GetMouseButtonDown(int button) => button == 0 && _down;

        internal static bool GetMouseButtonUp(int button) => button == 0 && _up;

        internal static bool GetKeyDown(string key) => Keys.Contains(key);

        internal static void SetMouse(float x, float y) => mousePosition = new Vector3(x, y, 0f);

        // Pressed or released before the next frame: that frame sees the edge.
        internal static void SetButton(bool pressed)
        {
            if (pressed == _button) return;
            _button = pressed;
            if (pressed) _down = true;
            else _up = true;
        }

        internal static void PressKey(string key) => Keys.Add(key);

        internal static void EndFrame()
        {
            _down = _up = false;
            Keys.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, unlike Unity, which reports the real window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        internal static readonly List<string> OpenedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            // The URL is only recorded and printed, never opened as Unity would.
            OpenedUrls.Add(url);
            Console.WriteLine("[OpenURL] " + url);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllLive.OfType<T>().ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }

        public GameObject[] GetRootGameObjects()
        {
            string n = name;
            return Host.Roots().Where(g => g.scene == n && !g.Persistent).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static string ActiveName = "";

        public static Scene GetActiveScene() => new Scene(ActiveName);
    }
}
