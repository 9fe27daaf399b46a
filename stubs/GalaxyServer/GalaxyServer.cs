// Stand-in for Galaxy's universe, planet and asset servers: the listeners, sessions, accounts and inventories.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Client;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Stubs.GalaxyServer
{
    /// <summary>
    /// The stand-in server: a universe listener (logins, inventory, social services, and the asset service on
    /// the viewer's secondary channels) and a planet listener for each planet of its star system. State is kept in memory.
    /// </summary>
    public partial class GalaxyServer : IDisposable
    {
        public const string Version = "0.9.1.0";

        private readonly ServerSettings Settings;
        private readonly object Lock = new object();
        private readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Session> Sessions = new List<Session>();
        private readonly DefaultAssetIDs Defaults = new DefaultAssetIDs();

        private TcpListener UniverseListener;
        private readonly List<PlanetServer> Planets = new List<PlanetServer>();

        public readonly Guid StarID;
        public readonly Guid PlanetID;
        private Account PlanetOwner;

        public GalaxyServer(ServerSettings settings)
        {
            Settings = settings;
            StarID = NameID("star:Sol");
            foreach (PlanetSettings planet in settings.Planets) { Planets.Add(new PlanetServer(planet, settings.PlanetHost, NameID("planet:" + planet.Name), StarID, Defaults)); }
            PlanetID = Planets[0].Meta.PlanetID;

            foreach (string line in File.ReadAllLines(settings.AccountsFile))
            {
                string[] parts = line.Split(',', 2);
                if (parts.Length == 2 && parts[0].Trim().Length > 0)
                {
                    Account account = new Account(parts[0].Trim(), parts[1].Trim(), NameID("user:" + parts[0].Trim().ToLowerInvariant()), settings.StartingBalance);
                    Accounts[account.Name] = account;
                    PlanetOwner = PlanetOwner ?? account;
                    Inventory_StartingItems(account);
                }
            }
            AddPlanetOwnersGroup();
        }

        public int UniversePort => ((IPEndPoint)UniverseListener.LocalEndpoint).Port;
        public int PlanetPort => Planets[0].Meta.ServerPort;

        public void Start()
        {
            UniverseListener = Listen(Settings.UniversePort, client => Accept(client, null));
            foreach (PlanetServer planet in Planets)
            {
                planet.Listener = Listen(planet.Settings.Port, client => Accept(client, planet));
                planet.Meta.ServerPort = ((IPEndPoint)planet.Listener.LocalEndpoint).Port;
            }
        }

        public void Dispose()
        {
            UniverseListener?.Stop();
            foreach (PlanetServer planet in Planets) { planet.Listener?.Stop(); }
            List<Session> open;
            lock (Lock) { open = new List<Session>(Sessions); }
            foreach (Session session in open) { session.Client.Disconnect(); }
        }

        /// <summary>
        /// A fixed ID made from a name, so accounts and places keep their IDs from one run to the next
        /// </summary>
        private static Guid NameID(string name)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name)));
        }

        private static TcpListener Listen(int port, Action<TcpClient> accept)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true) { accept(listener.AcceptTcpClient()); }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            })
            { IsBackground = true, Name = "Listener " + port };
            thread.Start();
            return listener;
        }

        private void Accept(TcpClient socket, PlanetServer planet)
        {
            bool isPlanet = planet != null;
            NetworkClient client = new NetworkClient();
            Session session = new Session(client, isPlanet) { Planet = planet };
            client.PacketReceived += (connection, packet) =>
            {
                try
                {
                    if (isPlanet) { Planet_Packet(session, packet); }
                    else { Universe_Packet(session, packet); }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Packet " + packet.Service + "/" + packet.PacketType + " failed: " + ex.Message);
                }
            };
            client.Disconnected += connection => Closed(session);
            lock (Lock) { Sessions.Add(session); }
            client.Start(socket);
            session.Send(PEncoder_Gatekeeper.Build_ServerIdent(!isPlanet));
        }

        private void Closed(Session session)
        {
            lock (Lock) { Sessions.Remove(session); }
            if (session.IsPlanet && session.Account != null) { Planet_Left(session); }
        }

        /// <summary>
        /// The sessions of logged-in users, on the planet or on the universe (asset channels left out)
        /// </summary>
        private List<Session> LoggedIn(bool onPlanet)
        {
            lock (Lock) { return Sessions.FindAll(s => s.Account != null && s.IsPlanet == onPlanet && !s.IsAssetChannel); }
        }

        /// <summary>
        /// The universe connection of a logged-in user, or null when it is offline
        /// </summary>
        private Session UniverseSession(Guid userID)
        {
            return LoggedIn(false).Find(s => s.Account.UserID == userID);
        }

        /// <summary>
        /// The user's universe sessions get the packet (none when offline)
        /// </summary>
        private void SendToUser(Account account, NetworkPacket packet)
        {
            foreach (Session session in LoggedIn(false).FindAll(s => s.Account == account)) { session.Send(packet); }
        }

        /// <summary>
        /// Every user on the planet gets the packet
        /// </summary>
        private void SendToPlanet(PlanetServer planet, NetworkPacket packet)
        {
            foreach (Session session in LoggedIn(true).FindAll(s => s.Planet == planet)) { session.Send(packet); }
        }

        private Account AccountByID(Guid userID)
        {
            lock (Lock)
            {
                foreach (Account account in Accounts.Values)
                {
                    if (account.UserID == userID) { return account; }
                }
            }
            return null;
        }
    }

    internal partial class Session
    {
        internal readonly NetworkClient Client;
        internal readonly bool IsPlanet;
        internal Account Account;
        internal bool IsAssetChannel;

        // On the planet
        internal Net_SceneAppearance Appearance;
        internal Guid Zone;
        internal Vector3 Position;
        internal float Rotation;

        internal Session(NetworkClient client, bool isPlanet)
        {
            Client = client;
            IsPlanet = isPlanet;
        }

        internal void Send(NetworkPacket packet)
        {
            Client.SendMessage(packet);
        }
    }

    internal partial class Account
    {
        internal readonly string Name;
        internal readonly string Password;
        internal readonly Guid UserID;
        internal Guid SecToken;
        internal uint Balance;
        internal readonly Inventory Inventory = new Inventory();

        internal Account(string name, string password, Guid userID, uint balance)
        {
            Name = name;
            Password = password;
            UserID = userID;
            Balance = balance;
        }
    }

    /// <summary>
    /// A user's inventory: the root folders of Constants and what is put in them
    /// </summary>
    internal partial class Inventory
    {
        internal readonly Dictionary<Guid, Net_InvFolder> Folders = new Dictionary<Guid, Net_InvFolder>();
        internal readonly Dictionary<Guid, Guid> Parents = new Dictionary<Guid, Guid>();
        internal readonly Dictionary<Guid, Net_InvItem> Items = new Dictionary<Guid, Net_InvItem>();

        internal Inventory()
        {
            foreach (Guid root in new[] { Constants.FolderAnimation, Constants.FolderTrash, Constants.FolderMisc, Constants.FolderMaterials, Constants.FolderTexture,
                Constants.FolderModels, Constants.FolderText, Constants.FolderSound, Constants.FolderClothes, Constants.FolderLandmarks, Constants.FolderReceived })
            {
                Folders[root] = new Net_InvFolder { FolderID = root, FolderName = string.Empty, Created = GalaxyTimeStamp.Now, Modified = GalaxyTimeStamp.Now };
                Parents[root] = Guid.Empty;
            }
        }

        internal NetResponse_InvContents Contents(Guid folderID)
        {
            List<Net_InvFolder> folders = new List<Net_InvFolder>();
            List<Net_InvItem> items = new List<Net_InvItem>();
            foreach (KeyValuePair<Guid, Guid> entry in Parents)
            {
                if (entry.Value != folderID) { continue; }
                if (Folders.TryGetValue(entry.Key, out Net_InvFolder folder)) { folders.Add(folder); }
                else if (Items.TryGetValue(entry.Key, out Net_InvItem item)) { items.Add(item); }
            }
            return new NetResponse_InvContents { FolderID = folderID, Folders = folders.ToArray(), Items = items.ToArray() };
        }

        internal Net_InvItem AddItem(Guid folderID, string name, Enum_AssetType type, Guid assetID, Guid creator)
        {
            Net_InvItem item = new Net_InvItem
            {
                ItemID = Guid.NewGuid(), ItemName = name, ItemType = (uint)type, ItemAssetID = assetID, ItemCreator = creator,
                ItemCreated = GalaxyTimeStamp.Now, ItemModified = GalaxyTimeStamp.Now, ItemPerms = 0xFF
            };
            Items[item.ItemID] = item;
            Parents[item.ItemID] = folderID;
            return item;
        }
    }
}
