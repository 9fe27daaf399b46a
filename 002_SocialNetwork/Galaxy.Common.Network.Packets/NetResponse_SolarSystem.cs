/*
 * Describes a solar system reply: one star record and an array of planet records, tied together by
 * the request ID. The star record carries a type, a name and three integer grid coordinates. Each
 * planet record carries a server address and port, owner, image IDs, parent star, orbit data and
 * five terrain texture IDs. Both record kinds have an Exists flag alongside their data.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class NetResponse_SolarSystem
    {
        public Guid RequestID;
        public NetData_Star StarData;
        public NetData_PlanetMeta[] PlanetData;
    }

    public class NetData_Star
    {
        public Guid StarID;
        public Boolean Exists;
        public Enum_StarType StarType;
        public String Name;
        public Int32 GridX;
        public Int32 GridY;
        public Int32 GridZ;
    }

    public class NetData_PlanetMeta
    {
        public Guid PlanetID;
        public Boolean Exists;
        public Boolean Online;

        public String ServerIP;
        public Int32 ServerPort;

        public Guid OwnerID;
        public Guid ThumbImgID;
        public Guid PreviewImgID;

        public Guid ParentStarID;
        public Enum_PlanetType PlanetType;
        public String Name;

        public UInt32 Radius;
        public UInt32 OrbitalDistance;

        public Guid OrbitalTarget;

        public Guid TexGrass;
        public Guid TexRock;
        public Guid TexSand;
        public Guid TexSnow;
        public Guid TexWater;
    }
}
