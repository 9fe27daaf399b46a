// Stand-in for Galaxy's universe, planet and asset servers: the settings read from GalaxyServerDefault.ini / GalaxyServer.ini.
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    /// <summary>
    /// What the stand-in server reads from GalaxyServerDefault.ini / GalaxyServer.ini
    /// </summary>
    public class ServerSettings
    {
        public int UniversePort;
        public string AccountsFile;
        public string AssetFolder;
        public uint StartingBalance;
        public string PlanetHost;
        public PlanetSettings[] Planets;

        public static ServerSettings Read()
        {
            ConfigReader config = new ConfigReader(true, null, "GalaxyServer");
            return new ServerSettings
            {
                UniversePort = config.GetInteger("Universe", "Port", 7420),
                AccountsFile = config.GetString("Universe", "AccountsFile", "Accounts.txt"),
                AssetFolder = config.GetString("Universe", "AssetFolder", "Assets"),
                StartingBalance = (uint)config.GetInteger("Universe", "StartingBalance", 1000),
                PlanetHost = config.GetString("Planet", "Host", "127.0.0.1"),
                Planets = Array.ConvertAll(config.GetString("Planet", "Planets", "Earth").Split(','), name => new PlanetSettings
                {
                    Name = name.Trim(),
                    Port = config.GetInteger(name.Trim(), "Port", 7421),
                    Radius = (uint)config.GetInteger(name.Trim(), "Radius", 6371000),
                    Welcome = config.GetString(name.Trim(), "Welcome", "Welcome")
                })
            };
        }
    }

    /// <summary>
    /// One planet of the star system: the section named after it
    /// </summary>
    public class PlanetSettings
    {
        public string Name;
        public int Port;
        public uint Radius;
        public string Welcome;
    }
}
