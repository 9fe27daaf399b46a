using System.Linq;
using Galaxy.Viewer;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    /// <summary>
    /// The jobs of JOBS.md, each started the way its button starts it and read from what the user sees.
    /// They share one viewer, so they run in the order of their names.
    /// </summary>
    [Collection("Viewer")]
    [TestCaseOrderer("Galaxy.Tests.Viewer.ByNameOrderer", "Galaxy.Tests")]
    public partial class ViewerJobTests
    {
        /// <summary>
        /// One fixture is shared by the whole collection, so screen mode, login and open windows
        /// carry from one job to the next.
        /// </summary>
        private readonly ViewerFixture Viewer;

        public ViewerJobTests(ViewerFixture viewer)
        {
            Viewer = viewer;
        }

        private UIWindow LoginScreen()
        {
            Viewer.Started();
            UIWindow login = ViewerFixture.Window(Screen_Login.form_name);
            Assert.NotNull(login);
            return login;
        }

        /// <summary>
        /// The world, logging in first (as Ann Smith) when an earlier job has not
        /// </summary>
        private void InWorld()
        {
            Viewer.StartServer();
            Viewer.Started();
            // A job can run alone or after another job that already logged in.
            if (Program.GameCore.ScreenMode == Enum_ScreenMode.RenderWorld) { return; }

            UIWindow login = LoginScreen();
            SetLogin(login, ViewerFixture.LoginName, ViewerFixture.LoginPass);
            Viewer.Click(ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Login"));
            Viewer.RunUntil(() => Program.GameCore.ScreenMode == Enum_ScreenMode.RenderWorld, "the world");
        }

        private void SetLogin(UIWindow login, string name, string pass)
        {
            // The first text box is taken as the name and the second as the password, by their
            // order among the controls.
            GUI_TextBox[] boxes = ViewerFixture.Controls(login).OfType<GUI_TextBox>().ToArray();
            // The text is set on the viewer's loop, not on the test thread.
            Viewer.OnLoop(() =>
            {
                boxes[0].cText = name;
                boxes[1].cText = pass;
            });
        }

        private string LoginError(UIWindow login, string contains)
        {
            // Only visible labels count, so a hidden label with the same text cannot satisfy the
            // wait.
            Viewer.RunUntil(() => ViewerFixture.Controls(login).OfType<GUI_Label>().Any(l => l.cVisible && l.cText.Contains(contains)), "the login error " + contains);
            // Returns the whole label text, so callers can compare the exact message.
            return ViewerFixture.Controls(login).OfType<GUI_Label>().First(l => l.cVisible && l.cText.Contains(contains)).cText;
        }

        [Fact]
        public void J01_Start_ShowsLoginScreen_FilledFromViewerIni_AndRefusedConnectionShowsItsError()
        {
            UIWindow login = LoginScreen();

            string[] labels = ViewerFixture.Controls(login).OfType<GUI_Label>().Select(l => l.cText).ToArray();
            Assert.Contains("Version Alpha 0.9", labels);
            Assert.Contains("Build 001", labels);
            string[] boxes = ViewerFixture.Controls(login).OfType<GUI_TextBox>().Select(t => t.cText).ToArray();
            // The boxes come prefilled with the fixture's login, in name then password order.
            Assert.Equal(new[] { ViewerFixture.LoginName, ViewerFixture.LoginPass }, boxes);
            ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Exit");

            // no server yet
            Viewer.Click(ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Login"));
            // The error names the universe port it tried, as in ":" followed by the port number.
            Assert.Contains(":" + Viewer.UniversePort, LoginError(login, "Unable to connect"));
        }
    }
}
