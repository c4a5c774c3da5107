/*
 * Drives the plug-in's main-menu decor on the start scene. Each test builds a TestHost, may write
 * PNGs and config text before Start, and runs frames. It then checks the objects it looks up by
 * name through Host.Find, clicks on screen points, and reads the sounds played and the URLs
 * opened. The overlay's CanvasGroup alpha and blocksRaycasts serve as the measure of whether the
 * decor is shown and clickable.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValheimMenu;
using Xunit;

namespace Tests
{
    // Job 6: the main-menu decor (MainMenuDecor, MenuVisibility) on the start scene, driven through the UI.
    public class DecorTests
    {
        /// <summary>
        /// Written before Start, this file seeds the plug-in's settings; host.Set changes single
        /// keys later while frames run.
        /// </summary>
        const string Cfg = "BepInEx/config/ValheimMenu/ValheimMenu.cfg";

        static GameObject Find(string name) => Host.Find(name);

        static RectTransform Rect(string name) => (RectTransform)Find(name).transform;

        static CanvasGroup Overlay => Find("ValheimMenu_MainMenuUI").GetComponent<CanvasGroup>();

        /// <summary>
        /// The true argument also searches inactive children, and First throws when no text has
        /// that name, which fails the test.
        /// </summary>
        static string WelcomeText(string name) =>
            Find("Welcome").GetComponentsInChildren<TMP_Text>(true).First(t => t.name == name).text;

        // A blue picture in the plug-in's config folder.
        static void Png(TestHost host, string file, int w, int h) =>
            host.Png("BepInEx/config/ValheimMenu/" + file, w, h, (x, y) => new Color32(90, 100, 240, 255));

        /// <summary>
        /// The click lands on the centre of the Discord button's screen rectangle, so its outcome
        /// depends on what receives that point, and the overlay's raycast blocking matters in the
        /// fade test.
        /// </summary>
        static void ClickDiscord(TestHost host) => host.Click(Rect("Discord").ScreenRect().center, settle: 1);

        [Fact]
        public void LogoDiscordAndWelcomeDecorateTheMainMenu()
        {
            using var host = new TestHost();
            Png(host, "logo.png", 1000, 400);
            Png(host, "discord.png", 400, 100);
            // Worked sizes: the logo is 1000x400 at Width 500, so 500 * 400 / 1000 = 200 high;
            // Discord is 400x100 at Width 200, so 50 high. The spaces around InviteUrl must be
            // trimmed, since the opened URL is checked without them.
            host.Write(Cfg, "[6 - Logo]\nWidth = 500\nOffsetY = 40\n\n[7 - Discord]\nInviteUrl =  https://discord.gg/vikings  \n" +
                            "Width = 200\nPosition = {\"x\":60,\"y\":90}\n");
            host.Start(30);

            Image logo = Find("LOGO").GetComponent<Image>();
            // The sprite's texture is expected to carry the file name without its extension.
            Assert.Equal("logo", logo.sprite.texture.name);
            Assert.Equal(new Vector2(500f, 200f), logo.rectTransform.sizeDelta);
            Assert.Equal(new Vector2(0f, 40f), logo.rectTransform.anchoredPosition);
            // With a custom logo these season decorations must be inactive; the next test expects
            // Ashlands active when no logo file exists.
            foreach (string deco in new[] { "Ashlands", "AshlandsLogo", "Embers", "Mistlands", "Mist", "SnowBlow" })
                Assert.False(Find(deco).activeSelf, deco);

            RectTransform discord = Rect("Discord");
            Assert.True(discord.gameObject.activeInHierarchy);
            Assert.Equal(new Vector2(200f, 50f), discord.sizeDelta);
            // The configured Position x of 60 comes back as -60 while y stays 90.
            Assert.Equal(new Vector2(-60f, 90f), discord.anchoredPosition);
            Assert.Equal("Welcome, viking!", WelcomeText("Title"));
            Assert.StartsWith("Pick your character", WelcomeText("Message"));
            // These three show the defaults: modded warning and merch store hidden, changelog
            // shown, the reverse of the config in HideSettingsChooseWhatClutterGoes.
            Assert.False(Find("Modded_Text").activeSelf);
            Assert.False(Find("MerchStore").activeSelf);
            Assert.True(Find("Canvas Changelog").activeSelf);
            Assert.Equal(1f, Overlay.alpha);

            ClickDiscord(host);
            // One click gives exactly one sound and one opened URL.
            Assert.Equal(1, TestHost.Sounds());
            Assert.Equal(new[] { "https://discord.gg/vikings" }, Application.OpenedUrls);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void WithoutTheFilesTheOriginalLogoStaysAndNoDiscordShows()
        {
            using var host = new TestHost();
            host.Start(240);

            // Without logo.png the game's own sprite, size and scale must stay, and without
            // discord.png the button stays inactive.
            Image logo = Find("LOGO").GetComponent<Image>();
            Assert.Equal("valheim_logo", logo.sprite.name);
            Assert.Equal(new Vector2(700f, 280f), logo.rectTransform.sizeDelta);
            Assert.Equal(Vector3.one, logo.rectTransform.localScale);
            Assert.True(Find("Ashlands").activeSelf);
            Assert.False(Find("Discord").activeSelf);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void LogoPulsesOnlyWhilePulseIsOn()
        {
            using var host = new TestHost();
            Png(host, "logo.png", 100, 50);
            host.Start(10);
            Transform logo = Find("LOGO").transform;
            // The scale is read before 60 more frames; it must then differ yet stay within 3% of
            // 1.
            float a = logo.localScale.x;
            host.Frames(60);
            Assert.NotEqual(a, logo.localScale.x);
            Assert.InRange(logo.localScale.x, 0.97f, 1.03f);

            // Turning Pulse off on the live config must restore the scale to exactly one by the
            // next frame.
            host.Set("6 - Logo", "Pulse", "false");
            host.Frames(1);
            Assert.Equal(Vector3.one, logo.localScale);
        }

        [Fact]
        public void EmptyInviteUrlOnlyClicks()
        {
            using var host = new TestHost();
            Png(host, "discord.png", 300, 100);
            // InviteUrl holds only spaces, so the click still sounds but nothing is opened.
            host.Write(Cfg, "[7 - Discord]\nInviteUrl =    \n");
            host.Start(30);
            ClickDiscord(host);
            Assert.Equal(1, TestHost.Sounds());
            Assert.Empty(Application.OpenedUrls);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void WelcomeTextFromConfigElseInTheGamesLanguageAndLiveSizeAndPosition()
        {
            using var host = new TestHost();
            host.Write("language", "Portuguese_Brazilian");
            // The C# string writes a backslash and n into the file, and the message is expected to
            // show a real line break; config values win over the Portuguese_Brazilian language
            // file.
            host.Write(Cfg, "[8 - Boas-vindas]\nTitle = Skål!\nMessage = First line\\nSecond line\n");
            host.Start(5);
            Assert.Equal("Skål!", WelcomeText("Title"));
            Assert.Equal("First line\nSecond line", WelcomeText("Message"));

            host.Set("8 - Boas-vindas", "Size", "{\"x\":500,\"y\":300}");
            host.Set("8 - Boas-vindas", "Position", "{\"x\":10,\"y\":20}");
            // Emptying Title makes the title fall back to the game language's text while Message
            // keeps its config value; Size and Position must apply after one frame, without a
            // restart.
            host.Set("8 - Boas-vindas", "Title", "");
            host.Frames(1);
            Assert.Equal(new Vector2(500f, 300f), Rect("Welcome").sizeDelta);
            Assert.Equal(new Vector2(10f, 20f), Rect("Welcome").anchoredPosition);
            Assert.Equal("Bem-vindo, viking!", WelcomeText("Title"));
            Assert.Equal("First line\nSecond line", WelcomeText("Message"));
        }

        [Fact]
        public void HideSettingsChooseWhatClutterGoes()
        {
            using var host = new TestHost();
            host.Write(Cfg, "[9 - Esconder]\nHideModdedWarning = false\nHideMerchStore = false\nHideChangelog = true\n");
            host.Start(30);
            Assert.True(Find("Modded_Text").activeSelf);
            Assert.True(Find("MerchStore").activeSelf);
            Assert.False(Find("Canvas Changelog").activeSelf);
        }

        [Fact]
        public void OverlayFadesAndTakesNoClicksWhileTheMenuIsHidden()
        {
            using var host = new TestHost();
            Png(host, "discord.png", 300, 100);
            host.Write(Cfg, "[7 - Discord]\nInviteUrl = https://discord.gg/x\n");
            host.Start(30);

            // Five frames into hiding the menu the fade is midway; by twenty it ends at 0 and the
            // overlay stops blocking rays, so the Discord click plays no sound and opens nothing.
            host.Menu.ShowCharacterSelection();
            host.Frames(5);
            Assert.InRange(Overlay.alpha, 0.01f, 0.99f);
            host.Frames(15);
            Assert.Equal(0f, Overlay.alpha);
            Assert.False(Overlay.blocksRaycasts);
            ClickDiscord(host);
            Assert.Equal(0, TestHost.Sounds());
            Assert.Empty(Application.OpenedUrls);

            // Coming back from character selection restores full alpha within 20 frames.
            host.Menu.OnCharacterBack();
            host.Frames(20);
            Assert.Equal(1f, Overlay.alpha);

            // A menu faded below half by its own canvas groups shows the overlay as faded and lets clicks through.
            host.Menu.m_mainMenu.GetComponent<CanvasGroup>().alpha = 0.4f;
            host.Frames(20);
            // Compared to three decimals, so small float differences in the copied alpha still
            // pass.
            Assert.Equal(0.4f, Overlay.alpha, 3);
            Assert.False(Overlay.blocksRaycasts);
        }

        [Fact]
        public void OverlayFadesWhileACinematicPlays()
        {
            using var host = new TestHost();
            host.Start(30);

            // The game's own cinematic, with the menu left where it is.
            CinematicsManager.s_instance.Play(null);
            // The first cinematic leaves the menu active, yet the overlay must be at 0 and back at
            // 1 once 300 more frames have passed.
            host.Frames(20);
            Assert.True(host.Menu.m_mainMenu.activeSelf);
            Assert.Equal(0f, Overlay.alpha);
            host.Frames(300);
            Assert.Equal(1f, Overlay.alpha);

            // The menu's Cinematics button: the menu steps aside and comes back when the cinematic ends.
            Find("Cinematics").GetComponent<Button>().onClick.Invoke();
            // This path deactivates the menu itself; the overlay stays hidden with it, and both
            // return when the cinematic ends.
            host.Frames(20);
            Assert.False(host.Menu.m_mainMenu.activeSelf);
            Assert.Equal(0f, Overlay.alpha);
            host.Frames(300);
            Assert.True(host.Menu.m_mainMenu.activeSelf);
            Assert.Equal(1f, Overlay.alpha);
            Assert.Empty(Host.Errors);
        }
    }
}
