using System;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A texture loaded from its XNB file by the content manager
    /// </summary>
    public class Asset_Texture : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public Texture2D GetTexture { get; set; }

        public Asset_Texture(Guid assetID) : base(assetID, Enum_AssetType.Texture)
        {
        }

        public override void AssetDispose()
        {
            GetTexture = null;
            base.AssetDispose();
        }
    }
}
