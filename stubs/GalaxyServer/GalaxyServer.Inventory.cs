// Stand-in for Galaxy's universe server: the inventory service, folders, items, trash and transfers.
using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Inventory InventoryEncoder = new PEncoder_Inventory();

        /// <summary>
        /// Transfers offered to their recipient and not yet answered, by transfer ID
        /// </summary>
        private readonly Dictionary<Guid, PendingTransfer> Transfers = new Dictionary<Guid, PendingTransfer>();

        private void Inventory_Packet(Session session, NetworkPacket packet)
        {
            Inventory inventory = session.Account.Inventory;
            switch ((Enum_PackInventory)packet.PacketType)
            {
                case Enum_PackInventory.V1_FOLDER_CONTENTS:
                    NetRequest_InvContents request = InventoryEncoder.ReadRequest_InvContents(packet);
                    NetResponse_InvContents contents;
                    lock (Lock) { contents = inventory.Contents(request.FolderID); }
                    session.Send(InventoryEncoder.BuildResponse_InvContents(contents));
                    break;

                case Enum_PackInventory.V1_NEW_FOLDER:
                    NetRequest_InvCreateFolder create = InventoryEncoder.ReadRequest_CreateFolder(packet);
                    bool created;
                    lock (Lock) { created = inventory.AddFolder(create.FolderID, create.FolderParentID, create.FolderName); }
                    Inventory_Reply(session, Enum_PackInventory.V1_NEW_FOLDER, create.FolderID, created);
                    break;

                case Enum_PackInventory.V1_MOVE_INVENTORY:
                    NetRequest_MoveInventory move = InventoryEncoder.ReadRequest_MoveInventory(packet);
                    NetResponse_GenericRefList moved = new NetResponse_GenericRefList { GenericID = move.RequestID, ResultCode = Enum_NetworkResponse.Success };
                    lock (Lock)
                    {
                        foreach (Guid entityID in move.MoveFolders) { if (!inventory.Move(entityID, move.TargetFolder)) { moved.RefList.Add(entityID); } }
                        foreach (Guid entityID in move.MoveItems) { if (!inventory.Move(entityID, move.TargetFolder)) { moved.RefList.Add(entityID); } }
                    }
                    session.Send(InventoryEncoder.BuildResponse_GenericRefList(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_MOVE_INVENTORY, moved));
                    break;

                case Enum_PackInventory.V1_RENAME_INVENTORY:
                    NetRequest_RenameInventory rename = InventoryEncoder.ReadRequest_RenameInventory(packet);
                    bool renamed;
                    lock (Lock) { renamed = inventory.Rename(rename.InventoryID, rename.RenameTo); }
                    Inventory_Reply(session, Enum_PackInventory.V1_RENAME_INVENTORY, rename.InventoryID, renamed);
                    break;

                case Enum_PackInventory.V1_REPLACE_ASSET:
                    NetRequest_ChangeAssetRef change = InventoryEncoder.ReadRequest_ChangeAssetRef(packet);
                    bool changed = false;
                    lock (Lock)
                    {
                        if (inventory.Items.TryGetValue(change.InventoryID, out Net_InvItem item))
                        {
                            item.ItemAssetID = change.NewAssetRef;
                            item.ItemModified = GalaxyTimeStamp.Now;
                            changed = true;
                        }
                    }
                    Inventory_Reply(session, Enum_PackInventory.V1_REPLACE_ASSET, change.InventoryID, changed);
                    break;

                case Enum_PackInventory.V1_TRASH_CLEAR:
                    Guid clearID = InventoryEncoder.ReadRequest_Generic(packet).GenericID;
                    lock (Lock)
                    {
                        foreach (Guid entityID in inventory.Descendants(Constants.FolderTrash)) { inventory.Remove(entityID); }
                    }
                    Inventory_Reply(session, Enum_PackInventory.V1_TRASH_CLEAR, clearID, true);
                    break;

                // the sender's transfer request (the encoder's type 8); its result goes back under the same type
                case Enum_PackInventory.V1_TRANSFER_RECEIVED:
                    Inventory_TransferRequest(session, InventoryEncoder.ReadRequest_Transfer(packet));
                    break;

                case Enum_PackInventory.V1_TRANSFER_AUTHED:
                    Inventory_TransferAuthed(session, InventoryEncoder.ReadResponse_Generic(packet));
                    break;
            }
        }

        private void Inventory_Reply(Session session, Enum_PackInventory type, Guid genericID, bool success)
        {
            Inventory_Reply(session, type, genericID, success ? Enum_NetworkResponse.Success : Enum_NetworkResponse.NotFound);
        }

        private void Inventory_Reply(Session session, Enum_PackInventory type, Guid genericID, Enum_NetworkResponse code)
        {
            session.Send(InventoryEncoder.BuildResponse_Generic(Enum_Service.INVENTORY, (byte)type, new NetResponse_Generic(genericID, code)));
        }

        /// <summary>
        /// Offers the sender's folders and items to the recipient (the encoder's transfer auth, type 9), when the recipient is online
        /// </summary>
        private void Inventory_TransferRequest(Session session, NetRequest_Transfer request)
        {
            Account target = AccountByID(request.TargetID);
            Session recipient = target == null ? null : UniverseSession(target.UserID);
            if (recipient == null || target == session.Account)
            {
                Inventory_Reply(session, Enum_PackInventory.V1_TRANSFER_RECEIVED, request.TransferID, Enum_NetworkResponse.TargetUserOffline);
                return;
            }

            Inventory inventory = session.Account.Inventory;
            NetRequest_TransferAuth offer = new NetRequest_TransferAuth { TransferID = request.TransferID, SenderID = session.Account.UserID, Message = request.Message };
            List<Guid> entities = new List<Guid>(request.Folders);
            entities.AddRange(request.Items);
            lock (Lock)
            {
                foreach (Guid entityID in entities)
                {
                    if (!inventory.Parents.TryGetValue(entityID, out Guid parentID) || parentID == Guid.Empty) { continue; }
                    Net_TransferAuthItem authItem = new Net_TransferAuthItem { ItemID = entityID, ParentID = parentID };
                    if (inventory.Folders.TryGetValue(entityID, out Net_InvFolder folder))
                    {
                        authItem.ItemName = folder.FolderName;
                        authItem.ItemType = (uint)Enum_AssetType.Folder;
                    }
                    else
                    {
                        authItem.ItemName = inventory.Items[entityID].ItemName;
                        authItem.ItemType = inventory.Items[entityID].ItemType;
                    }
                    offer.AuthItems.Add(authItem);
                }
                Transfers[request.TransferID] = new PendingTransfer { Sender = session.Account, Recipient = target, Offer = offer };
            }
            recipient.Send(InventoryEncoder.Build_TransferAuth(offer));
        }

        /// <summary>
        /// The recipient's answer: accepted, copies of the offer go into its Received folder and it is sent that folder's
        /// contents; either way the sender, when online, is told the result
        /// </summary>
        private void Inventory_TransferAuthed(Session session, NetResponse_Generic answer)
        {
            PendingTransfer transfer;
            bool accepted = answer.ResultCode == Enum_NetworkResponse.Success;
            NetResponse_InvContents received = null;
            lock (Lock)
            {
                if (!Transfers.TryGetValue(answer.GenericID, out transfer) || transfer.Recipient != session.Account) { return; }
                Transfers.Remove(answer.GenericID);
                if (accepted)
                {
                    Inventory source = transfer.Sender.Inventory;
                    Inventory target = session.Account.Inventory;
                    Dictionary<Guid, Guid> copies = new Dictionary<Guid, Guid>();
                    foreach (Net_TransferAuthItem offered in transfer.Offer.AuthItems) { copies[offered.ItemID] = Guid.NewGuid(); }
                    foreach (Net_TransferAuthItem offered in transfer.Offer.AuthItems)
                    {
                        Guid parentID = copies.TryGetValue(offered.ParentID, out Guid copiedParent) ? copiedParent : Constants.FolderReceived;
                        if (source.Folders.TryGetValue(offered.ItemID, out Net_InvFolder folder))
                        {
                            target.Folders[copies[offered.ItemID]] = new Net_InvFolder { FolderID = copies[offered.ItemID], FolderName = folder.FolderName, Created = folder.Created, Modified = GalaxyTimeStamp.Now };
                            target.Parents[copies[offered.ItemID]] = parentID;
                        }
                        else if (source.Items.TryGetValue(offered.ItemID, out Net_InvItem item))
                        {
                            Net_InvItem copy = target.AddItem(parentID, item.ItemName, (Enum_AssetType)item.ItemType, item.ItemAssetID, item.ItemCreator);
                            copy.ItemPerms = item.ItemPerms;
                        }
                    }
                    received = target.Contents(Constants.FolderReceived);
                    received.IsTransfer = true;
                }
            }
            if (received != null) { session.Send(InventoryEncoder.BuildResponse_InvContents(received)); }
            Session sender = UniverseSession(transfer.Sender.UserID);
            if (sender != null) { Inventory_Reply(sender, Enum_PackInventory.V1_TRANSFER_RECEIVED, answer.GenericID, accepted ? Enum_NetworkResponse.Success : Enum_NetworkResponse.TargetUserDeclined); }
        }

        /// <summary>
        /// What a new account holds besides its empty folders: a few of the default assets to preview, move and give away
        /// </summary>
        private void Inventory_StartingItems(Account account)
        {
            account.Inventory.AddItem(Constants.FolderTexture, "Grass", Enum_AssetType.Texture, Defaults.tex_terrain_grass, Guid.Empty);
            account.Inventory.AddItem(Constants.FolderMaterials, "Blank Material", Enum_AssetType.Material, Defaults.mat_blank, Guid.Empty);
            account.Inventory.AddItem(Constants.FolderAnimation, "Walk", Enum_AssetType.Animation, Defaults.anim_walk, Guid.Empty);
        }

        private class PendingTransfer
        {
            internal Account Sender;
            internal Account Recipient;
            internal NetRequest_TransferAuth Offer;
        }
    }

    internal partial class Inventory
    {
        internal bool AddFolder(Guid folderID, Guid parentID, string name)
        {
            if (!Folders.ContainsKey(parentID) || Parents.ContainsKey(folderID)) { return false; }
            Folders[folderID] = new Net_InvFolder { FolderID = folderID, FolderName = name, Created = GalaxyTimeStamp.Now, Modified = GalaxyTimeStamp.Now };
            Parents[folderID] = parentID;
            return true;
        }

        /// <summary>
        /// Moves a folder or item into the target folder; root folders stay, and no folder goes inside itself
        /// </summary>
        internal bool Move(Guid entityID, Guid targetID)
        {
            if (!Folders.ContainsKey(targetID) || !Parents.TryGetValue(entityID, out Guid parentID) || parentID == Guid.Empty) { return false; }
            for (Guid ancestor = targetID; ancestor != Guid.Empty; ancestor = Parents[ancestor])
            {
                if (ancestor == entityID) { return false; }
            }
            Parents[entityID] = targetID;
            return true;
        }

        internal bool Rename(Guid entityID, string name)
        {
            if (!Parents.TryGetValue(entityID, out Guid parentID) || parentID == Guid.Empty || name.Trim().Length == 0) { return false; }
            if (Folders.TryGetValue(entityID, out Net_InvFolder folder)) { folder.FolderName = name; }
            else { Items[entityID].ItemName = name; }
            return true;
        }

        /// <summary>
        /// Everything below a folder, sub-folders' contents included
        /// </summary>
        internal List<Guid> Descendants(Guid folderID)
        {
            List<Guid> found = new List<Guid>();
            foreach (KeyValuePair<Guid, Guid> entry in Parents)
            {
                if (entry.Value != folderID) { continue; }
                found.Add(entry.Key);
                if (Folders.ContainsKey(entry.Key)) { found.AddRange(Descendants(entry.Key)); }
            }
            return found;
        }

        internal void Remove(Guid entityID)
        {
            Parents.Remove(entityID);
            Folders.Remove(entityID);
            Items.Remove(entityID);
        }
    }
}
