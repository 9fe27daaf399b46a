/*
 * Composites an avatar's textures in four bake collections (eye, head, upper body, lower body),
 * each merging a base layer with sorted clothing layers, and then uploads the finished images one
 * after another. Appearance data and single inventory changes are sent to the matching collection
 * by asset type. StartBaking finalizes all four, and a shared counter fires the bake-completed
 * callback once four ready notifications have come back. Uploads run as a chain driven by the
 * shared ImportCurrent state in the order eye, head, upper, lower. Each finished or skipped step
 * starts the next one, until the lower-body step ends and raises the uploads-completed callback.
 */
using System;
using System.IO;
using System.Linq;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Imports;

using Galaxy.Viewer.Utils;
using Galaxy.Viewer.Inventory;
using System.Collections.Generic;
using Galaxy.Common.Network.Packets;


namespace Galaxy.Viewer.Avatar
{
    internal class Controller_TextureBakes
    {
        /// <summary>
        /// Temporary folder shared by all four collections for their bake files.
        /// </summary>
        private readonly string BakesPath;

        internal BakeCollection Baker_Eye;
        internal BakeCollection Baker_Head;
        internal BakeCollection Baker_Upper;
        internal BakeCollection Baker_Lower;

        /// <summary>
        /// Set to 4 by StartBaking and lowered by one in OnBakeReady for each collection that
        /// reports ready.
        /// </summary>
        internal int BakesWaiting { get; private set; }

        /// <summary>
        /// Output size given to the head, upper and lower collections; the eye collection gets
        /// BakeSizeEye instead.
        /// </summary>
        private const int BakeSizeMain = 1024;
        private const int BakeSizeEye = 512;

        /// <summary>
        /// Created only when an uploads-complete callback is passed to the constructor; the upload
        /// chain relies on it.
        /// </summary>
        private readonly ImportTexture AssetImporter;
        /// <summary>
        /// Marks which collection the upload chain is on; values other than eye, head or upper send
        /// the next UploadBakedTextures call back to the eye collection.
        /// </summary>
        private Enum_AssetType ImportCurrent;

        private readonly Delegate_GenericCallback Event_BakeCompleted;
        private readonly Delegate_GenericCallback Event_AllUploadsCompleted;


        internal Controller_TextureBakes(Delegate_GenericCallback OnBakesReady, Delegate_GenericCallback OnUploadsComplete)
        {
            this.Event_BakeCompleted = OnBakesReady;
            this.Event_AllUploadsCompleted = OnUploadsComplete;


            // For example, an assembly path ending in a separator gives a folder of the form
            // AssemblyPath + Content/Temp/Bakes/, with a trailing separator.
            BakesPath = BaseUtils.AssemblyPath + "Content" + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "Bakes" + Path.DirectorySeparatorChar;
            if (!Directory.Exists(BakesPath))
            {
                Directory.CreateDirectory(BakesPath);
            }


            if (OnUploadsComplete != null)
            {
                AssetImporter = new ImportTexture(BaseUtils.AssemblyPath, Program.GameCore.Content, false, true);
            }            

            // Every collection receives the same folder, its own asset type, its size and
            // OnBakeReady as its ready callback.
            Baker_Eye = new BakeCollection(BakesPath, Enum_AssetType.ClothingEye, BakeSizeEye, OnBakeReady);
            Baker_Head = new BakeCollection(BakesPath, Enum_AssetType.ClothingHead, BakeSizeMain, OnBakeReady);
            Baker_Upper = new BakeCollection(BakesPath, Enum_AssetType.ClothingUpper, BakeSizeMain, OnBakeReady);
            Baker_Lower = new BakeCollection(BakesPath, Enum_AssetType.ClothingLower, BakeSizeMain, OnBakeReady);
        }

        /// <summary>
        /// Makes the skin item the base of the head, upper and lower collections and the eye item
        /// the base of the eye collection, then adds each clothing layer by its inventory item's
        /// type. It does not start baking.
        /// </summary>
        internal void ApplyAppearance(Guid skinInvID, Guid eyeInvID, Dictionary<Guid, Net_ClothingLayer> clothingLayers)
        {
            InventoryItem Skin = Manager.Inventory.GetInventoryEntity<InventoryItem>(skinInvID);
            InventoryItem Eyes = Manager.Inventory.GetInventoryEntity<InventoryItem>(eyeInvID);
            Baker_Eye.SetBaseLayer(Eyes);
            Baker_Head.SetBaseLayer(Skin);
            Baker_Upper.SetBaseLayer(Skin);
            Baker_Lower.SetBaseLayer(Skin);

            if(clothingLayers != null)
            {
                foreach(Net_ClothingLayer Layer in clothingLayers.Values)
                {
                    InventoryItem ClothingItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(Layer.InventoryID);
                    // Items whose type is not head, upper or lower clothing are ignored.
                    switch(ClothingItem.InvType)
                    {
                        case Enum_AssetType.ClothingHead:
                            Baker_Head.Clothing_Add(ClothingItem.InvID, ClothingItem.AssetID, Layer.LayerSort);
                            break;
                        case Enum_AssetType.ClothingUpper:
                            Baker_Upper.Clothing_Add(ClothingItem.InvID, ClothingItem.AssetID, Layer.LayerSort);
                            break;
                        case Enum_AssetType.ClothingLower:
                            Baker_Lower.Clothing_Add(ClothingItem.InvID, ClothingItem.AssetID, Layer.LayerSort);
                            break;
                    }    
                }
            }            
        }

        /// <summary>
        /// Always sets the flag on all four collections, but only a true value starts a bake.
        /// </summary>
        internal void RebakeRequiredAll(bool rebakeRequired)
        {
            Baker_Eye.DoRebake = rebakeRequired;
            Baker_Head.DoRebake = rebakeRequired;
            Baker_Upper.DoRebake = rebakeRequired;
            Baker_Lower.DoRebake = rebakeRequired;

            if (rebakeRequired) { StartBaking(); }
        }


        /// <summary>
        /// Eye items replace the eye base and skin items replace the base of the three body
        /// collections, while clothing is added with sortOrder. Items of any other type change
        /// nothing, yet startRebake still starts a bake.
        /// </summary>
        internal void AddInventoryItem(InventoryItem inventory, bool startRebake, byte sortOrder = 0)
        {
            switch (inventory.InvType)
            {
                case Enum_AssetType.ClothingEye:
                    Baker_Eye.SetBaseLayer(inventory);
                    break;
                case Enum_AssetType.ClothingHead:
                    Baker_Head.Clothing_Add(inventory.InvID, inventory.AssetID, sortOrder);
                    break;
                case Enum_AssetType.ClothingUpper:
                    Baker_Upper.Clothing_Add(inventory.InvID, inventory.AssetID, sortOrder);
                    break;
                case Enum_AssetType.ClothingLower:
                    Baker_Lower.Clothing_Add(inventory.InvID, inventory.AssetID, sortOrder);
                    break;
                case Enum_AssetType.AvatarSkin:
                    Baker_Head.SetBaseLayer(inventory);
                    Baker_Upper.SetBaseLayer(inventory);
                    Baker_Lower.SetBaseLayer(inventory);
                    break;
            }

            if(startRebake) { StartBaking(); }
        }

        /// <summary>
        /// Removal is tried on all four collections because the ID's collection is not known here.
        /// </summary>
        internal void RemoveInventoryItem(Guid invID, bool startRebake)
        {
            Baker_Eye.TryRemoveInventory(invID);
            Baker_Head.TryRemoveInventory(invID);
            Baker_Upper.TryRemoveInventory(invID);
            Baker_Lower.TryRemoveInventory(invID);

            if(startRebake) { StartBaking(); }
        }

        /// <summary>
        /// Forwards the new sort order to every collection and does not start baking.
        /// </summary>
        internal void MarkUpdated(Guid invID, byte sortOrder)
        {
            Baker_Eye.MarkUpdated(invID, sortOrder);
            Baker_Head.MarkUpdated(invID, sortOrder);
            Baker_Upper.MarkUpdated(invID, sortOrder);
            Baker_Lower.MarkUpdated(invID, sortOrder);
        }

        internal void StartBaking()
        {
            // The counter is set before finalizing, so a collection that reports ready during its
            // own LayersFinalize call is still counted.
            BakesWaiting = 4;
            Baker_Eye.LayersFinalize();
            Baker_Head.LayersFinalize();
            Baker_Upper.LayersFinalize();
            Baker_Lower.LayersFinalize();
        }

        private void OnBakeReady(BakeCollection baker)
        {
            // Example: after StartBaking the counter is 4, and the fourth ready notification
            // brings it to 0, which fires the callback once.
            BakesWaiting--;
            if(BakesWaiting == 0)
            {
                Event_BakeCompleted?.Invoke();
            }
        }


        /// <summary>
        /// Each call moves ImportCurrent one step forward and uploads that collection: eye to head,
        /// head to upper, upper to lower. Any other value, including lower after a finished run,
        /// starts again at eye.
        /// </summary>
        internal void UploadBakedTextures()
        {
            switch(ImportCurrent)
            {
                case Enum_AssetType.ClothingEye:
                    ImportCurrent = Enum_AssetType.ClothingHead;
                    StartUpload(Baker_Head);
                    break;
                case Enum_AssetType.ClothingHead:
                    ImportCurrent = Enum_AssetType.ClothingUpper;
                    StartUpload(Baker_Upper);
                    break;
                case Enum_AssetType.ClothingUpper:
                    ImportCurrent = Enum_AssetType.ClothingLower;
                    StartUpload(Baker_Lower);
                    break;
                default:
                    ImportCurrent = Enum_AssetType.ClothingEye;
                    StartUpload(Baker_Eye);
                    break;
            }
        }

        /// <summary>
        /// A collection with nothing to upload is skipped at once, either by going on to the next
        /// step or, on the lower step, by reporting that all uploads are done.
        /// </summary>
        private void StartUpload(BakeCollection baker)
        {
            if (baker.UploadRequired)
            {
                if(AssetImporter.Import(baker.FilePathPNG))
                {
                    // Uses the first imported item, which relies on ResetImporter having emptied
                    // the importer after the previous step.
                    Manager.Assets.Asset_Upload(AssetImporter.ImportedItems.Values.First(), OnUploadComplete);
                }
            }
            else
            {
                if (ImportCurrent != Enum_AssetType.ClothingLower)
                {
                    UploadBakedTextures();
                }
                else
                {
                    Event_AllUploadsCompleted?.Invoke();
                }
            }
        }

        private void OnUploadComplete(BaseTaskEventArgs e)
        {
            // Finds the finished job by the task ID that the upload reports.
            AssetUploadJob ThisJob = AssetImporter.ImportedItems[e.TaskID];

            // ImportCurrent still names the collection whose upload just finished, because it only
            // moves forward in UploadBakedTextures.
            switch(ImportCurrent)
            {
                case Enum_AssetType.ClothingEye:
                    UploadCompleted(Baker_Eye, ThisJob);
                    break;
                case Enum_AssetType.ClothingHead:
                    UploadCompleted(Baker_Head, ThisJob);
                    break;
                case Enum_AssetType.ClothingUpper:
                    UploadCompleted(Baker_Upper, ThisJob);
                    break;
                case Enum_AssetType.ClothingLower:
                    UploadCompleted(Baker_Lower, ThisJob);
                    break;
            }

            // Cleared before the next step so the next import's item is the only one present.
            AssetImporter.ResetImporter();

            if (ImportCurrent != Enum_AssetType.ClothingLower)
            {
                UploadBakedTextures();
            }
            else
            {
                Event_AllUploadsCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Marks the collection as uploaded and removes its temporary files. It keeps the new asset
        /// ID only on upload_success and stores Guid.Empty for any other state.
        /// </summary>
        private void UploadCompleted(BakeCollection baker, AssetUploadJob ThisJob)
        {
            baker.UploadRequired = false;
            baker.CleanTemp();

            if (ThisJob.UploadState == Enum_UploadState.upload_success)
            {
                baker.FinalBakeAssetID = ThisJob.FinalID;
            }
            else
            {
                baker.FinalBakeAssetID = Guid.Empty;
            }
        }

        /// <summary>
        /// Removes the temporary bake files of all four collections.
        /// </summary>
        internal void ClearTmpFiles()
        {
            Baker_Eye.CleanTemp();
            Baker_Head.CleanTemp();
            Baker_Upper.CleanTemp();
            Baker_Lower.CleanTemp();
        }
    }
}
