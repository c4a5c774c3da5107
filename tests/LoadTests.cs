using System.IO;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using Xunit;

namespace Tests
{
    public class LoadTests
    {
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

        [Fact]
        public void SettingChangedOnTheMenuRefreshesTheSeason()
        {
            using var host = new TestHost();
            host.Start();
            ManualLogSource.Lines.Clear();
            host.Set("1 - Geral", "Season", "Fall");
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("Menu em Fall:"));
        }

        [Fact]
        public void QuitRemovesThePatches()
        {
            using var host = new TestHost();
            host.Start();
            var awake = AccessTools.Method(typeof(FejdStartup), nameof(FejdStartup.Awake));
            Assert.Contains(ValheimMenu.Plugin.Guid, Harmony.GetPatchInfo(awake).Owners);
            host.Quit();

            Assert.Empty(Harmony.GetPatchInfo(awake).Owners);
            ManualLogSource.Lines.Clear();
            StartScene.Build();
            host.Frames(2);
            Assert.DoesNotContain(ManualLogSource.Lines, l => l.Contains("Menu em"));
            Assert.Null(FejdStartup.instance.GetComponent<ValheimMenu.CampfireSelect>());
        }
    }
}
