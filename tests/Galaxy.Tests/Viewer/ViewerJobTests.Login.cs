using System.Linq;
using Galaxy.Viewer;
using Galaxy.Viewer.Chat;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        [Fact]
        public void J03a_Login_MalformedNameAndWrongPassword_ShowTheirErrors()
        {
            // J01 checks the refused connection with no server, so the server is started here,
            // before any login attempt.
            Viewer.StartServer();
            UIWindow login = LoginScreen();
            GUI_Button loginButton = ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Login");

            // A one-letter name has to fail the name check; the password is the fixture's good
            // one.
            SetLogin(login, "A", ViewerFixture.LoginPass);
            Viewer.Click(loginButton);
            LoginError(login, "valid avatar name");

            SetLogin(login, ViewerFixture.LoginName, "Wrong7pass");
            Viewer.Click(loginButton);
            LoginError(login, "wrong password");
            // Neither failure leaves the login screen.
            Assert.Equal(Enum_ScreenMode.LoginScreen, Program.GameCore.ScreenMode);
        }

        [Fact]
        public void J03b_Login_ReachesTheWorld_WithAvatarMenusAndWelcome()
        {
            InWorld();
            Assert.Equal(Viewer.Server.PlanetID, Manager.Scene.CurrentPlanetID);
            Assert.NotNull(Manager.Scene.CurrentPlanet.GlobeRef);
            Assert.NotNull(Manager.Avatar.PlayerAvatar);
            Assert.Equal(1000u, Manager.Economy.BankBalance);
            Assert.True(ViewerFixture.Window(Bar_Bottom.form_name).cVisible);

            UIWindow chat = ViewerFixture.Window(Form_Chat.form_name);
            // The welcome reaches chat some frames after the world opens, so the job waits for it.
            Viewer.RunUntil(() => ViewerFixture.Controls(chat).OfType<GUI_Label>().Any(l => l.cText.Contains("Welcome to Earth")), "the welcome message in chat");
        }
    }
}
