using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// An avatar skin: the base textures of the head, upper and lower body
    /// </summary>
    public class Asset_AvatarSkin : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public Guid TextureRef_Head { get; set; }
        public Guid TextureRef_Upper { get; set; }
        public Guid TextureRef_Lower { get; set; }

        public Asset_AvatarSkin(Guid assetID) : base(assetID, Enum_AssetType.AvatarSkin)
        {
        }
    }
}
