using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Reflection;
using System.Threading;
using GalaxyServer = Galaxy.Stubs.GalaxyServer.GalaxyServer;
using ServerSettings = Galaxy.Stubs.GalaxyServer.ServerSettings;
using PlanetSettings = Galaxy.Stubs.GalaxyServer.PlanetSettings;
using Galaxy.Viewer;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Galaxy.Tests.Viewer
{
    /// <summary>
    /// One viewer for the tests that drive it (MonoGame runs one game a process), started as the program starts it and
    /// stepped frame by frame on a thread of its own, as the program's loop thread, and the stand-in server it logs in
    /// to, on loopback. The server starts when a test first needs it, so the login screen can first be seen refusing a
    /// connection.
    /// </summary>
    public sealed class ViewerFixture : IDisposable
    {
        internal const string LoginName = "Ann Smith";
        internal const string LoginPass = "Passw0rd";

        internal readonly int UniversePort;
        internal GalaxyServer Server { get; private set; }
        private readonly string AssetFolder;
        private readonly BlockingCollection<Action> LoopWork = new BlockingCollection<Action>();

        // What MonoGame's own run loop does after each frame and RunOneFrame does not: the graphics work other threads
        // (the viewer's network and task threads, loading assets) handed to the loop thread
        private static readonly Action RunQueuedGraphicsWork = (Action)Delegate.CreateDelegate(typeof(Action),
            typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static));

        public ViewerFixture()
        {
            // The port is chosen before Viewer.ini is written and before the server exists, so the
            // ini file and StartServer name the same port. Until a test starts the server, nothing
            // listens there.
            UniversePort = FreePort();

            // This is written before the game is created on the loop thread below, so the file is
            // already in place when the game starts. Every run overwrites it in the test output
            // folder.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Viewer.ini"),
                "[Login]\nName=" + LoginName + "\nPass=" + LoginPass + "\n[Network]\nUniverseHost=127.0.0.1\nUniversePort=" + UniversePort + "\n[AutoUpdate]\nSkipChecks=true\n");
            // The folder name is unique per fixture, so parallel runs don't share assets. Dispose
            // deletes it.
            AssetFolder = Path.Combine(Path.GetTempPath(), "galaxy-assets-" + Guid.NewGuid().ToString("N"));

            // A single consumer runs queued work strictly in the order it was added. The loop ends
            // once Dispose calls CompleteAdding and the queue is drained.
            Thread loop = new Thread(() =>
            {
                foreach (Action work in LoopWork.GetConsumingEnumerable()) { work(); }
            })
            { IsBackground = true, Name = "Viewer loop" };
            loop.Start();
            // The game is created on the loop thread, so that thread owns every later frame and
            // all graphics work.
            OnLoop(() => Program.GameCore = new ViewerGame());
        }

        /// <summary>
        /// Runs the work on the viewer's loop thread and waits for it
        /// </summary>
        internal T OnLoop<T>(Func<T> work)
        {
            // OnLoop must never be called from work already running on the loop thread. That work
            // would wait on itself and never finish.
            T result = default;
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                LoopWork.Add(() =>
                {
                    // A failure is captured rather than thrown. Throwing here would kill the loop
                    // thread and leave the caller waiting forever.
                    try { result = work(); }
                    catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); }
                    // This is set after the catch, so the caller is released whether the work
                    // succeeded or failed.
                    done.Set();
                });
                done.Wait();
            }
            // The exception is rethrown on the caller's thread with its original stack trace, so
            // the test fails at the real cause.
            failure?.Throw();
            return result;
        }

        internal void OnLoop(Action work)
        {
            // The true is only a placeholder result so the generic overload can be reused.
            OnLoop(() => { work(); return true; });
        }

        /// <summary>
        /// A loopback port nothing listens on
        /// </summary>
        internal static int FreePort()
        {
            // Port 0 lets the system pick any free loopback port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener releases the port so the server can bind it later.
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The stand-in server with the default asset set, on the port Viewer.ini names
        /// </summary>
        internal GalaxyServer StartServer()
        {
            // Only the first call starts the server. Later calls return the same one, so tests
            // share a single universe.
            if (Server == null)
            {
                // The assets are written before the settings that point at them.
                Galaxy.Stubs.DefaultAssets.Program.Write(AssetFolder);
                ServerSettings settings = ServerSettings.Read();
                settings.UniversePort = UniversePort;
                // Only the universe port has to match Viewer.ini. The planets are given 0 rather
                // than fixed ports.
                foreach (PlanetSettings planet in settings.Planets) { planet.Port = 0; }
                settings.AssetFolder = AssetFolder;
                Server = new GalaxyServer(settings);
                Server.Start();
            }
            return Server;
        }

        /// <summary>
        /// Steps the game until the condition holds, at most twenty seconds of frames unless told
        /// </summary>
        internal void RunUntil(Func<bool> condition, string what, int seconds = 20)
        {
            // This is a wall-clock limit, not a frame count. Slow frames use up the time too.
            DateTime limit = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < limit)
            {
                // The condition runs on the loop thread straight after the frame, so it reads game
                // state without racing the loop.
                if (OnLoop(() => { Program.GameCore.RunOneFrame(); RunQueuedGraphicsWork(); return condition(); })) { return; }
                Thread.Sleep(5);
            }
            // On timeout, the open windows are read through the private list and put in the
            // failure message.
            List<UIWindow> open = (List<UIWindow>)typeof(Galaxy.Viewer.GUI.Manager_GUI).GetField("GUI_Windows", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager.GUI);
            Assert.Fail("Timed out waiting for " + what + "; open windows: " + string.Join(", ", open.Select(w => w.cName + (w.cVisible ? "" : " (hidden)"))));
        }

        /// <summary>
        /// The game once it shows its login screen
        /// </summary>
        internal Microsoft.Xna.Framework.Game Started()
        {
            // An earlier test may already have logged in, so the world view also counts as
            // started.
            RunUntil(() => Program.GameCore.ScreenMode == Enum_ScreenMode.RenderWorld || Window(Screen_Login.form_name) != null, "the login screen");
            return Program.GameCore;
        }

        internal static UIWindow Window(string name) => Manager.GUI?.Form_GetInstance(name);

        /// <summary>
        /// Every control of a window, children included
        /// </summary>
        internal static IEnumerable<IUIControl> Controls(IUIControl parent)
        {
            // A window keeps its controls in win_controls and other controls in cChildControls.
            // The walk is depth first, parent before children.
            IEnumerable<IUIControl> children = parent is UIWindow window ? window.win_controls.Values : ((UIControl)parent).cChildControls.Values;
            foreach (IUIControl child in children)
            {
                yield return child;
                foreach (IUIControl inner in Controls(child)) { yield return inner; }
            }
        }

        internal static T Control<T>(IUIControl parent, Func<T, bool> match) where T : IUIControl
        {
            // Single throws when no control or more than one control matches.
            return Controls(parent).OfType<T>().Single(match);
        }

        /// <summary>
        /// What a left click on the control does: its click event
        /// </summary>
        internal void Click(UIControl control)
        {
            // This raises the click event directly, not mouse input, so pointer position and focus
            // play no part.
            OnLoop(() => control.Event_OnClick(control));
        }

        public void Dispose()
        {
            // The game is disposed on the thread that owns it, before CompleteAdding stops that
            // thread.
            OnLoop(() => Program.GameCore.Dispose());
            LoopWork.CompleteAdding();
            Server?.Dispose();
            if (Directory.Exists(AssetFolder)) { Directory.Delete(AssetFolder, true); }
        }
    }

    [CollectionDefinition("Viewer")]
    public class ViewerCollection : ICollectionFixture<ViewerFixture> { }

    /// <summary>
    /// Runs a class's tests in the order of their names: the jobs that need the login screen come before the login
    /// </summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // An ordinal comparison sorts by character code: J16_ before J17a, then J17b, J17c and
            // J18.
            return testCases.OrderBy(testCase => testCase.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
