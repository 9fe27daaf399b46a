/*
 * Tracks one asset referenced by an edited model. It keeps the asset's original index and its
 * revised index, which starts equal to the original. It holds the material or texture for the
 * asset and the distinct mesh parts that use it. RefCount is the number of those parts.
 */
using Galaxy.Common.Assets;
using Galaxy.Viewer.Mesh;
using System;
using System.Collections.Generic;

namespace Galaxy.Viewer.Building
{
  internal class AssetEditRef
  {
    internal Guid AssetRef { get; set; }
    internal int Index_Original { get; private set; }
    internal int Index_Revised { get; set; }
    internal Asset_Material Material { get; set; }
    internal Asset_Texture Texture { get; set; }
    internal List<MeshPartIndex> PartList { get; private set; }
    internal int RefCount => PartList.Count;

    internal AssetEditRef(int indexOriginal, Guid assetRef)
    {
      PartList = new();
      AssetRef = assetRef;
      Index_Original = indexOriginal;
      Index_Revised = indexOriginal;
    }

    /// <summary>
    /// Adds each part at most once, so RefCount counts distinct parts. A null material or texture
    /// leaves the stored value unchanged.
    /// </summary>
    internal void ReferenceAdd(MeshPartIndex part, Asset_Material material = null, Asset_Texture texture = null)
    {
      if (!PartList.Contains(part))
        PartList.Add(part);

      if (material != null)
        Material = material;

      if (texture != null)
        Texture = texture;
    }
  }
}
