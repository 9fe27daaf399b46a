/*
 * Tracks which mesh parts of an edited model use each material and geometry asset slot. The
 * constructor seeds the two maps from the model asset's unique slots and adds a reference for
 * every current part. Edits keep the maps in step through Include*Ref, which reuses a slot or adds
 * one, and through the delete and index-changed methods, which rewrite part lists.
 * RebuildModelAsset compacts the result: it drops slots with no references, renumbers the rest
 * into Index_Revised, and writes the new indices into the asset and its parts. Index_Revised is
 * shared state, also set by the GetMaterialRefs overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Mesh;

namespace Galaxy.Viewer.Building
{
    internal class ModelAssetReferenceMap
    {
        /// <summary>
        /// Keyed by slot index, as found in the asset's unique dictionaries or as assigned by the
        /// Include*Ref methods; each AssetEditRef holds the asset ID and the parts using it.
        /// </summary>
        internal Dictionary<int, AssetEditRef> MaterialMap;
        internal Dictionary<int, AssetEditRef> GeometryMap;

        private readonly DebugLogger Logger;

        internal ModelAssetReferenceMap(DebugLogger logger, WorldModel worldModel)
        {
            Logger                  = logger;
            MaterialMap             = new Dictionary<int, AssetEditRef>();
            GeometryMap             = new Dictionary<int, AssetEditRef>();

            AddUniqueEntries(worldModel.Asset_Model.UniqueMaterials, MaterialMap);
            AddUniqueEntries(worldModel.Asset_Model.UniqueGeometries, GeometryMap);
            // Must follow the seeding: the map indexers below throw KeyNotFoundException for any
            // part whose material or geometry index has no seeded slot.
            AddCurrentReferences(worldModel);
        }

        private void AddUniqueEntries(Dictionary<int, Guid> uniqueAssets, Dictionary<int, AssetEditRef> targetDict)
        {
            foreach (KeyValuePair<int, Guid> reference in uniqueAssets)
            {
                targetDict.Add( reference.Key, new AssetEditRef( reference.Key, reference.Value ) );
                Logger?.AddLine("Add Asset Reference " + reference.Key);
            }
        }

        private void AddCurrentReferences(WorldModel worldModel)
        {
            foreach (BaseMesh meshInstance in worldModel.GetMeshList)
            {
                foreach (BaseMeshPart partInstance in meshInstance.GetParts)
                {
                    MeshPartIndex partIndex = partInstance.CalculatePartIndex;
                    // Material slots also keep the part's material and texture assets; geometry
                    // slots get nulls.
                    MaterialMap[partInstance.AssetMeshPart.MaterialIndex].ReferenceAdd(partIndex, partInstance.AssetMaterial, partInstance.AssetTexture);
                    GeometryMap[partInstance.AssetMeshPart.GeometryIndex].ReferenceAdd(partIndex, null, null);
                }
            }
        }

        /// <summary>
        /// Numbers referenced slots in dictionary enumeration order, skipping those with RefCount
        /// of zero or less. For example, keys 0, 1 and 2 with key 1 unused give Index_Revised 0 and
        /// 1. RebuildModelAsset orders by AssetRef instead, so the two numberings can differ.
        /// </summary>
        internal List<AssetEditRef> GetMaterialRefs()
        {
            List<AssetEditRef> returnMats       = new List<AssetEditRef>();
            int newIndex                        = 0;

            foreach(KeyValuePair<int, AssetEditRef> asset in MaterialMap)
            {
                if(asset.Value.RefCount <= 0){continue;}
                asset.Value.Index_Revised       = newIndex;
                newIndex++;
                returnMats.Add(asset.Value);
            }
            return returnMats;
        }

        /// <summary>
        /// Every referenced slot is still numbered, so Index_Revised matches the unfiltered
        /// overload. Only slots with a part in one of the selected meshes are returned, and the
        /// Contains check adds each slot once.
        /// </summary>
        internal List<AssetEditRef> GetMaterialRefs(List<SelectedMesh> meshList)
        {
            List<AssetEditRef> returnMats       = new List<AssetEditRef>();
            int newIndex                        = 0;

            foreach (KeyValuePair<int, AssetEditRef> asset in MaterialMap)
            {
                if (asset.Value.RefCount <= 0) { continue; }
                asset.Value.Index_Revised       = newIndex;
                newIndex++;

                foreach (SelectedMesh selectedMesh in meshList)
                {
                    foreach (MeshPartIndex partIndex in asset.Value.PartList)
                    {
                        if (partIndex.MeshIndex != selectedMesh.Mesh.AssetMesh.MeshIndex || returnMats.Contains(asset.Value)) continue;
                        returnMats.Add(asset.Value);
                    }
                }
            }
            return returnMats;
        }

        /// <summary>
        /// Same as the mesh overload, but a slot is returned only when one of its parts exactly
        /// matches a selected part's index.
        /// </summary>
        internal List<AssetEditRef> GetMaterialRefs(List<SelectedPart> partList)
        {
            List<AssetEditRef> returnMats = new List<AssetEditRef>();
            int newIndex = 0;

            foreach (KeyValuePair<int, AssetEditRef> asset in MaterialMap)
            {
                if (asset.Value.RefCount <= 0) { continue; }
                asset.Value.Index_Revised = newIndex;
                newIndex++;

                foreach (SelectedPart selectedPart in partList)
                {
                    foreach (MeshPartIndex partIndex in asset.Value.PartList)
                    {
                        if (partIndex != selectedPart.Part.CalculatePartIndex || returnMats.Contains(asset.Value)) continue;
                        returnMats.Add(asset.Value);
                    }
                }
            }
            return returnMats;
        }

        /// <summary>
        /// Returns the existing key when the asset is already mapped. Otherwise it takes the lowest
        /// free key from 0 upward; for example, keys 0, 1 and 3 give 2.
        /// </summary>
        internal int IncludeMaterialRef(Guid assetRef)
        {
            foreach (KeyValuePair<int, AssetEditRef> mat in MaterialMap)
            {
                if (mat.Value.AssetRef != assetRef) continue;
                Logger?.AddLine("Material Reference Exists In Model Asset as " + mat.Key);
                return mat.Key;
            }

            // Find next available index
            int hashCounter         = 0;
            while (MaterialMap.ContainsKey(hashCounter)) { hashCounter++; }
            Logger?.AddLine("Creating New Material Reference for " + assetRef + " with index " + hashCounter);

            // Create and store new material reference
            AssetEditRef newMatRef      = new AssetEditRef(hashCounter, assetRef);
            // The new slot loads its material, then the texture that material refers to.
            newMatRef.Material          = Manager.Assets.GetAsset<Asset_Material>(assetRef);
            newMatRef.Texture           = Manager.Assets.GetAsset<Asset_Texture>(newMatRef.Material.TextureRef);
            MaterialMap.Add(hashCounter, newMatRef);
            return hashCounter;
        }

        /// <summary>
        /// Same reuse-or-lowest-free-key rule as IncludeMaterialRef, but no asset is loaded.
        /// </summary>
        internal int IncludeGeometryRef(Guid assetRef)
        {
            foreach (KeyValuePair<int, AssetEditRef> geo in GeometryMap)
            {
                if(geo.Value.AssetRef != assetRef) continue;
                Logger?.AddLine("Geometry Reference Exists In Model Asset as " + geo.Key);
                return geo.Key;
            }

            // Find next available index
            int hashCounter = 0;
            while (GeometryMap.ContainsKey(hashCounter)){hashCounter++;}
            Logger?.AddLine("Creating New Geometry Reference for " + assetRef + " with index " + hashCounter);

            // Create and store new geometry reference
            AssetEditRef newGeoRef          = new AssetEditRef(hashCounter, assetRef);
            GeometryMap.Add(hashCounter, newGeoRef);
            return hashCounter;
        }

        /// <summary>
        /// Returns the slot key, not Index_Revised, of the first material whose part list contains
        /// the part; throws if no material uses it.
        /// </summary>
        internal int GetActiveMaterialIndex(MeshPartIndex pIndex)
        {
            foreach (KeyValuePair<int, AssetEditRef> mat in MaterialMap)
            {
                if (mat.Value.PartList.Contains(pIndex))
                {
                    return mat.Key;
                }
            }
            throw new Exception("AssetReferenceMap: GetActiveMaterialIndex(Part) = Part Not Found");
        }

        /// <summary>
        /// Gives Index_Revised, so the result is only meaningful after GetMaterialRefs or
        /// RebuildModelAsset has numbered the slots.
        /// </summary>
        private int GetFinalMaterialIndex(MeshPartIndex pIndex)
        {
            foreach (KeyValuePair<int, AssetEditRef> mat in MaterialMap)
            {
                if (mat.Value.PartList.Contains(pIndex))
                {
                    return mat.Value.Index_Revised;
                }
            }
            throw new Exception("AssetReferenceMap: GetFinalMaterialIndex(Part) = Part Not Found");
        }

        private int GetFinalGeometryIndex(MeshPartIndex pIndex)
        {
            foreach (KeyValuePair<int, AssetEditRef> geo in GeometryMap)
            {
                if (geo.Value.PartList.Contains(pIndex))
                {
                    return geo.Value.Index_Revised;
                }
            }
            throw new Exception("AssetReferenceMap: GetFinalGeometryIndex(Part) = Part Not Found");
        }

        /// <summary>
        /// Clears the asset's unique lists, then refills them with referenced slots only, numbered
        /// from 0. Every part in the asset then gets its final indices. A part missing from either
        /// map makes this throw partway through, after the lists are already rebuilt.
        /// </summary>
        internal void RebuildModelAsset(Asset_Model modelAsset)
        {
            modelAsset.UniqueMaterials.Clear();
            modelAsset.UniqueGeometries.Clear();

            int    newIndex    = 0;
            // Sorting by AssetRef (Guid order) makes the numbering independent of dictionary
            // order. For example, three materials with RefCounts 2, 0 and 1 end up as entries 0
            // and 1.
            foreach (AssetEditRef assetRef in MaterialMap.Values.OrderBy( o => o.AssetRef ))
            {
                if(assetRef.RefCount <= 0) continue;

                assetRef.Index_Revised       = newIndex;
                newIndex                     ++;
                modelAsset.UniqueMaterials.Add(assetRef.Index_Revised, assetRef.AssetRef);
            }

            newIndex                         = 0;
            foreach (AssetEditRef assetRef in GeometryMap.Values.OrderBy(o => o.AssetRef))
            {
                if (assetRef.RefCount <= 0) continue;

                assetRef.Index_Revised       = newIndex;
                newIndex                     ++;
                modelAsset.UniqueGeometries.Add(assetRef.Index_Revised, assetRef.AssetRef);
            }

            // Update model asset, meshes, and parts indicies
            foreach (SubAsset_ModelMesh mesh in modelAsset.GetMeshes)
            {
                foreach (SubAsset_ModelMeshPart part in mesh.GetParts)
                {
                    MeshPartIndex pIndex    = new MeshPartIndex(mesh.MeshIndex, part.PartIndex);
                    part.GeometryIndex      = GetFinalGeometryIndex(pIndex);
                    part.MaterialIndex      = GetFinalMaterialIndex(pIndex);
                }
            }

            if (Logger != null)
            {
                foreach (KeyValuePair<int, Guid> refnode in modelAsset.UniqueMaterials)
                {
                    Logger.AddLine("Saving Asset Material Ref - [" + refnode.Key + "] " + refnode.Value);
                }
            }
        }
       
        /// <summary>
        /// Only part references are removed; slots stay in the maps, and RebuildModelAsset leaves
        /// out those with RefCount of zero or less.
        /// </summary>
        internal void MeshDeleted(int meshIndex)
        {
            MeshDeleted(meshIndex, ref GeometryMap);
            MeshDeleted(meshIndex, ref MaterialMap);
        }

        private void MeshDeleted(int meshIndex, ref Dictionary<int, AssetEditRef> dictionary)
        {
            foreach (AssetEditRef assetRef in dictionary.Values)
            {
                // The list is copied so parts can be removed from it during the loop without
                // invalidating the enumeration.
                foreach (MeshPartIndex nPart in assetRef.PartList.ToArray())
                {
                    if(nPart.MeshIndex != meshIndex) continue;
                    assetRef.PartList.Remove(nPart);
                }
            }
        }

        internal void MeshPartDeleted(MeshPartIndex pIndex)
        {
            MeshPartDeleted(pIndex, ref GeometryMap);
            MeshPartDeleted(pIndex, ref MaterialMap);
        }

        private void MeshPartDeleted(MeshPartIndex deletedIndex, ref Dictionary<int, AssetEditRef> dictionary)
        {
            foreach (AssetEditRef assetRef in dictionary.Values)
            {
                foreach (MeshPartIndex nPart in assetRef.PartList.ToArray())
                {
                    if(nPart != deletedIndex) continue;
                    assetRef.PartList.Remove(nPart);
                }
            }
        }

        internal void MeshIndexChanged(int oldIndex, int newIndex)
        {
            // An unchanged index needs no work.
            if (oldIndex == newIndex) return;
            MeshIndexChanged(oldIndex, newIndex, ref GeometryMap);
            MeshIndexChanged(oldIndex, newIndex, ref MaterialMap);
        }

        private void MeshIndexChanged(int oldIndex, int newIndex, ref Dictionary<int, AssetEditRef> dictionary)
        {
            foreach (AssetEditRef assetRef in dictionary.Values)
            {
                for(int c = 0; c < assetRef.PartList.Count; c++)
                {
                    if(assetRef.PartList[c].MeshIndex != oldIndex) continue;
                    // The entry is copied out, changed and written back, which updates the list
                    // whether MeshPartIndex is a struct or a class.
                    MeshPartIndex tmp           = assetRef.PartList[c];
                    tmp.MeshIndex               = newIndex;
                    assetRef.PartList[c]        = tmp;
                }
            }
        }

        internal void PartIndexChanged(MeshPartIndex oldIndex, MeshPartIndex newIndex)
        {
            if (oldIndex == newIndex) return;
            PartIndexChanged(oldIndex, newIndex, ref GeometryMap);
            PartIndexChanged(oldIndex, newIndex, ref MaterialMap);
        }


        /// <summary>
        /// Replaces every exact match of the old part index in every slot's part list.
        /// </summary>
        private void PartIndexChanged(MeshPartIndex oldIndex, MeshPartIndex newIndex, ref Dictionary<int, AssetEditRef> dictionary)
        {
            foreach (AssetEditRef assetRef in dictionary.Values)
            {
                for (int c = 0; c < assetRef.PartList.Count; c++)
                {
                    if (assetRef.PartList[c] == oldIndex)
                    {
                        assetRef.PartList[c] = newIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Only the asset ID is swapped; the slot keys and part lists of matching geometry slots
        /// stay as they were.
        /// </summary>
        internal void OverrideGeometryAssetID(Guid requestID, Guid finalID)
        {
            foreach (KeyValuePair<int, AssetEditRef> geo in GeometryMap)
            {
                if(geo.Value.AssetRef != requestID) continue;
                geo.Value.AssetRef = finalID;
            }
        }
    }
}
