using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ValheimMenu;

// Quanto do menu principal está visível (0..1).
internal static class MenuVisibility
{
    /// <summary>
    /// Reused buffer for GetComponentsInParent so the per-frame alpha check does not allocate a new
    /// list.
    /// </summary>
    private static readonly List<CanvasGroup> CgBuf = new();

    // m_menuList = o grupo de dentro do menu principal; campo privado: reflection, resolvido uma vez.
    private static readonly FieldInfo MenuListField = AccessTools.Field(typeof(FejdStartup), "m_menuList");
    // Cinemática de introdução: enquanto toca, o menu não conta como visível.
    private static readonly MethodInfo CinePlaying = AccessTools.Method(AccessTools.TypeByName("CinematicsManager"), "IsPlaying");
    /// <summary>
    /// Both members are resolved by name; if the type or members are absent they stay null and
    /// CinematicPlaying reports false.
    /// </summary>
    private static readonly FieldInfo CineInstance = AccessTools.Field(AccessTools.TypeByName("CinematicsManager"), "s_instance");

    // Se a cinemática do jogo está tocando agora.
    internal static bool CinematicPlaying()
    {
        // Any reflection failure counts as "not playing" rather than breaking the menu.
        try
        {
            // Requires a live instance, not just a non-null field: a destroyed Unity object
            // compares equal to null.
            if (CinePlaying != null && CinePlaying.IsStatic &&
                CineInstance?.GetValue(null) is Object instance && instance != null &&
                (bool)CinePlaying.Invoke(null, null))
                return true;
        }
        catch
        {
        }
        return false;
    }

    // Alfa efetivo (produto dos CanvasGroups dos ancestrais). Fora do menu ou com a
    // cinemática rodando = 0.
    internal static float Alpha(FejdStartup menu)
    {
        // Returns 0 whenever the main menu is missing or inactive, which also turns off raycast
        // blocking on the overlay.
        if (menu == null || menu.m_mainMenu == null || !menu.m_mainMenu.activeInHierarchy)
            return 0f;
        if (CinematicPlaying())
            return 0f;

        // Falls back to m_mainMenu when m_menuList cannot be read or holds neither a GameObject
        // nor a Component.
        GameObject root = menu.m_mainMenu;
        try
        {
            object list = MenuListField?.GetValue(menu);
            if (list is GameObject go)
                root = go;
            else if (list is Component c && c != null)
                root = c.gameObject;
        }
        catch
        {
        }
        if (root == null || !root.activeInHierarchy)
            return 0f;

        float a = 1f;
        // Includes inactive parents and the root's own CanvasGroup.
        root.GetComponentsInParent(true, CgBuf);
        foreach (var cg in CgBuf)
        {
            // Disabled groups have no effect on rendering, so they are skipped.
            if (!cg.enabled)
                continue;
            a *= cg.alpha;
            // A group that ignores parent groups cuts the chain; outer alphas no longer apply.
            // Example: 0.5 inner, 0.4 outer gives 0.2 unless the inner ignores parents, then 0.5.
            if (cg.ignoreParentGroups)
                break;
        }
        return Mathf.Clamp01(a);
    }
}
