// Stand-in for Galaxy's planet server: the planets of the star system and the owner's planet settings.
using System;
using System.Net.Sockets;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        internal static readonly Guid PlanetOwnersID = NameID("group:Planet Owners");

        /// <summary>
        /// The planet owner's edit of the planet's settings: approved, kept, and sent to everyone on the planet
        /// </summary>
        private void Planet_SettingsUpdate(Session session, NetworkPacket packet)
        {
            NetRequest_UpdatePlanet update = SceneEncoder.ReadRequest_SettingsUpdate(packet);
            PlanetServer planet = session.Planet;
            bool approved = session.Account == PlanetOwner && update.PlanetID == planet.Meta.PlanetID;
            session.Send(SceneEncoder.BuildResponse_Generic(Enum_Service.Scene, (byte)Enum_PackScene.SettingsUpdate,
                new NetResponse_Generic(update.PlanetID, approved ? Enum_NetworkResponse.Success : Enum_NetworkResponse.Ownership)));
            if (!approved) { return; }

            lock (Lock)
            {
                planet.Welcome = update.WelcomeMsg;
                planet.TexDetail = update.TexDetail;
                planet.Meta.TexGrass = update.TexGrass;
                planet.Meta.TexRock = update.TexRock;
                planet.Meta.TexSand = update.TexSand;
                planet.Meta.TexSnow = update.TexSnow;
                planet.Meta.TexWater = update.TexWater;
                planet.Meta.PreviewImgID = update.ImageID;
                planet.Meta.ThumbImgID = update.ThumbID;
            }
            SendToPlanet(planet, SceneEncoder.BuildRequest_SettingsUpdate(update, true));
        }

        /// <summary>
        /// The planets' owner group, its owner the planets' owner: the owner role holds the planet settings power
        /// </summary>
        private void AddPlanetOwnersGroup()
        {
            Group owners = new Group(PlanetOwnersID, "Planet Owners", "The owners of the star system's planets", PlanetOwner.UserID);
            owners.Members[PlanetOwner.UserID] = new Group.Member(owners.Roles[0].RoleID);
            Groups[PlanetOwnersID] = owners;
        }
    }

    /// <summary>
    /// One planet of the star system: its planet listener, its meta as the star system lists it, and its settings
    /// </summary>
    internal class PlanetServer
    {
        internal readonly PlanetSettings Settings;
        internal readonly NetData_PlanetMeta Meta;
        internal TcpListener Listener;
        internal string Welcome;
        internal Guid TexDetail;

        internal PlanetServer(PlanetSettings settings, string host, Guid planetID, Guid starID, DefaultAssetIDs defaults)
        {
            Settings = settings;
            Welcome = settings.Welcome;
            TexDetail = defaults.tex_terrain_detail;
            Meta = new NetData_PlanetMeta
            {
                PlanetID = planetID, Exists = true, Online = true, ServerIP = host, ParentStarID = starID, PlanetType = Enum_PlanetType.planet_rocky,
                Name = settings.Name, Radius = settings.Radius, OwnerID = GalaxyServer.PlanetOwnersID,
                TexGrass = defaults.tex_terrain_grass, TexRock = defaults.tex_terrain_rock, TexSand = defaults.tex_terrain_sand,
                TexSnow = defaults.tex_terrain_snow, TexWater = defaults.tex_terrain_water
            };
        }
    }

    internal partial class Session
    {
        // The planet of a planet connection
        internal PlanetServer Planet;
    }
}
