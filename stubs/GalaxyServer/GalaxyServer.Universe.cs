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
        private readonly PEncoder_Inventory InventoryEncoder = new PEncoder_Inventory();
        private readonly PEncoder_SocialGroups GroupsEncoder = new PEncoder_SocialGroups();
        private readonly PEncoder_Friends FriendsEncoder = new PEncoder_Friends();
        private readonly PEncoder_Avatar AvatarEncoder = new PEncoder_Avatar();
        private readonly PEncoder_Universe UniverseEncoder = new PEncoder_Universe();
        private readonly PEncoder_Users UsersEncoder = new PEncoder_Users();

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
                        ThumbID = Guid.Empty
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

        private void Inventory_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackInventory)packet.PacketType)
            {
                case Enum_PackInventory.V1_FOLDER_CONTENTS:
                    NetRequest_InvContents request = InventoryEncoder.ReadRequest_InvContents(packet);
                    NetResponse_InvContents contents;
                    lock (Lock) { contents = session.Account.Inventory.Contents(request.FolderID); }
                    session.Send(InventoryEncoder.BuildResponse_InvContents(contents));
                    break;
            }
        }

        private void Groups_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_GroupPackets)packet.PacketType)
            {
                case Enum_GroupPackets.C2C_UsersGroups:
                    Net_SocialGroupList groups = new Net_SocialGroupList(0, 0) { SocialGroupRoles = new Net_SocialGroupRole[0] };
                    session.Send(GroupsEncoder.BuildResponse_UsersSocialGroups(groups));
                    break;
            }
        }

        private void Friends_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackFriends)packet.PacketType)
            {
                case Enum_PackFriends.DRSRequest:
                    Net_FriendStatusGroup friends = new Net_FriendStatusGroup { friend_list = new Net_FriendStatus[0], friend_requests = new Net_FriendRequest[0] };
                    session.Send(FriendsEncoder.Build_FriendStatusGroup(true, friends));
                    break;
            }
        }

        private void Avatar_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_AvatarPacket)packet.PacketType)
            {
                case Enum_AvatarPacket.FullAppearance:
                    session.Send(AvatarEncoder.BuildResponse_GetFullAppearance(new NetResponse_GetFullAppearance
                    {
                        ModelID = Defaults.Mod_Avatar_Female,
                        ClothingLayers = new Net_ClothingLayer[0],
                        Attachments = new Net_AttachmentData[0]
                    }));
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
            }
        }

        /// <summary>
        /// The one star system: its star and the stand-in planet, with the planet server's address
        /// </summary>
        private NetResponse_SolarSystem StarSystem(Guid requestID)
        {
            return new NetResponse_SolarSystem
            {
                RequestID = requestID,
                StarData = new NetData_Star { StarID = StarID, Exists = true, StarType = Enum_StarType.star_yellow_dwarf, Name = "Sol" },
                PlanetData = new[]
                {
                    new NetData_PlanetMeta
                    {
                        PlanetID = PlanetID, Exists = true, Online = true, ServerIP = Settings.PlanetHost, ServerPort = PlanetPort,
                        ParentStarID = StarID, PlanetType = Enum_PlanetType.planet_rocky, Name = Settings.PlanetName, Radius = 6371000,
                        TexGrass = Defaults.tex_terrain_grass, TexRock = Defaults.tex_terrain_rock, TexSand = Defaults.tex_terrain_sand,
                        TexSnow = Defaults.tex_terrain_snow, TexWater = Defaults.tex_terrain_water
                    }
                }
            };
        }

        private void Users_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackUsers)packet.PacketType)
            {
                case Enum_PackUsers.ResolutionResponse:
                    List<Net_UserData> found = new List<Net_UserData>();
                    foreach (Guid userID in UsersEncoder.ReadRequest_UserResolveIDs(packet).Request)
                    {
                        Account account = AccountByID(userID);
                        if (account != null) { found.Add(new Net_UserData(userID) { UserName = account.Name }); }
                    }
                    session.Send(UsersEncoder.BuildResponse_UserResolveIDs(new NetResponse_UserResolveIDs { Results = found.ToArray() }));
                    break;
            }
        }
    }
}
