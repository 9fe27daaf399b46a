/*
 * Plain data holding five terrain texture IDs plus an image ID and a thumbnail ID.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_UpdateMeta
    {
        public Guid TexGrass;
        public Guid TexRock;
        public Guid TexSand;
        public Guid TexSnow;
        public Guid TexWater;

        public Guid ImageID;
        public Guid ThumbID;
    }
}
