/*
 * Builds a game folder with six character profiles, starts the host and clicks StartGame to reach
 * the character screen. It then drives the roster list with mouse input and checks the listed
 * names, the selected and seated marks, the campfire sitters, the saved order file and the click
 * sound. Every test begins with Session. RowNames, Row and Marks read the live UI on each call, so
 * they see the list as it stands after each drag or rebuild.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValheimMenu;
using Xunit;

namespace Tests
{
    // The roster list beside the campfire (job 5) and its click sound (job 8), driven by the mouse through the event system.
    public class RosterTests
    {
        /// <summary>
        /// The names are written in this order as char1 to char6, so a name's index plus one gives
        /// its profile key. The tests treat this as the in-game order that profiles missing from a
        /// saved order fall back to.
        /// </summary>
        static readonly string[] Names = { "Astrid", "Bjorn", "Ragnar", "Sigrid", "Torvald", "Yrsa" };

        /// <summary>
        /// The language and order files are written before Start so the plug-in reads them while
        /// starting. The click on StartGame opens the character screen, and the 30 frames let the
        /// roster build before any lookup.
        /// </summary>
        static TestHost Session(string language = null, string order = null)
        {
            var host = new TestHost();
            // Each profile file holds only the name and a newline; for example i = 4 writes
            // characters/char5.fch containing Torvald.
            for (int i = 0; i < Names.Length; i++) host.Write("characters/char" + (i + 1) + ".fch", Names[i] + "\n");
            if (language != null) host.Write("language", language);
            if (order != null) host.Write("BepInEx/config/ValheimMenu/roster_order.txt", order);
            host.Start();
            host.Click(Center(Button("StartGame").transform));
            host.Frames(30);
            return host;
        }

        static Button Button(string name) =>
            Object.FindObjectsByType<Button>(FindObjectsSortMode.None).First(b => b.name == name);

        /// <summary>
        /// Takes the centre of the transform's screen rectangle; the cast throws if the transform
        /// is not a RectTransform.
        /// </summary>
        static Vector2 Center(Transform t) => ((RectTransform)t).ScreenRect().center;

        /// <summary>
        /// Presses at from, then moves a quarter of the way each frame, so the fourth step (t = 1)
        /// lands exactly on to. The in-between frames give the event system movement to treat as a
        /// drag. With release false the button stays held, which lets a test interrupt the drag.
        /// </summary>
        static void Drag(TestHost host, Vector2 from, Vector2 to, bool release = true)
        {
            Input.SetMouse(from.x, from.y);
            Input.SetButton(true);
            host.Frames(1);
            for (int i = 1; i <= 4; i++)
            {
                Input.SetMouse(Mathf.Lerp(from.x, to.x, i / 4f), Mathf.Lerp(from.y, to.y, i / 4f));
                host.Frames(1);
            }
            if (!release) return;
            Input.SetButton(false);
            host.Frames(1);
        }

        /// <summary>
        /// Keeps only active labels named Name whose parent is Visual, so the title, the hint and
        /// any other text under the camp UI are left out. The result follows hierarchy order, which
        /// is the list order.
        /// </summary>
        static TextMeshProUGUI[] RowNames() =>
            Host.Find("ValheimMenu_CampUI").GetComponentsInChildren<TextMeshProUGUI>(false)
                .Where(t => t.name == "Name" && t.transform.parent.name == "Visual").ToArray();

        static string[] Listed() => RowNames().Select(t => t.text).ToArray();

        /// <summary>
        /// A row is the parent of its Visual object; First throws if no listed name matches.
        /// </summary>
        static Transform Row(string name) => RowNames().First(t => t.text == name).transform.parent.parent;

        // The row's marks: the selected diamond, then the seated diamond.
        static bool[] Marks(string name) =>
            Row(name).Children.First(c => c.name == "Visual").Children.Where(c => c.name == "Diamond").Select(c => c.gameObject.activeSelf).ToArray();

        /// <summary>
        /// Includes inactive children, so Title and Hint are found even while hidden.
        /// </summary>
        static string RosterText(string name) =>
            Host.Find("Roster").GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == name).text;

        /// <summary>
        /// Slots count from 0, so slot 0 belongs to the first name in the list.
        /// </summary>
        static GameObject Sitter(int slot) => Host.Find("ValheimMenu_Sitter_" + slot);

        static string OrderFile(TestHost host) => Path.Combine(host.ConfigDir, "ValheimMenu", "roster_order.txt");

        [Fact]
        public void ListShowsRosterAndClickHoverAndDragWork()
        {
            using var host = Session();
            // With no saved order the list is the profile order. Astrid, the first name, is
            // selected and seated, Sigrid (4th) is the last seated, and Torvald (5th) sits
            // nowhere.
            Assert.Equal(Names, Listed());
            Assert.Equal("CHARACTERS", RosterText("Title"));
            Assert.Equal("Drag a name to reorder\n<color=#FFB35A>◆</color> the first 4 sit at the campfire", RosterText("Hint"));
            Assert.Equal(new[] { true, true }, Marks("Astrid"));
            Assert.Equal(new[] { false, true }, Marks("Sigrid"));
            Assert.Equal(new[] { false, false }, Marks("Torvald"));

            // Hovering Bjorn's row for two frames puts him in seat 1 and makes that sitter stand
            // (emote_sit false), while seat 2 keeps sitting.
            Vector2 bjorn = Center(Row("Bjorn"));
            Input.SetMouse(bjorn.x, bjorn.y);
            host.Frames(2);
            Assert.Equal("Bjorn", Sitter(1).GetComponent<Player>().PlayerName);
            Assert.False(Sitter(1).GetComponent<Animator>().GetBool("emote_sit"));
            Assert.True(Sitter(2).GetComponent<Animator>().GetBool("emote_sit"));

            // A click selects Bjorn, shows his name in m_csName and plays exactly one sound.
            host.Click(bjorn);
            Assert.Equal("Bjorn", host.Menu.m_csName.text);
            Assert.Equal(new[] { true, true }, Marks("Bjorn"));
            Assert.Equal(1, TestHost.Sounds());

            // The 5th name dropped above the 1st goes first, is saved, and the seats follow; the drop selects nothing.
            Drag(host, Center(Row("Torvald")), Center(Row("Astrid")) + new Vector2(0f, 15f));
            // The drop point is 15 px above Astrid's centre, so Torvald is inserted before her
            // rather than after.
            host.Frames(5);
            Assert.Equal(new[] { "Torvald", "Astrid", "Bjorn", "Ragnar", "Sigrid", "Yrsa" }, Listed());
            // The file stores profile keys, one per line, not display names.
            Assert.Equal(new[] { "char5", "char1", "char2", "char3", "char4", "char6" }, File.ReadAllLines(OrderFile(host)));
            Assert.Equal("Torvald", Sitter(0).GetComponent<Player>().PlayerName);
            // Sigrid is now 5th, past the four seats, so both of her marks clear.
            Assert.Equal(new[] { false, false }, Marks("Sigrid"));
            Assert.Equal("Bjorn", host.Menu.m_csName.text);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void TitleAndHintFollowLanguageThenConfig()
        {
            // With no config override, the title and hint come from the language named in the
            // language file.
            using var host = Session(language: "Portuguese_Brazilian");
            Assert.Equal("LISTA DE PERSONAGENS", RosterText("Title"));
            Assert.Equal("Arraste um nome para reordenar\n<color=#FFB35A>◆</color> os 4 primeiros sentam na fogueira", RosterText("Hint"));

            // Config values then override the language text. {0} in the hint takes MaxSeats, and
            // the escaped \n in the verbatim string becomes a real line break. With 3 seats
            // Sigrid, who is 4th, loses her seated mark.
            host.Set("5 - Fogueira", "RosterTitle", "HERÓIS");
            host.Set("5 - Fogueira", "RosterHint", @"Os {0} primeiros\nsentam");
            host.Set("5 - Fogueira", "MaxSeats", "3");
            host.Frames(2);
            Assert.Equal("HERÓIS", RosterText("Title"));
            Assert.Equal("Os 3 primeiros\nsentam", RosterText("Hint"));
            Assert.Equal(new[] { false, false }, Marks("Sigrid"));

            // A hint that is not a valid format string is shown exactly as written, with {0} left
            // unfilled.
            host.Set("5 - Fogueira", "RosterHint", "{0} sit {here");
            host.Frames(2);
            Assert.Equal("{0} sit {here", RosterText("Hint"));
        }

        [Fact]
        public void SavedOrderIsReadBackAndOthersFollowInGameOrder()
        {
            // Unknown keys are skipped, a repeated key counts once, profiles missing from the file go to the end.
            using var host = Session(order: "char5\nchar2\nghost\nchar5\n");
            // Traced: char5 and then char2 come first, ghost matches no profile, and the second
            // char5 is ignored. Astrid, Ragnar, Sigrid and Yrsa then follow in profile order.
            Assert.Equal(new[] { "Torvald", "Bjorn", "Astrid", "Ragnar", "Sigrid", "Yrsa" }, Listed());
            Assert.Equal("Torvald", Sitter(0).GetComponent<Player>().PlayerName);
            Assert.Equal("Bjorn", Sitter(1).GetComponent<Player>().PlayerName);
        }

        [Fact]
        public void ClickSoundPlaysAtMostOncePer50Ms()
        {
            using var host = Session();
            // Two clicks with no frame between them both change the selection, but only the first
            // plays a sound. After two more frames, a third click plays again.
            host.Click(Center(Row("Bjorn")));
            host.Click(Center(Row("Ragnar")));
            Assert.Equal("Ragnar", host.Menu.m_csName.text);
            Assert.Equal(1, TestHost.Sounds());

            host.Frames(2);
            host.Click(Center(Row("Sigrid")));
            Assert.Equal(2, TestHost.Sounds());
        }

        [Fact]
        public void LeavingTheScreenMidDragSavesNothing()
        {
            using var host = Session();
            // The button is still held when Back leaves the screen. Releasing it afterwards must
            // not complete the drop, so no order file is written and the drag ghost is hidden.
            Drag(host, Center(Row("Torvald")), Center(Row("Astrid")), release: false);
            Button("Back").onClick.Invoke();
            host.Frames(2);
            Input.SetButton(false);
            host.Frames(2);
            Assert.False(File.Exists(OrderFile(host)));
            Assert.False(Host.Find("DragGhost").activeSelf);
        }

        [Fact]
        public void UiDestroyedAndShownAgainListsTheRosterAnew()
        {
            using var host = Session();
            // Reads the private _ui field of CampfireSelect.Instance by reflection; this throws if
            // the field is renamed or the instance is null.
            var ui = (CampUi)typeof(CampfireSelect).GetField("_ui", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CampfireSelect.Instance);
            // After the UI is destroyed, three frames are enough for it to be rebuilt with the
            // full roster and hint, with no errors logged.
            ui.Destroy();
            host.Frames(3);
            Assert.Equal(Names, Listed());
            Assert.StartsWith("Drag a name", RosterText("Hint"));
            Assert.Empty(Host.Errors);
        }
    }
}
