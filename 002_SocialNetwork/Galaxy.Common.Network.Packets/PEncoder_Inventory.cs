/*
 * Encodes and decodes the inventory service's packets: folder contents, folder creation, batch
 * moves, renames, asset-reference changes, item transfers with their authorisation lists, and the
 * planet create-item and get-item exchanges. Builders inherit from PEncoder_Generic and follow its
 * pattern. Each sums the byte size, counting 16 per GUID and two length bytes per UTF-8 string,
 * then creates a NetworkPacket under INVENTORY or a caller-given service, writes through PWriter
 * and ends with AssertSizeMatched. Each reader consumes the identical field order through PReader.
 * Packed booleans travel in a flags byte through BitMaskHelper, with bit positions fixed per
 * packet.
 */
using System;
using System.IO.Compression;
using System.Text;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    /// <summary>
    /// An encoder for handling inventory requests and responses.
    ///```INVENTORY
    ///``` Packet 1:
    ///``` REQUEST CONTENTS / RESPONSE CONTENTS
    ///``` Packet 2:
    ///``` REQUEST CREATE FOLDER
    ///``` Packet 3:
    ///``` REQUEST BATCH MOVE ITEMS/FOLDERS
    ///``` Packet 4:
    ///``` REQUEST RENAME INVENTORY
    ///``` Packet 5:
    ///``` REQUEST CHANGE ASSET ID
    ///``` Packet 7:
    ///``` PLANET CREATE ITEM [BC to MC]
    ///``` Packet 8:
    ///``` REQUEST TRANSFER ITEMS [IM TRANSFER]
    ///``` Packet 9:
    ///``` TRANSFER AUTH
    ///``` Packet 10:
    ///``` PLANET GET ITEM
    ///``` 
    /// </summary>
    public class PEncoder_Inventory : PEncoder_Generic
    {
        #region Folder requests
        /// <summary>
        /// Request packet for a list of folder contents
        /// </summary>
        public NetworkPacket BuildRequest_InvContents(NetRequest_InvContents pRequest)
        {
            // 16 for the folder GUID, 4 for the UInt32 cache date and 2 for the header: 22 bytes.
            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_FOLDER_CONTENTS, 16 + sizeof(UInt32)
                + sizeof(UInt16)); //service header

            retPacket.PWriter.Write_GUID(pRequest.FolderID);
            retPacket.PWriter.Write_UInt32(pRequest.CacheDate); //added cache date
            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }
        /// <summary>
        /// The response packet contains the folders and items of the contents, it may be empty.
        /// ```
        /// ``` byte Flags (Bit 0 = IsRemove / 1 = sent for removal, Bit 1 = IsTransfer / 0 = negative)
        /// ``` Guid FolderID
        /// ``` UInt16 FolderCount
        /// ``` UInt16 ItemCount
        /// ``` Foreach Folder
        /// ```     Guid FolderID - The ID of the folder
        /// ```     String FolderName - The name of the folder
        /// ```     UInt32 Created - datetime of creation
        /// ```     UInt32 Modified - datetime of last modification
        /// ``` Foreach Item
        /// ```     Guid ItemID - the ID of the item
        /// ```     String ItemName - The name of the item
        /// ```     UInt16 ItemType - The asset type 'number'
        /// ```     Guid AssetID - The UUID of the asset linked to the item if available
        /// ```     byte ItemFlags
        /// ```     UInt32 ItemCreated - datetime of original creation
        /// ```     UInt32 ItemModified - datetime of last modification
        /// ```     Guid CreatorID - The UUID of the user who created the item
        /// ```     byte Item Perms
        /// ```
        /// </summary>
        public NetworkPacket BuildResponse_InvContents(NetResponse_InvContents pResponse)
        {
            // The fixed part is the FolderID GUID, the flags byte, two UInt16 counts and the
            // UInt16 header, 23 bytes. Empty Folders and Items arrays give a packet of just this
            // size.
            int bufferSize = 16 + sizeof(byte) + sizeof(UInt16) + sizeof(UInt16) + sizeof(UInt16);
            foreach (Net_InvFolder folder in pResponse.Folders)
            {
                // Per folder: 16 for the GUID, 8 for the two UInt32 dates, and a two-byte length
                // plus the UTF-8 name. A folder named "Hats" adds 16 + 8 + 2 + 4 = 30.
                bufferSize += 16 + 8 + sizeof(UInt16) + Encoding.UTF8.GetByteCount(folder.FolderName);
            }
            foreach (Net_InvItem item in pResponse.Items)
            {
                // Per item: GUID, name with length, UInt16 type, asset GUID, flags byte, then 8
                // for the two dates, 16 for the creator GUID and 1 for perms. An item named "Lamp"
                // adds 16 + 2 + 4 + 2 + 16 + 1 + 25 = 66.
                bufferSize += 16 + sizeof(UInt16) + Encoding.UTF8.GetByteCount(item.ItemName) + sizeof(UInt16) + 16 + sizeof(byte) + (8 + 16 + 1);
            }

            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_FOLDER_CONTENTS, bufferSize);

            // Bit 0 is IsRemove and bit 1 is IsTransfer. ReadResponse_InvContents reads the same
            // positions, so the two must move together.
            byte flags = 0;
            BitMaskHelper.SetBit(ref flags, 0, pResponse.IsRemove);
            BitMaskHelper.SetBit(ref flags, 1, pResponse.IsTransfer);

            // The flags byte comes first, ahead of FolderID, unlike the documented order above.
            // The reader follows this written order.
            retPacket.PWriter.Write_Byte(flags);
            retPacket.PWriter.Write_GUID(pResponse.FolderID);
            // Folders and Items are arrays and are walked with foreach, so both must be non-null.
            // Counts above 65535 make Convert.ToUInt16 throw OverflowException.
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.Folders.Length));
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.Items.Length));

            // All folders are written before any item. The reader relies on this split, using the
            // two counts sent ahead.
            foreach (Net_InvFolder folder in pResponse.Folders)
            {
                retPacket.PWriter.Write_GUID(folder.FolderID);
                retPacket.PWriter.Write_String(folder.FolderName);
                retPacket.PWriter.Write_UInt32(folder.Created);
                retPacket.PWriter.Write_UInt32(folder.Modified);
            }

            foreach (Net_InvItem item in pResponse.Items)
            {
                retPacket.PWriter.Write_GUID(item.ItemID);
                retPacket.PWriter.Write_String(item.ItemName);
                // ItemType must fit a UInt16; a negative or larger value makes Convert.ToUInt16
                // throw.
                retPacket.PWriter.Write_UInt16(Convert.ToUInt16(item.ItemType));
                retPacket.PWriter.Write_GUID(item.ItemAssetID);
                retPacket.PWriter.Write_Byte(item.ItemFlags);
                retPacket.PWriter.Write_UInt32(item.ItemCreated);
                retPacket.PWriter.Write_UInt32(item.ItemModified);
                retPacket.PWriter.Write_GUID(item.ItemCreator);
                retPacket.PWriter.Write_Byte(item.ItemPerms);
            }

            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetRequest_InvContents ReadRequest_InvContents(NetworkPacket PacketMsg)
        {
            NetRequest_InvContents retRequest = new NetRequest_InvContents();
            retRequest.FolderID = PacketMsg.PReader.Read_GUID();
            retRequest.CacheDate = PacketMsg.PReader.Read_UInt32();
            return retRequest;
        }

        public NetResponse_InvContents ReadResponse_InvContents(NetworkPacket PacketMsg)
        {
            // The flags byte is read before FolderID to match the builder, then decoded into the
            // two booleans.
            byte flags = PacketMsg.PReader.Read_Byte();
            NetResponse_InvContents retResponse = new NetResponse_InvContents();
            retResponse.FolderID = PacketMsg.PReader.Read_GUID();
            retResponse.IsRemove = BitMaskHelper.GetBit(flags, 0);
            retResponse.IsTransfer = BitMaskHelper.GetBit(flags, 1);

            int folderLength = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            int itemLength = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());

            // Arrays are sized from the counts before any entry is read, so a zero count yields an
            // empty array, not null.
            retResponse.Folders = new Net_InvFolder[folderLength];
            retResponse.Items = new Net_InvItem[itemLength];

            for (int i = 0; i < folderLength; i++)
            {
                Net_InvFolder folder = new Net_InvFolder();
                folder.FolderID = PacketMsg.PReader.Read_GUID();
                folder.FolderName = PacketMsg.PReader.Read_String();
                folder.Created = PacketMsg.PReader.Read_UInt32();
                folder.Modified = PacketMsg.PReader.Read_UInt32();

                retResponse.Folders[i] = folder;
            }
            for (int i = 0; i < itemLength; i++)
            {
                Net_InvItem item = new Net_InvItem();
                item.ItemID = PacketMsg.PReader.Read_GUID();
                item.ItemName = PacketMsg.PReader.Read_String();
                item.ItemType = PacketMsg.PReader.Read_UInt16();
                item.ItemAssetID = PacketMsg.PReader.Read_GUID();
                item.ItemFlags = PacketMsg.PReader.Read_Byte();
                item.ItemCreated = PacketMsg.PReader.Read_UInt32();
                item.ItemModified = PacketMsg.PReader.Read_UInt32();
                item.ItemCreator = PacketMsg.PReader.Read_GUID();
                item.ItemPerms = PacketMsg.PReader.Read_Byte();

                retResponse.Items[i] = item;
            }

            return retResponse;
        }
        #endregion

        #region Folder methods
        public NetworkPacket BuildRequest_CreateFolder(NetRequest_InvCreateFolder pRequest)
        {
            // Two GUIDs (new folder and parent), the header and the name's length prefix, plus the
            // name's UTF-8 bytes.
            int bufferSize = 16 + 16 + sizeof(UInt16) + sizeof(UInt16) + Encoding.UTF8.GetByteCount(pRequest.FolderName);
            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_NEW_FOLDER, bufferSize);
            retPacket.PWriter.Write_GUID(pRequest.FolderID);
            retPacket.PWriter.Write_GUID(pRequest.FolderParentID);
            retPacket.PWriter.Write_String(pRequest.FolderName);
            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetRequest_InvCreateFolder ReadRequest_CreateFolder(NetworkPacket PacketMsg)
        {
            NetRequest_InvCreateFolder retRequest = new NetRequest_InvCreateFolder();
            retRequest.FolderID = PacketMsg.PReader.Read_GUID();
            retRequest.FolderParentID = PacketMsg.PReader.Read_GUID();
            retRequest.FolderName = PacketMsg.PReader.Read_String();

            return retRequest;
        }

        public NetworkPacket BuildRequest_MoveInventory(NetRequest_MoveInventory pRequest)
        {
            //Service header, Request ID, target ID, UInt16 folder length, UInt16 item length
            int bufferSize = sizeof(UInt16) + 16 + 16 + sizeof(UInt16) + sizeof(UInt16) + (16 * pRequest.MoveFolders.Count) + (16 * pRequest.MoveItems.Count);

            // For 2 folders and 3 items the size is 2 + 16 + 16 + 2 + 2 + 80 = 118.
            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_MOVE_INVENTORY, bufferSize);
            retPacket.PWriter.Write_GUID(pRequest.RequestID);
            retPacket.PWriter.Write_GUID(pRequest.TargetFolder);
            // Both counts go out before any GUID, so the reader can split the following GUIDs into
            // folders first, then items.
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pRequest.MoveFolders.Count));
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pRequest.MoveItems.Count));
            foreach (Guid folderID in pRequest.MoveFolders)
            {
                retPacket.PWriter.Write_GUID(folderID);
            }
            foreach (Guid itemID in pRequest.MoveItems)
            {
                retPacket.PWriter.Write_GUID(itemID);
            }

            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetRequest_MoveInventory ReadRequest_MoveInventory(NetworkPacket PacketMsg)
        {
            NetRequest_MoveInventory retRequest = new NetRequest_MoveInventory();
            retRequest.RequestID = PacketMsg.PReader.Read_GUID();
            retRequest.TargetFolder = PacketMsg.PReader.Read_GUID();
            // The folder count covers the first GUIDs after the counts and the item count covers
            // the rest. Swapping the loops would misfile every entry.
            int folderLength = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            int itemLength = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            for (int i = 0; i < folderLength; i++)
            {
                retRequest.MoveFolders.Add(PacketMsg.PReader.Read_GUID());
            }
            for (int i = 0; i < itemLength; i++)
            {
                retRequest.MoveItems.Add(PacketMsg.PReader.Read_GUID());
            }

            return retRequest;
        }
        #endregion

        #region Modification methods
        public NetworkPacket BuildRequest_RenameInventory(NetRequest_RenameInventory pRequest)
        {
            // GUID, one flags byte, the header and the name's length prefix, plus the new name's
            // UTF-8 bytes.
            int bufferSize = sizeof(UInt16) + 16 + sizeof(byte) + sizeof(UInt16) + Encoding.UTF8.GetByteCount(pRequest.RenameTo);
            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_RENAME_INVENTORY, bufferSize);
            byte flags = new byte();
            // Only bit 0 is used, marking whether InventoryID names a folder. The other bits stay
            // zero because the byte starts at 0.
            BitMaskHelper.SetBit(ref flags, 0, pRequest.IsFolder);

            retPacket.PWriter.Write_GUID(pRequest.InventoryID);
            retPacket.PWriter.Write_Byte(flags);
            retPacket.PWriter.Write_String(pRequest.RenameTo);

            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetRequest_RenameInventory ReadRequest_RenameInventory(NetworkPacket PacketMsg)
        {
            NetRequest_RenameInventory retRequest = new NetRequest_RenameInventory();
            retRequest.InventoryID = PacketMsg.PReader.Read_GUID();
            byte flags = PacketMsg.PReader.Read_Byte();
            retRequest.IsFolder = BitMaskHelper.GetBit(flags, 0);
            retRequest.RenameTo = PacketMsg.PReader.Read_String();

            return retRequest;
        }

        public NetworkPacket BuildRequest_ChangeAssetRef(NetRequest_ChangeAssetRef pRequest)
        {
            // Two GUIDs plus the two-byte header, 34 bytes.
            int bufferSize = 16 + 16 + sizeof(UInt16);

            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_REPLACE_ASSET, bufferSize);
            retPacket.PWriter.Write_GUID(pRequest.InventoryID);
            retPacket.PWriter.Write_GUID(pRequest.NewAssetRef);
            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetRequest_ChangeAssetRef ReadRequest_ChangeAssetRef(NetworkPacket PacketMsg)
        {
            NetRequest_ChangeAssetRef retPacket = new NetRequest_ChangeAssetRef();
            retPacket.InventoryID = PacketMsg.PReader.Read_GUID();
            retPacket.NewAssetRef = PacketMsg.PReader.Read_GUID();
            return retPacket;
        }
        #endregion

        /// <summary>
        /// Written under V1_TRANSFER_RECEIVED. ReadRequest_Transfer is its mirror and reads the
        /// same order.
        /// </summary>
        public NetworkPacket BuildRequest_Transfer(NetRequest_Transfer pRequest)
        {
            // 40 is the two GUIDs (32), the message length prefix (2), the two counts (4) and the
            // header (2). A message "hi" with 1 folder and 2 items gives 40 + 2 + 16 + 32 = 90.
            // Message is passed straight to GetByteCount, so it must not be null here.
            int bufferSize = 40 + Encoding.UTF8.GetByteCount(pRequest.Message) + (pRequest.Folders.Count * 16) + (pRequest.Items.Count * 16);

            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_TRANSFER_RECEIVED, bufferSize);
            retPacket.PWriter.Write_GUID(pRequest.TransferID); //16 bytes
            retPacket.PWriter.Write_GUID(pRequest.TargetID); //16
            retPacket.PWriter.Write_String(pRequest.Message); //2
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pRequest.Folders.Count)); //2
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pRequest.Items.Count)); //2

            //write out the folders and the items
            foreach (Guid folderID in pRequest.Folders)
            {
                retPacket.PWriter.Write_GUID(folderID);
            }
            foreach (Guid itemID in pRequest.Items)
            {
                retPacket.PWriter.Write_GUID(itemID);
            }
            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetRequest_Transfer ReadRequest_Transfer(NetworkPacket PacketMsg)
        {
            NetRequest_Transfer retRequest = new NetRequest_Transfer();
            retRequest.TransferID = PacketMsg.PReader.Read_GUID();
            retRequest.TargetID = PacketMsg.PReader.Read_GUID();
            retRequest.Message = PacketMsg.PReader.Read_String();

            // Both counts are read before the GUIDs, mirroring the builder's layout of folders
            // then items.
            int foldersLength = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            int itemsLength = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());

            for (int i = 0; i < foldersLength; i++)
            {
                retRequest.Folders.Add(PacketMsg.PReader.Read_GUID());
            }
            for (int i = 0; i < itemsLength; i++)
            {
                retRequest.Items.Add(PacketMsg.PReader.Read_GUID());
            }

            return retRequest;
        }

        public NetworkPacket Build_TransferAuth(NetRequest_TransferAuth pRequest)
        {
            // Message is counted as empty when null. Each auth item has a fixed 36 bytes (two
            // GUIDs, a name length prefix and a UInt16 type), and the names are added in the loop
            // below.
            int bufferSize =
                sizeof(UInt16) //service header
                + 16 + 16
                + sizeof(UInt16) + Encoding.UTF8.GetByteCount(pRequest.Message ?? string.Empty)
                + sizeof(UInt16) + (pRequest.AuthItems.Count * (16 + 16 + sizeof(UInt16) + sizeof(Int16)));
            // Example: an empty message and one item named "Lamp" give 2 + 32 + 2 + 0 + 2 + 36 + 4
            // = 78.
            foreach (Net_TransferAuthItem item in pRequest.AuthItems)
            {
                bufferSize += Encoding.UTF8.GetByteCount(item.ItemName);
            }

            // Sent as V1_TRANSFER_REQUEST, a different packet type from BuildRequest_Transfer.
            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_TRANSFER_REQUEST, bufferSize);

            retPacket.PWriter.Write_GUID(pRequest.TransferID);
            retPacket.PWriter.Write_GUID(pRequest.SenderID);
            retPacket.PWriter.Write_String(pRequest.Message);
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pRequest.AuthItems.Count));
            foreach (Net_TransferAuthItem item in pRequest.AuthItems)
            {
                retPacket.PWriter.Write_GUID(item.ItemID);
                retPacket.PWriter.Write_GUID(item.ParentID);
                retPacket.PWriter.Write_String(item.ItemName);
                // ItemType must fit a UInt16, or Convert.ToUInt16 throws.
                retPacket.PWriter.Write_UInt16(Convert.ToUInt16(item.ItemType));
            }

            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetRequest_TransferAuth Read_TransferAuth(NetworkPacket PacketMsg)
        {
            NetRequest_TransferAuth retPacket = new NetRequest_TransferAuth();
            retPacket.TransferID = PacketMsg.PReader.Read_GUID();
            retPacket.SenderID = PacketMsg.PReader.Read_GUID();
            retPacket.Message = PacketMsg.PReader.Read_String();
            // One item is built per count. The name is read between ParentID and ItemType,
            // matching the builder.
            int authItemCount = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            for (int i = 0; i < authItemCount; i++)
            {
                Net_TransferAuthItem item = new Net_TransferAuthItem();
                item.ItemID = PacketMsg.PReader.Read_GUID();
                item.ParentID = PacketMsg.PReader.Read_GUID();
                item.ItemName = PacketMsg.PReader.Read_String();
                item.ItemType = PacketMsg.PReader.Read_UInt16();

                retPacket.AuthItems.Add(item);
            }

            return retPacket;
        }

        public NetworkPacket BuildRequest_PlanetCreateItem(NetRequest_PlanetCreateItem pRequest)
        {
            // The total is 83 bytes plus the name's UTF-8 length. The terms are listed in a
            // different order from the writes below; only the sum matters.
            int bufferSize =
                sizeof(UInt16) //service header
                + 2 //return service and type
                + sizeof(byte) //deleteScenemodel
                + 16 //targetID
                + 16 //sourceID
                + 16 + 16 + sizeof(UInt16) // itemcreator, itemassetid, itemname length
                + Encoding.UTF8.GetByteCount(pRequest.ItemName) // the item name itself
                + sizeof(UInt16) //itemtype
                + sizeof(UInt32)//create date
                + sizeof(UInt32) //modified date
                + sizeof(byte) //itemperms
                + sizeof(byte) //itemflags
                ;

            // The literal 7 is this packet's type number, listed as Packet 7 in the class summary.
            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, 7, bufferSize);
            // The return service and packet type are the first two bytes. The response builders in
            // this class take service and type as arguments instead of fixed INVENTORY values.
            retPacket.PWriter.Write_Byte(pRequest.ReturnService);
            retPacket.PWriter.Write_Byte(pRequest.ReturnPacketType);
            retPacket.PWriter.Write_GUID(pRequest.TargetUserID);
            retPacket.PWriter.Write_GUID(pRequest.SourceID);
            retPacket.PWriter.Write_Bool(pRequest.DeleteSceneModel);
            retPacket.PWriter.Write_GUID(pRequest.ItemCreator);
            retPacket.PWriter.Write_GUID(pRequest.ItemAssetID);
            retPacket.PWriter.Write_String(pRequest.ItemName);
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pRequest.ItemType));
            retPacket.PWriter.Write_UInt32(pRequest.ItemCreated);
            retPacket.PWriter.Write_UInt32(pRequest.ItemModified);
            retPacket.PWriter.Write_Byte(pRequest.ItemPerms);
            retPacket.PWriter.Write_Byte(pRequest.ItemFlags);
            retPacket.PWriter.AssertSizeMatched();

            return retPacket;
        }

        /// <summary>
        /// This is the reader for BuildRequest_PlanetCreateItem despite the different name, and its
        /// field order matches that builder.
        /// </summary>
        public NetRequest_PlanetCreateItem ReadRequest_WorldCreateItem(NetworkPacket PacketMsg)
        {
            NetRequest_PlanetCreateItem retRequest = new NetRequest_PlanetCreateItem();
            retRequest.ReturnService = PacketMsg.PReader.Read_Byte();
            retRequest.ReturnPacketType = PacketMsg.PReader.Read_Byte();
            retRequest.TargetUserID = PacketMsg.PReader.Read_GUID();
            retRequest.SourceID = PacketMsg.PReader.Read_GUID();
            // Written with Write_Bool but read as a byte here, so any nonzero value counts as
            // true.
            retRequest.DeleteSceneModel = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());
            retRequest.ItemCreator = PacketMsg.PReader.Read_GUID();
            retRequest.ItemAssetID = PacketMsg.PReader.Read_GUID();
            retRequest.ItemName = PacketMsg.PReader.Read_String();
            retRequest.ItemType = PacketMsg.PReader.Read_UInt16();
            retRequest.ItemCreated = PacketMsg.PReader.Read_UInt32();
            retRequest.ItemModified = PacketMsg.PReader.Read_UInt32();
            retRequest.ItemPerms = PacketMsg.PReader.Read_Byte();
            retRequest.ItemFlags = PacketMsg.PReader.Read_Byte();

            return retRequest;
        }

        public NetworkPacket BuildResponse_PlanetCreateItem(Enum_Service retService, byte retPacketType, NetResponse_PlanetCreateItem pResponse)
        {
            // This size uses GalaxyPacket.HEADER_SIZE in place of the sizeof(UInt16) used
            // elsewhere, then adds one byte for the result code, one for the bool and two GUIDs.
            int bufferSize = GalaxyPacket.HEADER_SIZE + sizeof(byte) + sizeof(byte) + 16 + 16;
            // The error text is sent only for a non-success result. The same test guards the write
            // below and the read in ReadResponse_PlanetCreateItem.
            if (pResponse.ResultCode != Enum_NetworkResponse.Success)
            {
                bufferSize += sizeof(UInt16) + Encoding.UTF8.GetByteCount(pResponse.ErrorMessage);
            }

            // The service and packet type come from the caller, so the reply lands wherever the
            // requester asked.
            NetworkPacket retPacket = new NetworkPacket(retService, retPacketType, bufferSize);
            retPacket.PWriter.Write_ServerResponse(pResponse.ResultCode);
            retPacket.PWriter.Write_Bool(pResponse.DeleteSceneModel);
            retPacket.PWriter.Write_GUID(pResponse.TargetUserID);
            retPacket.PWriter.Write_GUID(pResponse.SourceID);
            if (pResponse.ResultCode != Enum_NetworkResponse.Success)
            {
                retPacket.PWriter.Write_String(pResponse.ErrorMessage);
            }

            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetResponse_PlanetCreateItem ReadResponse_PlanetCreateItem(NetworkPacket PacketMsg)
        {
            NetResponse_PlanetCreateItem retResponse = new NetResponse_PlanetCreateItem();
            retResponse.ResultCode = PacketMsg.PReader.Read_ServerResponse();
            retResponse.DeleteSceneModel = PacketMsg.PReader.Read_Bool();
            retResponse.TargetUserID = PacketMsg.PReader.Read_GUID();
            retResponse.SourceID = PacketMsg.PReader.Read_GUID();
            // On success no string is read and this reader leaves ErrorMessage unassigned.
            if (retResponse.ResultCode != Enum_NetworkResponse.Success)
            {
                retResponse.ErrorMessage = PacketMsg.PReader.Read_String();
            }
            return retResponse;
        }

        public NetworkPacket BuildRequest_PlanetGetInventory(NetRequest_PlanetGetItem pRequest)
        {
            // Header, the two return bytes and two GUIDs: 2 + 2 + 32 = 36.
            int bufferSize = sizeof(UInt16) + 2 + 16 + 16;

            // The literal 10 is Packet 10 in the class summary.
            NetworkPacket retPacket = new NetworkPacket(Enum_Service.INVENTORY, 10, bufferSize);
            retPacket.PWriter.Write_Byte(pRequest.ReturnService);
            retPacket.PWriter.Write_Byte(pRequest.ReturnPacketType);
            retPacket.PWriter.Write_GUID(pRequest.InventoryID);
            retPacket.PWriter.Write_GUID(pRequest.UserID);
            retPacket.PWriter.AssertSizeMatched();

            return retPacket;
        }

        public NetRequest_PlanetGetItem ReadRequest_PlanetGetInventory(NetworkPacket PacketMsg)
        {
            NetRequest_PlanetGetItem retRequest = new NetRequest_PlanetGetItem();
            retRequest.ReturnService = PacketMsg.PReader.Read_Byte();
            retRequest.ReturnPacketType = PacketMsg.PReader.Read_Byte();
            retRequest.InventoryID = PacketMsg.PReader.Read_GUID();
            retRequest.UserID = PacketMsg.PReader.Read_GUID();
            return retRequest;
        }

        public NetworkPacket BuildResponse_WorldGetInventory(Enum_Service retService, byte retPacketType, NetResponse_PlanetGetItem pResponse)
        {
            int bufferSize =
                GalaxyPacket.HEADER_SIZE
                + 16
                + sizeof(byte);

            // On success, 33 more bytes carry the asset GUID, the creator GUID and the perms byte.
            // On failure, only InventoryID and the flag are sent.
            if(pResponse.Success == true)
            {
                bufferSize += 16 + 16 + 1;
            }
            NetworkPacket retPacket = new NetworkPacket(retService, retPacketType, bufferSize);
            retPacket.PWriter.Write_GUID(pResponse.InventoryID);
            retPacket.PWriter.Write_Bool(pResponse.Success);
            if (pResponse.Success == true)
            {
                retPacket.PWriter.Write_GUID(pResponse.AssetID);
                retPacket.PWriter.Write_GUID(pResponse.CreatorID);
                retPacket.PWriter.Write_Byte(pResponse.ItemPerms);
            }
            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetResponse_PlanetGetItem ReadResponse_WorldGetInventory(NetworkPacket PacketMsg)
        {
            NetResponse_PlanetGetItem retResponse = new NetResponse_PlanetGetItem();
            retResponse.InventoryID = PacketMsg.PReader.Read_GUID();
            // The success bool is read as a raw byte. It decides whether the 33 trailing bytes are
            // read at all.
            retResponse.Success = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());
            if(retResponse.Success == true)
            {
                retResponse.AssetID = PacketMsg.PReader.Read_GUID();
                retResponse.CreatorID = PacketMsg.PReader.Read_GUID();
                retResponse.ItemPerms = PacketMsg.PReader.Read_Byte();
            }
            return retResponse;
        }
    }
}
