using System;
using Galaxy.Common.Utils;
using Galaxy.Common.Network;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// Asset base definition interface
    /// </summary>
    public interface IAssetBase
    {
        /// <summary>
        /// When used to save, returns correct file format version to save against
        /// </summary>
        ushort GetFileFormatVersion { get; set; }

        /// <summary>
        /// Gets the unique asset identifier (GUID)
        /// </summary>
        Guid GetAssetID { get; }

        /// <summary>
        /// Gets the asset type classification
        /// </summary>
        Enum_AssetType GetAssetType { get; }

        /// <summary>
        /// Gets or sets the reference count for memory management
        /// </summary>
        int GetRefCount { get; set; }

        /// <summary>
        /// Gets or sets the last access time for cache management
        /// </summary>
        uint GetAccessTime { get; set; }

        /// <summary>
        /// Gets or sets the current asset state
        /// </summary>
        Enum_AssetState GetState { get; set; }

        /// <summary>
        /// Gets or sets the memory size of the asset
        /// </summary>
        int GetSize { get; set; }

        /// <summary>
        /// Gets the file extension for this asset type
        /// </summary>
        string GetExtention { get; }

        /// <summary>
        /// Gets or sets the cache type classification
        /// </summary>
        Enum_AssetCacheType CacheType { get; set; }

        /// <summary>
        /// Disposes the asset and releases resources
        /// </summary>
        void AssetDispose();
    }

    /// <summary>
    /// Vertex definition interface with position, normal and texture coordinate
    /// </summary>
    public interface IGalaxyVertex : IVertexType
    {
        /// <summary>
        /// Gets or sets the vertex position
        /// </summary>
        Vector3 Position { get; set; }

        /// <summary>
        /// Gets or sets the vertex normal
        /// </summary>
        Vector3 Normal { get; set; }

        /// <summary>
        /// Gets or sets the vertex texture coordinate
        /// </summary>
        Vector2 TextureCoordinate { get; set; }
    }
}

namespace Galaxy.Common.Assets.Modifiers
{
    #region ISubAssetModelMod

    /// <summary>
    /// Sub asset model modification interface for defining model behaviors
    /// </summary>
    public interface ISubAssetModelMod : IEquatable<ISubAssetModelMod>
    {
        /// <summary>
        /// Gets the type identifier for this modification
        /// </summary>
        short ModifierType { get; }

        /// <summary>
        /// Gets the version number of this modification
        /// </summary>
        byte ModifierVersion { get; }

        /// <summary>
        /// Gets the display name of the modification
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description of what this modification does
        /// </summary>
        string Description { get; }

        /// <summary>
        /// When true, the save should trigger an attach update
        /// </summary>
        bool AttachUpdate { get; }

        /// <summary>
        /// Gets the drawing mode required for this modification
        /// </summary>
        Enum_DrawMode DrawMode { get; }

        /// <summary>
        /// Loads the modification data from a packet reader
        /// </summary>
        /// <param name="reader">Packet reader containing the data</param>
        void IO_Load(Packet_Reader reader);

        /// <summary>
        /// Writes the modification data to a packet writer
        /// </summary>
        /// <param name="writer">Packet writer to write data to</param>
        void IO_Write(Packet_Writer writer);

        /// <summary>
        /// Clones this modification
        /// </summary>
        /// <returns>A new instance with copied values</returns>
        ISubAssetModelMod Clone();
    }
    #endregion ISubAssetModelMod

    #region Model Mod Enums

    /// <summary>
    /// Enums that deal with model modification activation
    /// </summary>
    public enum ModelMod_Activation : int
    {
        /// <summary>
        /// Not applicable
        /// </summary>
        None = 0,
        /// <summary>
        /// Always active
        /// </summary>
        Always = 1,
        /// <summary>
        /// Activate when model loads
        /// </summary>
        OnLoad = 2,
        /// <summary>
        /// Activate when model is clicked
        /// </summary>
        OnClick = 3,
        /// <summary>
        /// Activate when model is double-clicked
        /// </summary>
        OnDoubleClick = 4,
        /// <summary>
        /// Activate when model collides with avatar
        /// </summary>
        OnBump = 5,
        /// <summary>
        /// Activate when in proximity of model
        /// </summary>
        Proximity = 6,
        /// <summary>
        /// Activate on a timer schedule
        /// </summary>
        Timer = 7
    }

    /// <summary>
    /// Enums that deal with model modification types
    /// </summary>
    public enum ModelMod_Types : short
    {
        /// <summary>
        /// Zero is the default for this enum, so an unset field or a zero cast reads as Unknown.
        /// The short backing type matches ISubAssetModelMod.ModifierType, so values convert between
        /// the two without loss. Casting a short outside the listed values still succeeds without
        /// error, so code that reads a type cannot assume it is one of these names.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Animate a objects model i.e. positions, scale and rotation
        /// </summary>
        AnimateModel = 1,
        /// <summary>
        /// Animate a objects textures i.e. move the U,V of texture 1
        /// </summary>
        AnimateTexture = 2,
        /// <summary>
        /// When activated the avatar will sit on the model
        /// </summary>
        AvatarSit = 3,
        /// <summary>
        /// Spin the model
        /// </summary>
        Spin = 4,
        /// <summary>
        /// Show a particle effect until disabled
        /// </summary>
        ParticleEffect = 5,
        /// <summary>
        /// Show hover text/label when activated
        /// </summary>
        HoverText = 6,
        /// <summary>
        /// Have the avatar(s) say a defined pre-set when  activation occurs
        /// </summary>
        Say = 7,
        /// <summary>
        /// Automatically private message the avatar a set defined piece of text
        /// </summary>
        PrivateMessage = 8,
        /// <summary>
        /// Play a sound effect from set location
        /// </summary>
        SoundEffect = 9,
        /// <summary>
        /// When the activation state changes, make the object dynamic. When the activation state disables the dynamic model is returned to static
        /// </summary>
        DynamicPhysics = 10,
        /// <summary>
        /// Attach the model to the avatar at a defined bone under define activation
        /// </summary>
        AvatarAttach = 11,
        /// <summary>
        /// Configures a model as a model inventory system.
        /// </summary>
        ModelInventory = 12
    }
    #endregion Model Mod Enums

}
