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
        public int PlanetPort;
        public string PlanetName;
        public string Welcome;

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
                PlanetPort = config.GetInteger("Planet", "Port", 7421),
                PlanetName = config.GetString("Planet", "Name", "Earth"),
                Welcome = config.GetString("Planet", "Welcome", "Welcome")
            };
        }
    }
}
