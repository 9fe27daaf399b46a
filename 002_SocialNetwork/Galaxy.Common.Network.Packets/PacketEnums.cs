/*
 * Declares each service's packet type numbers as byte-backed enums, so a value casts straight into
 * NetworkPacket's packetType byte. The same number appears in several enums because the service
 * byte tells them apart. Changing an existing value changes what goes on the wire, so both ends
 * must use the same value.
 */
namespace Galaxy.Common.Network.Packets
{
    // Packet types, the second byte of a packet. A reply goes back under the type of its request
    // unless the service names the reply apart.

    public enum Enum_PackGatekeeper : byte
    {
        /// <summary>
        /// Every enum here starts at 1, so a type byte of zero matches no declared member.
        /// </summary>
        ClientConnect = 1,
        UserLogin = 2,
        VerifyToken = 3,
        SCon = 4
    }

    public enum Enum_PackInventory : byte
    {
        /// <summary>
        /// These values skip 7 and 10, so a member's number is not its position in the list; a new
        /// member needs a number that is not already taken.
        /// </summary>
        V1_FOLDER_CONTENTS = 1,
        V1_NEW_FOLDER = 2,
        V1_MOVE_INVENTORY = 3,
        V1_RENAME_INVENTORY = 4,
        V1_REPLACE_ASSET = 5,
        V1_TRASH_CLEAR = 6,
        V1_TRANSFER_RECEIVED = 8,
        V1_TRANSFER_REQUEST = 9,
        V1_TRANSFER_AUTHED = 11
    }

    public enum Enum_PackUsers : byte
    {
        ResolutionResponse = 1,
        UserProfileRequest = 2,
        UserProfileResponse = 3,
        UpdateProfileResponse = 4,
        UserSearchRequest = 5,
        UserSearchResponse = 6,
        UniverseAdminRequest = 7,
        UniverseAdminResponse = 8,
        PlanetAdminRequest = 9,
        PlanetAdminResponse = 10
    }

    public enum Enum_PackFriends : byte
    {
        PopulateList = 1,
        StatusUpdate = 2,
        DRSRequest = 3,
        FriendRemove = 4,
        FriendRequest = 5,
        ResponseRequest = 6
    }

    public enum Enum_GroupPackets : byte
    {
        C2C_UsersGroups = 1,
        C2C_GroupMeta = 2,
        C2S_UpdateMeta = 3,
        S2C_SearchResult = 4,
        C2S_CreateGroup = 5,
        LeaveGroup = 6,
        S2C_MemberList = 7,
        C2S_CreateInvite = 8,
        C2S_SendInvite = 9,
        C2S_KickGroupUser = 10
    }

    public enum Enum_PackUniverse : byte
    {
        Request_StarSystem = 1,
        S2C_SolarSystemResponse = 2,
        Reqest_PlanetSearch = 3,
        S2C_PlanetSearchResponse = 4,
        C2S_UpdateMeta = 5
    }

    public enum Enum_PackBuilding : byte
    {
        ModelSpawn = 1,
        ModelEditSend = 2,
        ModelDelete = 3,
        ModelTake = 4,
        ModelEditInfo = 5,
        Query_ModelEditStop = 6
    }

    public enum Enum_PackEconomy : byte
    {
        BankBalance = 1,
        RequestPayUser = 2,
        ResponseReceipt = 3
    }

    public enum Enum_AvatarPacket : byte
    {
        FullAppearance = 1,
        UploadBasicAppearance = 2,
        UploadEditAppearance = 3
    }

    public enum Enum_AssetPacket : byte
    {
        UpdateRefCount = 1,
        MasterUpload = 2,
        AssetRequest = 3,
        AssetMetaResponse = 4,
        AssetDataResponse = 5
    }

    public enum Enum_PackChat : byte
    {
        ChatTextToServer = 1
    }

    public enum Enum_PackScene : byte
    {
        ServerRegReply = 1,
        SettingsUpdate = 2,
        RefreshSettings = 3,
        ZoneContentsReq = 4,
        ZoneContentsRep = 5,
        AvatarChangeZone = 6,
        AvatarPosUpdate = 7,
        RemoteAppearUpd = 8,
        MSG_PSCENE_UPDATE_APPEARANCE = 9
    }

    /// <summary>
    /// Packet types shared by services with a single packet
    /// </summary>
    public static class Enum_PacketCommon
    {
        /// <summary>
        /// A const byte rather than an enum member, so it can be passed as a packet type without a
        /// cast.
        /// </summary>
        public const byte LiveMessage = 1;
    }
}
