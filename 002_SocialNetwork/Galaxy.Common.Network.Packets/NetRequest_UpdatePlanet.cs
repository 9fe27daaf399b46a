/*
 * Plain data for a planet update: planet ID, welcome text, six terrain texture IDs including a
 * detail texture, and image and thumbnail IDs.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_UpdatePlanet
    {
        public Guid PlanetID;
        public String WelcomeMsg;

        public Guid TexGrass;
        public Guid TexRock;
        public Guid TexSand;
        public Guid TexSnow;
        public Guid TexWater;
        public Guid TexDetail;

        public Guid ImageID;
        public Guid ThumbID;
    }
}
