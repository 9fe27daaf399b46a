using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Galaxy.Viewer;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    /// <summary>
    /// One viewer for the tests that drive it (MonoGame runs one game a process), started as the program starts it and
    /// stepped frame by frame. Its Viewer.ini names the test login and a universe port nothing listens on.
    /// </summary>
    public sealed class ViewerFixture : IDisposable
    {
        internal const string LoginName = "Ann Smith";
        internal const string LoginPass = "Passw0rd";

        internal readonly int ClosedPort;

        public ViewerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ClosedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Viewer.ini"),
                "[Login]\nName=" + LoginName + "\nPass=" + LoginPass + "\n[Network]\nUniverseHost=127.0.0.1\nUniversePort=" + ClosedPort + "\n[AutoUpdate]\nSkipChecks=true\n");

            Program.GameCore = new ViewerGame();
        }

        /// <summary>
        /// Steps the game until the condition holds, at most twenty seconds of frames
        /// </summary>
        internal void RunUntil(Func<bool> condition, string what)
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < limit)
            {
                Program.GameCore.RunOneFrame();
                if (condition()) { return; }
                System.Threading.Thread.Sleep(10);
            }
            Assert.Fail("Timed out waiting for " + what);
        }

        /// <summary>
        /// The game once it shows its login screen
        /// </summary>
        internal Microsoft.Xna.Framework.Game Started()
        {
            RunUntil(() => Window(Screen_Login.form_name) != null, "the login screen");
            return Program.GameCore;
        }

        internal static UIWindow Window(string name) => Manager.GUI?.Form_GetInstance(name);

        /// <summary>
        /// Every control of a window, children included
        /// </summary>
        internal static IEnumerable<IUIControl> Controls(IUIControl parent)
        {
            IEnumerable<IUIControl> children = parent is UIWindow window ? window.win_controls.Values : ((UIControl)parent).cChildControls.Values;
            foreach (IUIControl child in children)
            {
                yield return child;
                foreach (IUIControl inner in Controls(child)) { yield return inner; }
            }
        }

        internal static T Control<T>(IUIControl parent, Func<T, bool> match) where T : IUIControl
        {
            return Controls(parent).OfType<T>().Single(match);
        }

        internal static void Click(GUI_Button button)
        {
            button.Event_OnClick(button);
        }

        public void Dispose()
        {
            Program.GameCore.Dispose();
        }
    }

    [CollectionDefinition("Viewer")]
    public class ViewerCollection : ICollectionFixture<ViewerFixture> { }
}
