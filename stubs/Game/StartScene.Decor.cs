// Stand-in for the start scene's main-menu decor: the Logo with its LOGO image and expansion decorations, the modded
// warning, the merch store link, the changelog with its divider, the canvas groups over the menu, the cinematics manager.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static partial class StartScene
{
    static partial void BuildDecor(FejdStartup menu)
    {
        Transform main = menu.m_mainMenu.transform;
        main.gameObject.AddComponent<CanvasGroup>();
        menu.m_menuList.AddComponent<CanvasGroup>();

        // The logo at the top, the expansions' decorations around it.
        Transform logo = Box("Logo", main, new Vector2(0.5f, 1f), new Vector2(0f, -40f), new Vector2(900f, 360f)).transform;
        DecorPicture(logo, "LOGO", Vector2.zero, new Vector2(700f, 280f), "valheim_logo", 700, 280, new Color32(190, 190, 200, 255));
        Transform ashlands = Box("Ashlands", logo, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(900f, 360f)).transform;
        DecorPicture(ashlands, "AshlandsLogo", new Vector2(0f, -150f), new Vector2(300f, 60f), "ashlands_logo", 300, 60, new Color32(200, 80, 30, 255));
        DecorPicture(ashlands, "Embers", new Vector2(0f, -100f), new Vector2(600f, 200f), "embers", 64, 64, new Color32(255, 120, 20, 160));
        Transform mistlands = Box("Mistlands", logo, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(900f, 360f)).transform;
        DecorPicture(mistlands, "MistlandsLogo", new Vector2(0f, -150f), new Vector2(300f, 60f), "mistlands_logo", 300, 60, new Color32(120, 80, 160, 255));
        DecorPicture(mistlands, "Mist", new Vector2(-200f, 0f), new Vector2(400f, 200f), "mist", 64, 64, new Color32(220, 220, 240, 90));
        DecorPicture(logo, "SnowBlow", new Vector2(0f, 60f), new Vector2(900f, 120f), "snow_blow", 64, 64, new Color32(255, 255, 255, 110));

        Text(main, "Modded_Text", "This copy of the game is modded: report bugs to the mods' authors", 18f,
            new Vector2(0f, 300f), new Vector2(900f, 30f)).color = new Color(1f, 0.35f, 0.25f, 1f);

        Button(main, "MerchStore", "Merch Store", new Vector2(-820f, -500f), new Vector2(220f, 50f),
            () => Application.OpenURL("https://valheim.shop"));

        // The patch notes at the right.
        Transform changelogCanvas = Panel("Canvas Changelog", main).transform;
        GameObject changelog = Box("Changelog", changelogCanvas, new Vector2(1f, 0.5f), new Vector2(-60f, 0f), new Vector2(480f, 560f));
        changelog.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
        Text(changelog.transform, "Topic", "Patch notes", 28f, new Vector2(0f, 240f), new Vector2(440f, 40f)).alignment =
            TextAlignmentOptions.Center;
        DecorPicture(changelog.transform, "Divider", new Vector2(0f, 210f), new Vector2(420f, 12f), "divider", 256, 12,
            new Color32(200, 160, 80, 255));
        GameObject scroll = Box("PatchLogScroll", changelog.transform, new Vector2(0.5f, 0.5f), new Vector2(0f, -40f), new Vector2(440f, 460f));
        Text(scroll.transform, "Text", "Patch 0.1: bug fixes and improvements", 16f, Vector2.zero, new Vector2(440f, 460f));

        new GameObject("CinematicsManager").AddComponent<CinematicsManager>();
    }

    // An art picture that takes no clicks, its sprite of one colour named after the art.
    static void DecorPicture(Transform parent, string name, Vector2 position, Vector2 size, string art, int w, int h, Color32 colour) =>
        Picture(parent, name, MakeSprite(art, w, h, colour), Center, position, size).raycastTarget = false;
}
