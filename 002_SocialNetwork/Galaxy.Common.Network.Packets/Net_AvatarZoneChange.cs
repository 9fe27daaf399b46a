/*
 * Pairs a remote avatar with the zone it leaves and the zone it enters; the constructor creates
 * the avatar object.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class Net_AvatarZoneChange
    {
        public Net_AvatarZoneChange()
        {
            Avatar = new Net_AvatarRemote();
        }

        public Net_AvatarRemote Avatar;

        public Guid Zone_Leaving; //previous zone id
        public Guid Zone_Entering;
    }
}
