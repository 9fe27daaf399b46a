/*
 * Imports one image as a texture asset. The constructor fixes the pipeline importer, processor and
 * processor settings. Import then runs the base build, loads the resulting Texture2D, and
 * registers a single upload job in ImportedItems under its request ID.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Common.Assets.Imports
{
    public class ImportTexture : ImportBase
    {
        public const string DefaultTextureFormat = "DxtCompressed";

        public Texture2D Texture_XNB;

        /// <summary>
        /// When true, the upload job targets Constants.FolderTexture; otherwise Guid.Empty is
        /// passed as the target folder.
        /// </summary>
        private readonly bool CreateInventory;

        /// <summary>
        /// No logger is passed to the base, and mipmap generation follows createMipMap.
        /// </summary>
        public ImportTexture(string strAppPath, ContentManager obContent, bool createInventory, bool createMipMap)
            : base(strAppPath, obContent, Enum_AssetType.Texture, null)
        {
            base.S_Importer = "TextureImporter";
            base.S_Processor = "TextureProcessor";
            this.CreateInventory = createInventory;

            _processorParams.Add("ColorKeyColor", "0, 0, 0, 0");
            _processorParams.Add("ColorKeyEnabled", "False");
            _processorParams.Add("GenerateMipmaps", (createMipMap ? "True" : "False"));
            _processorParams.Add("MakeSquare", "False");
            _processorParams.Add("PremultiplyAlpha", "True");
            _processorParams.Add("ResizeTexturesToPowerOfTwo", "False");
            _processorParams.Add("TextureFormat", DefaultTextureFormat);
        }

        /// <summary>
        /// Returns false without loading or registering anything when the base build fails; on
        /// success Texture_XNB and UploadJob_Main are replaced.
        /// </summary>
        public override bool Import(string strFilePath)
        {
            if (base.Import(strFilePath))
            {
                Texture_XNB = ContentManager.Load<Texture2D>(Path_TempRelative);

                System.Guid targetInvFolder = System.Guid.Empty;
                if (CreateInventory)
                {
                    targetInvFolder = Constants.FolderTexture;
                }

                UploadJob_Main = CreateUploadJob(Enum_AssetType.Texture, Asset_Texture.CurrentFormat, Path_TempFull, targetInvFolder);
                ImportedItems.Add(UploadJob_Main.RequestID, UploadJob_Main);

                return true;
            }

            return false;
        }
    }
}
