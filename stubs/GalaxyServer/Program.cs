// Stand-in for Galaxy's universe, planet and asset servers, which are not part of the project: in memory,
// no persistence, just what the viewer's handlers need.
using System;
using System.IO;
using System.Threading;

namespace Galaxy.Stubs.GalaxyServer
{
    public static class Program
    {
        public static void Main()
        {
            ServerSettings settings = ServerSettings.Read();
            if (!Directory.Exists(settings.AssetFolder))
            {
                // first start: the default asset set the viewer fetches at login
                Galaxy.Stubs.DefaultAssets.Program.Write(settings.AssetFolder);
            }
            using (GalaxyServer server = new GalaxyServer(settings))
            {
                server.Start();
                Console.WriteLine("Galaxy stand-in server: universe on port " + server.UniversePort + ", planets " + string.Join(", ", Array.ConvertAll(settings.Planets, p => p.Name + " on " + settings.PlanetHost + ":" + p.Port)) + ". Ctrl+C stops it.");
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
