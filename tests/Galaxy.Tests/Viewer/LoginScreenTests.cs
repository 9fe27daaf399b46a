using System.Linq;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    /// <summary>
    /// J1: the viewer starts to its login screen; a login the universe server refuses comes back on the login panel
    /// </summary>
    [Collection("Viewer")]
    public class LoginScreenTests
    {
        private readonly ViewerFixture Viewer;

        public LoginScreenTests(ViewerFixture viewer)
        {
            Viewer = viewer;
        }

        [Fact]
        public void Start_ShowsLoginScreen_FilledFromViewerIni_AndRefusedConnectionShowsItsError()
        {
            Viewer.Started();
            UIWindow login = ViewerFixture.Window(Screen_Login.form_name);

            string[] labels = ViewerFixture.Controls(login).OfType<GUI_Label>().Select(l => l.cText).ToArray();
            Assert.Contains("Version Alpha 0.9", labels);
            Assert.Contains("Build 001", labels);
            string[] boxes = ViewerFixture.Controls(login).OfType<GUI_TextBox>().Select(t => t.cText).ToArray();
            Assert.Contains(ViewerFixture.LoginName, boxes);
            Assert.Contains(ViewerFixture.LoginPass, boxes);
            ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Exit");

            ViewerFixture.Click(ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Login"));
            Viewer.RunUntil(() => ViewerFixture.Controls(login).OfType<GUI_Label>().Any(l => l.cVisible && l.cText.Contains("Unable to connect")), "the connection error");
            Assert.Contains(ViewerFixture.Controls(login).OfType<GUI_Label>(), l => l.cText.Contains(":" + Viewer.ClosedPort));
        }
    }
}
