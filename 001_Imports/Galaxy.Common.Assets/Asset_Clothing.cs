using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A clothing layer baked over the avatar skin; its asset type names the body region it covers
    /// </summary>
    public class Asset_Clothing : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public Guid TextureRef { get; set; }

        public Asset_Clothing(Guid assetID, Enum_AssetType clothingType) : base(assetID, clothingType)
        {
        }
    }
}
