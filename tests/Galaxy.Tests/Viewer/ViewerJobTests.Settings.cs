using System.Linq;
using Galaxy.Viewer;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Settings;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        /// <summary>
        /// Finds a top bar menu item by its exact caption.
        /// </summary>
        private GUI_MenuItem MenuItem(string text)
        {
            return ViewerFixture.Control<GUI_MenuItem>(ViewerFixture.Window(Bar_Top.form_name), m => m.cText == text);
        }

        /// <summary>
        /// J19's Ctrl+D+digit works before the login too: the panel draws with the theme's font
        /// </summary>
        [Fact]
        public void J01b_DeveloperPanel_CtrlDAndDigit_DrawsOnTheLoginScreen()
        {
            LoginScreen();
            // D is held in both keyboard states and the digit is added only in the second. Digit 1
            // selects section 0.
            Viewer.OnLoop(() => new KeyboardShortcuts().ControlKey(new KeyboardState(Keys.D), new KeyboardState(Keys.D, Keys.D1)));
            Viewer.RunUntil(() => Manager.Developer.SelectedIndex == 0, "the first panel section");
            // Lets the loop go on for a frame, so the open panel is drawn on the login screen.
            Viewer.RunUntil(() => true, "a frame drawn with the panel");

            // Digit 0 closes the panel and leaves no section selected, which is -1.
            Viewer.OnLoop(() => new KeyboardShortcuts().ControlKey(new KeyboardState(Keys.D), new KeyboardState(Keys.D, Keys.D0)));
            Assert.Equal(-1, Manager.Developer.SelectedIndex);
        }

        [Fact]
        public void J19_Settings_ApplyTakesEffect()
        {
            InWorld();
            Viewer.Click(MenuItem("Settings"));
            Viewer.RunUntil(() => ViewerFixture.Window(Form_Settings.form_name) != null, "the settings window");
            UIWindow settings = ViewerFixture.Window(Form_Settings.form_name);

            GUI_CheckBox wireframe = ViewerFixture.Control<GUI_CheckBox>(settings, c => c.cText == "Mesh Wireframe Only");
            Viewer.Click(wireframe);
            // The click only changes the form. The setting keeps its old value until Apply.
            Assert.False(Manager.Settings.Set_Debug.DrawWireframe);
            Viewer.Click(ViewerFixture.Control<GUI_Button>(settings, b => b.cText == "Apply"));

            Assert.True(Manager.Settings.Set_Debug.DrawWireframe);
            // Apply also swaps the rasterizer in use, not just the stored setting.
            Assert.Same(UIGlobals.Rasterizer_Wire, UIGlobals.Rasterizer_Current);

            // Turning wireframe off again gives the later jobs the standard rasterizer back.
            Viewer.Click(wireframe);
            Viewer.Click(ViewerFixture.Control<GUI_Button>(settings, b => b.cText == "Apply"));
            Assert.Same(UIGlobals.Rasterizer_Standard, UIGlobals.Rasterizer_Current);
        }

        [Fact]
        public void J21_LostConnection_ShowsTheLostConnectionScreen()
        {
            InWorld();
            // Only the server side goes away. The viewer has to find the lost connection by
            // itself.
            Viewer.Server.Dispose();

            Viewer.RunUntil(() => Program.GameCore.ScreenMode == Enum_ScreenMode.Disconnected, "the lost connection");
            Assert.Contains(ViewerFixture.Controls(Manager.GUI.GUI_DisConScreen).OfType<GUI_Label>(), l => l.cText == "Disconnected From Server");
        }

        [Fact]
        public void J22_FileExit_ShutsTheManagersDown()
        {
            // J22 sorts last by name, so shutting the managers down cannot disturb the other jobs.
            Viewer.RunUntil(() => ViewerFixture.Window(Bar_Top.form_name) != null, "the top bar");
            Viewer.Click(MenuItem("Exit"));
            Viewer.RunUntil(() => !Manager.TaskQueue.IsRunning, "the shut down");
        }
    }
}
