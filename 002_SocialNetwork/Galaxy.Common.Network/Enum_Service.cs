namespace Galaxy.Common.Network
{
    /// <summary>
    /// First byte of every packet, picks the service (and the subscribed handler) that takes it
    /// </summary>
    public enum Enum_Service : byte
    {
        Gatekeeper = 0,
        UniverseData = 1,
        Users = 2,
        INVENTORY = 3,
        SocialGroups = 4,
        Economy = 5,
        Friends = 6,
        Messenger = 7,
        AvatarSystem = 8,
        AssetSystem = 9,
        Chat = 10,
        Scene = 11,
        Building = 12
    }
}
