/*
 * Plain data for an avatar position update: avatar and zone IDs, a position vector, one rotation
 * value and a teleport flag.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Network.Packets
{
    public class Net_AvatarPosUpdate
    {
        public Guid AvatarID;
        public Guid ZoneID;
        public Vector3 AvPosition;
        public Single AvRotation;
        public Boolean FromTeleport;
    }
}
