using System;
using HarmonyLib;
using UnityEngine;

namespace ValheimMenu
{
    // SFX de clique nativo do jogo: pega o m_sfxPrefab do primeiro componente ButtonSfx
    // encontrado sob o FejdStartup. Instancia sob demanda, com um intervalo mínimo entre cliques.
    internal static class UiSfx
    {
        static GameObject _click;
        static float _nextAllowed;

        internal static void Click()
        {
            // Unscaled time keeps the 50 ms gap working while the game is paused or time-scaled.
            if (Time.unscaledTime < _nextAllowed) return;
            var prefab = ClickPrefab();
            if (prefab == null) return;
            // The gap starts only after a prefab is found, so failed lookups never block a later
            // click.
            _nextAllowed = Time.unscaledTime + 0.05f;
            UnityEngine.Object.Instantiate(prefab);
        }

        static GameObject ClickPrefab()
        {
            // Only a found prefab is cached; a null result searches again on the next click.
            if (_click != null) return _click;
            if (FejdStartup.instance == null) return null;
            var t = AccessTools.TypeByName("ButtonSfx");
            if (t == null) return null;
            var f = AccessTools.Field(t, "m_sfxPrefab");
            if (f == null) return null;
            // Includes inactive children, so a prefab is found even when no menu panel is open.
            foreach (var c in FejdStartup.instance.GetComponentsInChildren(t, true))
            {
                var p = f.GetValue(c) as GameObject;
                if (p != null) { _click = p; break; }
            }
            return _click;
        }
    }
}
