using System;


namespace Galaxy.Common.Network.Packets
{
    /// <summary>
    /// CacheTime of 0 means the client holds no cached copy of this zone.
    /// </summary>
    public class NetRequest_ZoneContents
    {
        public Guid ZoneHash;
        public Boolean UserEntering;
        public Boolean IsAvatarZone;

        public UInt32 CacheTime; //if not 0, then the client has cache. If the times don't match, it is not a cache hit. Cache miss.
    }

    public class NetResponse_ZoneContents
    {
        public Guid ZoneHash;
        public Boolean CacheOK; //was the ticks ok?
        public Boolean ModelUpdates; //if cache ok, you can also have updated models list OR the avatarmetalist depending
        public Net_ModelInfoBasic[] List_Models;
        public Net_AvatarRemote[] List_Avatars;
    }
}
