using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        /// <summary>
        /// This file is both installed in the app folder and offered by the update server.
        /// </summary>
        private const string UpdatedFile = "UpdateTest.txt";
        private static readonly string AppFolder = AppContext.BaseDirectory;

        [Fact]
        public void J02a_UpdateCheck_NoNewerFile_OrServerDown_LeavesLoginOpen()
        {
            using (UpdateServer server = new UpdateServer("1.0.0.1", "Galaxy notes 1.0.0.1"))
            {
                Screen_Login login = OpenLoginChecking(server.URL);
                Viewer.RunUntil(() => ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Login").cEnabled, "login enabled after the check");
                Assert.False(ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Update").cVisible);
                Assert.DoesNotContain(ViewerFixture.Controls(login).OfType<GUI_Label>(), l => l.cText.Contains("update"));
                Assert.True(ViewerFixture.Controls(login).OfType<GUI_TextBox>().All(t => t.cEnabled));
            }

            // FreePort gives a port with no listener on it, so the check cannot reach any server.
            Screen_Login down = OpenLoginChecking("http://127.0.0.1:" + ViewerFixture.FreePort() + "/");
            Assert.Equal("Unable to check for updates at this time", LoginError(down, "Unable to check"));
            Viewer.RunUntil(() => ViewerFixture.Control<GUI_Button>(down, b => b.cText == "Login").cEnabled, "login enabled after the failed check");
        }

        [Fact]
        public void J02b_UpdateCheck_NewerFile_UpdateDownloadsUnpacksAndWritesTheRestartScript()
        {
            using (UpdateServer server = new UpdateServer("1.0.0.2", "Galaxy notes 1.0.0.2"))
            {
                Screen_Login login = OpenLoginChecking(server.URL);
                LoginError(login, "1 updates are available");
                GUI_Button update = ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Update");
                Assert.True(update.cVisible);
                Assert.False(ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Login").cVisible);

                Viewer.Click(update);
                Viewer.RunUntil(() => ViewerFixture.Controls(login).OfType<GUI_Label>().Any(l => l.cText == "Update Complete"), "the update to complete");
                Assert.True(ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Restart").cVisible);

                // The downloaded file is stored under the lower-case hash, while install.dat keeps
                // the hash upper-case as the server lists it.
                string hash = server.Hash.ToLowerInvariant();
                Assert.Equal("Galaxy notes 1.0.0.2", File.ReadAllText(Path.Combine(AppFolder, "Update", hash + ".txt")));
                // install.dat is rewritten as ">version|hash|file" for the new version.
                Assert.Equal(">1.0.0.2|" + server.Hash + "|" + UpdatedFile + Environment.NewLine, File.ReadAllText(Path.Combine(AppFolder, "Update", "install.dat")));

                string script = Path.Combine(AppFolder, "UpdateRestart.sh");
                string[] lines = File.ReadAllLines(script);
                Assert.Equal("#!/bin/bash", lines[0]);
                // For each file, the script makes the target's folder and copies the downloaded
                // copy from Update into place.
                Assert.Contains("mkdir -p \"$(dirname '" + UpdatedFile + "')\" && cp 'Update/" + hash + ".txt' '" + UpdatedFile + "'", lines);
                Assert.Contains("mkdir -p \"$(dirname 'install.dat')\" && cp 'Update/install.dat' 'install.dat'", lines);
                // The script's last line starts the viewer again; ^1 indexes the array from its
                // end.
                Assert.Equal("dotnet \"Galaxy.Viewer.dll\"", lines[^1]);
                // The script must be executable by its owner so it can be run on restart.
                Assert.True(File.GetUnixFileMode(script).HasFlag(UnixFileMode.UserExecute));
            }

            // A file the server no longer has, or one altered on it (it fails its hash check), stops the update:
            // no restart script, no Restart button
            Action<string>[] spoilers = { File.Delete, packed => UpdateServer.WritePacked(packed, "Galaxy notes altered") };
            foreach (Action<string> spoil in spoilers)
            {
                using (UpdateServer server = new UpdateServer("1.0.0.2", "Galaxy notes 1.0.0.2"))
                {
                    // The packed file's path is built the same way UpdateServer names it: linux64,
                    // then the lower-case hash with .gz.
                    spoil(Path.Combine(server.Folder, "linux64", server.Hash.ToLowerInvariant() + ".gz"));
                    Screen_Login login = OpenLoginChecking(server.URL);
                    LoginError(login, "1 updates are available");
                    Viewer.Click(ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Update"));
                    Viewer.RunUntil(() => ViewerFixture.Controls(login).OfType<GUI_Label>().Any(l => l.cText.StartsWith("Download failed")), "the download to fail");
                    Assert.False(ViewerFixture.Control<GUI_Button>(login, b => b.cText == "Restart").cVisible);
                    // A failed download must leave no restart script behind.
                    Assert.False(File.Exists(Path.Combine(AppFolder, "UpdateRestart.sh")));
                }
            }
        }

        /// <summary>
        /// A login screen of its own whose update check asks the given server (the viewer's skips its check)
        /// </summary>
        private Screen_Login OpenLoginChecking(string serverURL)
        {
            Viewer.Started();
            string settings = Path.Combine(AppFolder, "UpdateCheck.ini");
            // The ini turns checks on and points them at the given server URL.
            File.WriteAllText(settings, "[AutoUpdate]\nSkipChecks=false\nServerURL=" + serverURL + "\n");
            return Viewer.OnLoop(() =>
            {
                ConfigReader viewerConfig = Manager.Settings.DebugConfig;
                // While the login screen opens, the viewer's config is swapped for a reader over
                // UpdateCheck. finally restores it even if opening throws, so the viewer's own
                // settings are untouched.
                Manager.Settings.DebugConfig = new ConfigReader(false, null, "UpdateCheck");
                // The ini is deleted as soon as the reader has been built, so it does not outlive
                // this step.
                File.Delete(settings);
                try
                {
                    Screen_Login login = new Screen_Login();
                    // Opening the window is what starts the update check on this screen.
                    login.OnWindowOpen();
                    return login;
                }
                finally
                {
                    Manager.Settings.DebugConfig = viewerConfig;
                }
            });
        }


        /// <summary>
        /// The viewer's folder with UpdateTest.txt installed at 1.0.0.1, and a folder of updates that offers it at the
        /// given version, served on loopback as a static file server serves it
        /// </summary>
        private sealed class UpdateServer : IDisposable
        {
            internal readonly string URL;
            internal readonly string Hash;
            /// <summary>
            /// Each server gets its own temp folder, named with a fresh GUID, which Dispose
            /// deletes.
            /// </summary>
            internal readonly string Folder = Path.Combine(Path.GetTempPath(), "galaxy-updates-" + Guid.NewGuid().ToString("N"));
            private readonly HttpListener Listener = new HttpListener();

            internal UpdateServer(string latest, string content)
            {
                // Files left by an earlier run are cleared before the installed state is written.
                RemoveUpdateFiles();
                File.WriteAllText(Path.Combine(AppFolder, UpdatedFile), "Galaxy notes 1.0.0.1");
                File.WriteAllText(Path.Combine(AppFolder, "install.dat"), ">1.0.0.1|OLDHASH|" + UpdatedFile + "\n");

                // Convert.ToHexString gives the SHA-1 as upper-case hex, so the file names below
                // lower-case it.
                Hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(content)));
                string osFolder = Path.Combine(Folder, "linux64");
                Directory.CreateDirectory(osFolder);
                string packed = Path.Combine(osFolder, Hash.ToLowerInvariant() + ".gz");
                WritePacked(packed, content);
                File.WriteAllText(Path.Combine(osFolder, "update.dat"), ">1.0.0.0|" + latest + "|" + Hash + "|" + UpdatedFile + "|" + new FileInfo(packed).Length + "\n");

                URL = "http://127.0.0.1:" + ViewerFixture.FreePort() + "/";
                Listener.Prefixes.Add(URL);
                Listener.Start();
                // A background thread does not keep the test process alive if the listener is
                // never stopped.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Writes the content gzipped to the file, as the folder of updates holds it
            /// </summary>
            internal static void WritePacked(string packed, string content)
            {
                byte[] data = Encoding.UTF8.GetBytes(content);
                using (FileStream file = File.Create(packed))
                using (GZipStream gzip = new GZipStream(file, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives, and throws once the listener
                        // is stopped, which ends the loop.
                        HttpListenerContext context = Listener.GetContext();
                        // The URL path maps onto Folder, so "/linux64/update.dat" serves
                        // Folder/linux64/update.dat.
                        string file = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                        if (File.Exists(file))
                        {
                            byte[] body = File.ReadAllBytes(file);
                            context.Response.ContentLength64 = body.Length;
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                        {
                            // A missing file gets a 404 with an empty body.
                            context.Response.StatusCode = 404;
                        }
                        // Every response is closed, whether found or not, so the client's request
                        // completes.
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener stopped
                }
            }

            public void Dispose()
            {
                // Stopping the listener makes the serving thread's GetContext throw, which ends
                // that thread.
                Listener.Stop();
                Directory.Delete(Folder, true);
                // The app folder is returned to having no update files, so the next test starts
                // clean.
                RemoveUpdateFiles();
            }

            private static void RemoveUpdateFiles()
            {
                foreach (string file in new[] { UpdatedFile, "install.dat", "UpdateRestart.sh" })
                {
                    File.Delete(Path.Combine(AppFolder, file));
                }
                // The Update folder holding downloaded files is deleted along with its contents.
                if (Directory.Exists(Path.Combine(AppFolder, "Update"))) { Directory.Delete(Path.Combine(AppFolder, "Update"), true); }
            }
        }
    }
}
