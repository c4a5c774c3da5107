// Stand-in for the start scene's UI parts: the event system and the menu's click sound (ButtonSfx and its prefab).
using UnityEngine;
using UnityEngine.EventSystems;

internal static partial class StartScene
{
    static partial void BuildUi(FejdStartup menu)
    {
        new GameObject("EventSystem", typeof(EventSystem));

        // The prefab is kept in an inactive holder, like an asset: only its copies play.
        var sfx = new GameObject("ButtonSfx");
        sfx.transform.SetParent(menu.transform, false);
        var assets = new GameObject("Assets");
        assets.transform.SetParent(sfx.transform, false);
        assets.SetActive(false);
        var push = new GameObject("sfx_button_push", typeof(SfxPlay));
        push.transform.SetParent(assets.transform, false);
        sfx.AddComponent<ButtonSfx>().m_sfxPrefab = push;
    }
}
