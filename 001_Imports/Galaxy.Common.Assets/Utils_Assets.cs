using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    public static class Utils_Assets
    {
        /// <summary>
        /// File extension of an asset type: content pipeline assets are XNB files, the Galaxy binary assets are GXA files
        /// </summary>
        public static string GetExtension(Enum_AssetType assetType)
        {
            switch (assetType)
            {
                case Enum_AssetType.Texture:
                case Enum_AssetType.Font:
                case Enum_AssetType.Shader:
                    return ".xnb";
                default:
                    return ".gxa";
            }
        }

        /// <summary>
        /// True for the asset types whose inventory items can be re-pointed at an edited asset
        /// </summary>
        public static bool InventoryEditSupport(Enum_AssetType assetType)
        {
            return assetType == Enum_AssetType.Material || assetType == Enum_AssetType.Text;
        }
    }
}
