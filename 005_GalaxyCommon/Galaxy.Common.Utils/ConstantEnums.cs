/*
 * Defines the shared enumerations for asset kinds, avatar state and input, chat, drawing, mouse
 * picking, network results, search, social groups, ratings and user levels. Several use byte as
 * the underlying type, so their values must stay in 0 to 255. Where values are implicit, each
 * member's number is its position, so inserting or reordering members renumbers every member after
 * it. Enum_SocialGroupPowers is the one whose numbers carry meaning elsewhere in these files, as
 * bit indexes into a role's power bits.
 */
namespace Galaxy.Common.Utils
{
    /// <summary>
    /// Values are set explicitly and run from 0 to 16 without gaps.
    /// </summary>
    public enum Enum_AssetType : byte
    {
        Unknown = 0,
        Folder = 1,
        Texture = 2,
        Text = 3,
        Sound = 4,
        Font = 5,
        Shader = 6,
        Model = 7,
        Geometry = 8,
        Animation = 9,
        Material = 10,
        Landmark = 11,
        AvatarSkin = 12,
        ClothingHead = 13,
        ClothingUpper = 14,
        ClothingLower = 15,
        ClothingEye = 16
    }

    /// <summary>
    /// Every value is set explicitly and the numbers are not contiguous, so each name must keep its
    /// exact number. Casting a byte that matches no name still succeeds and yields an unnamed
    /// value.
    /// </summary>
    public enum Enum_AttachPoint : byte
    {
        // Attachments for Adult Models
        Detach = 0,
        Pelvis = 8,
        Butt = 9,
        Belly = 13,
        Left_Handle = 14,
        Right_Handle = 15,
        Lower_Back = 16,
        Chest = 20,
        Left_Pec = 21,
        Right_Pec = 22,
        Upper_Back = 23,
        Neck = 25,
        Head = 27,
        L_Clavicle = 78,
        L_Upper_Arm = 80,
        L_Lower_Arm = 82,
        L_Hand = 84,
        R_Clavicle = 101,
        R_Upper_Arm = 103,
        R_Lower_Arm = 105,
        R_Hand = 107,
        R_Upper_Leg = 135,
        R_Lower_Leg = 137,
        R_Foot = 139,
        L_Upper_Leg = 143,
        L_Lower_Leg = 145,
        L_Foot = 147
    }

    public enum Enum_AvatarActionState
    {
        None,
        Idle,
        Walking,
        Running,
        Sitting
    }

    public enum Enum_AvatarInputMode
    {
        WalkingCapsule,
        FreeCamera,
        Attached
    }

    public enum Enum_Axis
    {
        None,
        All,
        X,
        Y,
        Z
    }


    public enum Enum_ChatMsgType : byte
    {
        Standard,
        Universe,
        World,
        FriendNotice,
        Error,
        Warning,
        Info,
        Console,
        Debug
    }

    public enum Enum_DrawMode
    {
        None,
        Standard,
        OnTop,
        Wireframe,
        SpriteBatch,

        ClickAABB
    }

    public enum Enum_MousePickType
    {
        PickUnknown,
        PickModel,
        PickModelSelected,
        PickAvatarRemote,
        PickAvatarSelf,
        PickAvatarAttach,
        PickLandscape,
        PickModelSeed
    }

    /// <summary>
    /// Values are implicit and start at 0 with NotSet, so a default or zeroed byte reads as NotSet.
    /// Adding members anywhere but the end changes the numbers of those after it.
    /// </summary>
    public enum Enum_NetworkResponse : byte
    {
        NotSet,
        Success,
        UserAccepting,
        Unspecified,
        NotFound,
        ModelLocked,
        PermsAll,
        PermsCopy,
        PermsModify,
        PermsTransfer,
        PermsGroupRole,
        Ownership,
        DatabaseError,
        NetworkError,
        KeyExists,
        NameExists,
        TargetUserDeclined,
        TargetUserOffline,
        SecTokenRejected,
        WrongType
    }

    public enum Enum_OperatingSystem
    {
        Unknown,
        Windows,
        Linux,
        MacOSX
    }

    /// <summary>
    /// Only 0, 1, 2, 4, 5, 6 and 20 have names, so a cast from any other byte produces a value none
    /// of these members matches.
    /// </summary>
    public enum Enum_PhysicsShape : byte
    {
        NoPhysics = 0,
        BoundingBox = 1,
        BoundingSphere = 2,
        CustomBox = 4,
        CustomSphere = 5,
        CustomCylinder = 6,

        COMPOUND = 20
    }

    public enum Enum_PlanetType
    {
        planet_unknown,
        planet_rocky,
        planet_gas_giant
    }

    public enum Enum_SearchType
    {
        Unknown,
        People,
        Planets,
        Places,
        SocialGroups,
        SocialEvents,
    }

    /// <summary>
    /// Each member's numeric value is a bit index from 0 to 31, which SocialGroupRole uses to index
    /// its BitArray. The ByteN_M placeholders hold later powers at fixed positions. For example,
    /// Admin_Build = 9 is bit 1 of the second byte. Removing or inserting a member would shift
    /// every later power onto a different bit.
    /// </summary>
    public enum Enum_SocialGroupPowers
    {
        // Role Bytes - BIT 0-7
        Role_Owner,   //0
        Role_Public,  //1
        Role_Custom,  //2
        Byte1_4,      //3
        Byte1_5,      //4
        Byte1_6,      //5
        Byte1_7,      //6
        Byte1_8,      //7

        // Admin Bytes - BIT 8-15
        Admin_PlanetSettings, //8
        Admin_Build,          //9
        Admin_Members,        //10
        Byte2_4,              //11
        Byte2_5,              //12
        Byte2_6,              //13
        Byte2_7,              //14
        Byte2_8,              //15

        // Create Bytes - BIT 16-23
        Create_Build,   //16
        Byte3_2,        //17
        Byte3_3,        //18
        Byte3_4,        //19
        Byte3_5,        //20
        Byte3_6,        //21
        Byte3_7,        //22
        Byte3_8,        //23

        // Social Bytes - BIT 24-31
        Social_BCaster,  //24
        Social_SendNote, //25
        Byte4_3,         //26
        Byte4_4,         //27
        Byte4_5,         //28
        Byte4_6,         //29
        Byte4_7,         //30
        Byte4_8          //31
    }

    public enum Enum_SocialRating : byte
    {
        Unrated = 0,
        Family = 1,
        General = 2,
        Mature = 3,
        Adult = 4
    }

    public enum Enum_StarType
    {
        star_unknown,
        star_yellow_dwarf,
        star_red_giant,
        star_red_dwarf
    }

    /// <summary>
    /// The values are spaced out, so casts and comparisons rely on these exact numbers rather than
    /// on member order.
    /// </summary>
    public enum Enum_UserLevel : byte
    {
        Banned = 0,
        Blocked = 1,
        Tourist = 10,
        Citizen = 20
    }

    public enum Enum_WearState
    {
        Wearing,
        RequestAdd,
        RequestRemove,
        RequestUpdate
    }
}
