// Stand-in for Galaxy's universe server: the gatekeeper (logins, secondary channels), the star system and the service dispatch.
using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Gatekeeper GatekeeperEncoder = new PEncoder_Gatekeeper();
        private readonly PEncoder_Universe UniverseEncoder = new PEncoder_Universe();

        private void Universe_Packet(Session session, NetworkPacket packet)
        {
            if (packet.Service == Enum_Service.Gatekeeper)
            {
                Universe_Gatekeeper(session, packet);
                return;
            }
            if (session.Account == null) { return; }

            switch (packet.Service)
            {
                case Enum_Service.AssetSystem: Assets_Packet(session, packet); break;
                case Enum_Service.INVENTORY: Inventory_Packet(session, packet); break;
                case Enum_Service.SocialGroups: Groups_Packet(session, packet); break;
                case Enum_Service.Friends: Friends_Packet(session, packet); break;
                case Enum_Service.AvatarSystem: Avatar_Packet(session, packet); break;
                case Enum_Service.UniverseData: StarSystem_Packet(session, packet); break;
                case Enum_Service.Users: Users_Packet(session, packet); break;
                case Enum_Service.Economy: Economy_Packet(session, packet); break;
                case Enum_Service.Messenger: Messenger_Packet(session, packet); break;
            }
        }

        private void Universe_Gatekeeper(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackGatekeeper)packet.PacketType)
            {
                case Enum_PackGatekeeper.UserLogin:
                    NetRequest_UserLogin login = GatekeeperEncoder.ReadRequest_UserLogin(packet);
                    Account account;
                    lock (Lock) { Accounts.TryGetValue(login.UserName, out account); }
                    if (account == null || account.Password != login.Password)
                    {
                        session.Send(GatekeeperEncoder.BuildResponse_UserLogin(Version, new NetResponse_UserLogin { Success = false, Message = "Unknown avatar name or wrong password" }));
                        return;
                    }
                    account.SecToken = Guid.NewGuid();
                    session.Account = account;
                    session.Send(GatekeeperEncoder.BuildResponse_UserLogin(Version, new NetResponse_UserLogin
                    {
                        Success = true,
                        Message = "Welcome to the Galaxy, " + account.Name,
                        UserID = account.UserID,
                        UserLevel = (byte)Enum_UserLevel.Citizen,
                        DefaultPlanet = PlanetID,
                        SecToken = account.SecToken,
                        BankBalance = account.Balance,
                        ThumbID = account.ThumbID
                    }));
                    break;

                case Enum_PackGatekeeper.SCon:
                    // a secondary (asset) channel of a logged-in user
                    NetRequest_SecondaryConnect channel = GatekeeperEncoder.ReadRequest_SCon(packet);
                    Account owner = AccountByID(channel.UserID);
                    bool accepted = owner != null && owner.SecToken == channel.SecToken;
                    if (accepted)
                    {
                        session.Account = owner;
                        session.IsAssetChannel = true;
                    }
                    session.Send(GatekeeperEncoder.BuildResponse_SCon(new NetResponse_SecondaryConnect { Accepted = accepted, Message = accepted ? string.Empty : "Token refused" }));
                    break;
            }
        }

        private void StarSystem_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackUniverse)packet.PacketType)
            {
                case Enum_PackUniverse.Request_StarSystem:
                    Guid asked = UniverseEncoder.ReadRequest_Generic(packet).GenericID;
                    session.Send(UniverseEncoder.BuildResponse(StarSystem(asked)));
                    break;

                case Enum_PackUniverse.Reqest_PlanetSearch:
                    NetRequest_GenericSearch search = UniverseEncoder.ReadRequest_GenericSearch(packet);
                    List<Net_PlanetSearchResult> planets = new List<Net_PlanetSearchResult>();
                    lock (Lock)
                    {
                        foreach (PlanetServer planet in Planets)
                        {
                            if (planet.Meta.Name.Contains(search.SearchTerm, StringComparison.OrdinalIgnoreCase)) { planets.Add(new Net_PlanetSearchResult { ID = planet.Meta.PlanetID, Name = planet.Meta.Name, Online = planet.Meta.Online }); }
                        }
                    }
                    session.Send(UniverseEncoder.BuildResponse_PlanetSearch(new NetResponse_PlanetSearch { Results = planets.ToArray() }));
                    break;
            }
        }

        /// <summary>
        /// The one star system: its star and the stand-in planets, with their planet servers' addresses; a planet
        /// it does not hold is not found
        /// </summary>
        private NetResponse_SolarSystem StarSystem(Guid requestID)
        {
            lock (Lock)
            {
                if (!Planets.Exists(p => p.Meta.PlanetID == requestID))
                {
                    return new NetResponse_SolarSystem { RequestID = requestID, StarData = new NetData_Star { Exists = false }, PlanetData = new NetData_PlanetMeta[0] };
                }
                return new NetResponse_SolarSystem
                {
                    RequestID = requestID,
                    StarData = new NetData_Star { StarID = StarID, Exists = true, StarType = Enum_StarType.star_yellow_dwarf, Name = "Sol" },
                    PlanetData = Planets.ConvertAll(p => p.Meta).ToArray()
                };
            }
        }
    }
}
