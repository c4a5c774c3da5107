using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the plug-in on a fresh game dir as the example host does: loader first, then the start scene.
    sealed class TestHost : IDisposable
    {
        internal readonly string GameDir = Path.Combine(Path.GetTempPath(), "vm-test-" + Guid.NewGuid().ToString("N"));
        internal BaseUnityPlugin Plugin;
        internal FejdStartup Menu;

        internal string ConfigDir => Path.Combine(GameDir, "BepInEx", "config");

        internal TestHost()
        {
            // Each test is a new game process: the plug-in reads the language, the saved roster order and the
            // Custom/ folder once a process, and throttles its click sound across it.
            foreach (var (type, field, value) in new[] { (typeof(ValheimMenu.Texts), "_pt", (object)null),
                         (typeof(ValheimMenu.RosterOrder), "_keys", null), (typeof(ValheimMenu.UiSfx), "_nextAllowed", 0f),
                         (typeof(ValheimMenu.SeasonPainter), "_customFiles", null) })
                type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
            Application.OpenedUrls.Clear();
            Host.Reset();
            Directory.CreateDirectory(ConfigDir);
            Paths.ConfigPath = ConfigDir;
            StartScene.GameDir = GameDir;
        }

        internal void Write(string relativePath, string text)
        {
            string path = Path.Combine(GameDir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        internal TestHost LoadPlugin()
        {
            Plugin = Chainloader.Load(typeof(ValheimMenu.Plugin).Assembly)[0];
            return this;
        }

        internal TestHost Start(int frames = 2)
        {
            if (Plugin == null) LoadPlugin();
            Menu = StartScene.Build();
            Frames(frames);
            return this;
        }

        internal void Frames(int n)
        {
            for (; n > 0; n--) Host.Step(1f / 60f);
        }

        // A PNG at a path under the game dir, each pixel from color(x, y).
        internal void Png(string relativePath, int w, int h, Func<int, int, Color32> color)
        {
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            t.SetPixels32(Enumerable.Range(0, w * h).Select(i => color(i % w, i / w)).ToArray());
            Write(relativePath, "");
            File.WriteAllBytes(Path.Combine(GameDir, relativePath), t.EncodeToPNG());
            UnityEngine.Object.DestroyImmediate(t);
        }

        // A left click as the event system sees it: the mouse goes to `at` (if given) and rests `settle` frames first.
        internal void Click(Vector2? at = null, int settle = 0)
        {
            if (at is Vector2 p) Input.SetMouse(p.x, p.y);
            Frames(settle);
            Input.SetButton(true);
            Frames(1);
            Input.SetButton(false);
            Frames(1);
        }

        // Click sounds playing now.
        internal static int Sounds() => UnityEngine.Object.AllLive.OfType<SfxPlay>().Count(s => s.gameObject.activeInHierarchy);

        internal void Set(string section, string key, string value) => Assert.True(Plugin.Config.TrySetSerialized(section, key, value));

        internal void Quit()
        {
            if (Plugin != null) UnityEngine.Object.DestroyImmediate(Plugin.gameObject);
            Plugin = null;
        }

        public void Dispose()
        {
            Quit();
            Host.Reset();
            try { Directory.Delete(GameDir, true); } catch (IOException) { }
        }
    }
}
