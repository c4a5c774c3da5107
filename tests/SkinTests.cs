/*
 * Starts the host with the menu skin and checks what it changes, by walking named paths under the
 * menu's transform. The checks cover button and panel sprites and colours, text colours and fonts,
 * separators under titles, a trimmed background, a name plate, and the hover and click effect. At
 * looks up each path segment among a transform's children and throws if one is missing, so a
 * renamed object fails the test there. Colours are compared with the current SkinConfig values, so
 * the tests hold for any configured colour.
 */
using System.Linq;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValheimMenu;
using Xunit;

namespace Tests
{
    // Job 7: the menu skin, run through the plug-in on the stand-in start scene.
    public class SkinTests
    {
        static Transform At(TestHost host, string path)
        {
            Transform t = host.Menu.transform;
            foreach (string name in path.Split('/')) t = t.Children.First(c => c.gameObject.name == name);
            return t;
        }

        static T Get<T>(TestHost host, string path) => At(host, path).GetComponent<T>();

        static bool HasChild(Transform t, string name) => t.Children.Any(c => c.gameObject.name == name);

        /// <summary>
        /// Compares the red, green and blue channels to three decimal places and ignores alpha.
        /// </summary>
        static void Rgb(Color expected, Color actual)
        {
            Assert.Equal(expected.r, actual.r, 3);
            Assert.Equal(expected.g, actual.g, 3);
            Assert.Equal(expected.b, actual.b, 3);
        }

        [Fact]
        public void MenuIsSkinnedAndDumped()
        {
            using var host = new TestHost();
            // The config file is written before Start, turning DumpUi on, which logs the [BTN]
            // line checked at the end.
            host.Write("BepInEx/config/ValheimMenu/ValheimMenu.cfg", "[10 - Visual]\nDumpUi = true\n");
            host.Start(5);

            Image listButton = Get<Image>(host, "GUI/Menu/MenuList/StartGame");
            // Menu-list buttons get the rounded sprite with a transparent tint, while the
            // character screen's Start takes ButtonColor. Start's Frame and Back's Glow images are
            // turned off, but Back's Icon stays on.
            Assert.Equal("valheimmenu_rounded", listButton.sprite.texture.name);
            Assert.Equal(new Color(0f, 0f, 0f, 0f), listButton.tint);
            Assert.Equal(SkinConfig.ButtonColor.Value, Get<Image>(host, "GUI/CharacterSelection/SelectCharacter/Start").tint);
            Assert.False(Get<Image>(host, "GUI/CharacterSelection/SelectCharacter/Start/Frame").enabled);
            Assert.False(Get<Image>(host, "GUI/CharacterSelection/SelectCharacter/Back/Glow").enabled);
            Assert.True(Get<Image>(host, "GUI/CharacterSelection/SelectCharacter/Back/Icon").enabled);
            Assert.Equal(SkinConfig.PanelColor.Value, Get<Image>(host, "GUI/Settings/Panel").color);
            // Input fields get a 45% black background and error text a fixed orange, regardless of
            // config.
            Assert.Equal(new Color(0f, 0f, 0f, 0.45f), Get<Image>(host, "GUI/CharacterSelection/NewCharacterPanel/NameInput").color);
            Rgb(SkinConfig.TitleColor.Value, Get<TMP_Text>(host, "GUI/CharacterSelection/Topic").color);
            Rgb(SkinConfig.TextColor.Value, Get<TMP_Text>(host, "GUI/CharacterSelection/Hint").color);
            Assert.Equal(new Color(1f, 0.5f, 0.1f, 1f), Get<TMP_Text>(host, "GUI/CharacterSelection/NewCharacterPanel/ErrorText").color);
            // The title uses the same font as the menu buttons' labels.
            Assert.Equal(Get<TMP_Text>(host, "GUI/Menu/MenuList/StartGame/Text").font, Get<TMP_Text>(host, "GUI/CharacterSelection/Topic").font);

            // Overlapping panels: the menu panel's colour moves to a trim that ends above the version panel.
            Assert.Equal(0f, Get<Image>(host, "GUI/Menu/MenuPanel").color.a);
            // 370 is the screen y of the trim's lower edge, checked to within one pixel.
            Assert.Equal(370f, At(host, "GUI/Menu/MenuPanel/VM_TrimmedBg").GetComponent<RectTransform>().ScreenRect().yMin, 1);

            // Name plate: sits on the bar's top edge, across its width.
            host.Menu.ShowCharacterSelection();
            host.Frames(2);
            Rect bar = At(host, "GUI/CharacterSelection/SelectCharacter/Bar").GetComponent<RectTransform>().ScreenRect();
            Rect plate = At(host, "GUI/CharacterSelection/SelectCharacter/VM_NamePlate").GetComponent<RectTransform>().ScreenRect();
            Assert.Equal(bar.yMax, plate.yMin, 1);
            Assert.Equal(bar.width, plate.width, 1);
            // The bar uses its own sprite, distinct from the list buttons' rounded one.
            Assert.Equal("valheimmenu_rounded_bottom", Get<Image>(host, "GUI/CharacterSelection/SelectCharacter/Bar").sprite.texture.name);

            Assert.Contains(ManualLogSource.Lines, l => l.Contains("[BTN] GUI/Menu/MenuList/StartGame | img=- | transition=ColorTint"));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void SeparatorsOnlyUnderBigTitlesOutsideTheExcludedPanels()
        {
            using var host = new TestHost();
            host.Start(0);
            host.Menu.m_csName.name = "CharacterTopic"; // a title by name, still never separated
            host.Frames(5);

            // Separators appear only under these titles. The settings, world-select,
            // server-options and save-management titles, the subtitle, and the renamed name text
            // get none, though the name still takes TitleColor.
            foreach (string path in new[] { "GUI/CharacterSelection/Topic", "GUI/CharacterSelection/NewCharacterPanel/Topic",
                         "GUI/WorldSelect/CreateWorld/Topic" })
                Assert.True(HasChild(At(host, path), "VM_Separator"), path);
            foreach (string path in new[] { "GUI/Settings/Topic", "GUI/WorldSelect/Topic", "GUI/WorldSelect/ServerOptions/Topic",
                         "GUI/ManageSaves/Topic", "GUI/CharacterSelection/SelectCharacter/CharacterTopic", "GUI/CharacterSelection/Subtitle" })
                Assert.False(HasChild(At(host, path), "VM_Separator"), path);
            Rgb(SkinConfig.TitleColor.Value, host.Menu.m_csName.color);
        }

        [Fact]
        public void HoverGrowsAndWarmsAClickDipsAndItFadesBack()
        {
            using var host = new TestHost();
            host.Start(5);
            Transform button = At(host, "GUI/Menu/MenuList/Settings");
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(false);
            Image diamond = Get<Image>(host, "GUI/Menu/MenuList/Settings/Text/VM_HoverDiamondL");

            // The mouse at (270, 630) hovers Settings. After 30 frames the scale has reached 1.08,
            // the label is TitleColor and the diamond is fully opaque.
            Input.SetMouse(270f, 630f);
            host.Frames(30);
            Assert.Equal(1.08f, button.localScale.x, 3);
            Rgb(SkinConfig.TitleColor.Value, label.color);
            Assert.Equal(1f, diamond.color.a);

            // Holding the button down dips the scale to about 1.02.
            Input.SetButton(true);
            host.Frames(5);
            Assert.Equal(1.02f, button.localScale.x, 2);
            Input.SetButton(false);
            host.Frames(2);

            // Away, and a click on empty space drops the selection: the effect fades back.
            Input.SetMouse(1000f, 60f);
            Input.SetButton(true);
            host.Frames(1);
            Input.SetButton(false);
            host.Frames(3);
            // Three frames after leaving, the scale lies between rest and hover, so it eases back
            // rather than snapping. After 30 more frames it is exactly 1, with white text and a
            // hidden diamond.
            Assert.InRange(button.localScale.x, 1.001f, 1.079f);
            host.Frames(30);
            Assert.Equal(1f, button.localScale.x);
            Assert.Equal(Color.white, label.color);
            Assert.Equal(0f, diamond.color.a);
        }

        [Fact]
        public void EnabledOffPutsEveryOriginalBack()
        {
            using var host = new TestHost();
            host.Start(0);
            // Collects every Graphic and Button, inactive ones included, before the skin has run.
            // Snapshot records the properties the skin changes, and its ?. operators print empty
            // text for a missing sprite, font or target.
            Component[] parts = host.Menu.GetComponentsInChildren<Component>(true).Where(c => c is Graphic || c is Button).ToArray();
            string Snapshot() => string.Join("\n", parts.Select(c => c switch
            {
                Image i => i.name + " " + i.sprite?.name + " " + i.type + " " + i.color + " " + i.enabled,
                Button b => b.name + " " + b.transition + " " + b.colors.normalColor + " " + b.spriteState.highlightedSprite?.name + " " + b.targetGraphic?.name,
                TMP_Text t => t.name + " " + t.font?.name + " " + t.fontSharedMaterial?.name + " " + t.color,
                _ => c.name,
            }));
            // This snapshot is taken right after Start(0); after 20 more frames the snapshot must
            // differ, showing the skin has applied.
            string before = Snapshot();
            host.Frames(5);
            host.Menu.ShowCharacterSelection();
            Input.SetMouse(1080f, 220f); // hovered while the skin goes
            host.Frames(20);
            Assert.NotEqual(before, Snapshot());

            // Turning Enabled off must restore every recorded property exactly, even with a button
            // hovered. It must also reset the scale and remove every MenuFx and every VM_ object
            // the skin added.
            host.Set("10 - Visual", "Enabled", "false");
            host.Frames(2);
            Assert.Equal(before, Snapshot());
            Assert.Equal(1f, At(host, "GUI/CharacterSelection/SelectCharacter/Start").localScale.x);
            Assert.Empty(host.Menu.GetComponentsInChildren<MenuFx>(true));
            Assert.DoesNotContain(host.Menu.GetComponentsInChildren<Transform>(true), t => t.gameObject.name.StartsWith("VM_"));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void ColourChangeReappliesWithTheNewColour()
        {
            using var host = new TestHost();
            host.Start(5);
            host.Menu.ShowCharacterSelection();
            host.Frames(2);

            // The values are RGBA hex: 0x33/255 = 0.2, 0x66/255 = 0.4, 0xCC/255 = 0.8 and FF gives
            // alpha 1, matching the blue below.
            host.Set("10 - Visual", "PanelColor", "3366CCFF");
            host.Set("10 - Visual", "TitleColor", "00FF00FF");
            host.Frames(3);
            var blue = new Color(0.2f, 0.4f, 0.8f, 1f);
            Assert.Equal(blue, Get<Image>(host, "GUI/CharacterSelection/SelectCharacter/Bar").color);
            Assert.Equal(blue, Get<Image>(host, "GUI/CharacterSelection/SelectCharacter/VM_NamePlate").color);
            Assert.Equal(new Color(0f, 1f, 0f, 1f), Get<TMP_Text>(host, "GUI/CharacterSelection/Topic").color);
            // Reapplying recolours the existing plate and separator instead of adding second
            // copies.
            Assert.Single(At(host, "GUI/CharacterSelection/SelectCharacter").Children, c => c.gameObject.name == "VM_NamePlate");
            Assert.Single(At(host, "GUI/CharacterSelection/Topic").Children, c => c.gameObject.name == "VM_Separator");
        }
    }
}
