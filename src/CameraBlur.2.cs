using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ValheimMenu;

/// <summary>
/// Liga e desliga o desfoque da câmera de menu (Depth of Field e motion blur)
/// enquanto a fogueira está em foco, sem mexer no resto do pós-processamento.
/// </summary>
internal sealed class CameraBlur
{
    /// <summary>
    /// Camera whose components were captured; a different camera passed to Suppress restores this
    /// one before capturing the new one.
    /// </summary>
    private Camera _cam;

    // profundidade de campo (PostProcessLayer)
    private Behaviour _dof;
    /// <summary>
    /// State of the DepthOfField behaviour at capture, put back by Restore.
    /// </summary>
    private bool _dofWasEnabled;

    // desfoque de movimento (PostProcessingBehaviour + cópia temporária do perfil)
    private Component _post;
    private FieldInfo _profileField;
    private ScriptableObject _originalProfile;
    private ScriptableObject _tempProfile;

    /// <summary>
    /// True between a capture and the next Restore; Restore does nothing while it is false.
    /// </summary>
    private bool _active;

    internal void Suppress(Camera cam)
    {
        if (cam == null) return;

        // Turning the setting off at runtime undoes any earlier suppression on the next call.
        if (!CampConfig.SharpCamera.Value)
        {
            Restore();
            return;
        }

        if (!_active || _cam != cam)
        {
            Restore();
            _cam = cam;
            Capture();
            _active = true;
        }

        // Re-applied on every call, because something else may re-enable the behaviour between
        // frames.
        if (_dof != null && _dof.enabled) _dof.enabled = false;
        // desfoque de movimento: tratado pelo perfil temporário (ver Capture)
    }

    /// <summary>
    /// Returns every captured component to its original state, destroys the cloned profile and
    /// clears all references, so a later Suppress starts from scratch.
    /// </summary>
    internal void Restore()
    {
        if (!_active) return;
        _active = false;

        if (_dof != null) _dof.enabled = _dofWasEnabled;

        if (_post != null && _profileField != null && _originalProfile != null)
        {
            // Swaps the shared profile back in before the clone is destroyed below, so the
            // component never points at a destroyed object.
            try { _profileField.SetValue(_post, _originalProfile); }
            catch (System.Exception e) { Plugin.Log.LogDebug("[Câmera] restaurar perfil: " + e.Message); }
        }

        if (_tempProfile != null) Object.Destroy(_tempProfile);

        _dof = null;
        _post = null;
        _profileField = null;
        _originalProfile = null;
        _tempProfile = null;
        _cam = null;
    }

    /// <summary>
    /// Components are matched by type name only, so no compile-time reference to the
    /// post-processing assemblies is needed; the first match of each kind wins.
    /// </summary>
    private void Capture()
    {
        foreach (var comp in _cam.GetComponents<Component>())
        {
            if (comp == null) continue;
            string t = comp.GetType().Name;
            if (_dof == null && t == "DepthOfField" && comp is Behaviour b)
            {
                _dof = b;
                _dofWasEnabled = b.enabled;
            }
            else if (_post == null && t == "PostProcessingBehaviour")
            {
                _post = comp;
            }
        }

        if (_post == null) return;

        try
        {
            _profileField = AccessTools.Field(_post.GetType(), "profile");
            _originalProfile = _profileField?.GetValue(_post) as ScriptableObject;
            // Without an original profile there is nothing to clone or restore, and only the
            // DepthOfField behaviour stays handled.
            if (_originalProfile == null) return;

            // Em vez de mexer no perfil original (compartilhado), clona e
            // desliga o desfoque de movimento no clone, e usa-o enquanto a fogueira estiver.
            _tempProfile = Object.Instantiate(_originalProfile);
            _tempProfile.name = "ValheimMenu_SharpProfile";

            object motionBlur = AccessTools.Field(_tempProfile.GetType(), "motionBlur")
                ?.GetValue(_tempProfile);
            PropertyInfo motionBlurEnabled = motionBlur?.GetType().GetProperty("enabled");
            motionBlurEnabled?.SetValue(motionBlur, false);

            // Desliga o desfoque de profundidade também (reforço do DoF)
            object dof = AccessTools.Field(_tempProfile.GetType(), "depthOfField")
                ?.GetValue(_tempProfile);
            PropertyInfo dofEnabled = dof?.GetType().GetProperty("enabled");
            dofEnabled?.SetValue(dof, false);

            _profileField.SetValue(_post, _tempProfile);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogDebug("[Câmera] perfil de pós-processo: " + e.Message);
            // On failure the original profile is cleared, so Restore will not write it back; the
            // component keeps whatever assignment happened before the exception.
            if (_tempProfile != null) Object.Destroy(_tempProfile);
            _tempProfile = null;
            _originalProfile = null;
        }
    }
}
