/*
 * Common bookkeeping for assets: ID, type, load state, reference count, access time, size and a
 * byte of flags. Subclasses read and write single flags through GetFlag and SetFlag, and
 * AssetDispose marks the asset disposed, which font and shader assets override to drop their
 * loaded content first.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// Common state of every asset held by the asset manager
    /// </summary>
    public abstract class Asset_Base : IAssetBase
    {
        /// <summary>
        /// New assets start Unloaded in the Standard cache.
        /// </summary>
        protected Asset_Base(Guid assetID, Enum_AssetType assetType)
        {
            GetAssetID = assetID;
            GetAssetType = assetType;
            GetState = Enum_AssetState.Unloaded;
            CacheType = Enum_AssetCacheType.Standard;
        }

        public ushort GetFileFormatVersion { get; set; }

        public Guid GetAssetID { get; protected set; }

        public Enum_AssetType GetAssetType { get; protected set; }

        public int GetRefCount { get; set; }

        public uint GetAccessTime { get; set; }

        public Enum_AssetState GetState { get; set; }

        public int GetSize { get; set; }

        public string GetExtention
        {
            // Derived from the asset type on each read.
            get { return Utils_Assets.GetExtension(GetAssetType); }
        }

        public Enum_AssetCacheType CacheType { get; set; }

        /// <summary>
        /// Bit flags of the asset, indexed by the Flags_* enums
        /// </summary>
        public byte GetFlags { get; set; }

        protected bool GetFlag(byte bit)
        {
            return BitMaskHelper.GetBit(GetFlags, bit);
        }

        /// <summary>
        /// A property cannot be passed by ref, so the flags go through a local and are stored back.
        /// </summary>
        protected void SetFlag(byte bit, bool value)
        {
            byte flags = GetFlags;
            BitMaskHelper.SetBit(ref flags, bit, value);
            GetFlags = flags;
        }

        public virtual void AssetDispose()
        {
            GetState = Enum_AssetState.Disposed;
        }
    }
}
