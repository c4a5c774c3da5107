// Stand-in for the start scene's menu art that a skin restyles: woodpanel backdrops, button sprites with frame/glow
// overlays, title and amber/orange texts, the settings panel with its tabs, the
// new-character name field and the create-world, server-options and manage-saves panels.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static partial class StartScene
{
    static readonly Color Orange = new Color(1f, 0.5f, 0.1f, 1f);
    static readonly Color Amber = new Color(1f, 0.75f, 0.2f, 1f);
    static readonly Vector2 Center = new Vector2(0.5f, 0.5f);

    static partial void BuildSkin(FejdStartup menu)
    {
        Transform canvas = menu.m_mainMenu.transform.parent;
        Dictionary<string, Sprite> art = new Dictionary<string, Sprite>();
        Sprite Art(string name, int width, int height) =>
            art.TryGetValue(name, out Sprite s) ? s : art[name] = MakeSprite(name, width, height);

        // Main menu: a panel behind the list, a version panel over its lower part (the divider is the changelog's).
        Transform main = menu.m_mainMenu.transform;
        Image menuPanel = Picture(main, "MenuPanel", Art("woodpanel_menu", 64, 64), new Vector2(0f, 0.5f), new Vector2(100f, 0f), new Vector2(340f, 480f));
        Image version = Picture(main, "VersionPanel", Art("woodpanel_version", 64, 64), new Vector2(0f, 0.5f), new Vector2(90f, -235f), new Vector2(360f, 110f));
        menuPanel.transform.SetSiblingIndex(0);
        version.transform.SetSiblingIndex(1);
        Text(version.transform, "Version", "0.217.46 modded", 18f, Vector2.zero, new Vector2(300f, 30f)).color = Orange;

        // Character screen: a title, the bar under the name, amber source info, an orange hint, overlays on two buttons.
        Transform screen = menu.m_characterSelectScreen.transform;
        Transform select = menu.m_selectCharacterPanel.transform;
        Text(screen, "Topic", "Select character", 32f, new Vector2(0f, 400f), new Vector2(600f, 60f));
        Text(screen, "Subtitle", "Choose your viking", 20f, new Vector2(0f, 340f), new Vector2(600f, 30f));
        Picture(select, "Bar", Art("woodpanel_bar", 64, 64), Center, new Vector2(0f, -50f), new Vector2(700f, 110f)).transform.SetAsFirstSibling();
        menu.m_csSourceInfo = Text(select, "SourceInfo", "Local character", 16f, new Vector2(0f, 97f), new Vector2(300f, 20f));
        menu.m_csSourceInfo.color = Amber;
        Text(screen, "Hint", "Left / right arrows choose", 18f, new Vector2(0f, -480f), new Vector2(500f, 30f)).color = Orange;
        Button start = Child<Button>(select, "Start"), back = Child<Button>(select, "Back");
        foreach (Button b in new[] { start, back })
        {
            b.GetComponent<Image>().sprite = Art("button", 64, 32);
            b.transition = Selectable.SpriteSwap;
            b.spriteState = new SpriteState { highlightedSprite = Art("button_highlight", 64, 32), pressedSprite = Art("button_pressed", 64, 32) };
        }
        Overlay(start.transform, "Frame", Art("button_frame", 64, 32), Vector2.zero);
        Overlay(back.transform, "Glow", Art("button_glow", 64, 32), Vector2.zero);
        Overlay(back.transform, "Icon", Art("button_icon", 16, 16), new Vector2(20f, 20f));

        // New character: panel, title, name field, an orange error line.
        Transform create = menu.m_newCharacterPanel.transform;
        Picture(create, "Panel", Art("woodpanel_dialog", 64, 64), Center, Vector2.zero, new Vector2(600f, 300f));
        Text(create, "Topic", "Create character", 32f, new Vector2(0f, 110f), new Vector2(500f, 50f));
        Image field = Picture(create, "NameInput", Art("input_field", 64, 32), Center, Vector2.zero, new Vector2(400f, 50f));
        field.gameObject.AddComponent<TMP_InputField>().targetGraphic = field;
        Text(field.transform, "Text", "", 24f, Vector2.zero, new Vector2(380f, 40f));
        Text(create, "ErrorText", "Name already in use", 18f, new Vector2(0f, -60f), new Vector2(400f, 30f)).color = Orange;

        // World select: a masked list panel; create world (always a separator) and server options (never) inside it.
        Transform worlds = menu.m_startGamePanel.transform;
        Picture(worlds, "WorldList", Art("woodpanel_list", 64, 64), Center, Vector2.zero, new Vector2(600f, 500f)).gameObject.AddComponent<Mask>();
        menu.m_createWorldPanel = Panel("CreateWorld", worlds);
        Text(menu.m_createWorldPanel.transform, "Topic", "Create world", 32f, new Vector2(0f, 200f), new Vector2(500f, 50f));
        menu.m_createWorldPanel.SetActive(false);
        menu.m_serverOptions = Panel("ServerOptions", worlds);
        Text(menu.m_serverOptions.transform, "Topic", "Server options", 32f, new Vector2(0f, 200f), new Vector2(500f, 50f));
        menu.m_serverOptions.SetActive(false);
        Text(menu.m_manageSavesMenu.transform, "Topic", "Manage saves", 32f, new Vector2(0f, 300f), new Vector2(500f, 50f));

        // Settings: panel, title, three tabs with their pages, Ok closes it.
        GameObject settings = Panel("Settings", canvas);
        settings.AddComponent<Settings>();
        Picture(settings.transform, "Panel", Art("woodpanel_settings", 64, 64), Center, Vector2.zero, new Vector2(900f, 700f));
        Text(settings.transform, "Topic", "Settings", 32f, new Vector2(0f, 300f), new Vector2(500f, 50f));
        TabHandler tabs = Box("Tabs", settings.transform, Center, new Vector2(0f, 220f), new Vector2(600f, 50f)).AddComponent<TabHandler>();
        string[] names = { "Gameplay", "Controls", "Graphics" };
        for (int i = 0; i < names.Length; i++)
        {
            Button tab = Button(tabs.transform, names[i], names[i], new Vector2(-200f + i * 200f, 0f), new Vector2(180f, 50f), () => { });
            tab.GetComponent<Image>().sprite = Art("button_tab", 64, 32);
            GameObject page = Box(names[i] + "Page", settings.transform, Center, new Vector2(0f, -40f), new Vector2(800f, 400f));
            tabs.m_tabs.Add(new TabHandler.Tab { m_button = tab, m_page = page });
        }
        Button(settings.transform, "Ok", "Ok", new Vector2(0f, -300f), new Vector2(200f, 50f), menu.OnButtonSettings)
            .GetComponent<Image>().sprite = Art("button", 64, 32);
        settings.SetActive(false);
    }

    // A sprite with a 9-slice border over a texture of one colour, both named after the art.
    static Sprite MakeSprite(string name, int width, int height, Color32 fill = default)
    {
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { name = name };
        texture.SetPixels32(Enumerable.Repeat(fill, width * height).ToArray());
        texture.Apply(false);
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, width, height), Center, 100f, 0u, SpriteMeshType.FullRect,
            new Vector4(8f, 8f, 8f, 8f));
        sprite.name = name;
        return sprite;
    }

    static Image Picture(Transform parent, string name, Sprite sprite, Vector2 anchor, Vector2 position, Vector2 size)
    {
        Image image = Box(name, parent, anchor, position, size).AddComponent<Image>();
        image.sprite = sprite;
        image.type = Image.Type.Sliced;
        return image;
    }

    // A picture over a button: a full-size one when size is zero, drawn behind the label.
    static void Overlay(Transform button, string name, Sprite sprite, Vector2 size)
    {
        Vector2 full = ((RectTransform)button).sizeDelta;
        Image image = Picture(button, name, sprite, Center, Vector2.zero, size.x == 0f ? full : size);
        image.raycastTarget = false;
        image.transform.SetAsFirstSibling();
    }

    static T Child<T>(Transform parent, string name) =>
        parent.Children.First(c => c.name == name).GetComponent<T>();
}
