/*
 * This is the plugin entry point. On load it moves its config file into its own folder, binds the
 * general, paint, effect and debug settings plus the camp, decor and skin groups, and hooks
 * setting changes to repaint calls. It then applies every Harmony patch in the assembly. The
 * static config entries and the derived CurrentSeason and Enabled are read by SeasonManager and
 * the patches. On unload it restores the menu textures and removes its patches.
 */
using System;
using System.IO;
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
        public const string Version = "1.1.4";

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

        Harmony _harmony;
        internal static ConfigFile Cfg;

        /// <summary>
        /// Any Mode other than RealDate returns the Season setting; Off does too, so callers check
        /// Enabled separately. RealDate maps the PC month to a northern season and swaps it when
        /// SouthernHemisphere is set: July gives Summer, or Winter in the south.
        /// </summary>
        public static MenuSeason CurrentSeason
        {
            get
            {
                if (Mode.Value != SeasonMode.RealDate) return FixedSeason.Value;
                int m = DateTime.Now.Month;
                // 12/01/02 inverno, 03/04/05 primavera, 06/07/08 verao, 09/10/11 outono
                MenuSeason s = (m == 12 || m <= 2) ? MenuSeason.Winter
                    : (m <= 5 ? MenuSeason.Spring
                    : (m <= 8 ? MenuSeason.Summer : MenuSeason.Fall));
                if (!SouthernHemisphere.Value) return s;
                switch (s)
                {
                    case MenuSeason.Winter: return MenuSeason.Summer;
                    case MenuSeason.Summer: return MenuSeason.Winter;
                    case MenuSeason.Spring: return MenuSeason.Fall;
                    // Only Fall reaches this branch, so Fall becomes Spring.
                    default: return MenuSeason.Spring;
                }
            }
        }
        /// <summary>
        /// Only Off disables; Fixed and RealDate both count as enabled.
        /// </summary>
        public static bool Enabled { get { return Mode.Value != SeasonMode.Off; } }

        void Awake()
        {
            // Log is set first because MoveConfigIntoFolder logs through it.
            Log = Logger;
            Cfg = MoveConfigIntoFolder();
            // With the defaults of Fixed mode and Winter, a fresh install shows a winter menu.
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
            SnowColor = Cfg.Bind("2 - Pintura", "SnowColor", new Color(0.93f, 0.96f, 1f),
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

            // The other setting groups bind into the same relocated file.
            CampConfig.Bind(Cfg);
            DecorConfig.Bind(Cfg);
            SkinConfig.Bind(Cfg);

            // These settings change which materials are painted or how, so the menu is restored to
            // its originals and repainted; Refresh does nothing outside the menu.
            Mode.SettingChanged += (_, __) => SeasonManager.Refresh();
            FixedSeason.SettingChanged += (_, __) => SeasonManager.Refresh();
            SouthernHemisphere.SettingChanged += (_, __) => SeasonManager.Refresh();
            Materials.SettingChanged += (_, __) => SeasonManager.Refresh();
            SnowOnRocks.SettingChanged += (_, __) => SeasonManager.Refresh();
            // cor/cobertura/intensidade: invalida o cache e repinta sem sair do menu
            SnowCoverage.SettingChanged += (_, __) => SeasonPainter.InvalidateAndRefresh();
            SnowColor.SettingChanged += (_, __) => SeasonPainter.InvalidateAndRefresh();
            FallIntensity.SettingChanged += (_, __) => SeasonPainter.InvalidateAndRefresh();
            MaxTextureSize.SettingChanged += (_, __) => SeasonPainter.InvalidateAndRefresh();

            // Patches are applied last, after every config entry exists, because the patched
            // methods read these static entries.
            _harmony = new Harmony(Guid);
            _harmony.PatchAll();
        }

        // tudo em BepInEx/config/ValheimMenu/ (move o cfg antigo; se o novo ja existe, apaga o antigo)
        ConfigFile MoveConfigIntoFolder()
        {
            string folder = Path.Combine(Paths.ConfigPath, Name);
            string cfgPath = Path.Combine(folder, "ValheimMenu.cfg");
            string oldPath = Config.ConfigFilePath;
            try
            {
                Directory.CreateDirectory(folder);
                // Relocation happens only when the default file exists. It is moved if the new
                // file is absent, or deleted if the new file already exists so that one wins. Any
                // IO failure is only logged, and the new path is used anyway.
                if (File.Exists(oldPath))
                {
                    if (!File.Exists(cfgPath)) File.Move(oldPath, cfgPath);
                    else File.Delete(oldPath);
                    Log.LogInfo("Config movida para " + cfgPath);
                }
            }
            catch (Exception e) { Log.LogWarning("Não moveu a config antiga: " + e.Message); }

            // The new file is saved on creation, so it exists on disk even when nothing was moved.
            ConfigFile cfg = new ConfigFile(cfgPath, true, Info.Metadata);
            // a config do BaseUnityPlugin (propriedade so de leitura) passa a apontar pra pasta nova
            try
            {
                // Reflection sets the backing field of the read-only Config property, so code
                // using Config reaches the relocated file. If the field is missing, nothing
                // changes and Cfg is still returned.
                var f = AccessTools.Field(typeof(BaseUnityPlugin), "<Config>k__BackingField");
                if (f != null) f.SetValue(this, cfg);
            }
            catch (Exception e) { Log.LogDebug("Config do plugin não redirecionada: " + e.Message); }
            return cfg;
        }

        void OnDestroy()
        {
            // Backed-up textures are put back before the patches are removed.
            SeasonManager.Restore();
            if (_harmony != null) _harmony.UnpatchSelf();
        }
    }
}
