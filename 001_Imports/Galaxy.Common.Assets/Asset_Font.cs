using System;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A sprite font loaded from its XNB file by the content manager
    /// </summary>
    public class Asset_Font : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public SpriteFont GetFont { get; set; }

        public Asset_Font(Guid assetID) : base(assetID, Enum_AssetType.Font)
        {
        }

        public override void AssetDispose()
        {
            GetFont = null;
            base.AssetDispose();
        }
    }
}
