/*
 * A model asset: meshes, bones and modifiers, plus tables from index to geometry and material
 * asset IDs. Clone builds a copy under a new ID by cloning each mesh, bone and modifier and
 * copying both tables, and equality compares the bytes IO_Model produces, with == and != routed
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A model: meshes of parts that index its geometry and material tables, its bones and its modifiers
    /// </summary>
    public class Asset_Model : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public List<SubAsset_ModelMesh> GetMeshes { get; set; }
        public List<SubAsset_ModelBone> GetBones { get; set; }

        /// <summary>
        /// Modifiers keyed by their ModelMod_Types value
        /// </summary>
        public Dictionary<int, ISubAssetModelMod> GetModifiers { get; set; }

        public Dictionary<int, Guid> UniqueGeometries { get; set; }
        public Dictionary<int, Guid> UniqueMaterials { get; set; }

        public Enum_PhysicsShape PhysicsShape { get; set; }

        public bool PhysicsMeshOverride
        {
            get { return GetFlag((byte)Flags_Model.PhysicsMeshOverride); }
            set { SetFlag((byte)Flags_Model.PhysicsMeshOverride, value); }
        }

        public Asset_Model(Guid assetID) : base(assetID, Enum_AssetType.Model)
        {
            GetMeshes = new List<SubAsset_ModelMesh>();
            GetBones = new List<SubAsset_ModelBone>();
            GetModifiers = new Dictionary<int, ISubAssetModelMod>();
            UniqueGeometries = new Dictionary<int, Guid>();
            UniqueMaterials = new Dictionary<int, Guid>();
        }

        /// <summary>
        /// The lists and dictionaries are new, so adding or removing entries on the copy leaves the
        /// source unchanged; modifiers derived from ModSub_Base are copied shallowly, so objects
        /// they reference are shared.
        /// </summary>
        public static Asset_Model Clone(Asset_Model source, Guid newID)
        {
            return new Asset_Model(newID)
            {
                GetFlags = source.GetFlags,
                GetState = source.GetState,
                PhysicsShape = source.PhysicsShape,
                GetMeshes = source.GetMeshes.Select(SubAsset_ModelMesh.Clone).ToList(),
                GetBones = source.GetBones.Select(SubAsset_ModelBone.Clone).ToList(),
                GetModifiers = source.GetModifiers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Clone()),
                UniqueGeometries = new Dictionary<int, Guid>(source.UniqueGeometries),
                UniqueMaterials = new Dictionary<int, Guid>(source.UniqueMaterials)
            };
        }

        /// <summary>
        /// Models are equal when their content is, whatever their IDs
        /// </summary>
        public override bool Equals(object obj)
        {
            // Both models are serialized in full on every comparison, so its cost grows with the
            // model's size.
            return obj is Asset_Model other && new IO_Model().GetByteData(this).SequenceEqual(new IO_Model().GetByteData(other));
        }

        public override int GetHashCode()
        {
            // Only the counts are hashed, so equal models hash alike while models that differ but
            // have the same counts collide.
            return HashCode.Combine(GetMeshes.Count, GetBones.Count, GetModifiers.Count);
        }

        public static bool operator ==(Asset_Model a, Asset_Model b)
        {
            // Two nulls are equal, a null and a model are not, and otherwise Equals decides.
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(Asset_Model a, Asset_Model b)
        {
            return !(a == b);
        }
    }
}
