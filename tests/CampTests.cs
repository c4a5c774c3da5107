using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using ValheimMenu;
using Xunit;

namespace Tests
{
    // Job 4: the campfire character select, run through the start scene as the game runs it.
    public class CampTests
    {
        static readonly string[] Names = { "Astrid", "Bjorn", "Eirik", "Frida", "Gunnar", "Helga" };

        // Six profiles char1..char6.
        static TestHost Camp(params string[] settings)
        {
            var host = new TestHost();
            for (int i = 0; i < Names.Length; i++) host.Write($"characters/char{i + 1}.fch", Names[i] + "\n");
            host.LoadPlugin();
            for (int i = 0; i < settings.Length; i += 2) host.Set("5 - Fogueira", settings[i], settings[i + 1]);
            return host.Start();
        }

        static void Press(TestHost host, string button, int frames = 3)
        {
            host.Menu.GetComponentsInChildren<Button>(true).First(b => b.gameObject.name == button).onClick.Invoke();
            host.Frames(frames);
        }

        static void Key(TestHost host, string key)
        {
            Input.PressKey(key);
            host.Frames(2);
        }

        static CampfireSelect.Sitter[] Sitters => CampfireSelect.Instance.Sitters.ToArray();
        static CampfireSelect.Sitter Sitter(string name) => Sitters.Single(s => s.Profile.GetName() == name);
        static string Selected(TestHost host) => host.Menu.m_csName.text;
        static string State(CampfireSelect.Sitter s) => s.Animator.currentState;

        // Points the mouse at the middle of a sitter's body as the main camera sees it.
        static void Hover(TestHost host, CampfireSelect.Sitter s)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(s.Model.transform.position + Vector3.up * 0.9f);
            Input.SetMouse(p.x, p.y);
            host.Frames(2);
        }

        static int GameStarts(StringWriter log) => log.ToString().Split('\n').Count(l => l.StartsWith("[Game] OnCharacterStart"));

        [Fact]
        public void CharacterScreenSeatsTheRosterAtTheFireAndStartFliesToTheChosenOne()
        {
            using TestHost host = Camp();
            Camera cam = Camera.main;
            var post = cam.GetComponent<PostProcessingBehaviour>();
            PostProcessingProfile original = post.profile;
            Press(host, "StartGame", 180);

            // The first four of the roster sit in an arc facing the fire; the game's preview and arrows are hidden.
            Vector3 fire = GameObject.FindObjectsByType<Transform>(FindObjectsSortMode.None).First(t => t.name == "fire_pit").position;
            Assert.Equal(Names.Take(4), Sitters.Select(s => s.Profile.GetName()).OrderBy(n => n));
            foreach (CampfireSelect.Sitter s in Sitters)
            {
                Vector3 toFire = Vector3.ProjectOnPlane(fire - s.Model.transform.position, Vector3.up);
                Assert.Equal(CampConfig.SeatRadius.Value, toFire.magnitude, 2);
                Assert.True(Vector3.Dot(s.Model.transform.forward, toFire.normalized) > 0.99f);
                Vector3 screen = cam.WorldToScreenPoint(s.Model.transform.position);
                Assert.InRange(screen.x, 0f, Screen.width);
                Assert.True(screen.z > 0f);
            }
            Assert.False(host.Menu.GetPreviewPlayer().gameObject.activeSelf);
            Assert.False(host.Menu.m_csLeftButton.gameObject.activeSelf || host.Menu.m_csRightButton.gameObject.activeSelf);
            // The camera settled on the camp shot, the fire ahead; blur is off on a copy of the profile.
            Assert.InRange(cam.WorldToScreenPoint(fire).x, Screen.width * 0.45f, Screen.width * 0.55f);
            Assert.False(cam.GetComponent<DepthOfField>().enabled);
            Assert.NotSame(original, post.profile);
            Assert.False(post.profile.motionBlur.enabled || post.profile.depthOfField.enabled);
            Assert.True(original.motionBlur.enabled && original.depthOfField.enabled);

            // Hover stands a sitter up, a click selects its profile.
            Assert.Equal("Astrid", Selected(host));
            Hover(host, Sitter("Eirik"));
            Assert.Equal("Movement", State(Sitter("Eirik")));
            Assert.Equal("Emote_sit", State(Sitter("Bjorn")));
            host.Click();
            Assert.Equal("Eirik", Selected(host));
            Input.SetMouse(5f, 5f);
            host.Frames(2);
            Assert.Equal("Emote_sit", State(Sitter("Astrid")));

            // Start flies to the chosen sitter; arrows and a second Start during the flight change nothing.
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                Press(host, "Start", 30);
                Key(host, "right");
                Press(host, "Start", 30);
                Assert.Equal("Eirik", Selected(host));
                Assert.False(host.Menu.m_startGamePanel.activeSelf);
                host.Frames((int)(CampConfig.FocusDuration.Value * 60f));
            }
            finally { Console.SetOut(console); }
            Assert.Equal(1, GameStarts(log));
            Assert.True(host.Menu.m_startGamePanel.activeInHierarchy);
            Assert.False(host.Menu.m_characterSelectScreen.activeSelf);
            Assert.True(Vector3.Distance(cam.transform.position, Sitter("Eirik").Model.transform.position) < 3f);

            // Back to the characters: the camp shot again; back to the main menu: the blur is back.
            Press(host, "WorldBack", 120);
            Assert.Equal(4, Sitters.Length);
            Assert.All(Sitters.Where(s => s.Profile.GetName() != "Eirik"), s => Assert.Equal("Emote_sit", State(s)));
            Assert.InRange(cam.WorldToScreenPoint(fire).x, Screen.width * 0.45f, Screen.width * 0.55f);
            Press(host, "Back");
            Assert.True(cam.GetComponent<DepthOfField>().enabled);
            Assert.Same(original, post.profile);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void RosterOrderDecidesTheSeatsArrowsFollowItAndOneBeyondTheSeatsSitsAlone()
        {
            using TestHost host = Camp();
            host.Frames(1);
            RosterOrder.Save(new[] { 6, 5, 1, 2, 3, 4 }.Select(i => host.Menu.GetComponent<CampfireSelect>().Profiles()[i - 1]));
            Press(host, "StartGame", 10);
            Assert.Equal(new[] { "Astrid", "Bjorn", "Gunnar", "Helga" }, Sitters.Select(s => s.Profile.GetName()).OrderBy(n => n));

            // Astrid is third in the order: right goes to Bjorn, then Eirik, who is fifth and sits alone.
            Key(host, "right");
            Assert.Equal("Bjorn", Selected(host));
            Key(host, "right");
            Assert.Equal("Eirik", Selected(host));
            CampfireSelect.Sitter solo = Sitters.Single();
            Assert.Equal("Eirik", solo.Profile.GetName());
            Assert.True(Camera.main.WorldToScreenPoint(solo.Model.transform.position).z > 0f);

            // Back into the seats, then to the head of the order, where left stops.
            Key(host, "left");
            Assert.Equal(4, Sitters.Length);
            foreach (string name in new[] { "Astrid", "Gunnar", "Helga", "Helga" })
            {
                Key(host, "left");
                Assert.Equal(name, Selected(host));
            }
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void SittersKeepTheirFeetOnTheGroundWithoutPhysicsFootstepsOrNetwork()
        {
            using TestHost host = Camp("ShowOnMainMenu", "false");
            // A ledge under the seats; a trigger and a character-layer box above it do not count as ground.
            Box("Ledge", "static_solid", new Vector3(0f, 0.2f, 2f), new Vector3(12f, 0.4f, 6f), false);
            Box("Mist", "Default", new Vector3(0f, 1.2f, 2f), new Vector3(12f, 0.4f, 6f), true);
            Box("Crowd", "character", new Vector3(0f, 1.6f, 2f), new Vector3(12f, 0.4f, 6f), false);
            Press(host, "StartGame", 10);

            foreach (CampfireSelect.Sitter s in Sitters)
            {
                Assert.Equal(0.4f, s.Model.transform.position.y, 3);
                Assert.Null(s.Model.GetComponent<Rigidbody>());
                Assert.Null(s.Model.GetComponentInChildren<FootStep>(true));
                Assert.All(s.Model.GetComponentsInChildren<Collider>(true), c => Assert.False(c.enabled));
                Assert.False(s.Model.GetComponent<Player>().enabled);
                Assert.Equal(s.Profile.GetName(), s.Model.GetComponent<Player>().PlayerName);
                Assert.Equal("Head", s.Head.name);
            }
            Assert.False(ZNetView.m_forceDisableInit);
            Assert.Empty(Host.Errors);
        }

        static void Box(string name, string layer, Vector3 center, Vector3 size, bool trigger)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayerInternal(layer) };
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
        }

        [Fact]
        public void SettingsSwitchTheBackdropTheBlurAndTheWholeCamp()
        {
            // On the main menu the sitters sit as a backdrop while the game keeps the camera.
            using TestHost host = Camp();
            Camera cam = Camera.main;
            Assert.Equal(4, Sitters.Length);
            Assert.All(Sitters, s => Assert.Equal("Emote_sit", State(s)));
            Assert.Equal(host.Menu.m_cameraMarkerMain.position, cam.transform.position);
            Assert.True(cam.GetComponent<DepthOfField>().enabled);
            host.Set("5 - Fogueira", "ShowOnMainMenu", "false");
            host.Frames(2);
            Assert.Empty(Sitters);

            // SharpCamera off: the camp holds the camera but leaves the blur alone.
            host.Set("5 - Fogueira", "SharpCamera", "false");
            var post = cam.GetComponent<PostProcessingBehaviour>();
            PostProcessingProfile original = post.profile;
            Press(host, "StartGame", 60);
            Assert.Equal(4, Sitters.Length);
            Assert.True(cam.GetComponent<DepthOfField>().enabled);
            Assert.Same(original, post.profile);

            // Enabled off: the game's own character screen, its preview, arrows and camera.
            host.Set("5 - Fogueira", "Enabled", "false");
            host.Frames(2);
            Assert.Empty(Sitters);
            Assert.True(host.Menu.GetPreviewPlayer().gameObject.activeInHierarchy);
            Assert.True(host.Menu.m_csRightButton.gameObject.activeInHierarchy);
            Assert.Equal(host.Menu.m_cameraMarkerCharacter.position, cam.transform.position);
            Key(host, "right");
            Assert.Equal("Bjorn", Selected(host));
            Assert.Empty(Host.Errors);
        }
    }
}
