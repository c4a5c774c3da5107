/*
 * In the menu scene during winter, the ground of five biomes is recolored with the mountain color.
 * A postfix on the biome-color lookup does this, and it fetches the mountain color through a
 * delegate to that same lookup.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ValheimMenu
{
    // biomas verdes viram chao de neve (cor da montanha) no menu, no inverno
    [HarmonyPatch]
    static class Heightmap_GetBiomeColor_Patch
    {
        static Func<Heightmap.Biome, Color32> _original;
        static bool _active;
        static int _frame = -1;

        static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(Heightmap), nameof(Heightmap.GetBiomeColor),
                new[] { typeof(Heightmap.Biome) });
        }

        /// <summary>
        /// The delegate is built only for a static method; otherwise the patch is skipped and
        /// _original stays null.
        /// </summary>
        static bool Prepare()
        {
            var m = TargetMethod() as MethodInfo;
            if (m == null || !m.IsStatic) return false;
            _original = AccessTools.MethodDelegate<Func<Heightmap.Biome, Color32>>(m);
            return true;
        }

        // estado cacheado por frame
        static void Postfix(Heightmap.Biome biome, ref Color32 __result)
        {
            if (biome != Heightmap.Biome.Meadows && biome != Heightmap.Biome.Swamp
                && biome != Heightmap.Biome.BlackForest && biome != Heightmap.Biome.Plains
                && biome != Heightmap.Biome.Mistlands) return;

            // Config, season and scene name are checked once per frame, then reused for every
            // biome lookup in that frame.
            if (Time.frameCount != _frame)
            {
                _frame = Time.frameCount;
                _active = Plugin.Enabled && Plugin.SnowOnTerrain.Value
                    && Plugin.CurrentSeason == MenuSeason.Winter
                    && SceneManager.GetActiveScene().name == "start";
            }
            // Mountain fails the biome filter above, so the delegate returns the mountain color
            // unchanged.
            if (_active) __result = _original(Heightmap.Biome.Mountain);
        }
    }
}
