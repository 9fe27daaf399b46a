using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Network;
using Galaxy.Viewer.TaskQueue;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Viewer.Inventory
{
    /// <summary>
    /// Manages all avatar inventory and presents a managed request/response model for the UI to query available inventory without blocking the UI
    /// </summary>
    internal class Manager_Inventory : ManagerBase
    {
        /// <summary>
        /// Reference dictionary of all avatar inventory
        /// </summary>
        private Dictionary<Guid, IInventoryEntity> InventoryArray;
        /// <summary>
        /// Holds caller callbacks keyed by the prospective folder ID passed to CreateNewFolder.
        /// They fire when the creation response for that ID arrives, whether it succeeded or
        /// failed.
        /// </summary>
        private readonly Controller_Callbacks Controller_RequestCallbacks;

        /// <summary>
        /// Ordered queue of all inventory folders requests used to smooth execution of the main update cycle
        /// </summary>
        private readonly Queue<Guid> RequestQueue;

        private readonly PEncoder_Inventory PacketEncoder;

        /// <summary>
        /// List of move requests that the universe server may respond to, allows the client to initiate move comparisons after execution
        /// </summary>
        private readonly Dictionary<Guid, NetRequest_MoveInventory> PendingMoveRequestData;

        /// <summary>
        /// List of rename requests that the universe server may respond to, allowing the client to apply name changes after execution
        /// </summary>
        private readonly Dictionary<Guid, NetRequest_RenameInventory> PendingRenameRequestData;

        /// <summary>
        /// List of asset reference change requests that the universe server may respond to
        /// </summary>
        private readonly Dictionary<Guid, NetRequest_ChangeAssetRef> PendingChangeAssetRefRequestData;

        /// <summary>
        /// Active request payload for the creation of a folder
        /// </summary>
        private NetRequest_InvCreateFolder PendingCreateFolderRequest;

        #region Events

        /// <summary>
        /// Triggered when a new inventory entity is created
        /// </summary>
        internal TaskQueueDelegate Event_InvNode_Create;

        /// <summary>
        /// Triggered when an inventory entity is removed
        /// </summary>
        internal TaskQueueDelegate Event_InvNode_Remove;

        /// <summary>
        /// Triggered when an inventory entity is moved within the database
        /// </summary>
        internal TaskQueueDelegate Event_InvNode_Move;

        /// <summary>
        /// Triggered when an inventory entity is renamed within the database
        /// </summary>
        internal TaskQueueDelegate Event_InvNode_Rename;

        /// <summary>
        /// Triggered when an inventory folder has finished processing its last request
        /// </summary>
        internal TaskQueueDelegate Event_InvRefresh;

        #endregion Events

        /// <summary>
        /// Public constructor for the Inventory manager class
        /// </summary>
        internal Manager_Inventory()
            :base()
        {
            // Keyed by InvID, which is ItemID for items and FolderID for folders. Root folders
            // have Guid.Empty as their parent.
            InventoryArray = new Dictionary<Guid, IInventoryEntity>();

            PacketEncoder = new PEncoder_Inventory();
            RequestQueue = new Queue<Guid>();

            Controller_RequestCallbacks = new Controller_Callbacks();

            PendingMoveRequestData = new Dictionary<Guid, NetRequest_MoveInventory>();
            PendingRenameRequestData = new Dictionary<Guid, NetRequest_RenameInventory>();
            PendingChangeAssetRefRequestData = new Dictionary<Guid, NetRequest_ChangeAssetRef>();
        }

        /// <summary>
        /// Initializes the Inventory Manager and registers required packet/systems event handlers
        /// </summary>
        internal override void Initialize()
        {
            Manager.Network.Subscribe_UniversePackets(Enum_Service.INVENTORY, Handle_UniversePacket);
            // The DRS task started here is reported complete by MainUpdate_Run once the request
            // queue has drained.
            Manager.Gatekeeper.DRS_Universe.Subscribe(1, Enum_DRSOrder.RunFirst, Universe_DRSRequest);
        }

        #region Universe DRS Methods

        /// <summary>
        /// DRS message handler, triggered when DRS system has initialized and client is ready to request the avatar's inventory
        /// </summary>
        private void Universe_DRSRequest()
        {
            // Construct generic top level folders
            Build_AddFolder(Constants.FolderAnimation, Guid.Empty, "Animation");
            // Root folders use Guid.Empty as their parent. Rename, move and transfer use that to
            // refuse them. They get 0 for both timestamps.
            Build_AddFolder(Constants.FolderTrash, Guid.Empty, "Trash");
            Build_AddFolder(Constants.FolderMisc, Guid.Empty, "Misc");
            Build_AddFolder(Constants.FolderTexture, Guid.Empty, "Textures");
            Build_AddFolder(Constants.FolderMaterials, Guid.Empty, "Materials");
            Build_AddFolder(Constants.FolderModels, Guid.Empty, "Models");
            Build_AddFolder(Constants.FolderText, Guid.Empty, "Text");
            Build_AddFolder(Constants.FolderSound, Guid.Empty, "Sounds");
            Build_AddFolder(Constants.FolderClothes, Guid.Empty, "Clothing");
            Build_AddFolder(Constants.FolderLandmarks, Guid.Empty, "Landmarks");
            Build_AddFolder(Constants.FolderReceived, Guid.Empty, "Received");

            // Queue requests for content of known folders
            lock (RequestQueue)
            {
                RequestQueue.Enqueue(Constants.FolderAnimation);
                RequestQueue.Enqueue(Constants.FolderTrash);
                RequestQueue.Enqueue(Constants.FolderMisc);
                RequestQueue.Enqueue(Constants.FolderMaterials);
                RequestQueue.Enqueue(Constants.FolderTexture);
                RequestQueue.Enqueue(Constants.FolderModels);
                RequestQueue.Enqueue(Constants.FolderText);
                RequestQueue.Enqueue(Constants.FolderSound);
                RequestQueue.Enqueue(Constants.FolderClothes);
                RequestQueue.Enqueue(Constants.FolderLandmarks);
                RequestQueue.Enqueue(Constants.FolderReceived);
            }

            // This sends only the first queued contents request. Each later request goes out when
            // the previous contents response arrives, so only one request is driven at a time from
            // this chain.
            MainUpdate_Run();
        }

        #endregion Universe DRS Methods

        #region Universe Packet Processing

        /// <summary>
        /// Main packet distribution method, directs incoming packets from the network managers to their respective processing method
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Handle_UniversePacket(NetworkPacket packet)
        {
            switch((Enum_PackInventory)packet.PacketType)
            {
                case Enum_PackInventory.V1_FOLDER_CONTENTS: Network_FolderContents(packet); break;
                case Enum_PackInventory.V1_NEW_FOLDER: Network_FolderCreated(packet); break;
                case Enum_PackInventory.V1_MOVE_INVENTORY: Network_MoveGrouping(packet); break;
                case Enum_PackInventory.V1_TRASH_CLEAR: Network_ClearTrash(packet); break;
                case Enum_PackInventory.V1_RENAME_INVENTORY: Network_RenameResponse(packet); break;
                case Enum_PackInventory.V1_REPLACE_ASSET: Network_ChangeAssetRefResponse(packet); break;
                case Enum_PackInventory.V1_TRANSFER_RECEIVED: Network_TransferResult(packet); break;
                case Enum_PackInventory.V1_TRANSFER_REQUEST: Network_TransferAuth(packet); break;

                // Only the eight types above are handled. Any other type throws out of the network
                // callback.
                default: throw new Exception("Inventory Manager received unidentified message type: " + packet.PacketType.ToString());
            }
        }

        /// <summary>
        /// Process the content of a response to a request for a folder's entities from the remote universe
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Network_FolderContents(NetworkPacket packet)
        {
            // resp.FolderID is the parent of every folder and item in the response. Each new
            // folder is queued for its own contents request, so the tree is fetched level by level
            // as responses arrive.
            NetResponse_InvContents resp = PacketEncoder.ReadResponse_InvContents(packet);

            // Add all returned folders to the system
            foreach(var netFolder in resp.Folders)
                Build_AddFolder(netFolder.FolderID, resp.FolderID, netFolder.FolderName, netFolder.Created, netFolder.Modified);

            // Add all returned items to the system
            foreach(var netItem in resp.Items)
                Build_AddItem(resp.FolderID, netItem);

            // Has the avatar just received inventory from elsewhere?
            if(resp.IsTransfer == true)
                Manager.GUI.PopNotes.Create("Inventory Added To Received Items Folder");

            // Queue next folder request in sequence
            MainUpdate_Run();
        }

        /// <summary>
        /// Process the result of a request to create a new inventory folder object
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Network_FolderCreated(NetworkPacket packet)
        {
            NetResponse_Generic resp = PacketEncoder.ReadResponse_Generic(packet);

            // Only one folder creation is tracked at a time. If CreateNewFolder is called again
            // before the response, it replaces the pending request, and the earlier response then
            // fails this check and throws.
            if(PendingCreateFolderRequest == null || PendingCreateFolderRequest.FolderID != resp.GenericID)
                throw new Exception("Received folder creation response for unidentified folder");

            // On failure no folder is added. The callbacks still receive the response so the
            // caller can read the result code.
            if(resp.ResultCode == Enum_NetworkResponse.Success)
            {
                // The new folder is stamped with local time at the moment the response is handled,
                // for both created and modified.
                uint now = GalaxyTimeStamp.Now;
                Build_AddFolder(PendingCreateFolderRequest.FolderID, PendingCreateFolderRequest.FolderParentID, PendingCreateFolderRequest.FolderName, now, now);
            }

            // Callbacks fire before the pending record is cleared, because the callback key is
            // read from it.
            Controller_RequestCallbacks.TriggerCallbacks(PendingCreateFolderRequest.FolderID, resp);
            PendingCreateFolderRequest = null;
        }

        /// <summary>
        /// Process the response from a universe server containing references to entities that *could not* be moved
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Network_MoveGrouping(NetworkPacket packet)
        {
            // GenericID echoes the RequestID of the move request. RefList names the entities the
            // server refused to move.
            NetResponse_GenericRefList resp = PacketEncoder.ReadResponse_GenericRefList(packet);

            NetRequest_MoveInventory orig = null;
            // The move request is taken out under the same lock that MoveInventory uses when
            // adding it, so a response can be handled only once.
            lock (PendingMoveRequestData)
            {
                if (PendingMoveRequestData.ContainsKey(resp.GenericID) == true)
                {
                    orig = PendingMoveRequestData[resp.GenericID];
                    PendingMoveRequestData.Remove(resp.GenericID);
                }
            }

            // A response whose request ID is not pending is ignored entirely.
            if(orig != null)
            {
                // If the move was successful, then perform a diff between known entities and what the generic ref list contains to identify which entities failed
                if (resp.ResultCode == Enum_NetworkResponse.Success)
                {
                    // List: Items
                    foreach (var invItem in orig.MoveItems)
                        if (resp.RefList.Contains(invItem) == false)
                            Build_MoveEntity(invItem, orig.TargetFolder);

                    // List: Folders
                    foreach (var invFolder in orig.MoveFolders)
                        if (resp.RefList.Contains(invFolder) == false)
                            Build_MoveEntity(invFolder, orig.TargetFolder);

                    // The guard keeps the count above zero, which "#,###" would print as an empty
                    // string. For example, 1234 prints as "1,234".
                    if (resp.RefList.Count > 0)
                        Manager.GUI.PopNotes.Create("Unable to move " + resp.RefList.Count.ToString("#,###") + " inventory items!");

                    // The refresh event is queued only on the success path.
                    Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvRefresh));
                }
                else
                    Manager.GUI.PopNotes.Create("Move Inventory Failed!");
            }
        }

        /// <summary>
        /// Process the purging of all items from the trash folder
        /// Entities are located downstream of the trash from the local inventory references
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Network_ClearTrash(NetworkPacket packet)
        {
            // The packet is not read. Every cached entity below the Trash folder is collected
            // recursively, and Trash itself is kept.
            Dictionary<Guid, IInventoryEntity> trashGroup = new Dictionary<Guid, IInventoryEntity>();
            RecursiveForwardGrouping(Constants.FolderTrash, ref InventoryArray, ref trashGroup);

            // This iterates the collected copy, not InventoryArray, so removing entries during the
            // loop is allowed. A remove event is queued for each one, nested entries included.
            foreach (var okey in trashGroup.Keys)
                Build_RemoveEntity(okey);

            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvRefresh));
        }

        /// <summary>
        /// Process the response from the remote universe indicating a rename request was *either* accepted or denied
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Network_RenameResponse(NetworkPacket packet)
        {
            NetResponse_Generic resp = PacketEncoder.ReadResponse_Generic(packet);

            // GenericID is the inventory ID used as the key in RenameInventory. A response that is
            // not pending still clears the wait cursor.
            if(PendingRenameRequestData.ContainsKey(resp.GenericID) == true)
            {
                NetRequest_RenameInventory orig = PendingRenameRequestData[resp.GenericID];
                PendingRenameRequestData.Remove(resp.GenericID);

                if(resp.ResultCode == Enum_NetworkResponse.Success)
                    Build_RenameEntity(orig.InventoryID, orig.RenameTo);
                else
                    Manager.GUI.PopNotes.Create("Unable to rename inventory!");
            }

            // Remove wait cursor
            Manager.GUI.Cursors.RemoveWaitCursorToken(resp.GenericID); 
        }

        /// <summary>
        /// Process the response from the remote universe indicating a inventory asset reference change request was *either* accepted or denied
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Network_ChangeAssetRefResponse(NetworkPacket packet)
        {
            NetResponse_Generic resp = PacketEncoder.ReadResponse_Generic(packet);

            if(PendingChangeAssetRefRequestData.ContainsKey(resp.GenericID) == true)
            {
                NetRequest_ChangeAssetRef orig = PendingChangeAssetRefRequestData[resp.GenericID];
                PendingChangeAssetRefRequestData.Remove(resp.GenericID);

                if (resp.ResultCode == Enum_NetworkResponse.Success)
                    (InventoryArray[orig.InventoryID] as InventoryItem).AssetID = orig.NewAssetRef;
                else
                    Manager.GUI.PopNotes.Create("Unable to update inventory asset reference!: " + resp.ResultCode.ToString());
            }

            // Remove wait cursor
            Manager.GUI.Cursors.RemoveWaitCursorToken(resp.GenericID);
        }

        #endregion Universe Packet Processing

        #region Inventory Content Querying and Retrieval

        /// <summary>
        /// Adds a new request for a folder's content items to the necessary queue manager for processing
        /// </summary>
        /// <param name="folderID">Inventory folder to request</param>
        private void MainUpdate_AddRequest(Guid folderID)
        {
            lock(RequestQueue)
            {
                // A folder already waiting in the queue is not added a second time.
                if (RequestQueue.Contains(folderID) == false)
                    RequestQueue.Enqueue(folderID);
            }
        }

        /// <summary>
        /// Main update cycle for the inventory manager, responsible for maintaining the content cache of the avatar's inventory
        /// </summary>
        private void MainUpdate_Run()
        {
            if(RequestQueue.Count > 0)
            {
                Guid requestFolder;
                lock(RequestQueue)
                    requestFolder = RequestQueue.Dequeue();

                NetRequest_InvContents req = new NetRequest_InvContents() { FolderID = requestFolder, CacheDate = 123 };
                Manager.Network.Universe_Send(PacketEncoder.BuildRequest_InvContents(req));
            }
            else
            {
                // No contents request is outstanding from this queue, so listeners refresh and the
                // DRS step is signalled.
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvRefresh));
                Manager.Gatekeeper.UniverseDRS_TaskComplete(true, string.Empty);
            }
        }

        /// <summary>
        /// Queue a refresh of a specific folder's content list
        /// </summary>
        /// <param name="FolderID">Folder reference to refresh</param>
        internal void RefreshFolder(Guid FolderID)
        {
            // Unknown folder IDs are ignored.
            if (InventoryArray.ContainsKey(FolderID) == false)
                return;

            MainUpdate_AddRequest(FolderID);
            // This dequeues the head of the queue, which may be a folder queued earlier rather
            // than this one.
            MainUpdate_Run();
        }

        #endregion Inventory Content Querying and Retrieval

        #region Build Methods

        /// <summary>
        /// Construct new folder object and circulate creation event
        /// </summary>
        /// <param name="fID">Folder ID</param>
        /// <param name="fParent">Folder parent folder ID</param>
        /// <param name="name">Folder name</param>
        private void Build_AddFolder(Guid fID, Guid fParent, string name)
        {
            Build_AddFolder(fID, fParent, name, 0, 0);
        }

        /// <summary>
        /// Construct new folder object and circulate creation event
        /// </summary>
        /// <param name="folderID">Folder ID</param>
        /// <param name="fParent">Folder parent folder ID</param>
        /// <param name="name">Folder name</param>
        private void Build_AddFolder(Guid folderID, Guid fParent, string name, uint dateCreated, uint dateModified)
        {
            // A duplicate folder ID is ignored. The existing entry keeps its name, parent and
            // dates, and no event is raised.
            lock(InventoryArray)
            {
                if (InventoryArray.ContainsKey(folderID) == false)
                {
                    // Construct folder entity
                    InventoryFolder folderNode = new InventoryFolder(folderID, fParent, name)
                    {
                        Created = dateCreated,
                        Modified = dateModified,
                    };

                    // Queue creation event
                    Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvNode_Create, folderNode));

                    // Add local reference
                    InventoryArray.Add(folderNode.FolderID, folderNode);

                    // Submit folder for content query
                    MainUpdate_AddRequest(folderID);
                }
            }
        }

        /// <summary>
        /// Construct new item object and circulate creation event
        /// </summary>
        /// <param name="FolderID">Parent folder reference</param>
        /// <param name="NetItem">Network reference to folder item</param>
        private void Build_AddItem(Guid FolderID, Net_InvItem NetItem)
        {
            // Only add the item if we don't have a matching key
            if (InventoryArray.ContainsKey(NetItem.ItemID))
                return;

            InventoryItem itemNode = new InventoryItem(NetItem.ItemID, FolderID, NetItem.ItemAssetID, NetItem.ItemName, NetItem.ItemPerms, (Enum_AssetType)(byte)NetItem.ItemType)
            {
                Created = NetItem.ItemCreated,
                Modified = NetItem.ItemModified,
                CreatorID = NetItem.ItemCreator,
                IsWorn = Manager.Avatar.IsInventoryWorn(NetItem.ItemID),
                Flags = new InventoryFlags(NetItem.ItemFlags),
            };

            // Queue creation event
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvNode_Create, itemNode));

            // Add local reference
            lock(InventoryArray)
                InventoryArray.Add(itemNode.ItemID, itemNode);
        }
        #endregion Build Methods

        #region Destroy Methods

        /// <summary>
        /// Remove an entity (item/folder) from the inventory node database
        /// </summary>
        /// <param name="entityID">Item/folder to be removed</param>
        private void Build_RemoveEntity(Guid entityID)
        {
            if (InventoryArray.ContainsKey(entityID) == true)
                InventoryArray.Remove(entityID);

            // The remove event is queued even when the ID was not cached.
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvNode_Remove, entityID));
        }

        #endregion Destroy Methods

        #region Build/Modification Methods

        /// <summary>
        /// Apply the relevant changes to an entity as it is moved within the database, including associated events/notifications
        /// </summary>
        /// <param name="itemID">Inventory item that has been moved</param>
        /// <param name="newParent">New parent folder reference</param>
        private void Build_MoveEntity(Guid itemID, Guid newParent)
        {
            // The ID must be cached, or the indexer throws. Callers pass IDs taken from a pending
            // move request.
            IInventoryEntity entityNode = InventoryArray[itemID];
            entityNode.ParentFolderID = newParent;

            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvNode_Move, entityNode));
        }

        /// <summary>
        /// Apply the relevant changes to an entity as it is renamed within the database, including associated events/notifications
        /// </summary>
        /// <param name="itemID">Inventory item that has been renamed</param>
        /// <param name="newName">New inventory item name</param>
        private void Build_RenameEntity(Guid itemID, string newName)
        {
            IInventoryEntity entityNode = InventoryArray[itemID];
            entityNode.Name = newName;

            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvNode_Rename, entityNode));
        }

        #endregion Build/Modification Methods

        #region Remote Requests

        /// <summary>
        /// Request the creation of a new inventory folder object on the remote universe
        /// </summary>
        /// <param name="ParentFolder">Parent folder reference</param>
        /// <param name="NewID">Prospective folder reference (generate before request and apply after response)</param>
        /// <param name="strName">Target name of new inventory folder</param>
        /// <param name="callback">Request state callback delegate</param>
        internal void CreateNewFolder(Guid ParentFolder, Guid NewID, string strName, TaskQueueDelegate callback)
        {
            // Guid.Empty is accepted as a parent and creates a root-level folder. An unknown
            // non-empty parent returns without storing the callback or sending anything.
            if ((InventoryArray.ContainsKey(ParentFolder) == false) && (ParentFolder != Guid.Empty))
                return;

            if (callback != null)
                Controller_RequestCallbacks.StoreCallback(NewID, callback);

            // Sanitize new folder name
            string folderName = strName.Trim();
            if (folderName == string.Empty)
                folderName = "New Folder";

            PendingCreateFolderRequest = new NetRequest_InvCreateFolder()
            {
                FolderID = NewID,
                FolderName = folderName,
                FolderParentID = ParentFolder,
            };

            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_CreateFolder(PendingCreateFolderRequest));
        }

        /// <summary>
        /// Method to request an inventory object be renamed
        /// </summary>
        /// <param name="inventoryID">Inventory folder/item to be renamed</param>
        /// <param name="newText">Target name for inventory object</param>
        internal void RenameInventory(Guid inventoryID, string newText)
        {
            if (InventoryArray.ContainsKey(inventoryID) == false)
            {
                Manager.GUI.PopNotes.Create("Unable to rename inventory, item or folder not found!");
                return;
            }

            IInventoryEntity entry = InventoryArray[inventoryID];
            // Entries whose parent is Guid.Empty are root folders and are refused.
            if (entry.ParentFolderID == Guid.Empty)
            {
                Manager.GUI.PopNotes.Create("Unable to rename root inventory folders!");
                return;
            }

            // Only the exact empty string is rejected. The name is otherwise sent as given.
            if (newText == string.Empty)
            {
                Manager.GUI.PopNotes.Create("Unable to rename inventory, no name was given!");
                return;
            }

            // The cursor token is removed in Network_RenameResponse using the same inventory ID.
            Manager.GUI.Cursors.AddWaitCursorToken(inventoryID);

            NetRequest_RenameInventory req = new NetRequest_RenameInventory()
            {
                InventoryID = inventoryID,
                IsFolder = entry.InvType == Enum_AssetType.Folder,
                RenameTo = newText,
            };

            // Keyed by inventory ID, so only one rename per entity can be pending. Dictionary.Add
            // throws on a second one before the response arrives.
            PendingRenameRequestData.Add(inventoryID, req);
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_RenameInventory(req));
        }

        /// <summary>
        /// Method to request a change in the underlying asset reference of an inventory item
        /// </summary>
        /// <param name="invItem">Inventory reference to be changed</param>
        /// <param name="assetID">New asset reference</param>
        internal void ChangeAssetRef(InventoryItem invItem, Guid assetID)
        {
            // Unsupported types and unchanged references return without a cursor token or request.
            if (Utils_Assets.InventoryEditSupport(invItem.InvType) == false || invItem.AssetID == assetID)
                return;

            Manager.GUI.Cursors.AddWaitCursorToken(invItem.ItemID);

            NetRequest_ChangeAssetRef req = new NetRequest_ChangeAssetRef()
            {
                InventoryID = invItem.ItemID,
                NewAssetRef = assetID,
            };

            // Keyed by item ID. A second change to the same item before its response makes Add
            // throw.
            PendingChangeAssetRefRequestData.Add(req.InventoryID, req);
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_ChangeAssetRef(req));
        }

        /// <summary>
        /// Request to move a set of inventory items/folders to a different location on the remote universe server
        /// </summary>
        /// <param name="targetFolderRef">Target location (universe server inventory folder reference)</param>
        /// <param name="moveRefs">Individual inventory items/folders to be moved</param>
        internal void MoveInventory(Guid targetFolderRef, Guid[] moveRefs)
        {
            // The target must be a cached folder. Otherwise nothing happens.
            if (GetInventoryEntity<InventoryFolder>(targetFolderRef) == null)
                return;

            Dictionary<Guid, IInventoryEntity> moveItems = new Dictionary<Guid, IInventoryEntity>();
            foreach (var entityRef in moveRefs)
            {
                IInventoryEntity invObj = GetInventoryEntity<IInventoryEntity>(entityRef);
                // Unknown IDs and root folders are dropped. moveRefs must not repeat an ID,
                // because Add throws on the duplicate.
                if (invObj != null && invObj.ParentFolderID != Guid.Empty)
                    moveItems.Add(invObj.InvID, invObj);
            }

            MoveInventory(targetFolderRef, ref moveItems);
        }

        /// <summary>
        /// Request to move a set of inventory items/folders to a different location on the remote universe server
        /// </summary>
        /// <param name="targetFolder">Target location (universe server inventory folder reference)</param>
        /// <param name="moveGroup">Collection of individual inventory items/folders to be moved</param>
        private void MoveInventory(Guid targetFolder, ref Dictionary<Guid, IInventoryEntity> moveGroup)
        {
            // Condense move list to ensure we do not move an entity into itself or where it already is
            List<Guid> toUnkey = new List<Guid>();
            // This removes the target folder itself, entities already inside it, and root folders.
            foreach (var entity in moveGroup.Values)
            {
                // Do not perform a move operation on ourselves, or our parent folder
                if (entity.InvID == targetFolder || entity.ParentFolderID == targetFolder || entity.ParentFolderID == Guid.Empty)
                    toUnkey.Add(entity.InvID);
            }

            foreach (var key in toUnkey)
                moveGroup.Remove(key);
            toUnkey.Clear();

            // Iterate move list, populating the unkey list with entities whose ancestors are already being moved
            foreach (var entity in moveGroup.Values)
            {
                // An entity with an ancestor in the group is dropped, because moving the ancestor
                // carries it along. For example, selecting folder A and an item inside A sends
                // only A.
                if (RemoveDownStreamChildren(entity, ref moveGroup) == false)
                    toUnkey.Add(entity.InvID);
            }

            // Remove the cited entities from the move collection
            foreach (var key in toUnkey)
                moveGroup.Remove(key);

            // If nothing is left, no request is sent and no pending record is made.
            if (moveGroup.Count == 0)
                return;

            // Construct new move request record
            NetRequest_MoveInventory netRequest = new NetRequest_MoveInventory()
            {
                RequestID = Guid.NewGuid(),
                TargetFolder = targetFolder,
            };

            foreach (var entry in moveGroup.Values)
            {
                // Folders and items are sent in separate lists, chosen by InvType.
                if (entry.InvType == Enum_AssetType.Folder)
                    netRequest.MoveFolders.Add(entry.InvID);
                else
                    netRequest.MoveItems.Add(entry.InvID);
            }

            lock(PendingMoveRequestData)
                PendingMoveRequestData.Add(netRequest.RequestID, netRequest);

            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_MoveInventory(netRequest));
        }

        /// <summary>
        /// Recursive analysis method that walks an entity's ancestors to check whether any of them is part of the moveGroup collection
        /// </summary>
        /// <param name="entity">Inventory entity to query</param>
        /// <param name="moveGroup">Collection of entities prospective for the move</param>
        /// <returns>True if no ancestor of the entity is part of the move collection</returns>
        private bool RemoveDownStreamChildren(IInventoryEntity entity, ref Dictionary<Guid, IInventoryEntity> moveGroup)
        {
            // If we've reached a null parent reference (empty GUID) the inventory tree has successfully been processed
            if (entity.ParentFolderID == Guid.Empty)
                return true;

            // If we find one of the objects that the child is supposed to be being moved to it is also considered to not be viable
            foreach (var item in moveGroup.Values)
                if (entity.ParentFolderID == item.InvID)
                    return false;

            return RemoveDownStreamChildren(InventoryArray[entity.ParentFolderID], ref moveGroup);
        }

        #endregion Remote Requests

        #region Transfers

        /// <summary>
        /// GUI request to open an inventory transfer request window
        /// </summary>
        /// <param name="targetUserID">Target of the outbound transfer request</param>
        /// <param name="itemIDs">Inventory packed into the request</param>
        internal void OpenTransferWindow(Guid targetUserID, Guid[] itemIDs)
        {
            Dictionary<Guid, IInventoryEntity> iSelectedItems = new Dictionary<Guid, IInventoryEntity>();
            foreach (var iKey in itemIDs)
            {
                // Unknown entries and root folders are skipped.
                if (InventoryArray.ContainsKey(iKey) == false || InventoryArray[iKey].ParentFolderID == Guid.Empty)
                    continue;

                if (iSelectedItems.ContainsKey(iKey) == false)
                    iSelectedItems.Add(iKey, InventoryArray[iKey]);

                // Selected folders are expanded to all their descendants. ContainsKey keeps each
                // entity in the selection only once.
                if (InventoryArray[iKey] as InventoryFolder != null)
                    RecursiveForwardGrouping(iKey, ref InventoryArray, ref iSelectedItems);
            }

            InvTransferOutGroup itemGroup = new InvTransferOutGroup(iSelectedItems);
            itemGroup.StartAssessment();

            // The window opens only if the group still holds entries after assessment.
            if(itemGroup.InventoryList.Count > 0)
                Manager.GUI.Form_Open(new Form_InvTransfer(targetUserID, Guid.NewGuid(), itemGroup));
            else
                Manager.GUI.PopNotes.Create("Transfer aborted, no items found!");
        }

        /// <summary>
        /// Network interface method to push an inventory transfer request to the remote universe server
        /// </summary>
        /// <param name="targetUser">Target of the transfer as a user reference</param>
        /// <param name="transferID">Transfer ID reference</param>
        /// <param name="items">Group of inventory objects placed in the transfer request</param>
        internal void StartInventoryTransfer(Guid targetUser, Guid transferID, Dictionary<Guid, IInventoryEntity> items)
        {
            NetRequest_Transfer reqPacket = new NetRequest_Transfer() { TransferID = transferID, TargetID = targetUser };

            foreach (var invObj in items.Values)
            {
                if (invObj.InvType == Enum_AssetType.Folder)
                    reqPacket.Folders.Add(invObj.InvID);
                else
                    reqPacket.Items.Add(invObj.InvID);
            }

            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Transfer(reqPacket));
        }

        /// <summary>
        /// Network interface method, called when processing a validation request for an incoming transfer request, this method opens the GUI accept/decline dialog so that the user may choose how to proceed
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Network_TransferAuth(NetworkPacket packet)
        {
            NetRequest_TransferAuth reqPacket = PacketEncoder.Read_TransferAuth(packet);

            Dictionary<Guid, IInventoryEntity> iSelectedItems = new Dictionary<Guid, IInventoryEntity>();
            // These entities are built only for the dialog and are never added to InventoryArray.
            // Items get Guid.Empty as their asset and 0 as their permission byte. A repeated
            // ItemID in the packet makes Add throw.
            foreach (var authItem in reqPacket.AuthItems)
            {
                if (authItem.ItemType == (int)Enum_AssetType.Folder)
                {
                    InventoryFolder iFolder = new InventoryFolder(authItem.ItemID, authItem.ParentID, authItem.ItemName);
                    iSelectedItems.Add(iFolder.FolderID, iFolder);
                }
                else
                {
                    InventoryItem iItem = new InventoryItem(authItem.ItemID, authItem.ParentID, Guid.Empty, authItem.ItemName, 0, (Enum_AssetType)(byte)authItem.ItemType);
                    iSelectedItems.Add(iItem.ItemID, iItem);
                }
            }

            Manager.GUI.Form_Open(new Form_InvTransfer(reqPacket.SenderID, reqPacket.TransferID, iSelectedItems));
        }

        /// <summary>
        /// Network interface method, called when a transfer request has been authorized or rejected and requires the remote universe to be informed
        /// </summary>
        /// <param name="transferID">Transfer ID reference</param>
        /// <param name="authResult">Success or not of authorization process</param>
        internal void SendTransferAuthResult(Guid transferID, Enum_NetworkResponse authResult)
        {
            NetResponse_Generic resPacket = new NetResponse_Generic(transferID, authResult);
            // The reply reuses the sender's transfer ID so the server can match it.
            Manager.Network.Universe_Send(PacketEncoder.BuildResponse_Generic(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_TRANSFER_AUTHED, resPacket));
        }

        /// <summary>
        /// Network interface method, called when the result of an inventory transfer operation needs processing by the local avatar manager
        /// </summary>
        /// <param name="packet">Rx packet to be processed</param>
        private void Network_TransferResult(NetworkPacket packet)
        {
            NetResponse_Generic resPacket = PacketEncoder.ReadResponse_Generic(packet);
            // This only shows a notice. The local inventory is not changed here.
            if (resPacket.ResultCode == Enum_NetworkResponse.Success)
                Manager.GUI.PopNotes.Create("Inventory Transfer Accepted");
            else
                Manager.GUI.PopNotes.Create("Inventory Transfer Declined");
        }

        #endregion Transfers

        #region Misc Requests

        /// <summary>
        /// Move the specified inventory items to the avatar trash after user confirmation
        /// </summary>
        /// <param name="itemIDs">Inventory items to be deleted</param>
        internal void MoveToTrash(Guid[] itemIDs)
        {
            Dictionary<Guid, IInventoryEntity> iTrashItems = new Dictionary<Guid, IInventoryEntity>();
            foreach (var iKey in itemIDs)
            {
                // Warn user of inventory which may be worn, inhibiting the whole operation
                if (InventoryArray[iKey].IsWorn == true)
                {
                    Form_MessageBox warnUser = new Form_MessageBox("Delete Inventory", "Unable to delete one or more items as they are attached or worn by your avatar", Enum_MsgBoxButtons.OkOnly, null);
                    warnUser.Show();
                    return;
                }

                iTrashItems.Add(iKey, InventoryArray[iKey]);
            }

            string msgBoxStr;
            // Wording depends on the count. For example, 1500 prints as "1,500".
            if (iTrashItems.Count == 1)
                msgBoxStr = string.Format("Are you sure you want to delete '{0}' from your inventory?", iTrashItems.ElementAt(0).Value.Name);
            else
                msgBoxStr = string.Format("Are you sure you want to delete all '{0}' selected items from your inventory?", iTrashItems.Count.ToString("#,###"));

            // The selection travels through the message box and comes back in
            // TrashInventoryUserReply.
            Form_MessageBox userQuery = new Form_MessageBox("Delete Inventory", msgBoxStr, Enum_MsgBoxButtons.YesNo, TrashInventoryUserReply) { SetPassbackObject = iTrashItems };
            userQuery.Show();
        }

        /// <summary>
        /// Callback handler for Form_MessageBox triggered events, used when a request to trash inventory has been confirmed or declined by the user
        /// </summary>
        /// <param name="e">Parameters used in message box execution event</param>
        private void TrashInventoryUserReply(MessageBoxArgs e)
        {
            // Any answer other than Yes discards the selection.
            if (e.MessageBoxResult != Enum_MsgBoxResult.Yes)
                return;

            Dictionary<Guid, IInventoryEntity> iTrashItems = e.PassBackObject as Dictionary<Guid, IInventoryEntity>;
            // MoveInventory drops entries already in Trash and entries whose ancestors are also
            // selected.
            MoveInventory(Constants.FolderTrash, ref iTrashItems);
        }

        /// <summary>
        /// Request the remote universe to clear any objects located inside the trash folder
        /// </summary>
        internal void ClearTrashFolder()
        {
            // The reply is handled by Network_ClearTrash, which removes everything below Trash
            // from the local cache.
            NetRequest_Generic genReq = new NetRequest_Generic(Guid.NewGuid());
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_TRASH_CLEAR, genReq));
        }

        /// <summary>
        /// Request the restoration of all objects stored directly in the trash folder, moving them to the misc folder
        /// </summary>
        internal void RestoreAllTrash()
        {
            // Only direct children of Trash are moved. Nested contents go with their folders.
            List<InventoryFolder> folderList = RequestFolderList(Constants.FolderTrash);
            List<InventoryItem> trashList = RequestItemList(Constants.FolderTrash);
            Dictionary<Guid, IInventoryEntity> moveGroup = new Dictionary<Guid, IInventoryEntity>();

            foreach (InventoryFolder fld in folderList)
                moveGroup.Add(fld.FolderID, fld);

            foreach (InventoryItem itm in trashList)
                moveGroup.Add(itm.ItemID, itm);

            MoveInventory(Constants.FolderMisc, ref moveGroup);
        }

        #endregion Misc Requests

        /// <summary>
        /// Dispatches by item type. Animations play on the player avatar instead of opening a form,
        /// and other types only show a notice.
        /// </summary>
        internal void Item_Preview(Guid ItemID)
        {
            InventoryItem iItem = GetInventoryEntity<InventoryItem>(ItemID);
            if(iItem != null)
            {
                switch(iItem.InvType)
                {
                    case Enum_AssetType.Texture: Manager.GUI.Form_Open(new Form_PreviewTexture(iItem)); break;
                    case Enum_AssetType.Animation: Manager.Avatar.PlayerAvatar.mAnimation.PlayAnimation(iItem.AssetID); break;
                    case Enum_AssetType.Landmark: Manager.GUI.Form_Open(new Gatekeeper.Form_TeleportPreview(iItem)); break;
                    case Enum_AssetType.Text: Manager.GUI.Form_Open(new Assets.Form_EditText(iItem)); break;
                    case Enum_AssetType.Material: Manager.GUI.Form_Open(new Assets.Form_EditMaterial(iItem)); break;

                    default: Manager.GUI.PopNotes.Create("Unable to preview requested type of inventory item"); break;
                }
            }
            else
                Manager.GUI.PopNotes.Create("Unable to find inventory item for preview");
        }

        /// <summary>
        /// Update the worn state of an inventory item identified by its reference
        /// </summary>
        /// <param name="invID">Inventory item to update</param>
        /// <param name="isWorn">New attached/worn state</param>
        internal void UpdateInventoryWearState(Guid invID, bool isWorn)
        {
            InventoryItem iItem = GetInventoryEntity<InventoryItem>(invID);
            if(iItem != null)
                UpdateInventoryWearState(iItem, isWorn);
        }

        /// <summary>
        /// Update an inventory item as worn or removed from the avatar and circulate the change event
        /// </summary>
        /// <param name="inventory">Inventory item to update</param>
        /// <param name="isWorn">New attached/worn state</param>
        internal void UpdateInventoryWearState(InventoryItem inventory, bool isWorn)
        {
            inventory.IsWorn = isWorn;
            // The wear change is announced through Event_InvNode_Rename.
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Event_InvNode_Rename, inventory));
        }

        /// <summary>
        /// Finds and returns the inventory node (item/folder) with matching entity reference from the local cache
        /// </summary>
        /// <param name="EntityID">Unique entity reference of the item/folder to find</param>
        /// <returns>Either the inventory node object or a null reference if non are found to meet the query</returns>
        internal T GetInventoryEntity<T>(Guid EntityID)
        {
            // Returns default(T), null for reference types, when the ID is missing or the entry is
            // another type. For example, asking for an InventoryFolder with an item ID returns
            // null.
            if (InventoryArray.ContainsKey(EntityID) == true)
            {
                IInventoryEntity entity = InventoryArray[EntityID];
                if (entity is T)
                    return (T)entity;
            }

            return default(T);
        }

        /// <summary>
        /// Collects all inventory entities located downstream of the given folder
        /// </summary>
        /// <param name="folderID">Folder whose descendants are collected</param>
        /// <param name="sourceList">Collection of entities to search</param>
        /// <param name="resultList">Collection receiving the found entities</param>
        internal void RecursiveForwardGrouping(Guid folderID, ref Dictionary<Guid, IInventoryEntity> sourceList, ref Dictionary<Guid, IInventoryEntity> resultList)
        {
            // Scans the whole source once per folder visited, so the cost grows with the number of
            // descendant folders times the size of the cache. Only entries whose InvType is Folder
            // are descended into.
            foreach (var invObj in sourceList.Values)
            {
                if (invObj.ParentFolderID != folderID)
                    continue;

                if (resultList.ContainsKey(invObj.InvID) == false)
                    resultList.Add(invObj.InvID, invObj);

                if (invObj.InvType == Enum_AssetType.Folder)
                    RecursiveForwardGrouping(invObj.InvID, ref sourceList, ref resultList);
            }
        }

        /// <summary>
        /// Pull a list of inventory folders from the local inventory cache
        /// </summary>
        /// <param name="ParentID">ID of the folder whose content is being queried</param>
        /// <returns>List of inventory folders</returns>
        internal List<InventoryFolder> RequestFolderList(Guid ParentID)
        {
            List<InventoryFolder> resList = new List<InventoryFolder>();

            foreach(var itm in InventoryArray.Values)
            {
                if (itm.InvType != Enum_AssetType.Folder)
                    continue;

                if (itm.ParentFolderID != ParentID)
                    continue;

                // Entries whose InvType is Folder are expected to be InventoryFolder. Any other
                // type would add null.
                resList.Add(itm as InventoryFolder);
            }

            return resList;
        }

        /// <summary>
        /// Pull a list of inventory items from the local inventory cache
        /// </summary>
        /// <param name="ParentID">ID of the folder whose content is being queried</param>
        /// <returns>List of inventory items</returns>
        internal List<InventoryItem> RequestItemList(Guid ParentID)
        {
            List<InventoryItem> resList = new List<InventoryItem>();

            foreach (var itm in InventoryArray.Values)
            {
                if (itm.InvType == Enum_AssetType.Folder)
                    continue;

                if (itm.ParentFolderID != ParentID)
                    continue;

                // Every non-folder entry is expected to be InventoryItem. Any other type would add
                // null.
                resList.Add(itm as InventoryItem);
            }

            return resList;
        }
    }
}
