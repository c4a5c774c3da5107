/*
 * Builds a game folder with a material list and small generated PNG textures, then starts the host
 * so the start scene runs. It checks how the plug-in repaints menu materials for each season,
 * snows mossy rocks and recolours the ground. It also checks that painted textures are cached on
 * disk and that the originals come back when the scene unloads or the mode turns off. Scene finds
 * objects by name and keeps only those with a positive instance id, and Snowy counts opaque
 * near-white pixels as the measure of snow. Most checks change a config entry with host.Set and
 * read the result at once, so repainting follows each change without extra frames.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Jobs 2 and 3: the seasonal repaint of the menu's materials and the snowy ground, through FejdStartup.Awake
    // as the start scene runs it.
    public class SeasonTests
    {
        /// <summary>
        /// Each line maps a material to its texture properties and their PNG files. The tests
        /// expect oak_leaf, grasscross_meadows and beech_bark to be painted and rock's moss to turn
        /// to snow. They expect rock_ash, whose moss is Ash_d, and stone_floor to stay as they are.
        /// </summary>
        const string Materials = "oak_leaf: _MainTex=oak_leaf.png\n"
            + "grasscross_meadows: _MainTex=grass.png, _TerrainColorTex=terrain.png\n"
            + "beech_bark: _MainTex=bark.png\n"
            + "rock: _MainTex=rock.png, _MossTex=moss.png\n"
            + "rock_ash: _MainTex=rock.png, _MossTex=Ash_d.png\n"
            + "stone_floor: _MainTex=stone.png\n";

        static TestHost Game()
        {
            TestHost host = new TestHost();
            host.Write("materials.txt", Materials);
            // The two leftmost columns of the leaf are fully transparent and the rest are opaque
            // greens, giving 32 × 30 = 960 opaque pixels, the base for the coverage thresholds
            // below. The (x*7 + y*13) % 60 term varies the green between 100 and 159.
            host.Png("textures/oak_leaf.png", 32, 32, (x, y) => x < 2 ? new Color32(0, 0, 0, 0) : new Color32(50, (byte)(100 + (x * 7 + y * 13) % 60), 35, 255));
            host.Png("textures/grass.png", 16, 16, (x, y) => new Color32(70, (byte)(120 + y * 2), 40, 255));
            host.Png("textures/terrain.png", 4, 4, (x, y) => new Color32(100, 130, 60, 255));
            host.Png("textures/bark.png", 16, 16, (x, y) => new Color32(110, 80, 60, 255));
            foreach (string f in new[] { "rock", "moss", "Ash_d", "stone" })
                host.Png("textures/" + f + ".png", 8, 8, (x, y) => new Color32(90, 110, 80, 255));
            return host;
        }

        static T Scene<T>(string name) where T : UnityEngine.Object =>
            Resources.FindObjectsOfTypeAll<T>().Single(o => o.name == name && o.GetInstanceID() > 0);

        static Color32[] Pixels(string material) => ((Texture2D)Scene<Material>(material).mainTexture).GetPixels32();

        /// <summary>
        /// A pixel counts as snow when it is opaque and all three channels exceed 170, which none
        /// of the green source pixels do.
        /// </summary>
        static int Snowy(Color32[] px) => px.Count(c => c.a > 0 && c.r > 170 && c.g > 170 && c.b > 170);

        /// <summary>
        /// Lists files in the cache folder under the config directory that match a pattern such as
        /// oak_leaf_Winter_*.png; this throws if the folder does not exist.
        /// </summary>
        static string[] Cache(TestHost host, string pattern) =>
            Directory.GetFiles(Path.Combine(host.ConfigDir, "ValheimMenu", "cache"), pattern);

        /// <summary>
        /// Unloads main and waits one frame before StartScene.Build creates the scene again, so the
        /// start path runs a second time from a fresh scene.
        /// </summary>
        static void Reload(TestHost host)
        {
            Host.UnloadScene("main");
            host.Frames(1);
            StartScene.Build();
        }

        [Fact]
        public void WinterMenuPaintsListedMaterialsAndLeavingRestoresThem()
        {
            using TestHost host = Game();
            // The plug-in is loaded before a runtime material named oak_leaf is made outside the
            // scene. That material's texture must stay untouched, as asserted below.
            host.LoadPlugin();
            Material runtime = new Material("oak_leaf", "Standard", "_MainTex") { mainTexture = new Texture2D(8, 8, TextureFormat.RGBA32, false) };
            Texture runtimeTex = runtime.mainTexture;
            host.Start();

            // The log reports three painted materials (leaf, grass, bark) and one snowed rock
            // (rock's moss).
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("Menu em Winter: 3 material(is) pintado(s), 1 pedra(s) com neve"));
            Color32[] leaf = Pixels("oak_leaf");
            Assert.Equal("oak_leaf_winter", Scene<Material>("oak_leaf").mainTexture.name);
            // More than a quarter of the 960 opaque pixels must be snow, so the threshold is 240.
            Assert.True(Snowy(leaf) > 32 * 30 / 4);
            // leaf[5 * 32] is pixel x = 0, y = 5, in the transparent strip; it stays transparent,
            // so painting keeps alpha.
            Assert.Equal(0, leaf[5 * 32].a);
            Assert.True(Snowy(Pixels("grasscross_meadows")) > 0);
            // Winter clears _TerrainColorTex; the unload below puts it back.
            Assert.Null(Scene<Material>("grasscross_meadows").GetTexture("_TerrainColorTex"));
            Assert.Equal("bark_winter", Scene<Material>("beech_bark").mainTexture.name);
            Assert.Equal("valheimmenu_snow_tile", Scene<Material>("rock").GetTexture("_MossTex").name);
            Assert.Equal("Ash_d", Scene<Material>("rock_ash").GetTexture("_MossTex").name);
            Assert.Equal("stone", Scene<Material>("stone_floor").mainTexture.name);
            Assert.Same(runtimeTex, runtime.mainTexture);
            // Three cache files are written, one for each painted material.
            Assert.Equal(3, Cache(host, "*_Winter_*.png").Length);

            // Unloading the scene restores the original Texture2D objects themselves, which
            // Assert.Same checks.
            Host.UnloadScene("main");
            Assert.Same(Scene<Texture2D>("oak_leaf"), Scene<Material>("oak_leaf").mainTexture);
            Assert.Same(Scene<Texture2D>("grass"), Scene<Material>("grasscross_meadows").mainTexture);
            Assert.Same(Scene<Texture2D>("terrain"), Scene<Material>("grasscross_meadows").GetTexture("_TerrainColorTex"));
            Assert.Same(Scene<Texture2D>("moss"), Scene<Material>("rock").GetTexture("_MossTex"));
        }

        [Fact]
        public void WinterGroundTakesMountainColourOnlyForGreenBiomesOnTheStartScene()
        {
            using TestHost host = new TestHost();
            host.Start();
            // While the start scene is loaded, the winter ground takes Mountain's colour, and
            // GetBiomeColor returns that colour for the listed green biomes too.
            Color32 mountain = Heightmap.GetBiomeColor(Heightmap.Biome.Mountain);
            Heightmap Ground() => UnityEngine.Object.FindObjectsByType<Heightmap>(FindObjectsSortMode.None).Single();

            Assert.Equal(mountain, Ground().m_color);
            foreach (Heightmap.Biome b in new[] { Heightmap.Biome.Swamp, Heightmap.Biome.BlackForest, Heightmap.Biome.Plains, Heightmap.Biome.Mistlands })
                Assert.Equal(mountain, Heightmap.GetBiomeColor(b));

            // Mountain itself is not swapped: its winter colour is its colour without snow.
            host.Set("3 - Efeitos", "SnowOnTerrain", "false");
            // With SnowOnTerrain off, the ground keeps its own colour, while Mountain's colour
            // stays the same either way.
            Reload(host);
            Assert.NotEqual(mountain, Ground().m_color);
            Assert.Equal(mountain, Heightmap.GetBiomeColor(Heightmap.Biome.Mountain));

            host.Set("3 - Efeitos", "SnowOnTerrain", "true");
            // In Fall with snow on, the ground is not recoloured either, so only winter swaps it.
            host.Set("1 - Geral", "Season", "Fall");
            Reload(host);
            Assert.NotEqual(mountain, Ground().m_color);

            host.Set("1 - Geral", "Season", "Winter");
            // After unloading, even in winter, Meadows reports its own colour again, so the swap
            // holds only while the start scene is loaded.
            Host.UnloadScene("main");
            host.Frames(1);
            Assert.NotEqual(mountain, Heightmap.GetBiomeColor(Heightmap.Biome.Meadows));
        }

        [Fact]
        public void FallAndSpringPaintTheirOwnWayWhileSummerAndOffPaintNothing()
        {
            using TestHost host = Game();
            host.Start();
            // Each Set repaints at once, so the three arrays hold the winter, fall and spring
            // versions of the same leaf.
            Color32[] winter = Pixels("oak_leaf");
            host.Set("1 - Geral", "Season", "Fall");
            Color32[] fall = Pixels("oak_leaf");
            host.Set("1 - Geral", "Season", "Spring");
            Color32[] spring = Pixels("oak_leaf");

            Assert.Equal("oak_leaf_spring", Scene<Material>("oak_leaf").mainTexture.name);
            // In fall, more than half of the 960 opaque pixels (over 480) must have red above
            // green.
            Assert.True(fall.Count(c => c.a > 0 && c.r > c.g) > 32 * 30 / 2);
            // In spring, every opaque pixel has green more than 40 above red, yet the texture
            // still differs from the original.
            Assert.All(spring.Where(c => c.a > 0), c => Assert.True(c.g > c.r + 40));
            Assert.NotEqual(Scene<Texture2D>("oak_leaf").GetPixels32(), spring);
            Assert.Equal(0, Snowy(fall) + Snowy(spring));
            Assert.True(Snowy(winter) > 0);

            // With DumpMaterials on, switching to Summer logs zero painted materials plus a dump
            // line for each material, and puts the original leaf back.
            host.Set("4 - Debug", "DumpMaterials", "true");
            ManualLogSource.Lines.Clear();
            host.Set("1 - Geral", "Season", "Summer");
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("Menu em Summer: 0 material(is) pintado(s), 0 pedra(s)"));
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("[Dump] stone_floor | tex=stone | shader=Standard"));
            Assert.Same(Scene<Texture2D>("oak_leaf"), Scene<Material>("oak_leaf").mainTexture);

            host.Set("1 - Geral", "Season", "Winter");
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("[Pintado] oak_leaf -> oak_leaf_winter"));
            // Mode Off restores the originals just as Summer does, the moss texture included.
            host.Set("1 - Geral", "Mode", "Off");
            Assert.Same(Scene<Texture2D>("oak_leaf"), Scene<Material>("oak_leaf").mainTexture);
            Assert.Same(Scene<Texture2D>("moss"), Scene<Material>("rock").GetTexture("_MossTex"));

            // RealDate: the PC's month gives the northern season; SouthernHemisphere (default on) flips it.
            string[] north = { "Winter", "Winter", "Spring", "Spring", "Spring", "Summer", "Summer", "Summer", "Fall", "Fall", "Fall", "Winter" };
            // Month 1 to 12 indexes the table; in March, for example, n is Spring and the flipped
            // s is Fall. Each Set logs a new summary, so the last log line names the season that
            // was chosen.
            string n = north[DateTime.Now.Month - 1];
            string s = n == "Winter" ? "Summer" : n == "Summer" ? "Winter" : n == "Spring" ? "Fall" : "Spring";
            host.Set("1 - Geral", "Mode", "RealDate");
            Assert.Contains("Menu em " + s + ":", ManualLogSource.Lines.Last());
            host.Set("1 - Geral", "SouthernHemisphere", "false");
            Assert.Contains("Menu em " + n + ":", ManualLogSource.Lines.Last());
        }

        [Fact]
        public void CustomPngWinsAndTheNextStartReadsTheDiskCache()
        {
            using TestHost host = Game();
            // A custom PNG named material@season replaces painting for that material and is not
            // cached. The grass custom file is not a valid PNG, so grass falls back to normal
            // painting.
            host.Png("BepInEx/config/ValheimMenu/Custom/beech_bark@winter.png", 8, 8, (x, y) => new Color32(200, 20, 20, 255));
            host.Write("BepInEx/config/ValheimMenu/Custom/grasscross_meadows@winter.png", "not a png");
            host.Start();

            Assert.Equal("beech_bark@winter", Scene<Material>("beech_bark").mainTexture.name);
            Assert.All(Pixels("beech_bark"), c => Assert.Equal(200, c.r));
            Assert.Equal("grass_winter", Scene<Material>("grasscross_meadows").mainTexture.name);
            Assert.Empty(Cache(host, "bark*"));
            string leafCache = Assert.Single(Cache(host, "oak_leaf_Winter_*.png"));

            // Overwrites the cached leaf with solid blue, using a path relative to the game folder
            // as host.Png expects. After the rebuild every leaf pixel is blue, which shows the
            // second start loads the cache instead of painting again.
            host.Png(Path.GetRelativePath(host.GameDir, leafCache), 32, 32, (x, y) => new Color32(10, 20, 250, 255));
            Reload(host);
            Assert.All(Pixels("oak_leaf"), c => Assert.Equal(250, c.b));
        }

        [Fact]
        public void SnowCoverageChangeOnTheMenuRepaintsWithNewPixelsAndTheOriginalsSampler()
        {
            using TestHost host = Game();
            host.Start();
            int snowBefore = Snowy(Pixels("oak_leaf"));
            // The original's sampler settings are changed after the first paint. The repaint at
            // SnowCoverage 0.1 must copy them onto the new texture.
            Texture orig = Scene<Texture2D>("oak_leaf");
            orig.wrapMode = TextureWrapMode.Clamp;
            orig.filterMode = FilterMode.Trilinear;
            orig.anisoLevel = 3;
            orig.mipMapBias = -0.5f;

            host.Set("2 - Pintura", "SnowCoverage", "0.1");
            Texture painted = Scene<Material>("oak_leaf").mainTexture;
            // Lower coverage gives under half the earlier snow, and a second cache file is written
            // beside the first instead of replacing it.
            Assert.True(Snowy(Pixels("oak_leaf")) < snowBefore / 2);
            Assert.Equal(2, Cache(host, "oak_leaf_Winter_*.png").Length);
            Assert.Equal((TextureWrapMode.Clamp, FilterMode.Trilinear, 3, -0.5f),
                (painted.wrapMode, painted.filterMode, painted.anisoLevel, painted.mipMapBias));
        }
    }
}
