/*
 * Converts the building-service messages for spawning, editing, deleting and taking models, plus
 * the edit-window reply, to and from NetworkPacket byte layouts. Each Build method works out the
 * packet size first, creates the packet with that size and a Building opcode, writes the fields
 * through PWriter in a fixed order, and then calls AssertSizeMatched. The matching Read method
 * pulls the same fields from PReader in the same order, because the layout carries no field tags.
 * Sizes count 16 bytes per GUID, 12 per Vector3, 1 per byte or bool, 4 per UInt32, and 2 plus the
 * UTF-8 byte count per string. Every total also includes 2 base bytes beyond its fields.
 */
using System.Text;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class PEncoder_Building : PEncoder_Generic
    {

        public NetworkPacket BuildRequest_ModelSpawn(NetRequest_ModelSpawn pRequest)
        {
            // 96 = 2 base + five GUIDs (80) + ModelName's length prefix (2) + ScenePosition (12),
            // so only the name varies; a 5-byte name gives 101. GetByteCount throws on a null
            // ModelName, so callers must pass a string.
            int sizeExpected = 96 + System.Text.Encoding.UTF8.GetByteCount(pRequest.ModelName);

            NetworkPacket result = new NetworkPacket(Enum_Service.Building, (byte)Enum_PackBuilding.ModelSpawn, sizeExpected);

            result.PWriter.Write_GUID(pRequest.ModelID);
            result.PWriter.Write_GUID(pRequest.AssetID);
            result.PWriter.Write_GUID(pRequest.InventoryID);
            result.PWriter.Write_GUID(pRequest.ZoneHash);
            result.PWriter.Write_GUID(pRequest.GroupID);
            result.PWriter.Write_String(pRequest.ModelName);
            result.PWriter.Write_Vector3(pRequest.ScenePosition);

            // Called only after the last write, so any field added above must also be added to
            // sizeExpected.
            result.PWriter.AssertSizeMatched();
            return result;
        }

        /// <summary>
        /// Reads the five GUIDs, the name and the position in the order BuildRequest_ModelSpawn
        /// wrote them. The GUIDs are all the same width, so swapping two reads would misassign them
        /// without any error.
        /// </summary>
        public NetRequest_ModelSpawn ReadRequest_ModelSpawn(NetworkPacket PacketMsg)
        {
            NetRequest_ModelSpawn pResponse = new NetRequest_ModelSpawn();

            pResponse.ModelID = PacketMsg.PReader.Read_GUID();
            pResponse.AssetID = PacketMsg.PReader.Read_GUID();
			pResponse.InventoryID = PacketMsg.PReader.Read_GUID();
            pResponse.ZoneHash = PacketMsg.PReader.Read_GUID();
            pResponse.GroupID = PacketMsg.PReader.Read_GUID();
            pResponse.ModelName = PacketMsg.PReader.Read_String();
            pResponse.ScenePosition = PacketMsg.PReader.Read_Vector3();

            return pResponse;
        }
		
		// - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
		
        public NetworkPacket BuildRequest_ModelEdit(NetRequest_ModelEdit pRequest)
        {
            // 89 = 2 base + three GUIDs (48) + three Vector3 values (36) + ModelPerms (1) + the
            // name prefix (2). From InfoExtra only ModelName is sent.
            int sizeExpected = 89 + System.Text.Encoding.UTF8.GetByteCount(pRequest.InfoExtra.ModelName);

            NetworkPacket result = new NetworkPacket(Enum_Service.Building, (byte)Enum_PackBuilding.ModelEditSend, sizeExpected);

            result.PWriter.Write_GUID(pRequest.InfoBasic.ZoneHash);
            result.PWriter.Write_GUID(pRequest.InfoBasic.ModelID);
            result.PWriter.Write_GUID(pRequest.InfoBasic.ModelAssetID);
            result.PWriter.Write_Vector3(pRequest.InfoBasic.WorldPosition);
            result.PWriter.Write_Vector3(pRequest.InfoBasic.WorldRotation);
            result.PWriter.Write_Vector3(pRequest.InfoBasic.WorldScale);
            result.PWriter.Write_Byte(pRequest.InfoBasic.ModelPerms);
            result.PWriter.Write_String(pRequest.InfoExtra.ModelName);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        /// <summary>
        /// Fills only the fields the builder wrote; any other InfoExtra members keep whatever the
        /// new object starts with.
        /// </summary>
        public NetRequest_ModelEdit ReadRequest_ModelEdit(NetworkPacket PacketMsg)
        {
            NetRequest_ModelEdit pResponse = new NetRequest_ModelEdit();

            pResponse.InfoBasic.ZoneHash = PacketMsg.PReader.Read_GUID();
            pResponse.InfoBasic.ModelID = PacketMsg.PReader.Read_GUID();
            pResponse.InfoBasic.ModelAssetID = PacketMsg.PReader.Read_GUID();
            pResponse.InfoBasic.WorldPosition = PacketMsg.PReader.Read_Vector3();
            pResponse.InfoBasic.WorldRotation = PacketMsg.PReader.Read_Vector3();
            pResponse.InfoBasic.WorldScale = PacketMsg.PReader.Read_Vector3();
            pResponse.InfoBasic.ModelPerms = PacketMsg.PReader.Read_Byte();
            pResponse.InfoExtra.ModelName = PacketMsg.PReader.Read_String();

            return pResponse;
        }
		
		// - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public NetworkPacket BuildRequest_ModelDelete(NetRequest_ModelDelete pRequest)
        {
            // Fixed size: 2 base + ModelID (16) + ZoneHash (16) = 34. Here ModelID comes before
            // ZoneHash, the opposite of the ModelEdit layout.
            int sizeExpected = 34;

            NetworkPacket result = new NetworkPacket(Enum_Service.Building, (byte)Enum_PackBuilding.ModelDelete, sizeExpected);

            result.PWriter.Write_GUID(pRequest.ModelID);
            result.PWriter.Write_GUID(pRequest.ZoneHash);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetRequest_ModelDelete ReadRequest_ModelDelete(NetworkPacket PacketMsg)
        {
            NetRequest_ModelDelete pResponse = new NetRequest_ModelDelete();

            pResponse.ModelID = PacketMsg.PReader.Read_GUID();
            pResponse.ZoneHash = PacketMsg.PReader.Read_GUID();

            return pResponse;
        }
		
		// - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
		
        public NetworkPacket BuildRequest_ModelTake(NetRequest_ModelTake pRequest)
        {
            // 36 = 2 base + two GUIDs (32) + two bools (1 byte each).
            int sizeExpected = 36;

            NetworkPacket result = new NetworkPacket(Enum_Service.Building, (byte)Enum_PackBuilding.ModelTake, sizeExpected);

            result.PWriter.Write_GUID(pRequest.ModelID);
            result.PWriter.Write_GUID(pRequest.ZoneHash);
            result.PWriter.Write_Bool(pRequest.RemoveFromScene);
            result.PWriter.Write_Bool(pRequest.IsAttachable);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetRequest_ModelTake ReadRequest_ModelTake(NetworkPacket PacketMsg)
        {
            NetRequest_ModelTake pResponse = new NetRequest_ModelTake();

            pResponse.ModelID = PacketMsg.PReader.Read_GUID();
            pResponse.ZoneHash = PacketMsg.PReader.Read_GUID();
            pResponse.RemoveFromScene = PacketMsg.PReader.Read_Bool();
            pResponse.IsAttachable = PacketMsg.PReader.Read_Bool();

            return pResponse;
        }
		
		
		// - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
		
        public NetworkPacket BuildResponse_ModelEditWindow(NetResponse_ModelEditWindow pRequest)
        {
            // 19 covers the 2 base bytes, the 1-byte result code and ModelID (16), which are sent
            // whatever the result. On Success 26 more are added: the name prefix (2), two UInt32
            // values (8) and GroupID (16), plus the name's UTF-8 bytes.
            int sizeExpected = 19;
            if (pRequest.ResultCode == Enum_NetworkResponse.Success) {
                sizeExpected += 26 + System.Text.Encoding.UTF8.GetByteCount(pRequest.InfoExtra.ModelName);
            }

            NetworkPacket result = new NetworkPacket(Enum_Service.Building, (byte)Enum_PackBuilding.ModelEditInfo, sizeExpected);

            result.PWriter.Write_ServerResponse(pRequest.ResultCode);
            result.PWriter.Write_GUID(pRequest.InfoExtra.ModelID);
            // This test must match the one used for sizeExpected and the one
            // ReadResponse_ModelEditWindow makes, or the reader would read past or stop short of
            // the written fields.
            if (pRequest.ResultCode == Enum_NetworkResponse.Success) {
                result.PWriter.Write_String(pRequest.InfoExtra.ModelName);
                result.PWriter.Write_UInt32(pRequest.InfoExtra.ModelCreated);
                result.PWriter.Write_UInt32(pRequest.InfoExtra.ModelModified);
                result.PWriter.Write_GUID(pRequest.InfoExtra.GroupID);
            }

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetResponse_ModelEditWindow ReadResponse_ModelEditWindow(NetworkPacket PacketMsg)
        {
            NetResponse_ModelEditWindow pResponse = new NetResponse_ModelEditWindow();

            // The result code is read first because it decides whether the Success-only fields
            // follow; with any other code only ModelID is filled.
            pResponse.ResultCode = PacketMsg.PReader.Read_ServerResponse();
            pResponse.InfoExtra.ModelID = PacketMsg.PReader.Read_GUID();
            if (pResponse.ResultCode == Enum_NetworkResponse.Success) {
                pResponse.InfoExtra.ModelName = PacketMsg.PReader.Read_String();
                pResponse.InfoExtra.ModelCreated = PacketMsg.PReader.Read_UInt32();
                pResponse.InfoExtra.ModelModified = PacketMsg.PReader.Read_UInt32();
                pResponse.InfoExtra.GroupID = PacketMsg.PReader.Read_GUID();
            }

            return pResponse;
        }

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

    }
}
