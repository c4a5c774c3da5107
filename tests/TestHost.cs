using System;
using System.IO;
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
