using System;
using Galaxy.Common.Utils;
using Galaxy.Common.Network;
using Galaxy.Common.Assets.Modifiers;
namespace Galaxy.Common.Assets
{
    public enum Enum_AssetCacheType : int
    {
        /// <summary>
        /// Zero, so it is the value of an unset field of this type.
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Default In game asset i.e. all of the base models
        /// </summary>
        DefaultAsset = 1,
        /// <summary>
        /// Preview of import i.e. importer, for a single model before it is hooked to collection
        /// </summary>
        ImportPreview = 2,
    }

    /// <summary>
    /// Enums that deal with model vertex Flags
    /// </summary>
    public enum Flags_Model : byte
    {
        /// <summary>
        /// If 2 models have the same mesh except for this flag,
        /// The physical mesh will be used in place of this mesh.
        /// </summary>
        PhysicsMeshOverride = 0,
    };

    /// <summary>
    /// Enums that deal with geometry vertex Flags
    /// </summary>
    public enum Flags_Geometry : byte
    {
        Skinned = 0
    };

    /// <summary>
    /// Enums that deal with material vertex Flags
    /// </summary>
    public enum Flags_Material : byte
    {
        has_norm_map = 0,
        has_spec_map = 1,
        has_colour = 2,
        has_shine = 3,
        has_transparancy = 4
    };

    /// <summary>
    /// Asset lifecycle states
    /// </summary>
    public enum Enum_AssetState : int
    {
        /// <summary>
        /// Asset has not been loaded
        /// </summary>
        Unloaded = 0,
        /// <summary>
        /// Asset has been prepared successfully
        /// </summary>
        Loaded = 1,
        /// <summary>
        /// Error occurred during preparation
        /// </summary>
        Error = 2,
        /// <summary>
        /// Asset has been disposed
        /// </summary>
        Disposed = 3,
        /// <summary>
        /// Asset was requested but is missing
        /// </summary>
        Missing = 4
    }

    /// <summary>
    /// Upload states for asset transfer
    /// </summary>
    public enum Enum_UploadState
    {
        /// <summary>
        /// Values are implicit (0 to 4), so inserting or reordering members changes the numbers of
        /// later states.
        /// </summary>
        upload_queued,
        upload_hash_check,
        upload_started,
        upload_success,
        upload_failed
    }
}
