/*
 * Checks how the plug-in loads and unloads. A config left loose in BepInEx/config is moved into
 * the ValheimMenu folder, or is deleted when a folder config already exists. Quitting must put
 * back swapped textures, remove the Harmony patches and leave a rebuilt start scene untouched.
 */
using System.IO;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadTests
    {
        /// <summary>
        /// MaxSeats 20 is out of range: the moved file must say 8, and when a folder config wins
        /// the default 4 applies instead.
        /// </summary>
        const string Loose = "[1 - Geral]\nMode = RealDate\n\n[5 - Fogueira]\nMaxSeats = 20\n";

        [Fact]
        public void LooseConfigMovesIntoFolderWithAllSectionsAndRanges()
        {
            using var host = new TestHost();
            host.Write("BepInEx/config/welvetor.valheimmenu.cfg", Loose);
            host.LoadPlugin();

            Assert.False(File.Exists(Path.Combine(host.ConfigDir, "welvetor.valheimmenu.cfg")));
            string moved = Path.Combine(host.ConfigDir, "ValheimMenu", "ValheimMenu.cfg");
            Assert.Equal(moved, host.Plugin.Config.ConfigFilePath);
            string text = File.ReadAllText(moved);
            // Every section must be written even though Loose names only two, so the moved file
            // gains the rest with their defaults.
            foreach (string section in new[] { "1 - Geral", "2 - Pintura", "3 - Efeitos", "4 - Debug", "5 - Fogueira",
                         "6 - Logo", "7 - Discord", "8 - Boas-vindas", "9 - Esconder", "10 - Visual" })
                Assert.Contains("[" + section + "]", text);
            Assert.Contains("Mode = RealDate", text);
            Assert.Contains("MaxSeats = 8", text);
            Assert.Equal(ValheimMenu.SeasonMode.RealDate, ValheimMenu.Plugin.Mode.Value);
        }

        [Fact]
        public void ExistingFolderConfigWinsAndLooseOneIsDeleted()
        {
            using var host = new TestHost();
            host.Write("BepInEx/config/welvetor.valheimmenu.cfg", Loose);
            host.Write("BepInEx/config/ValheimMenu/ValheimMenu.cfg", "[1 - Geral]\nMode = Off\n");
            host.LoadPlugin();

            Assert.False(File.Exists(Path.Combine(host.ConfigDir, "welvetor.valheimmenu.cfg")));
            Assert.Equal(ValheimMenu.SeasonMode.Off, ValheimMenu.Plugin.Mode.Value);
            Assert.Equal(4, ValheimMenu.CampConfig.MaxSeats.Value);
        }

        /// <summary>
        /// Single throws unless exactly one object has that name and a positive instance ID.
        /// </summary>
        static T Scene<T>(string name) where T : Object =>
            Resources.FindObjectsOfTypeAll<T>().Single(o => o.name == name && o.GetInstanceID() > 0);

        [Fact]
        public void QuitRestoresTheTexturesAndRemovesThePatches()
        {
            using var host = new TestHost();
            // The material map points oak_leaf's _MainTex at a green 8x8 PNG, and after Start the
            // material is expected to show oak_leaf_winter.
            host.Write("materials.txt", "oak_leaf: _MainTex=oak_leaf.png\n");
            host.Png("textures/oak_leaf.png", 8, 8, (x, y) => new Color32(50, 120, 35, 255));
            host.Start();
            Material leaf = Scene<Material>("oak_leaf");
            Assert.Equal("oak_leaf_winter", leaf.mainTexture.name);
            var awake = AccessTools.Method(typeof(FejdStartup), nameof(FejdStartup.Awake));
            Assert.Contains(ValheimMenu.Plugin.Guid, Harmony.GetPatchInfo(awake).Owners);
            host.Quit();

            // After Quit the material must hold the very same original texture object, not an
            // equal copy.
            Assert.Same(Scene<Texture2D>("oak_leaf"), leaf.mainTexture);
            Assert.Empty(Harmony.GetPatchInfo(awake).Owners);
            // The log is cleared so that only lines from the rebuilt scene are checked for the
            // plug-in's "Menu em" message.
            ManualLogSource.Lines.Clear();
            StartScene.Build();
            host.Frames(2);
            Assert.DoesNotContain(ManualLogSource.Lines, l => l.Contains("Menu em"));
            Assert.Null(FejdStartup.instance.GetComponent<ValheimMenu.CampfireSelect>());
        }
    }
}
