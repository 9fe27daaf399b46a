/*
 * Drives teleports and planet settings through the viewer's own windows. TeleportByPlanetInfo
 * counts chat lines holding a planet's welcome before teleporting and waits for that count to
 * rise, so a welcome left from an earlier visit is not mistaken for the new one. The J13 test
 * flies to the Moon and back, then aims at a planet that does not exist. It clears the error
 * screen by hand so the world is usable again, and finally opens a landmark preview. The J14 test
 * logs in a second peer and reads the settings refresh that peer receives after the owner changes
 * the welcome.
 */
using System;
using System.Linq;
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.Chat;
using Galaxy.Viewer.Gatekeeper;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Scene;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        private int ChatLines(string contains)
        {
            // Counting matches rather than testing for any match lets callers tell a new welcome
            // line from an older one with the same words.
            return ViewerFixture.Controls(ViewerFixture.Window(Form_Chat.form_name)).OfType<GUI_Label>().Count(l => l.cText.Contains(contains));
        }

        /// <summary>
        /// Planet Info's teleport preview > Teleport, through the teleport screen to the planet and its welcome
        /// </summary>
        private void TeleportByPlanetInfo(Guid planetID, string welcome)
        {
            // The count is taken before the teleport, because earlier trips may already have left
            // this welcome in chat.
            int welcomes = ChatLines(welcome);
            Viewer.OnLoop(() => Manager.Universe.DisplayPlanetInfo(planetID));
            UIWindow preview = null;
            // The assignment inside the condition keeps the window last found, so the click below
            // uses it; the window must be open and enabled.
            Viewer.RunUntil(() => (preview = ViewerFixture.Window(Form_TeleportPreview.form_name + planetID.ToString("N"))) != null && preview.cEnabled, "the planet's teleport preview");
            Viewer.Click(ViewerFixture.Control<GUI_Button>(preview, b => b.cText == "Teleport"));

            // The screen before the click is kept, so the test can prove the teleport went through
            // a new screen rather than reusing this one.
            IScreen before = Manager.Gatekeeper.CurrentScreen;
            Viewer.RunUntil(() => Program.GameCore.ScreenMode == Enum_ScreenMode.RenderWorld && Manager.Scene.CurrentPlanetID == planetID, "the teleport");
            // the teleport ran through a teleport screen of its own
            Assert.IsType<Screen_Teleport>(Manager.Gatekeeper.CurrentScreen);
            Assert.NotSame(before, Manager.Gatekeeper.CurrentScreen);
            // The welcome has arrived once there are more matching chat lines than before and the
            // teleport screen has closed.
            Viewer.RunUntil(() => ChatLines(welcome) > welcomes && ViewerFixture.Window(Screen_Teleport.form_name) == null, "the planet's welcome");
            Assert.Equal(planetID, Manager.Scene.CurrentPlanet.PlanetID);
        }

        [Fact]
        public void J13_Teleport_ToTheMoonAndBack_ThroughTheTeleportScreen_AndAnUnknownPlanetShowsItsErrorAndExit()
        {
            InWorld();
            Guid earth = Viewer.Server.PlanetID;
            // Single fails unless exactly one planet in the current star system is named Moon.
            Guid moon = Manager.Scene.CurrentStarSystem.PlanetList.Values.Single(p => p.PlanetMeta.Name == "Moon").PlanetID;

            TeleportByPlanetInfo(moon, "Welcome to the Moon");
            TeleportByPlanetInfo(earth, "Welcome to Earth");

            // a landmark to a planet the universe does not hold
            Viewer.OnLoop(() => Manager.Gatekeeper.AttemptTeleport(Guid.NewGuid(), DVector3.Zero, 0f));
            UIWindow screen = null;
            Viewer.RunUntil(() => (screen = ViewerFixture.Window(Screen_Teleport.form_name)) != null
                && ViewerFixture.Controls(screen).OfType<GUI_Label>().Any(l => l.cVisible && l.cText == "Star System or Planet not found!"), "the teleport error");
            Assert.True(ViewerFixture.Control<GUI_Button>(screen, b => b.cText == "Exit").cEnabled);
            // The failed teleport must leave the user on Earth.
            Assert.Equal(earth, Manager.Scene.CurrentPlanetID);

            // the user would exit here: the next jobs go on in the world
            Viewer.OnLoop(() =>
            {
                Manager.GUI.Form_Close(screen);
                // Closing the screen and setting RenderWorld does what Exit would do, so the later
                // steps run in the world.
                Program.GameCore.ScreenMode = Enum_ScreenMode.RenderWorld;
            });

            // a landmark without an image still shows its name and description in its preview
            Asset_Landmark landmark = new Asset_Landmark(Guid.NewGuid()) { Name = "Crater rim", Description = "Edge of the old crater", PlanetID = earth };
            // No image is set on the landmark; only its name, description and planet.
            UploadToFolder(landmark.GetAssetID, Enum_AssetType.Landmark, Asset_Landmark.CurrentFormat, new IO_Landmarks().GetByteData(landmark), "Crater rim", Constants.FolderLandmarks);
            InventoryItem item = FolderItem(Constants.FolderLandmarks, "Crater rim");
            Viewer.OnLoop(() => Manager.Inventory.Item_Preview(item.ItemID));
            UIWindow landmarkPreview = null;
            Viewer.RunUntil(() => (landmarkPreview = ViewerFixture.Window(Form_TeleportPreview.form_name + item.AssetID.ToString("N")))?.cEnabled == true, "the landmark's preview");
            // The preview's text boxes must hold the name and then the description, in that order.
            Assert.Equal(new[] { "Crater rim", "Edge of the old crater" }, ViewerFixture.Controls(landmarkPreview).OfType<GUI_TextBox>().Select(t => t.cText));
            Viewer.Click(ViewerFixture.Control<GUI_Button>(landmarkPreview, b => b.cText == "Close"));
        }

        [Fact]
        public void J14_PlanetSettings_OwnersWelcomeEdit_IsApprovedAndSentToEveryoneOnThePlanet()
        {
            InWorld();
            // Bob logs in as a second peer so the test can read what the server sends to others on
            // the planet; using logs him out even if an assertion fails.
            using (TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", true))
            {
                GUI_MenuItem menu = ViewerFixture.Controls(Manager.GUI.WinBar_Top).OfType<GUI_MenuItem>().Single(m => m.cText == "Planet Settings");
                Viewer.OnLoop(() => menu.Event_OnClick(menu));
                UIWindow form = null;
                Viewer.RunUntil(() => (form = ViewerFixture.Window(Form_PlanetSettings.form_name)) != null, "the planet settings");
                GUI_Button apply = ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Apply");
                // Apply enabling is what marks the user as the planet's owner in this test.
                Viewer.RunUntil(() => apply.cEnabled, "Apply enabled for the planets' owner");

                string welcome = "Welcome to Earth, now with a lake";
                // Single picks the one enabled text box that still starts with the old welcome,
                // and its text is replaced.
                Viewer.OnLoop(() => ViewerFixture.Controls(form).OfType<GUI_TextBox>().Single(t => t.cEnabled && t.cText.StartsWith("Welcome to Earth")).cText = welcome);
                Viewer.Click(apply);

                // Exactly one chat line must carry the new welcome, so it was shown once and not
                // repeated.
                Viewer.RunUntil(() => ViewerFixture.Window(Form_PlanetSettings.form_name) == null && ChatLines(welcome) == 1, "the approved settings and the new welcome");
                // Bob must receive a Scene RefreshSettings packet; the scene encoder decodes it to
                // check its planet and welcome.
                NetRequest_UpdatePlanet refresh = new PEncoder_Scene().ReadRequest_SettingsUpdate(bob.Expect(true, Enum_Service.Scene, (byte)Enum_PackScene.RefreshSettings));
                Assert.Equal(Viewer.Server.PlanetID, refresh.PlanetID);
                Assert.Equal(welcome, refresh.WelcomeMsg);
            }
        }
    }
}
