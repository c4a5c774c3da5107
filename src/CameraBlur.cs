using System;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ValheimMenu;

/// <summary>
/// The main-menu camera carries a post-process profile with a Depth of Field and a motion blur.
/// While the campfire character select owns the camera, this copies the camera's profile onto a
/// temporary one with those two effects off (the original is put back on Restore). The original
/// profile is a shared asset, so it is never touched.
/// </summary>
internal sealed class CameraBlur
{
    private Camera _cam;
    private Behaviour _dof;
    private bool _dofWasEnabled;
    private Component _post;
    private FieldInfo _profileField;
    private ScriptableObject _originalProfile;
    private ScriptableObject _tempProfile;
    private bool _active;

    /// <summary>
    /// Called repeatedly while the camp owns the camera. Capture runs only when nothing is captured
    /// yet or the camera has changed, so one temporary profile exists per camera.
    /// </summary>
    internal void Suppress(Camera cam)
    {
        if (cam == null)
            return;
        // Turning the setting off while active puts everything back on the next call.
        if (!CampConfig.SharpCamera.Value) { Restore(); return; }
        if (!_active || _cam != cam)
        {
            // The previous camera gets its profile and Depth of Field state back before a new
            // camera is captured.
            Restore();
            _cam = cam;
            Capture();
            _active = true;
        }
        // Checked on every call, so a Depth of Field component that something re-enables is
        // switched off again.
        if (_dof != null && _dof.enabled)
            _dof.enabled = false;
    }

    internal void Restore()
    {
        // Safe to call repeatedly; after the first call it returns here until Suppress captures
        // again.
        if (!_active) return;
        _active = false;
        if (_dof != null)
            _dof.enabled = _dofWasEnabled;
        // The original is written back only if Capture read one; if Capture failed, the camera
        // never left its original profile.
        if (_post != null && _profileField != null && _originalProfile != null)
        {
            try { _profileField.SetValue(_post, _originalProfile); }
            catch (Exception e) { Plugin.Log.LogDebug("[Câmera] restaurar perfil: " + e.Message); }
        }
        // Only the copy made in Capture is destroyed; the shared original asset stays alive.
        if (_tempProfile != null)
            UnityEngine.Object.Destroy(_tempProfile);
        _dof = null;
        _post = null;
        _profileField = null;
        _originalProfile = null;
        _tempProfile = null;
        _cam = null;
    }

    private void Capture()
    {
        foreach (var c in _cam.GetComponents<Component>())
        {
            if (c == null) continue;
            string tn = c.GetType().Name;
            // Components are matched by type name, with no compile-time reference to the
            // post-processing types. Only the first match of each is kept.
            if (_dof == null && tn == "DepthOfField" && c is Behaviour b) { _dof = b; _dofWasEnabled = b.enabled; continue; }
            if (_post == null && tn == "PostProcessingBehaviour") _post = c;
        }
        // With no post-processing behaviour, only the Depth of Field component is handled.
        if (_post == null) return;
        try
        {
            _profileField = AccessTools.Field(_post.GetType(), "profile");
            _originalProfile = _profileField?.GetValue(_post) as ScriptableObject;
            if (_originalProfile == null) return;
            _tempProfile = UnityEngine.Object.Instantiate(_originalProfile);
            _tempProfile.name = "ValheimMenu_SharpProfile";
            // Each lookup is null-conditional, so a missing field or property skips just that
            // effect instead of throwing.
            object mb = AccessTools.Field(_tempProfile.GetType(), "motionBlur")?.GetValue(_tempProfile);
            PropertyInfo mbE = mb?.GetType().GetProperty("enabled");
            mbE?.SetValue(mb, false);
            object dofS = AccessTools.Field(_tempProfile.GetType(), "depthOfField")?.GetValue(_tempProfile);
            PropertyInfo dofE = dofS?.GetType().GetProperty("enabled");
            dofE?.SetValue(dofS, false);
            // The swap comes last, so any failure above leaves the original profile on the camera.
            _profileField.SetValue(_post, _tempProfile);
        }
        catch (Exception e)
        {
            Plugin.Log.LogDebug("[Câmera] perfil de pós-processo: " + e.Message);
            // Clearing the original means Restore will not write a profile back when the swap
            // never happened.
            if (_tempProfile != null)
                UnityEngine.Object.Destroy(_tempProfile);
            _tempProfile = null;
            _originalProfile = null;
        }
    }
}

[HarmonyPatch(typeof(FejdStartup), "Start")]
static class Camp_FejdStartup_Start
{
    static void Postfix(FejdStartup __instance)
    {
        var go = __instance.gameObject;
        // Each component is added once, even if Start runs again on the same object.
        if (go.GetComponent<CampfireSelect>() == null)
            go.AddComponent<CampfireSelect>().Init(__instance);
        if (go.GetComponent<MainMenuDecor>() == null)
            go.AddComponent<MainMenuDecor>().Init(__instance);
        if (go.GetComponent<MenuSkin>() == null)
            go.AddComponent<MenuSkin>().Init(__instance);
    }
}

/// <summary>Re-scans the menu after settings/menu transitions (infrequent, not per-frame).</summary>
[HarmonyPatch]
static class Skin_FejdStartup_ScreenOpened
{
    static readonly string[] Methods =
    {
        "OnButtonSettings", "ShowStartGame", "ShowCharacterSelection", "OnCinematics", "UpdateWorldList"
    };

    static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        foreach (var n in Methods)
        {
            System.Reflection.MethodBase m = null;
            // Names that don't resolve, or that match several overloads, are left unpatched
            // instead of failing the whole patch.
            try { m = AccessTools.Method(typeof(FejdStartup), n); }
            catch (System.Reflection.AmbiguousMatchException) { }
            if (m != null)
                yield return m;
        }
    }

    static void Postfix() => MenuSkin.ScanNow();
}

/// <summary>Skips the game's camera update while the campfire select owns the camera.</summary>
[HarmonyPatch]
static class Camp_FejdStartup_UpdateCamera
{
    static System.Reflection.MethodBase TargetMethod() => AccessTools.Method(typeof(FejdStartup), "UpdateCamera");
    /// <summary>
    /// Without the method, Harmony skips this patch.
    /// </summary>
    static bool Prepare() => TargetMethod() != null;
    static bool Prefix() => !CampfireSelect.OwnsCamera;
}

/// <summary>Confirming a character focuses the camera on it first; the game's start runs afterwards.</summary>
[HarmonyPatch(typeof(FejdStartup), "OnCharacterStart")]
static class Camp_FejdStartup_OnCharacterStart
{
    static bool Prefix()
    {
        // The camp's own focus flow re-invokes OnCharacterStart; let that through.
        if (CampfireSelect.PassThroughStart) return true;

        var csc = CampfireSelect.Instance;
        if (csc == null || !CampfireSelect.OwnsCamera) return true;
        // A confirm while travelling restarts nothing: the camera is already on its way.
        if (csc.IsTravelling) return false;
        // Focus first, run the game's OnCharacterStart afterwards. If the focus cannot begin,
        // the game's normal start continues.
        return !csc.TryBeginFocusFromStart();
    }
}

/// <summary>Left/right steps through the camp roster.</summary>
[HarmonyPatch(typeof(FejdStartup), "OnCharacterLeft")]
static class Camp_FejdStartup_OnCharacterLeft
{
    /// <summary>
    /// StepRoster returning true means the camp handled the step, so the game's own step is
    /// skipped. False lets it run.
    /// </summary>
    static bool Prefix() => !(CampfireSelect.Instance != null && CampfireSelect.Instance.StepRoster(-1));
}

[HarmonyPatch(typeof(FejdStartup), "OnCharacterRight")]
static class Camp_FejdStartup_OnCharacterRight
{
    static bool Prefix() => !(CampfireSelect.Instance != null && CampfireSelect.Instance.StepRoster(1));
}

/// <summary>
/// Hides the 3D character preview after it is built while the campfire owns the camera on the
/// character-selection page, or while the camp is active outside character creation.
/// </summary>
[HarmonyPatch]
static class Camp_FejdStartup_SetupCharacterPreview
{
    static System.Reflection.MethodBase TargetMethod() => AccessTools.Method(typeof(FejdStartup), "SetupCharacterPreview");
    static bool Prepare() => TargetMethod() != null;

    static void Postfix()
    {
        var csc = CampfireSelect.Instance;
        if (csc == null) return;
        if ((CampfireSelect.OwnsCamera && csc.InCharacterSelect()) || (CampfireSelect.CampActive && !csc.InCreation()))
            csc.HidePreview();
    }
}

/// <summary>While the camp is active, only destroys the preview instance and skips the game's method.</summary>
[HarmonyPatch]
static class Camp_FejdStartup_ClearCharacterPreview
{
    /// <summary>
    /// Null when the field cannot be found; Prepare then disables this patch.
    /// </summary>
    static readonly HarmonyLib.AccessTools.FieldRef<FejdStartup, GameObject> InstanceRef = SafeRef();
    static HarmonyLib.AccessTools.FieldRef<FejdStartup, GameObject> SafeRef()
    {
        try { return HarmonyLib.AccessTools.FieldRefAccess<FejdStartup, GameObject>("m_playerInstance"); }
        catch { return null; }
    }
    static System.Reflection.MethodBase TargetMethod() => AccessTools.Method(typeof(FejdStartup), "ClearCharacterPreview");
    static bool Prepare() => TargetMethod() != null && InstanceRef != null;

    static bool Prefix(FejdStartup __instance)
    {
        if (!CampfireSelect.CampActive) return true;
        var go = InstanceRef(__instance);
        if (go != null) UnityEngine.Object.Destroy(go);
        // The field is cleared so the game does not keep a reference to the destroyed object.
        InstanceRef(__instance) = null;
        return false;
    }
}

/// <summary>Invalidates the roster order whenever the character list is rebuilt.</summary>
[HarmonyPatch]
static class Camp_FejdStartup_UpdateCharacterList
{
    static System.Reflection.MethodBase TargetMethod() => AccessTools.Method(typeof(FejdStartup), "UpdateCharacterList");
    static bool Prepare() => TargetMethod() != null;
    static void Postfix() => RosterOrder.Invalidate();
}
