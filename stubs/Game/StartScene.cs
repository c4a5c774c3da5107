// Stand-in for the game's start scene ("start"): builds the title screen's objects the way the scene file holds
// them, then wakes them as the engine does when a scene loads. Areas add their parts through the partial methods.
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal static partial class StartScene
{
    internal static string GameDir = ".";

    static partial void BuildMaterials();
    static partial void BuildCamp(FejdStartup menu);
    static partial void BuildUi(FejdStartup menu);
    static partial void BuildDecor(FejdStartup menu);
    static partial void BuildSkin(FejdStartup menu);

    internal static FejdStartup Build()
    {
        Host.BeginLoad("start");
        BuildMaterials();
        GameObject root = new GameObject("FejdStartup");
        FejdStartup menu = root.AddComponent<FejdStartup>();
        GameObject gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        gui.transform.SetParent(root.transform, false);
        gui.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        Transform canvas = gui.transform;

        menu.m_mainMenu = Panel("Menu", canvas);
        menu.m_menuList = Box("MenuList", menu.m_mainMenu.transform, new Vector2(0f, 0.5f), new Vector2(120f, 0f), new Vector2(300f, 420f));
        MenuButton(menu.m_menuList.transform, "StartGame", "Start game", 0, menu.ShowCharacterSelection);
        MenuButton(menu.m_menuList.transform, "Settings", "Settings", 1, menu.OnButtonSettings);
        MenuButton(menu.m_menuList.transform, "Cinematics", "Cinematics", 2, menu.OnCinematics);

        menu.m_characterSelectScreen = Panel("CharacterSelection", canvas);
        menu.m_selectCharacterPanel = Box("SelectCharacter", menu.m_characterSelectScreen.transform, new Vector2(0.5f, 0f), new Vector2(0f, 160f), new Vector2(700f, 220f));
        Transform select = menu.m_selectCharacterPanel.transform;
        menu.m_csName = Text(select, "CharacterName", "", 32f, new Vector2(0f, 60f), new Vector2(400f, 50f));
        menu.m_csLeftButton = Button(select, "Left", "<", new Vector2(-260f, 60f), new Vector2(60f, 50f), menu.OnCharacterLeft);
        menu.m_csRightButton = Button(select, "Right", ">", new Vector2(260f, 60f), new Vector2(60f, 50f), menu.OnCharacterRight);
        Button(select, "Start", "Start", new Vector2(120f, -50f), new Vector2(200f, 50f), menu.OnCharacterStart);
        Button(select, "Back", "Back", new Vector2(-120f, -50f), new Vector2(200f, 50f), menu.OnCharacterBack);
        menu.m_newCharacterPanel = Panel("NewCharacterPanel", menu.m_characterSelectScreen.transform);
        menu.m_newCharacterPanel.SetActive(false);
        menu.m_removeCharacterDialog = Panel("RemoveCharacterDialog", menu.m_characterSelectScreen.transform);
        menu.m_removeCharacterDialog.SetActive(false);

        menu.m_startGamePanel = Panel("WorldSelect", canvas);
        Text(menu.m_startGamePanel.transform, "Topic", "Select world", 32f, new Vector2(0f, 300f), new Vector2(600f, 60f));
        Button(menu.m_startGamePanel.transform, "WorldBack", "Back", new Vector2(0f, -400f), new Vector2(200f, 50f), menu.OnWorldBack);
        GameObject saves = Panel("ManageSaves", canvas);
        menu.m_manageSavesMenu = saves.AddComponent<ManageSavesMenu>();
        saves.SetActive(false);

        BuildCamp(menu);
        BuildUi(menu);
        BuildDecor(menu);
        HashSet<TMP_Text> beforeSkin = new HashSet<TMP_Text>(menu.GetComponentsInChildren<TMP_Text>(true));
        BuildSkin(menu);
        Fonts(menu, beforeSkin);
        Host.EndLoad();
        return menu;
    }

    // The texts' fonts: the skin's big new texts (24 and up) take the Norse display font, all others the menu's font.
    static void Fonts(FejdStartup menu, HashSet<TMP_Text> beforeSkin)
    {
        TMP_FontAsset body = new TMP_FontAsset { name = "AveriaSerifLibre-Bold" };
        body.material = new Material("AveriaSerifLibre-Bold Atlas Material", "TextMeshPro/Distance Field", "_MainTex");
        TMP_FontAsset norse = new TMP_FontAsset { name = "Norse", material = new Material("Norse Atlas Material", "TextMeshPro/Distance Field", "_MainTex") };
        foreach (TMP_Text t in menu.GetComponentsInChildren<TMP_Text>(true))
            if (t.font == null) t.font = t.fontSize < 24f || beforeSkin.Contains(t) ? body : norse;
    }

    // A full-screen panel.
    internal static GameObject Panel(string name, Transform parent)
    {
        GameObject go = Box(name, parent, Vector2.zero, Vector2.zero, Vector2.zero);
        ((RectTransform)go.transform).anchorMax = Vector2.one;
        return go;
    }

    // A box anchored at one point of its parent.
    internal static GameObject Box(string name, Transform parent, Vector2 anchor, Vector2 position, Vector2 size)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.pivot = anchor;
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
        return go;
    }

    internal static TextMeshProUGUI Text(Transform parent, string name, string text, float size, Vector2 position, Vector2 box)
    {
        GameObject go = Box(name, parent, new Vector2(0.5f, 0.5f), position, box);
        TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
        t.text = text;
        t.fontSize = size;
        t.raycastTarget = false;
        return t;
    }

    internal static Button Button(Transform parent, string name, string label, Vector2 position, Vector2 size, UnityAction onClick)
    {
        GameObject go = Box(name, parent, new Vector2(0.5f, 0.5f), position, size);
        Image image = go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        button.targetGraphic = image;
        button.onClick.AddListener(onClick);
        TextMeshProUGUI text = Text(go.transform, "Text", label, 24f, Vector2.zero, size);
        text.alignment = TextAlignmentOptions.Center;
        return button;
    }

    static void MenuButton(Transform list, string name, string label, int row, UnityAction onClick)
    {
        Button b = Button(list, name, label, new Vector2(0f, 150f - row * 60f), new Vector2(280f, 50f), onClick);
        b.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
    }

    internal static string GamePath(params string[] parts) => Path.Combine(GameDir, Path.Combine(parts));
}
