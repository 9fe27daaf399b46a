using System;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// An effect loaded from its XNB file by the content manager
    /// </summary>
    public class Asset_Shader : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public Effect GetEffect { get; set; }

        public Asset_Shader(Guid assetID) : base(assetID, Enum_AssetType.Shader)
        {
        }

        public override void AssetDispose()
        {
            GetEffect = null;
            base.AssetDispose();
        }
    }
}
