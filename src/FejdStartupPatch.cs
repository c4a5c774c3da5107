/*
 * Marks the menu active and applies the seasonal paint when the main-menu object wakes. When it is
 * destroyed, it clears that flag, restores the original textures and releases the painted
 * textures.
 */
using HarmonyLib;

namespace ValheimMenu
{
    // entrar no menu
    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.Awake))]
    static class FejdStartup_Awake_Patch
    {
        [HarmonyPriority(Priority.Last)]
        static void Postfix()
        {
            SeasonManager.InMenu = true;
            SeasonManager.Apply();
        }
    }

    // sair do menu (start, continuar, carregar)
    [HarmonyPatch]
    static class FejdStartup_OnDestroy_Patch
    {
        static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(FejdStartup), "OnDestroy");
        }

        /// <summary>
        /// OnDestroy is resolved by name; if it is absent, Prepare returns false and Harmony skips
        /// this patch.
        /// </summary>
        static bool Prepare() { return TargetMethod() != null; }

        static void Prefix()
        {
            SeasonManager.InMenu = false;
            SeasonManager.Restore();
            SeasonPainter.ReleaseAll();
        }
    }
}
