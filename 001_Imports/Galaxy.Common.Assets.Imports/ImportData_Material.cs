/*
 * Bundles what the import needs for each material: the texture file name, the texture and material
 * upload jobs, the material's path and the material asset, all set once through the constructor.
 */
using System;

namespace Galaxy.Common.Assets.Imports
{
    public class ImportData_Material
    {
        public String TextureFileName;
        public AssetUploadJob UploadJob_Texture;
        public AssetUploadJob UploadJob_Material;
        public string MaterialPath;
        public Asset_Material Material;

        public ImportData_Material(string strFileName, AssetUploadJob materialJob, AssetUploadJob textureJob, string materialPath, Asset_Material material)
        {
            TextureFileName = strFileName;
            UploadJob_Material = materialJob;
            UploadJob_Texture = textureJob;
            MaterialPath = materialPath;
            Material = material;
        }
    }
}
