using System;
using System.Reflection;
using UnityEngine;
using HarmonyLib;

namespace ValheimMenu
{
    // Som de clique da UI: o Button(Sfx) do próprio FejdStartup (prefab "sfx_button_push").
    // Cacheado na primeira vez que a tela-título está ativa.
    internal static class UiSfx
    {
        static GameObject _click;
        static float _nextAllowed;

        internal static void Click()
        {
            // O Toggle do sistema chama o Button(Sfx) junto: o segundo clique no mesmo frame
            // farfalha o som — uma instância por frame.
            if (Time.unscaledTime < _nextAllowed) return;
            // With no prefab, return before setting _nextAllowed, so no throttle window opens.
            GameObject prefab = ClickPrefab();
            if (prefab == null) return;
            // A second Click within 50 ms is dropped; unscaled time keeps this working when
            // timeScale is 0.
            _nextAllowed = Time.unscaledTime + 0.05f;
            UnityEngine.Object.Instantiate(prefab);
        }

        static GameObject ClickPrefab()
        {
            if (_click != null) return _click;
            // _click stays null here, so a later call on the menu retries the lookup.
            if (FejdStartup.instance == null) return null; // só existe na cena do menu
            Type t = AccessTools.TypeByName("ButtonSfx");
            if (t == null) return null;
            FieldInfo f = AccessTools.Field(t, "m_sfxPrefab");
            if (f == null) return null;
            // Inactive children are included; the first non-null prefab is cached.
            foreach (var bs in FejdStartup.instance.GetComponentsInChildren(t, true))
            {
                var go = f.GetValue(bs) as GameObject;
                if (go != null) { _click = go; break; }
            }
            return _click;
        }
    }
}
