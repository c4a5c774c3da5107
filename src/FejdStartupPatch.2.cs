using Debug = System.Diagnostics.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using DateTime = System.DateTime;

using Color = UnityEngine.Color;
using Material = UnityEngine.Material;
using Object = UnityEngine.Object;
using Shader = UnityEngine.Shader;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using Texture = UnityEngine.Texture;
using Texture2D = UnityEngine.Texture2D;
using Time = UnityEngine.Time;

using HarmonyLib;
using UnityEngine;

namespace ValheimMenu
{
    // Liga quando o menu aparece e pinta os materiais da estação.
    [HarmonyPatch(typeof(FejdStartup), "Awake")]
    internal static class FejdStartup_Awake_Patch
    {
        [HarmonyPriority(Priority.Last)]
        private static void Postfix()
        {
            // InMenu is set before Apply so that a setting change arriving while the menu is open
            // goes through Refresh; Refresh does nothing while InMenu is false.
            SeasonManager.InMenu = true;
            SeasonManager.Apply();
        }
    }

    [HarmonyPatch]
    internal static class FejdStartup_OnDestroy_Patch
    {
        private static System.Reflection.MethodBase TargetMethod()
            => AccessTools.Method(typeof(FejdStartup), "OnDestroy");

        /// <summary>
        /// Harmony skips this patch class when FejdStartup has no OnDestroy, so the menu close is
        /// then never hooked and textures stay painted until the plugin itself is destroyed.
        /// </summary>
        private static bool Prepare() => TargetMethod() != null;

        private static void Prefix()
        {
            SeasonManager.InMenu = false;
            // Restore runs before ReleaseAll so materials point back at their original textures
            // before the generated ones are released.
            SeasonManager.Restore();
            SeasonPainter.ReleaseAll();
        }
    }

    // A cor de bioma pinta a malha do chão; no inverno, no menu, os biomas verdes recebem a cor
    // da montanha e viram neve. Vale ao recarregar o menu: só malhas montadas depois pegam a troca.
    // A cena é conferida uma vez por frame.
    [HarmonyPatch]
    internal static class Heightmap_GetBiomeColor_Patch
    {
        private static int _frame = -1;
        private static System.Func<Heightmap.Biome, Color32> _original;
        private static bool _active;

        private static System.Reflection.MethodBase TargetMethod()
            => AccessTools.Method(typeof(Heightmap), "GetBiomeColor", new[] { typeof(Heightmap.Biome) });

        private static bool Prepare()
        {
            // The postfix calls the original through a delegate, so it needs a static method;
            // anything else disables the patch instead of failing at call time.
            if (!(TargetMethod() is System.Reflection.MethodInfo m) || !m.IsStatic)
                return false;
            _original = AccessTools.MethodDelegate<System.Func<Heightmap.Biome, Color32>>(m);
            return true;
        }

        private static void Postfix(Heightmap.Biome biome, ref Color32 __result)
        {
            // só os biomas verdes viram neve; o resto sai antes de olhar a cena
            switch (biome)
            {
                case Heightmap.Biome.Meadows:
                case Heightmap.Biome.Swamp:
                case Heightmap.Biome.BlackForest:
                case Heightmap.Biome.Plains:
                case Heightmap.Biome.Mistlands:
                    break;
                default:
                    return;
            }

            // Terrain meshes call this once per vertex or cell, so the config and scene-name
            // checks are cached for the frame; a setting change takes effect on the next frame.
            if (Time.frameCount != _frame)
            {
                _frame = Time.frameCount;
                _active = Plugin.Enabled && Plugin.SnowOnTerrain.Value
                          && Plugin.CurrentSeason == MenuSeason.Winter
                          && SceneManager.GetActiveScene().name == "start";
            }
            // Calls the unpatched delegate, not GetBiomeColor, so this postfix does not run again
            // on Mountain; Mountain is not in the green list anyway.
            if (_active) __result = _original(Heightmap.Biome.Mountain);
        }
    }
}
