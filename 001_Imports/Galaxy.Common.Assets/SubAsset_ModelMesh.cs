using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A mesh of a model asset: the bone it hangs from, its parts and the bones its skinned parts index
    /// </summary>
    public class SubAsset_ModelMesh
    {
        public int MeshIndex;
        public short MeshBone;
        public List<SubAsset_ModelMeshPart> GetParts;
        public List<int> SkeletonSubSet;
        public Enum_PhysicsShape PhysicsShape;

        public SubAsset_ModelMesh(int meshIndex, short meshBone)
        {
            MeshIndex = meshIndex;
            MeshBone = meshBone;
            GetParts = new List<SubAsset_ModelMeshPart>();
            SkeletonSubSet = new List<int>();
        }

        public static SubAsset_ModelMesh Clone(SubAsset_ModelMesh source)
        {
            return new SubAsset_ModelMesh(source.MeshIndex, source.MeshBone)
            {
                GetParts = source.GetParts.Select(SubAsset_ModelMeshPart.Clone).ToList(),
                SkeletonSubSet = new List<int>(source.SkeletonSubSet),
                PhysicsShape = source.PhysicsShape
            };
        }
    }
}
