// Stand-in for Harmony.UnpatchSelf() of the mod loader's own Harmony build (HarmonyX), which Lib.Harmony lacks.
public static class HarmonyXShim
{
    public static void UnpatchSelf(this HarmonyLib.Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
