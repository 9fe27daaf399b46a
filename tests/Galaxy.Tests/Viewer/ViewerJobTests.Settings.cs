using System.Linq;
using Galaxy.Viewer;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Settings;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        private GUI_MenuItem MenuItem(string text)
        {
            return ViewerFixture.Control<GUI_MenuItem>(ViewerFixture.Window(Bar_Top.form_name), m => m.cText == text);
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
            Assert.False(Manager.Settings.Set_Debug.DrawWireframe);
            Viewer.Click(ViewerFixture.Control<GUI_Button>(settings, b => b.cText == "Apply"));

            Assert.True(Manager.Settings.Set_Debug.DrawWireframe);
            Assert.Same(UIGlobals.Rasterizer_Wire, UIGlobals.Rasterizer_Current);

            Viewer.Click(wireframe);
            Viewer.Click(ViewerFixture.Control<GUI_Button>(settings, b => b.cText == "Apply"));
            Assert.Same(UIGlobals.Rasterizer_Standard, UIGlobals.Rasterizer_Current);
        }

        [Fact]
        public void J21_LostConnection_ShowsTheLostConnectionScreen()
        {
            InWorld();
            Viewer.Server.Dispose();

            Viewer.RunUntil(() => Program.GameCore.ScreenMode == Enum_ScreenMode.Disconnected, "the lost connection");
            Assert.Contains(ViewerFixture.Controls(Manager.GUI.GUI_DisConScreen).OfType<GUI_Label>(), l => l.cText == "Disconnected From Server");
        }

        [Fact]
        public void J22_FileExit_ShutsTheManagersDown()
        {
            Viewer.RunUntil(() => ViewerFixture.Window(Bar_Top.form_name) != null, "the top bar");
            Viewer.Click(MenuItem("Exit"));
            Viewer.RunUntil(() => !Manager.TaskQueue.IsRunning, "the shut down");
        }
    }
}
