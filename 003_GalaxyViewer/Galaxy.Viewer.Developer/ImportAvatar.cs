/*
 * Imports one of two fixed avatar models (female or male, chosen at construction) from a COLLADA
 * file through an `ImportModel` configured for a rigged, flattened avatar. `RunImport` checks that
 * the source file exists, runs the import and insists that skinning data was found. It then builds
 * a preview and maps each imported item to a fixed inventory name and, for the five mesh parts, a
 * default asset ID. Finally it rebuilds the final model, renames the temporary asset files from
 * their request GUID to the inventory name, and deletes the intermediate working files named after
 * the source model. The outcome is reported as a bool, with a user-facing message in the out
 * parameter.
 */
using Galaxy.Common.Assets.Imports;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Utils;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace Galaxy.Viewer.Developer
{
    class ImportAvatar
    {
        //engine
        readonly DebugLogger Logger;
        readonly ContentManager Content;
        /// <summary>
        /// The importer holds all the state of the run: `ImportedItems`, `SkinDataFound` and
        /// `ErrorMsg` are read back from it after `Import` returns.
        /// </summary>
        readonly ImportModel AssetImporter;
        readonly string SourceModelPath;
        /// <summary>
        /// Fixed at construction; it selects the source file, the asset IDs and inventory names
        /// given to each part, and which intermediate files are deleted.
        /// </summary>
        readonly bool Female;

        internal ImportAvatar(bool female)
        {
            //record if is female avi
            Female = female;
            //new content loader
            Content = new ContentManager(Program.GameCore.Services, "Content");
            // The importer writes its diagnostics to this log, which is created under the assembly
            // directory.
            Logger = new DebugLogger(BaseUtils.AssemblyPath, "AvatarCollada_Import");
            // The importer falls back to the default blank material, works in the assembly
            // directory, and loads through the content manager created above. The object
            // initializer turns on rig import, mesh-node flattening and avatar mode before any
            // import runs.
            AssetImporter = new ImportModel(Manager.Assets.GetDefaultID.mat_blank, BaseUtils.AssemblyPath, Content, Logger)
            {
                Option_IncludeRig = true,
                Option_FlattenMeshNodes = true,
                Option_IsAvatar = true
            };

            // The female and male branches differ only in the source file name; the same file stem
            // reappears in the switch cases and cleanup names below.
            if (Female)
            {
                SourceModelPath = "D:\\Galaxy Project\\Asset Content\\Bento Avatars\\FEMALE_2016_08_05 (Y_UP).dae";
            }
            else
            {
                SourceModelPath = "D:\\Galaxy Project\\Asset Content\\Bento Avatars\\MALE_2016_08_05 (Y_UP).dae";
            }
        }

        //Run Import
        internal bool RunImport(out string message)
        {
            //check file exists
            if (!File.Exists(SourceModelPath))
            {
                //blank file so fail
                message = "Default Avatar Not Found!";
                // The importer is never called in this case, so no working files are created.
                return false;
            }

            //try to run the import
            if (AssetImporter.Import(SourceModelPath))
            {
                //check that a skinning data block was found
                if (!AssetImporter.SkinDataFound)
                {
                    // A model without skinning data cannot drive the avatar skeleton, so the run
                    // stops before the preview is built or any file is renamed or moved.
                    message = "Unable to located skinning data!";
                    return false;
                }

                //create a preview of the model for review of mesh output
                AssetImporter.BuildPreviewModel();

                //rename objects appropriately
                foreach (var item in AssetImporter.ImportedItems.Values)
                {
                    // Each case must match the importer's item name exactly, numeric suffix
                    // included. For example, with `Female` true an item named "headMesh_2" gets
                    // `OverrideID` `Geo_AvatarF_Head` and the inventory name "Geo_AvatarF_Head".
                    switch (item.InventoryName)
                    {
                        case "eyeBallLeftMesh_0":
                            if (Female)
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarF_EyeL;
                                item.InventoryName = "Geo_AvatarF_EyeL";
                            }
                            else
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarM_EyeL;
                                item.InventoryName = "Geo_AvatarM_EyeL";
                            }
                            break;

                        case "eyeBallRightMesh_1":
                            if (Female)
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarF_EyeR;
                                item.InventoryName = "Geo_AvatarF_EyeR";
                            }
                            else
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarM_EyeR;
                                item.InventoryName = "Geo_AvatarM_EyeR";
                            }
                            break;

                        case "headMesh_2":
                            if (Female)
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarF_Head;
                                item.InventoryName = "Geo_AvatarF_Head";
                            }
                            else
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarM_Head;
                                item.InventoryName = "Geo_AvatarM_Head";
                            }
                            break;

                        case "lowerBodyMesh_3":
                            if (Female)
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarF_Lower;
                                item.InventoryName = "Geo_AvatarF_Lower";
                            }
                            else
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarM_Lower;
                                item.InventoryName = "Geo_AvatarM_Lower";
                            }
                            break;

                        case "upperBodyMesh_4":
                            if (Female)
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarF_Upper;
                                item.InventoryName = "Geo_AvatarF_Upper";
                            }
                            else
                            {
                                item.OverrideID = Manager.Assets.GetDefaultID.Geo_AvatarM_Upper;
                                item.InventoryName = "Geo_AvatarM_Upper";
                            }
                            break;

                        // These two cases match the item named after the source file itself, which
                        // only gets a new inventory name and keeps its generated ID.
                        case "FEMALE_2016_08_05 (Y_UP)":
                            item.InventoryName = "Mod_Avatar_Female";
                            break;

                        case "MALE_2016_08_05 (Y_UP)":
                            item.InventoryName = "Mod_Avatar_Male";
                            break;

                        // A single unknown item fails the whole run. This happens before the
                        // rebuild and before any file is moved, so earlier items keep their new
                        // names only in memory.
                        default:
                            message = "Found Unidentified Model Mesh!";
                            return false;
                    }
                }

                //Final model is missing mesh data so need to regenerate to allow skinning engine to work
                AssetImporter.ReBuildFinalModel(true);

                //move files into import directory using GUID as file names
                foreach (var item in AssetImporter.ImportedItems.Values)
                {
                    // Items whose temporary file does not exist are skipped rather than treated as
                    // an error.
                    if (File.Exists(item.AssetTempPath))
                    {
                        // The trailing "." limits the replacement to the GUID at the end of the
                        // file name. For example, "...\\<32 hex digits>.ext" becomes
                        // "...\\Geo_AvatarM_Head.ext", and the extension is kept.
                        string newfilename = item.AssetTempPath.Replace(item.RequestID.ToString("N") + ".", item.InventoryName + ".");
                        File.Move(item.AssetTempPath, newfilename);
                    }
                }

                // These are the importer's intermediate outputs named after the source file; only
                // the renamed per-item files are meant to remain.
                if (Female)
                {
                    AssetImporter.DeleteFileFromWorkingDir("FEMALE_2016_08_05 (Y_UP).mgcontent");
                    AssetImporter.DeleteFileFromWorkingDir("FEMALE_2016_08_05 (Y_UP).xnb");
                }
                else
                {
                    AssetImporter.DeleteFileFromWorkingDir("MALE_2016_08_05 (Y_UP).mgcontent");
                    AssetImporter.DeleteFileFromWorkingDir("MALE_2016_08_05 (Y_UP).xnb");
                }

                var sex = Female ? "Female" : "Male";
                // On success the message reminds the operator of the manual steps that remain
                // outside this code.
                message = sex + " Avatar import was successful. Model and Geometry files ready to be added to 'DefaultAssets' directory. Remember to clear Viewer Cache after running alpha reset!";
                return true;
            }

            // The importer's own `ErrorMsg` is passed on when `Import` itself returns false.
            message = $"Import Failed: " + AssetImporter.ErrorMsg;
            return false;
        }
    }
}
