using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Common.Assets.Imports
{
    /// <summary>
    /// Handles the import procedure to take a source Model and add it to the storage methods on the server
    /// </summary>
    public class ImportModel : ImportBase
    {
        /// <summary>
        /// Special flag to indicate we're building an avatar attachment
        /// </summary>
        public bool Option_IsAvatar;

        /// <summary>
        /// Determines if the Skinning data (if any) is added to the new model asset
        /// </summary>
        public bool Option_IncludeRig = true;

        /// <summary>
        /// Determines if the Mesh nodes should be left in a hierarchy (false) or be flattened into a list (true)
        /// </summary>
        public bool Option_FlattenMeshNodes = true;

        #region Private Variables

        // XNA Model Nodes
        private ImportData_Node ImportNode_Scene;
        private ImportData_Node[] ImportNode_Array;

        // Imported Processed Data
        private readonly List<ImportData_Mesh> ImportList_Mesh;
        private readonly List<ImportData_Material> ImportList_Material;

        // Object References
        private Model Model_XNB = null;
        private Galaxy.Common.Assets.Asset_Model Model_Galaxy = null;

        // Object writers
        private readonly Galaxy.Common.IO.IO_Model ModelWriter;
        private readonly Galaxy.Common.IO.IO_Material MaterialWriter;

        // Default Blank Texture
        private Guid DefaultID_BlankMaterial;
        public bool SkinDataFound;

        // XML Override for the Skeleton
        private XMLSkeleton SkeletonXML;

        /// <summary>
        /// A running count for the total disk size of the model geometry assets
        /// </summary>
        public long AssetDiskSpace_ModelGeo = 0;

        /// <summary>
        /// A running count for the total disk size of the assets for Textures and Materials
        /// </summary>
        public long AssetDiskSpace_TexMat = 0;

        /// <summary>
        /// A count of the number of nodes found that are mesh components
        /// </summary>
        public int NodeCount_Mesh = 0;

        /// <summary>
        /// A count of the number of nodes found that are just part of the rig path
        /// </summary>
        public int NodeCount_Rig = 0;

        #endregion Private Variables

        #region Constructor Methods

        public ImportModel(Guid blankMatRef, string appPath, ContentManager content, DebugLogger logger)
            : base(appPath, content, Enum_AssetType.Model, logger)
        {
            base.S_Importer = "FbxImporter";
            base.S_Processor = "ModelProcessor";

            // Set Model Specific Parameters
            _processorParams.Add("ColorKeyColor", "0, 0, 0, 0");
            _processorParams.Add("ColorKeyEnabled", "False");
            _processorParams.Add("DefaultEffect", "BasicEffect");
            _processorParams.Add("GenerateMipmaps", "True");
            _processorParams.Add("GenerateTangentFrames", "False");
            _processorParams.Add("PremultiplyTextureAlpha", "True");
            _processorParams.Add("PremultiplyVertexColors", "True");
            _processorParams.Add("ResizeTexturesToPowerOfTwo", "False");
            _processorParams.Add("RotationX", "0");
            _processorParams.Add("RotationY", "0");
            _processorParams.Add("RotationZ", "0");
            _processorParams.Add("Scale", "1");
            _processorParams.Add("SwapWindingOrder", "False");
            _processorParams.Add("TextureFormat", "DxtCompressed");

            // Setup the IO Writers
            ModelWriter = new Galaxy.Common.IO.IO_Model();
            MaterialWriter = new Galaxy.Common.IO.IO_Material();

            // Setup Processing Lists
            ImportList_Mesh = new List<ImportData_Mesh>();
            ImportList_Material = new List<ImportData_Material>();

            // Reference the Default Blank Material
            DefaultID_BlankMaterial = blankMatRef;
        }

        #endregion Constructor Methods

        #region Primary Import Steps

        /// <summary>
        /// Perform the main import procedure - includes the pipeline call and model processing
        /// </summary>
        /// <param name="xnbFilePath">Absolute path to the XNB file built for import</param>
        /// <returns>TRUE for success, FALSE for Failure (ErrorMsg will be Populated)</returns>
        public override bool Import(string xnbFilePath)
        {
            // Order matters: nodes are built before meshes mark their parents, and FinalIndex must
            // exist before Import_BuildSubAssets reads it. Import errors return false with
            // ErrorMsg set. Anything else flushes the log and propagates.
            try
            {
                // Open the initial XNB
                Import_ReadXNB(xnbFilePath);

                // Process the Nodes found in the model
                Import_ProcessNodes();

                // Process the Materials for the XNA Model +
                Import_ProcessMaterials();

                // Build the Child Assets
                Import_BuildSubAssets();

                Logger?.AddSectionHeader("Import Complete");

                return true;
            }
            catch (GalaxyImportException ex)
            {
                ErrorMsg = ex.Message;
                Logger?.AddException(ex, 1);
                return false;
            }
            catch (PipelineException ex)
            {
                // Pull Deeper into the stack to get to the real error
                if (ex.InnerException != null)
                {
                    // The pipeline wraps the underlying error, so its inner message is the one
                    // reported.
                    ErrorMsg = ex.InnerException.Message;
                }
                else
                {
                    ErrorMsg = ex.Message;
                }

                Logger?.AddException(ex, 1);
                return false;
            }
            catch (Exception ex)
            {
                Logger?.WriteToFile();
                throw ex;
            }
        }

        /// <summary>
        /// Imports the XNB File and Converts into an Galaxy Asset Model file
        /// </summary>
        /// <param name="xnbPath">The Location of the XNB File for import</param>
        private void Import_ReadXNB(string xnbPath)
        {
            Logger?.AddSectionHeader("Start XNB Import");
            if (!base.Import(xnbPath))
            {
                throw new GalaxyImportException("Reading the XNB File Failed");
            }

            // Load the source XNB 
            Model_XNB = ContentManager.Load<Model>(this.Path_TempRelative);

            // Create the writable Galaxy Model
            Model_Galaxy = new Galaxy.Common.Assets.Asset_Model(this.JobRef);

            if (Logger != null)
            {
                Logger.AddLine("Relative Temp Path", this.Path_TempRelative);
                Logger.AddSectionHeader("XNA Import Statistics");
                Logger.AddLine("Bone Count", this.Model_XNB.Bones.Count.ToString());
                Logger.AddLine("Mesh Count", this.Model_XNB.Meshes.Count.ToString());
            }

            // Process an Override file if its been loaded
            if (mOverrides.arrOverrides.ContainsKey("XMLFile"))
            {
                Logger?.AddSectionHeader("XML Override File Found");
                CrudeXMLParser obReader = new CrudeXMLParser();
                // The override file name is resolved relative to the XNB file's directory.
                string strSkelPath = System.IO.Path.GetDirectoryName(xnbPath) + System.IO.Path.DirectorySeparatorChar
                    + mOverrides.arrOverrides["XMLFile"];
                SkeletonXML = obReader.ParseXMLFile(strSkelPath);
            }

            // Process the Bone Data
            Logger?.AddSectionHeader("Reading XNB Node Structure");
            ImportNode_Scene = null;
            // Indexed by bone Index. Each parent must come before its children in Model.Bones,
            // otherwise its slot is still null when a child links to it.
            ImportNode_Array = new ImportData_Node[Model_XNB.Bones.Count];

            // Process the Bone Data found in the XNA Model
            foreach (ModelBone bone in Model_XNB.Bones)
            {
                ImportData_Node newNode = new ImportData_Node(bone);
                if (bone.Parent != null)
                {
                    // Store in the Node Array and link with the XNA Parent based on index
                    newNode.node_parent = ImportNode_Array[bone.Parent.Index];
                    newNode.node_parent.node_children.Add(newNode);
                }
                else
                {
                    // Confirm there's only 1 scene node from the importer
                    if (ImportNode_Scene != null)
                    {
                        // Exactly one parentless bone is allowed.
                        throw new GalaxyImportException("Model has multiple scene nodes!");
                    }
                    ImportNode_Scene = newNode;
                }
                Logger?.AddLine("Found Bone", string.Format("{0}: {1}", newNode.node_xna.Index, newNode.node_xna.Name));

                // Store in the array for efficient lookups
                ImportNode_Array[bone.Index] = newNode;
            }

            // Identify all branches that could have mesh content
            foreach (ImportData_Node obChild in ImportNode_Scene.node_children)
            {
                obChild.IsMeshBranch = obChild.TestNodeBranchHasMesh();
                if (obChild.IsMeshBranch)
                {
                    NodeCount_Mesh += obChild.NodeCount;
                }
                else
                {
                    NodeCount_Rig += obChild.NodeCount;
                }
            }
        }

        /// <summary>
        /// Take the XNA Nodes and process each segment into an Galaxy Style Bone
        /// </summary>
        private void Import_ProcessNodes()
        {
            int intFoundPartCount = 0;

            // Keep a running total of the Parts that are expected to be skinned, we need a consistency check
            int intRequiredSkinCount = 0;

            // Loop throuch the meshes
            for (int i = 0; i < Model_XNB.Meshes.Count; i++)
            {
                ModelMesh mesh = Model_XNB.Meshes[i];
                Logger?.AddSectionHeader("Read Mesh");
                Logger?.AddLine("Mesh Name", mesh.Name);

                ImportData_Mesh newMesh = new ImportData_Mesh(i, mesh);
                // ReadAllParts returns the updated running part count across all meshes.
                intFoundPartCount = newMesh.ReadAllParts(intFoundPartCount, Logger);

                // Track the required number of skinned parts for verification later
                intRequiredSkinCount += newMesh.SkinnedParts;

                // Identify the Node as a Mesh Node
                ImportNode_Array[mesh.ParentBone.Index].IsMeshParent = true;

                // Reset the blend indices if required
                if (newMesh.SkinnedParts > 0)
                {
                    newMesh.FixBlendIndices();
                    Logger?.AddLine("Skeleton ReWrite", $"{newMesh.GalaxyMesh.SkeletonSubSet.Count} Bones");
                }

                // Clean the Vertex List to Remove Repeated Positions for Blendweight Calculations
                newMesh.GenerateCleanVertexArray(Option_IsAvatar, ImportNode_Array[mesh.ParentBone.Index].node_transform);

                // Add the Mesh to the Cleaned Array
                ImportList_Mesh.Add(newMesh);
            }

            // Confirm if Skinning data was found
            SkinDataFound = intRequiredSkinCount > 0 && intRequiredSkinCount == intFoundPartCount;
            if (intRequiredSkinCount > 0 && !Option_IncludeRig)
            {
                Logger?.AddLine("Option to import rig FALSE. Removing Skinning data");

                foreach (ImportData_Mesh mesh in ImportList_Mesh)
                {
                    mesh.GalaxyMesh.SkeletonSubSet.Clear();
                    foreach (ImportData_MeshPart part in mesh.GetImportedParts)
                    {
                        part.AssetGeometry.Skinned = false;
                    }
                }
            }

            // Get a list of the Branch Nodes
            foreach (ImportData_Node obChild in ImportNode_Scene.node_children)
            {
                if (obChild.IsMeshBranch)
                {
                    obChild.TrimMeshBranch_FindEnd(Option_FlattenMeshNodes);
                }
                else
                {
                    if (!Option_IncludeRig | !SkinDataFound)
                    {
                        obChild.ShouldDelete = true;
                    }
                }
            }

            // Rebuild the Bone Indices post deletion
            int intIndex = 0;
            foreach (ImportData_Node node in ImportNode_Array)
            {
                if (!node.ShouldDelete)
                {
                    node.FinalIndex = (short)intIndex;
                    intIndex++;
                }
            }
        }

        private void Import_ProcessMaterials()
        {
            // All three maps share the texture content hash as key, so identical textures share
            // one texture and one material job. Every texture path still gets its own
            // ImportData_Material so lookup by file name works.
            Dictionary<string, AssetUploadJob> hashCheckTexture = new Dictionary<string, AssetUploadJob>();
            Dictionary<string, AssetUploadJob> hasiListMaterialJobs = new Dictionary<string, AssetUploadJob>();
            Dictionary<string, Asset_Material> hashListMaterials = new Dictionary<string, Asset_Material>();

            // Loop through the textures, we need to build texture and material for each of them
            foreach (string texturePath in BuildEvent.BuildAsset)
            {
                // Hash the Texture for checking later
                AssetUploadJob uploadTexture = CreateUploadJob(Enum_AssetType.Texture, Asset_Texture.CurrentFormat, texturePath, Guid.Empty);

                if (hashCheckTexture.ContainsKey(uploadTexture.AssetHash))
                {
                    // A hash match was found, use the existing asset
                    uploadTexture = hashCheckTexture[uploadTexture.AssetHash];
                    AssetUploadJob uploadMaterial = hasiListMaterialJobs[uploadTexture.AssetHash];
                    Asset_Material newMaterial = hashListMaterials[uploadTexture.AssetHash];

                    // Store the Import Data for the texture/material pair
                    string newMaterialPath = Path_Base + Path_WorkingDir + uploadMaterial.RequestID.ToString("N") + ".gxa";
                    ImportData_Material newMaterialData = new ImportData_Material(uploadTexture.InventoryName, uploadMaterial, uploadTexture, newMaterialPath, newMaterial);
                    ImportList_Material.Add(newMaterialData);
                }
                else
                {
                    // Add Temp File to the Upload Jobs for initial Asset Creation (final build comes at the end)
                    Asset_Material newMaterial = new Asset_Material(Guid.NewGuid())
                    {
                        TextureRef = uploadTexture.RequestID
                    };

                    // Write the Material to a Temp File
                    MaterialWriter.WriteToFile(texturePath + "_mat", newMaterial);
                    AssetUploadJob uploadMaterial = CreateUploadJob(Enum_AssetType.Material, Asset_Material.CurrentFormat, texturePath + "_mat", Guid.Empty);

                    // Store the texture for future hash checks
                    hashCheckTexture.Add(uploadTexture.AssetHash, uploadTexture);
                    hasiListMaterialJobs.Add(uploadTexture.AssetHash, uploadMaterial);
                    hashListMaterials.Add(uploadTexture.AssetHash, newMaterial);

                    // Store the texture as an imported item
                    ImportedItems.Add(uploadTexture.RequestID, uploadTexture);
                    ImportedItems.Add(uploadMaterial.RequestID, uploadMaterial);

                    // Copy the Texture to the working directory and apply the ID in the file name
                    string newMaterialPath = Path_Base + Path_WorkingDir + uploadMaterial.RequestID.ToString("N") + ".gxa";
                    // Working files are named by RequestID in "N" format (32 hex digits, no
                    // hyphens).
                    System.IO.File.Copy(texturePath, Path_Base + Path_WorkingDir + uploadTexture.RequestID.ToString("N") + ".xnb");

                    // Copy the Material to the working directory and apply the ID in the file name
                    System.IO.File.Copy(texturePath + "_mat", newMaterialPath);

                    // Store the Import Data for the texture/material pair
                    ImportData_Material newMaterialData = new ImportData_Material(uploadTexture.InventoryName, uploadMaterial, uploadTexture, newMaterialPath, newMaterial);
                    ImportList_Material.Add(newMaterialData);
                }
            }
        }

        /// <summary>
        /// Build out the parts for a Galaxy Model Asset
        /// This includes processing the Mesh Parts into seperate geometry assets
        /// It also processes the Materials into Seperate Material Assets
        /// </summary>
        private void Import_BuildSubAssets()
        {
            // Geometry is deduplicated by the hash of the written file. A duplicate part reuses
            // the first job and is not added to ImportedItems.
            Dictionary<string, AssetUploadJob> hashCheckModelPart = new Dictionary<string, AssetUploadJob>();

            // Start Geometry Assets
            foreach (ImportData_Mesh currentMesh in ImportList_Mesh)
            {
                Logger?.AddSectionHeader("Process Mesh");
                Logger?.AddLine("Mesh Name", currentMesh.XNA_Mesh.Name);

                // Set the Mesh Bone Reference - Can only fix this after nodes have been pruned/adjusted
                currentMesh.GalaxyMesh.MeshBone = ImportNode_Array[currentMesh.XNA_Mesh.ParentBone.Index].FinalIndex;

                // Apply transform to the node if it's not an avatar model
                if (!Option_IsAvatar)
                {
                    // This replaces the bone's transform outright, including any flattening
                    // result. It runs before bone data is stored below, so the stored bind uses
                    // it.
                    ImportNode_Array[currentMesh.XNA_Mesh.ParentBone.Index].node_transform
                        = currentMesh.ScaleFactor * Matrix.CreateTranslation(currentMesh.NewOffset);
                }

                // Output the Geometry Asset Pieces
                foreach (ImportData_MeshPart importedMeshPart in currentMesh.GetImportedParts)
                {
                    string fileName = String.Format("{0}_{1}.gxa", currentMesh.XNA_Mesh.Name, importedMeshPart.PartNumber);
                    string path = Path_Base + Path_WorkingDir + fileName;
                    ModelWriter.Write_Geometry(path, importedMeshPart.AssetGeometry);

                    AssetUploadJob UploadJob_Geometry = CreateUploadJob(Enum_AssetType.Geometry, Asset_Geometry.CurrentFormat, path, Guid.Empty);
                    if (hashCheckModelPart.ContainsKey(UploadJob_Geometry.AssetHash))
                    {
                        // A hash match was found, use the existing asset
                        UploadJob_Geometry = hashCheckModelPart[UploadJob_Geometry.AssetHash];
                    }
                    else
                    {
                        // Store the geometry as an imported item
                        ImportedItems.Add(UploadJob_Geometry.RequestID, UploadJob_Geometry);
                        hashCheckModelPart.Add(UploadJob_Geometry.AssetHash, UploadJob_Geometry);
                    }

                    // Store the Import Data for the part
                    importedMeshPart.UploadJob = UploadJob_Geometry;

                    if (Logger != null)
                    {
                        Logger.AddLine("Triangle Count", importedMeshPart.AssetGeometry.PrimCount.ToString());
                        Logger.AddLine("Vertex Count", importedMeshPart.AssetGeometry.NumVertices.ToString());
                        Logger.AddLine("Index Count", importedMeshPart.AssetGeometry.NumIndices.ToString());
                    }
                }

                Model_Galaxy.GetMeshes.Add(currentMesh.GalaxyMesh);
            }

            // Reset the Bone Indices post deletion
            Logger?.AddSectionHeader(Environment.NewLine + "Store Bone Data");
            foreach (ImportData_Node node in ImportNode_Array)
            {
                if (!node.ShouldDelete)
                {
                    // -1 marks a bone with no parent.
                    short parent_index = -1;
                    if (node.node_xna.Parent != null)
                    {
                        parent_index = ImportNode_Array[node.node_xna.Parent.Index].FinalIndex;
                    }
                    SubAsset_ModelBone newBone = new SubAsset_ModelBone()
                    {
                        bone_index = node.FinalIndex,
                        bone_name = node.node_xna.Name,
                        bone_bind = node.node_transform,
                        bone_parent = parent_index
                    };

                    // If an override is present, override the move the bone translation values
                    if (SkeletonXML != null)
                    {
                        // A matching override replaces the whole bind matrix. Without a name or
                        // alias match, node_transform is kept.
                        newBone.bone_bind = SkeletonXML.GetXMLTranslation(node.node_xna.Name, node.node_transform);
                    }

                    Model_Galaxy.GetBones.Add(newBone);
                    Logger?.AddLine("Saving Bone", string.Format("{0}: {1}", node.node_xna.Index, node.node_xna.Name));
                }
                else
                {
                    Logger?.AddLine("Skipping Bone", string.Format("{0}: {1}", node.node_xna.Index, node.node_xna.Name));
                }
            }
        }

        /// <summary>
        /// Build the assets into a 'preview' model.
        /// </summary>
        public void BuildPreviewModel()
        {
            // Re-Build Asset File Names with Real Asset Keys For Real-Time Use
            foreach (var item in ImportedItems.Values)
            {
                RenameAssetFile(item);
            }
            // Dictionary.Add is used, so these tables must be empty; ReBuildFinalModel clears them
            // before calling.
            BuildUniqueList(Model_Galaxy.UniqueGeometries, Model_Galaxy.UniqueMaterials);

            // Set the Model References For the Lookup Tables - Meshes First
            foreach (ImportData_Mesh importedMesh in ImportList_Mesh)
            {
                foreach (ImportData_MeshPart importedMeshPart in importedMesh.GetImportedParts)
                {
                    importedMeshPart.SubAssetPart.GeometryIndex
                        = CalculateIndex(importedMeshPart.UploadJob.FinalID, Model_Galaxy.UniqueGeometries);

                    importedMeshPart.SubAssetPart.MaterialIndex
                        = CalculateMaterialIndex(importedMeshPart.TextureName);
                }
            }

            // Write to a Model Asset and copy it to temp
            string modelFile = this.Path_Base + this.Path_WorkingDir + JobRef.ToString("N") + ".gxa";
            this.ModelWriter.Write_Model(modelFile, Model_Galaxy);

            // Store Upload Job Data
            UploadJob_Main = CreateUploadJob(Enum_AssetType.Model, Asset_Model.CurrentFormat, modelFile, Guid.Empty);
            // RequestID is forced to JobRef so it matches the model file name and its
            // ImportedItems key.
            UploadJob_Main.RequestID = JobRef;
            UploadJob_Main.InventoryName = JobName;

            // Track the Model in Imported Items
            ImportedItems.Add(JobRef, UploadJob_Main);

            // Add disk size
            AssetDiskSpace_ModelGeo += UploadJob_Main.DiskSize;
        }


        /// <summary>
        /// Helper for CreateUploadJob -> Renames the Temp file copies to the multi-file save form: ID_FullPath
        /// </summary>
        /// <param name="UploadJob"></param>
        private void RenameAssetFile(AssetUploadJob UploadJob)
        {
            // Replaces "InventoryName + extension" in the temp path with the final ID. When the
            // target already exists, the move and size count are skipped but the path is still
            // updated, so disk size is counted once per final file.
            if (System.IO.File.Exists(UploadJob.AssetTempPath))
            {
                string strAssetName = UploadJob.FinalID.ToString("N");
                string newTempPath;
                try
                {
                    string strExt = System.IO.Path.GetExtension(UploadJob.AssetTempPath);
                    newTempPath = UploadJob.AssetTempPath.Replace(UploadJob.InventoryName + strExt, strAssetName + strExt);
                    if (!System.IO.File.Exists(newTempPath))
                    {
                        // Add the final size to the running disk size tracking
                        if (UploadJob.AssetType == Enum_AssetType.Texture
                                || UploadJob.AssetType == Enum_AssetType.Material)
                        {
                            AssetDiskSpace_TexMat += UploadJob.DiskSize;
                        }
                        else
                        {
                            AssetDiskSpace_ModelGeo += UploadJob.DiskSize;
                        }
                        System.IO.File.Move(UploadJob.AssetTempPath, newTempPath);
                    }
                    UploadJob.AssetTempPath = newTempPath;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new Exception("Import temp file was missing!");
            }
        }

        /// <summary>
        /// Rebuilds only after an override or when forced; otherwise returns the existing main job.
        /// The model file is overwritten in place and a new job is created from it, keeping JobRef
        /// and the inventory name.
        /// </summary>
        public AssetUploadJob ReBuildFinalModel(bool forceRebuild = false)
        {
            if (OverrideIDCount > 0 | forceRebuild)
            {
                // Lookup Tables Empty - Start Clean
                Model_Galaxy.UniqueGeometries.Clear();
                Model_Galaxy.UniqueMaterials.Clear();
                BuildUniqueList(Model_Galaxy.UniqueGeometries, Model_Galaxy.UniqueMaterials);

                // Standard Lookup Table, loop through the textures and assign ID's accordingly
                foreach (ImportData_Mesh importedMesh in ImportList_Mesh)
                {
                    foreach (ImportData_MeshPart importedMeshPart in importedMesh.GetImportedParts)
                    {
                        importedMeshPart.SubAssetPart.GeometryIndex
                            = CalculateIndex(importedMeshPart.UploadJob.FinalID, Model_Galaxy.UniqueGeometries);

                        importedMeshPart.SubAssetPart.MaterialIndex
                            = CalculateMaterialIndex(importedMeshPart.TextureName);
                    }
                }

                // Write to a Model Asset and copy it to temp
                this.ModelWriter.Write_Model(
                    UploadJob_Main.AssetTempPath,
                    Model_Galaxy
                );

                // Store Upload Job Data
                AssetUploadJob UploadJob_Final = CreateUploadJob(
                    Enum_AssetType.Model,
                    Asset_Model.CurrentFormat,
                    UploadJob_Main.AssetTempPath,
                    UploadJob_Main.TargetInventoryFolder
                );
                UploadJob_Final.RequestID = JobRef;
                UploadJob_Final.InventoryName = UploadJob_Main.InventoryName;

                // Track the Model in Imported Items
                ImportedItems.Remove(JobRef);
                ImportedItems.Add(JobRef, UploadJob_Final);
                UploadJob_Main = UploadJob_Final;
            }

            return UploadJob_Main;
        }

        #endregion Primary Import Steps

        #region Supporting Methods

        /// <summary>
        /// Build the reverse -> forward lookup tables for a Galaxy Model Asset
        /// </summary>
        /// <param name="UniqueGeometry"></param>
        /// <param name="UniqueMaterials"></param>
        private void BuildUniqueList(Dictionary<int, Guid> UniqueGeometry, Dictionary<int, Guid> UniqueMaterials)
        {
            // Indices are assigned after sorting GUIDs, so numbering depends only on the set of
            // IDs, not on part order.
            List<Guid> ListUniqueGeo = new List<Guid>(UniqueGeometry.Count);
            List<Guid> ListUniqueMat = new List<Guid>(UniqueMaterials.Count);

            int intBlankTexCheck = 0;

            // Start by building out the list of Unique GUID's
            foreach (ImportData_Mesh obMesh in ImportList_Mesh)
            {
                foreach (var item in obMesh.GetImportedParts)
                {
                    if (!ListUniqueGeo.Contains(item.UploadJob.FinalID))
                    {
                        ListUniqueGeo.Add(item.UploadJob.FinalID);
                    }

                    if (item.TextureName == string.Empty)
                    { intBlankTexCheck++; }
                }
            }
            foreach (ImportData_Material item in ImportList_Material)
            {
                if (!ListUniqueMat.Contains(item.UploadJob_Material.FinalID))
                {
                    ListUniqueMat.Add(item.UploadJob_Material.FinalID);
                }
            }

            // Add the Blank Texture if there was an atom that uses it...
            if (intBlankTexCheck > 0)
            {
                // Added only when some part has no texture. CalculateMaterialIndex throws for an
                // empty name if the blank material is absent.
                ListUniqueMat.Add(this.DefaultID_BlankMaterial);
            }

            // Store the Unique ID's into the Lookup Tables
            int intIndex = 0;
            foreach (Guid item in ListUniqueGeo.OrderBy(o => o))
            {
                UniqueGeometry.Add(intIndex, item);
                intIndex++;
            }
            intIndex = 0;
            foreach (Guid item in ListUniqueMat.OrderBy(o => o))
            {
                UniqueMaterials.Add(intIndex, item);
                intIndex++;
            }
        }

        /// <summary>
        /// Used to find the "forward" table index from an asset ID
        /// </summary>
        /// <param name="AssetRef">The Asset ID (ID code) for the item to lookup</param>
        /// <param name="lookupTable"></param>
        /// <returns>The array index of the "forward" table</returns>
        private static int CalculateIndex(Guid AssetRef, Dictionary<int, Guid> lookupTable)
        {
            // Linear search by value. An ID missing from the table throws GalaxyImportException.
            foreach (var kvp in lookupTable)
            {
                if (kvp.Value == AssetRef)
                {
                    return kvp.Key;
                }
            }
            throw new GalaxyImportException("CalculateLookupIndex Failed: Asset Ref not found while building Model Asset!");
        }

        /// <summary>
        /// Null or empty names map to the blank material. Otherwise the first material with the
        /// same file name wins.
        /// </summary>
        private int CalculateMaterialIndex(string TextureName)
        {
            // No name is returned for missing textures use default
            if (string.IsNullOrEmpty(TextureName))
            {
                return CalculateIndex(this.DefaultID_BlankMaterial, this.Model_Galaxy.UniqueMaterials);
            }

            // Otherwise, loop through and find it
            foreach (ImportData_Material obMat in this.ImportList_Material)
            {
                if (obMat.TextureFileName == TextureName)
                {
                    return CalculateIndex(obMat.UploadJob_Material.FinalID, this.Model_Galaxy.UniqueMaterials);
                }
            }

            throw new GalaxyImportException("CalculateLookupIndex Failed: Material Asset Ref not found while building Model Asset!");
        }

        #endregion Supporting Methods


        public override void ResetImporter()
        {
            base.ResetImporter();

            // Reset the other data points
            AssetDiskSpace_ModelGeo = 0;
            AssetDiskSpace_TexMat = 0;
            NodeCount_Mesh = 0;
            NodeCount_Rig = 0;
            ImportList_Mesh.Clear();
            ImportList_Material.Clear();
            SkeletonXML = null;
        }

        public void ApplyOverride(AssetUploadJob uploadJob)
        {
            // Counted for every asset type, so ReBuildFinalModel rebuilds even when nothing below
            // matched.
            OverrideIDCount++;
            if (uploadJob.AssetType == Enum_AssetType.Texture)
            {
                foreach (ImportData_Material ImportDataMat in ImportList_Material)
                {
                    if (ImportDataMat.UploadJob_Texture.RequestID == uploadJob.RequestID)
                    {
                        // Apply the Texture Update to the Material Reference
                        ImportDataMat.Material = new Asset_Material(Guid.Empty)
                        {
                            TextureRef = uploadJob.FinalID
                        };
                        // The material file is rewritten to point at the new texture and its
                        // upload job is updated from that file.
                        MaterialWriter.WriteToFile(ImportDataMat.MaterialPath, ImportDataMat.Material);
                        this.UpdateUploadJob(ImportDataMat.UploadJob_Material, ImportDataMat.MaterialPath);
                    }
                }
            }
        }
    }
}
