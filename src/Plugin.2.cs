/*
 * Sets up the seasonal menu: the plugin moves its config file into its own folder, binds every
 * setting there, works out which season is active and applies the Harmony patches, while
 * SeasonManager swaps textures on loaded materials and can put them back. Awake binds all entries
 * and hooks their change events before patching, because the patched menu code reads them.
 * SeasonManager.Apply walks all loaded materials, paints the main texture of the listed ones,
 * clears the terrain tint on grass and, in winter, swaps rock moss for a snow tile, recording each
 * original the first time it changes. Restore writes those originals back and empties the records,
 * so Refresh always runs Restore before Apply.
 */
using System.Collections.Generic;
using Debug = System.Diagnostics.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using DateTime = System.DateTime;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

using Color = UnityEngine.Color;
using Material = UnityEngine.Material;
using Object = UnityEngine.Object;

using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ValheimMenu
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "welvetor.valheimmenu";
        public const string Name = "ValheimMenu";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log;
        internal static ConfigEntry<SeasonMode> Mode;
        internal static ConfigEntry<MenuSeason> FixedSeason;
        internal static ConfigEntry<bool> SouthernHemisphere;
        internal static ConfigEntry<string> Materials;
        internal static ConfigEntry<float> SnowCoverage;
        internal static ConfigEntry<Color> SnowColor;
        internal static ConfigEntry<float> FallIntensity;
        internal static ConfigEntry<int> MaxTextureSize;
        internal static ConfigEntry<bool> CacheToDisk;
        internal static ConfigEntry<bool> SnowOnRocks;
        internal static ConfigEntry<bool> SnowOnTerrain;
        internal static ConfigEntry<bool> DumpMaterials;

        private Harmony _harmony;

        /// <summary>
        /// Only RealDate reads the clock; every other mode, Off included, returns the Season
        /// setting. Months are grouped in threes: December to February is Winter, up to May Spring,
        /// up to August Summer, and the rest Fall. For example, July gives Summer, and with
        /// SouthernHemisphere on (its default) that becomes Winter.
        /// </summary>
        public static MenuSeason CurrentSeason
        {
            get
            {
                if (Mode.Value != SeasonMode.RealDate)
                    return FixedSeason.Value;

                int month = DateTime.Now.Month;
                MenuSeason season = month == 12 || month <= 2  ? MenuSeason.Winter
                                  : month <= 5                 ? MenuSeason.Spring
                                  : month <= 8                 ? MenuSeason.Summer
                                  :                              MenuSeason.Fall;
                if (!SouthernHemisphere.Value) return season;
                switch (season)
                {
                    case MenuSeason.Winter: return MenuSeason.Summer;
                    case MenuSeason.Spring: return MenuSeason.Fall;
                    case MenuSeason.Summer: return MenuSeason.Winter;
                    // Only Fall reaches this branch, so it turns into Spring.
                    default:                return MenuSeason.Spring;
                }
            }
        }

        /// <summary>
        /// Fixed and RealDate both count as enabled; only Off disables the painting.
        /// </summary>
        public static bool Enabled => Mode.Value != SeasonMode.Off;

        private void Awake()
        {
            Log = Logger;
            // Cfg has to be set before the Bind calls below, so every entry is saved in the file
            // inside the plugin's own folder.
            Cfg = MoveConfigIntoFolder();

            Mode = Cfg.Bind("1 - Geral", "Mode", SeasonMode.Fixed,
                "Off = desligado / off | Fixed = usa a estação de 'Season' / uses 'Season' | RealDate = estação pela data do PC / season from the PC date");
            FixedSeason = Cfg.Bind("1 - Geral", "Season", MenuSeason.Winter,
                "Estação do menu quando Mode = Fixed / Menu season when Mode = Fixed");
            SouthernHemisphere = Cfg.Bind("1 - Geral", "SouthernHemisphere", true,
                "Mode = RealDate: estações do hemisfério sul / use southern hemisphere seasons");

            Materials = Cfg.Bind("2 - Pintura", "Materials",
                SeasonPainter.DefaultMaterials,
                "Materiais (nome exato, separados por vírgula) que recebem a pintura sazonal / Materials (exact names, comma separated) that get the seasonal paint");
            SnowCoverage = Cfg.Bind("2 - Pintura", "SnowCoverage", 0.6f,
                new ConfigDescription("Quanto de neve nas folhas/grama (0 = nada, 1 = tudo branco) / Snow amount on leaves/grass (0 = none, 1 = all white)", new AcceptableValueRange<float>(0f, 1f)));
            SnowColor = Cfg.Bind("2 - Pintura", "SnowColor", new Color(0.93f, 0.96f, 1.00f, 1f),
                "Cor da neve / Snow color");
            FallIntensity = Cfg.Bind("2 - Pintura", "FallIntensity", 0.85f,
                new ConfigDescription("Quanto o verde vira laranja/vermelho no outono / How much green turns orange/red in fall", new AcceptableValueRange<float>(0f, 1f)));
            MaxTextureSize = Cfg.Bind("2 - Pintura", "MaxTextureSize", 1024,
                new ConfigDescription("Resolução máxima das texturas geradas (menor = mais rápido) / Max size of generated textures (smaller = faster)", new AcceptableValueList<int>(256, 512, 1024, 2048)));
            CacheToDisk = Cfg.Bind("2 - Pintura", "CacheToDisk", true,
                "Salva as texturas geradas em config/ValheimMenu/cache / Cache generated textures in config/ValheimMenu/cache");
            SnowOnRocks = Cfg.Bind("3 - Efeitos", "SnowOnRocks", true,
                "Inverno: troca o musgo das pedras por neve / Winter: replaces rock moss with snow");
            SnowOnTerrain = Cfg.Bind("3 - Efeitos", "SnowOnTerrain", true,
                "Inverno: chão do menu com neve (vale ao recarregar o menu) / Winter: snowy menu ground (applies on menu reload)");

            DumpMaterials = Cfg.Bind("4 - Debug", "DumpMaterials", false,
                "Loga os materiais (pra montar a lista) / Logs materials (to build the list)");

            // The camp, decor and skin settings are written to the same file.
            CampConfig.Bind(Cfg);
            DecorConfig.Bind(Cfg);
            SkinConfig.Bind(Cfg);

            // Settings that change the season or which materials and rocks are touched trigger a
            // full Refresh. Settings that only change how textures are painted go to
            // SeasonPainter.InvalidateAndRefresh instead.
            Mode.SettingChanged            += (_, __) => SeasonManager.Refresh();
            FixedSeason.SettingChanged     += (_, __) => SeasonManager.Refresh();
            SouthernHemisphere.SettingChanged += (_, __) => SeasonManager.Refresh();
            Materials.SettingChanged       += (_, __) => SeasonManager.Refresh();
            SnowOnRocks.SettingChanged     += (_, __) => SeasonManager.Refresh();
            SnowCoverage.SettingChanged    += (_, __) => SeasonPainter.InvalidateAndRefresh();
            SnowColor.SettingChanged       += (_, __) => SeasonPainter.InvalidateAndRefresh();
            FallIntensity.SettingChanged   += (_, __) => SeasonPainter.InvalidateAndRefresh();
            MaxTextureSize.SettingChanged  += (_, __) => SeasonPainter.InvalidateAndRefresh();

            _harmony = new Harmony(Guid);
            // Patching comes last, so the patched menu code only ever runs after all entries are
            // bound.
            _harmony.PatchAll();
        }

        // A config fica numa pasta própria em config/, não solta lá.
        private BepInEx.Configuration.ConfigFile MoveConfigIntoFolder()
        {
            // For example, the file ends up at config/ValheimMenu/ValheimMenu.cfg.
            string dir  = Path.Combine(Paths.ConfigPath, Name);
            string file = Path.Combine(dir, Name + ".cfg");
            string old  = Config.ConfigFilePath;
            try
            {
                Directory.CreateDirectory(dir);
                // A loose file is moved into the folder if the folder has no copy yet. Otherwise
                // the loose file is deleted and the copy in the folder is kept. Any failure is
                // only logged, and the ConfigFile below is created either way.
                if (File.Exists(old))
                {
                    if (!File.Exists(file)) File.Move(old, file);
                    else File.Delete(old);   // já existe na pasta: a solta é apagada
                    Log.LogInfo("Config movida para " + file);
                }
            }
            catch (System.Exception e)
            {
                Log.LogWarning("Não moveu a config antiga: " + e.Message);
            }

            // With saveOnInit set to true, the file is written straight away if it does not exist
            // yet.
            var cfg = new ConfigFile(file, true, Info.Metadata);
            // aponta também a Config do próprio plugin pro arquivo novo
            try
            {
                // Sets the field behind BaseUnityPlugin.Config through reflection, so the plugin's
                // own Config also uses the new file. If the field is not found, ?. skips the call
                // and the old Config stays as it was.
                AccessTools.Field(typeof(BaseUnityPlugin), "<Config>k__BackingField")?.SetValue(this, cfg);
            }
            catch (System.Exception e)
            {
                Log.LogDebug("Config do plugin não redirecionada: " + e.Message);
            }
            return cfg;
        }

        internal static ConfigFile Cfg;

        private void OnDestroy()
        {
            // Textures are put back while the patches are still installed, and only then is
            // everything unpatched.
            SeasonManager.Restore();
            _harmony?.UnpatchSelf();
        }
    }

    // Coordena a pintura: quais materiais estão pintados, o momento e a restauração.
    internal static class SeasonManager
    {
        internal static void Refresh()
        {
            // Outside the menu nothing happens. Inside it, Restore first brings back the original
            // textures and clears the backups, so Apply starts again from the unpainted state.
            if (!InMenu) return;
            Restore();
            Apply();
        }

        /// <summary>
        /// Set to true by the menu's Awake postfix and to false by its OnDestroy prefix.
        /// </summary>
        internal static bool InMenu;

        /// <summary>
        /// For each material, maps a property name to the texture it held before its first change.
        /// The entry is only filled once, so later changes never overwrite the original.
        /// </summary>
        private static readonly Dictionary<Material, Dictionary<string, Texture>> _texBackup = new();
        /// <summary>
        /// The main texture each material had before its first paint. It is used both by Restore
        /// and as the paint source in Apply.
        /// </summary>
        private static readonly Dictionary<Material, Texture> _mainBackup = new();
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int MossTexId = Shader.PropertyToID("_MossTex");
        private static readonly int TerrainColorTexId = Shader.PropertyToID("_TerrainColorTex");
        // Texturas de musgo que não são trocadas por neve.
        private static readonly HashSet<string> SkipMoss = new() { "Ash_d", "pillar_snow_d2" };

        internal static void Apply()
        {
            if (!Plugin.Enabled) return;

            MenuSeason season = Plugin.CurrentSeason;
            var set = SeasonPainter.MaterialSet();
            bool dump = Plugin.DumpMaterials.Value;
            // Moss is only swapped in winter, and only while SnowOnRocks is on.
            bool moss = season == MenuSeason.Winter && Plugin.SnowOnRocks.Value;

            var sw = Stopwatch.StartNew();
            int painted = 0, snowed = 0;
            foreach (Material mat in Resources.FindObjectsOfTypeAll<Material>())
            {
                // Skips null entries and materials whose instance ID is negative.
                if (mat == null || mat.GetInstanceID() < 0) continue;
                // A name such as "Leaf (Instance)" becomes "Leaf", so copies of a material still
                // match the exact names in the list.
                string name = mat.name.Replace("(Instance)", "").Trim();

                if (dump && mat.HasProperty(MainTexId) && mat.mainTexture != null)
                    Plugin.Log.LogInfo($"[Dump] {name} | tex={mat.mainTexture.name} | shader={mat.shader?.name}");

                if (set.Contains(name) && mat.HasProperty(MainTexId))
                {
                    // If the material was painted before and not restored, the backup is used as
                    // the source. This way a second Apply paints from the original and not from an
                    // already painted texture.
                    Texture original = _mainBackup.TryGetValue(mat, out Texture b) ? b : mat.mainTexture;
                    Texture2D tex = SeasonPainter.Get(name, original, season);
                    if (tex != null)
                    {
                        // The backup is only taken when Get returns a texture. A null result
                        // leaves the material unchanged and nothing is recorded.
                        if (!_mainBackup.ContainsKey(mat)) _mainBackup[mat] = original;
                        // The painted texture takes over the original's wrap, filter, aniso and
                        // mip bias settings, so it tiles and samples the same way.
                        CopySampler(original, tex);
                        mat.mainTexture = tex;
                        painted++;
                        if (SeasonPainter.Classify(name) == SurfaceKind.Grass
                            && mat.HasProperty(TerrainColorTexId))
                        {
                            // The tint texture is saved before it is cleared, so Restore can put
                            // it back.
                            Backup(mat, "_TerrainColorTex");
                            mat.SetTexture(TerrainColorTexId, null);   // tingimento de bioma anula o tom da pintura
                        }
                        if (dump) Plugin.Log.LogInfo($"[Pintado] {name} -> {tex.name}");
                    }
                }

                if (moss && mat.HasProperty(MossTexId))
                {
                    Texture mossTex = mat.GetTexture(MossTexId);
                    // Materials without a moss texture, or with one named in SkipMoss, keep their
                    // moss.
                    if (mossTex != null && !SkipMoss.Contains(mossTex.name))
                    {
                        Backup(mat, "_MossTex");
                        mat.SetTexture(MossTexId, SeasonPainter.SnowTile());
                        snowed++;
                    }
                }
            }

            // The counts and the elapsed time cover a single pass over all materials.
            Plugin.Log.LogInfo($"Menu em {season}: {painted} material(is) pintado(s), {snowed} pedra(s) com neve ({sw.ElapsedMilliseconds}ms).");
        }

        // Devolve as texturas originais dos materiais pintados.
        internal static void Restore()
        {
            foreach (var kv in _mainBackup)
                if (kv.Key != null) kv.Key.mainTexture = kv.Value;
            foreach (var kv in _texBackup)
            {
                if (kv.Key == null) continue;
                foreach (var t in kv.Value) kv.Key.SetTexture(t.Key, t.Value);
            }
            // Clearing both records means the next Apply backs up fresh originals.
            _mainBackup.Clear();
            _texBackup.Clear();
        }

        private static void Backup(Material mat, string prop)
        {
            if (!_texBackup.TryGetValue(mat, out var d))
                _texBackup[mat] = d = new Dictionary<string, Texture>();
            // The first value saved for a property is kept. A second Backup of _MossTex therefore
            // keeps the original moss and not the snow tile.
            if (!d.ContainsKey(prop)) d[prop] = mat.GetTexture(prop);
        }

        private static void CopySampler(Texture from, Texture2D to)
        {
            // When the material had no main texture, there is nothing to copy.
            if (from == null || to == null) return;
            to.wrapMode   = from.wrapMode;
            to.filterMode = from.filterMode;
            to.anisoLevel = from.anisoLevel;
            to.mipMapBias = from.mipMapBias;
        }
    }
}
