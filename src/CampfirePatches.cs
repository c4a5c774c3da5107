using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ValheimMenu;

/// <summary>
/// Puxa o CampfireSelect, a decoração do menu e a pele pro GameObject do FejdStartup
/// (que está vivo no menu).
/// </summary>
[HarmonyPatch(typeof(FejdStartup), "Start")]
internal static class Camp_FejdStartup_Start
{
    private static void Postfix(FejdStartup __instance)
    {
        // Components are only added when absent, so a second Start on the same object does not
        // create duplicates.
        var go = __instance.gameObject;
        if (go.GetComponent<CampfireSelect>() == null)
            go.AddComponent<CampfireSelect>().Init(__instance);
        if (go.GetComponent<MainMenuDecor>() == null)
            go.AddComponent<MainMenuDecor>().Init(__instance);
        if (go.GetComponent<MenuSkin>() == null)
            go.AddComponent<MenuSkin>().Init(__instance);
    }
}

/// <summary>
/// Re-escaneia a pele depois de eventos que podem recriar a UI do FejdStartup
/// (de novo quando abre o jogo, volta das configurações ou da seleção de personagens / mundos).
/// </summary>
[HarmonyPatch]
internal static class Skin_FejdStartup_ScreenOpened
{
    /// <summary>
    /// Each name is resolved separately; a missing method or an ambiguous overload is skipped
    /// instead of failing the whole patch.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        var names = new[]
        {
            "OnButtonSettings", "ShowStartGame", "ShowCharacterSelection",
            "OnCinematics", "UpdateWorldList"
        };
        foreach (var name in names)
        {
            System.Reflection.MethodBase mb = null;
            try
            {
                mb = AccessTools.Method(typeof(FejdStartup), name, null, null);
            }
            catch (System.Reflection.AmbiguousMatchException)
            {
            }

            if (mb != null
            ) yield return mb;
        }
    }

    private static void Postfix()
    {
        MenuSkin.ScanNow();
    }
}

/// <summary>
/// Enquanto a fogueira está com foco, não deixa o FejdStartup mexer na câmera — ela é nossa.
/// </summary>
[HarmonyPatch]
internal static class Camp_FejdStartup_UpdateCamera
{
    private static MethodBase TargetMethod() =>
        AccessTools.Method(typeof(FejdStartup), "UpdateCamera");

    /// <summary>
    /// When the method cannot be found the patch is skipped rather than throwing at patch time.
    /// </summary>
    private static bool Prepare() => TargetMethod() != null;

    /// <summary>
    /// Returning false skips the game's own camera update while the campfire scene drives the
    /// camera.
    /// </summary>
    private static bool Prefix() => !CampfireSelect.OwnsCamera;
}

/// <summary>
/// Botão ">": assume o foco da fogueira (no create/acampa) no lugar de começar o jogo.
/// </summary>
[HarmonyPatch(typeof(FejdStartup), "OnCharacterStart")]
internal static class Camp_FejdStartup_OnCharacterStart
{
    private static bool Prefix()
    {
        // Lets the original start run when the campfire itself requests it, so the prefix does not
        // block its own call.
        if (CampfireSelect.PassThroughStart) return true;

        var c = CampfireSelect.Instance;
        if (c == null || !CampfireSelect.OwnsCamera) return true;

        // Input during a camera move is swallowed rather than starting the game.
        if (c.IsTravelling) return false;          // viagem em curso: ignora
        return !c.TryBeginFocusFromStart();        // se conseguiu focar, não roda o start original
    }
}

/// <summary>
/// ◀ / ▶ na lista trocam o assento da fogueira quando ela está com foco.
/// </summary>
[HarmonyPatch(typeof(FejdStartup), "OnCharacterLeft")]
internal static class Camp_FejdStartup_OnCharacterLeft
{
    /// <summary>
    /// StepRoster returning true means the campfire handled the step, so the original list
    /// navigation is skipped.
    /// </summary>
    private static bool Prefix() =>
        !(CampfireSelect.Instance != null && CampfireSelect.Instance.StepRoster(-1));
}

[HarmonyPatch(typeof(FejdStartup), "OnCharacterRight")]
internal static class Camp_FejdStartup_OnCharacterRight
{
    private static bool Prefix() =>
        !(CampfireSelect.Instance != null && CampfireSelect.Instance.StepRoster(+1));
}

[HarmonyPatch]
internal static class Camp_FejdStartup_SetupCharacterPreview
{
    private static MethodBase TargetMethod() =>
        AccessTools.Method(typeof(FejdStartup), "SetupCharacterPreview");

    private static bool Prepare() => TargetMethod() != null;

    private static void Postfix()
    {
        var c = CampfireSelect.Instance;
        if (c == null) return;

        // lista de personagens aberta, ou qualquer tela que não segura a fogueira,
        // nunca mostra o boneco de preview — ele volta quando abrir/voltar
        bool screensBlockPreview = (CampfireSelect.OwnsCamera && c.InCharacterSelect())
                                   || (CampfireSelect.CampActive && !c.InCreation());
        // Runs after the game builds the preview, so the preview is hidden immediately whenever
        // either screen condition holds.
        if (screensBlockPreview) c.HidePreview();
    }
}

/// <summary>
/// O cadastro de personagem destrói o boneco de preview — com a fogueira ativa, destrói
/// o orbitando da fogueira no lugar (ele é recriado no assento certo ao sair do cadastro).
/// </summary>
[HarmonyPatch]
internal static class Camp_FejdStartup_ClearCharacterPreview
{
    /// <summary>
    /// Resolved once; null when the field does not exist, which also disables this patch through
    /// Prepare.
    /// </summary>
    private static readonly AccessTools.FieldRef<FejdStartup, GameObject> InstanceRef = SafeRef();

    private static AccessTools.FieldRef<FejdStartup, GameObject> SafeRef()
    {
        try
        {
            return AccessTools.FieldRefAccess<FejdStartup, GameObject>("m_playerInstance");
        }
        catch
        {
            return null;
        }
    }

    private static MethodBase TargetMethod() =>
        AccessTools.Method(typeof(FejdStartup), "ClearCharacterPreview");

    private static bool Prepare() => TargetMethod() != null && InstanceRef != null;

    /// <summary>
    /// While the camp is active the original clear is replaced: only the tracked instance is
    /// destroyed and the field is reset, so later code sees no preview.
    /// </summary>
    private static bool Prefix(FejdStartup __instance)
    {
        if (!CampfireSelect.CampActive) return true;
        var inst = InstanceRef(__instance);
        if (inst != null) UnityEngine.Object.Destroy(inst);
        InstanceRef(__instance) = null;
        return false;
    }
}

/// <summary>
/// Listas de personagens (menu) e lista de assentos (cadastro) reordenam ao popular.
/// </summary>
[HarmonyPatch]
internal static class Camp_FejdStartup_UpdateCharacterList
{
    private static MethodBase TargetMethod() =>
        AccessTools.Method(typeof(FejdStartup), "UpdateCharacterList");

    private static bool Prepare() => TargetMethod() != null;

    /// <summary>
    /// The list was rebuilt, so any cached seat order is stale.
    /// </summary>
    private static void Postfix() => RosterOrder.Invalidate();
}
