/*
 * Encodes and decodes asset-service packets: reference count changes, uploads and their replies,
 * and asset requests with metadata or data replies. Each Build method first works out the exact
 * byte length and creates a NetworkPacket with the service, the packet type and that length. It
 * then writes the fields through PWriter and calls AssertSizeMatched. The matching Read method
 * takes the same fields in the same order from PReader. Optional fields follow a flag, a non-empty
 * GUID or a bit mask written before them, so writer and reader must test the same condition at the
 * same point.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    /// <summary>
    /// AssetIDs and Amounts are parallel arrays: entry i of one goes with entry i of the other, and
    /// AssetCount is the length both were created with.
    /// </summary>
    public class NetRequest_UpdateAssetRefCount
    {
        public NetRequest_UpdateAssetRefCount(Int32 assetCount)
        {
            AssetIDs = new Guid[assetCount];
            Amounts = new Int16[assetCount];
            AssetCount = assetCount;
        }

        public Guid[] AssetIDs;
        public Int16[] Amounts;
        public Int32 AssetCount;
    }
    public class PEncoder_Assets
    {
        public NetworkPacket BuildRequest_AssetRefCount(NetRequest_UpdateAssetRefCount pRequest)
        {
            // Each entry is a 16-byte GUID plus a 2-byte Int16, hence 18 per asset; for 4 assets
            // the length is 3 + 72 = 75.
            Int32 length = 3 + (18 * pRequest.AssetCount);
            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AssetSystem, (byte)Enum_AssetPacket.UpdateRefCount, length);

            // The count is sent as a single byte, and Convert.ToByte throws OverflowException
            // above 255, so one packet holds at most 255 entries.
            mPacket.PWriter.Write_Byte(Convert.ToByte(pRequest.AssetCount));
            for (Int32 mIdx = 0; mIdx < pRequest.AssetCount; mIdx++)
            {
                mPacket.PWriter.Write_GUID(pRequest.AssetIDs[mIdx]);
                mPacket.PWriter.Write_Int16(pRequest.Amounts[mIdx]);
            }

            mPacket.PWriter.AssertSizeMatched();
            return mPacket;
        }
        public NetRequest_UpdateAssetRefCount ReadRequest_AssetRefCount(NetworkPacket PacketMsg)
        {
            // The constructor sizes both arrays from the count byte, so a count of 0 gives empty
            // arrays and the loop reads nothing more.
            NetRequest_UpdateAssetRefCount request = new NetRequest_UpdateAssetRefCount(
                Convert.ToInt32(PacketMsg.PReader.Read_Byte()));
            for (Int32 mIdx = 0; mIdx < request.AssetCount; mIdx++)
            {
                request.AssetIDs[mIdx] = PacketMsg.PReader.Read_GUID();
                request.Amounts[mIdx] = PacketMsg.PReader.Read_Int16();
            }
            return request;
        }
        public NetworkPacket BuildRequest_AssetUpload(NetRequest_AssetUpload pRequest)
        {
            // The optional name adds two bytes beyond its UTF-8 length, and only when a folder is
            // set. With 100 data bytes and the name "Box" that is 41 + 100 + 2 + 3 = 146.
            Int32 length = 41 + pRequest.asset_data.Length;

            if (pRequest.inventory_folder != Guid.Empty)
            {
                length += 2 + System.Text.Encoding.UTF8.GetByteCount(pRequest.inventory_name);
            }

            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AssetSystem, (byte)Enum_AssetPacket.MasterUpload, length);
            mPacket.PWriter.Write_GUID(pRequest.asset_id);
            mPacket.PWriter.Write_Byte((byte)pRequest.asset_type);
            mPacket.PWriter.Write_UInt16(pRequest.asset_format_version);
            mPacket.PWriter.Write_GUID(pRequest.inventory_folder);

            // This test must agree with the one in the length step and the one in
            // ReadRequest_AssetUpload, or the sizes and reads fall out of step.
            if (pRequest.inventory_folder != Guid.Empty)
            {
                mPacket.PWriter.Write_String(pRequest.inventory_name);
            }

            mPacket.PWriter.Write_ByteArray(pRequest.asset_data, false);

            mPacket.PWriter.AssertSizeMatched();
            return mPacket;
        }

        public NetRequest_AssetUpload ReadRequest_AssetUpload(NetworkPacket PacketMsg)
        {
            NetRequest_AssetUpload mRequest = new NetRequest_AssetUpload();
            mRequest.asset_id = PacketMsg.PReader.Read_GUID();
            mRequest.asset_type = (Enum_AssetType)PacketMsg.PReader.Read_Byte();
            mRequest.asset_format_version = PacketMsg.PReader.Read_UInt16();
            mRequest.inventory_folder = PacketMsg.PReader.Read_GUID();

            // With an empty folder no name is sent, and inventory_name is left as the new request
            // object has it.
            if (mRequest.inventory_folder != Guid.Empty)
            {
                mRequest.inventory_name = PacketMsg.PReader.Read_String();
            }

            mRequest.asset_data = PacketMsg.PReader.Read_ByteArray();
            return mRequest;
        }

        public NetworkPacket BuildResponse_AssetUpload(NetResponse_AssetUpload pResponse)
        {
            Int32 length = 19;
            if (pResponse.ContainsMsg)
            {
                length += 2 + System.Text.Encoding.UTF8.GetByteCount(pResponse.Message);
            }
            if (pResponse.OverrideID != Guid.Empty)
            {
                // This sets ContainsOverride on the caller's own response object, so a non-empty
                // OverrideID alone is enough to send the override bit.
                pResponse.ContainsOverride = true;
                length += 16;
            }

            // Uses the same MasterUpload packet type as the upload request.
            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AssetSystem, (byte)Enum_AssetPacket.MasterUpload, length);

            // Bit 0 is success, bit 1 means a message is present and bit 2 means an override is
            // present. A reply with the message "OK" and no override has length 19 + 2 + 2 = 23.
            Byte mMask = 0;
            BitMaskHelper.SetBit(ref mMask, 0, pResponse.IsSuccess);
            BitMaskHelper.SetBit(ref mMask, 1, pResponse.ContainsMsg);
            BitMaskHelper.SetBit(ref mMask, 2, pResponse.ContainsOverride);

            mPacket.PWriter.Write_GUID(pResponse.RequestID);
            mPacket.PWriter.Write_Byte(mMask);

            // The override GUID is written before the message, and ReadResponse_AssetUpload reads
            // them in that order.
            if (pResponse.ContainsOverride)
            {
                mPacket.PWriter.Write_GUID(pResponse.OverrideID);
            }

            if (pResponse.ContainsMsg)
            {
                mPacket.PWriter.Write_String(pResponse.Message);
            }

            mPacket.PWriter.AssertSizeMatched();
            return mPacket;
        }

        public NetResponse_AssetUpload ReadResponse_AssetUpload(NetworkPacket PacketMsg)
        {
            NetResponse_AssetUpload mResponse = new NetResponse_AssetUpload();
            mResponse.RequestID = PacketMsg.PReader.Read_GUID();
            Byte mask = PacketMsg.PReader.Read_Byte();

            mResponse.IsSuccess = BitMaskHelper.GetBit(mask, 0);
            mResponse.ContainsMsg = BitMaskHelper.GetBit(mask, 1);
            mResponse.ContainsOverride = BitMaskHelper.GetBit(mask, 2);

            if (mResponse.ContainsOverride)
            {
                mResponse.OverrideID = PacketMsg.PReader.Read_GUID();
            }
            if (mResponse.ContainsMsg)
            {
                mResponse.Message = PacketMsg.PReader.Read_String();
            }
            else
            {
                // When no message was sent, callers get an empty string rather than null.
                mResponse.Message = String.Empty;
            }
            return mResponse;
        }



        public NetworkPacket BuildRequest_Asset(NetRequest_Asset pRequest)
        {
            // Fixed size: the header, the 16-byte asset ID and one byte for the asset_meta flag.
            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AssetSystem, (byte)Enum_AssetPacket.AssetRequest, GalaxyPacket.HEADER_SIZE + 16 + 1);
            mPacket.PWriter.Write_GUID(pRequest.asset_id);
            mPacket.PWriter.Write_Bool(pRequest.asset_meta);
            mPacket.PWriter.AssertSizeMatched();

            return mPacket;
        }

        public NetworkPacket BuildResponse_AssetMeta(NetResponse_AssetMeta pResponse)
        {
            Int32 length = GalaxyPacket.HEADER_SIZE + 16 + 1;
            if (pResponse.asset_success)
            {
                // A successful reply adds the type byte, the UInt16 format version and the UInt32
                // size, 1 + 2 + 4 = 7 bytes; a failed reply ends after the success flag.
                length += 1 + 2 + 4;
            }
            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AssetSystem, (byte)Enum_AssetPacket.AssetMetaResponse, length);

            mPacket.PWriter.Write_GUID(pResponse.asset_id);
            mPacket.PWriter.Write_Bool(pResponse.asset_success);
            if (pResponse.asset_success)
            {
                mPacket.PWriter.Write_Byte((Byte)pResponse.asset_type);
                mPacket.PWriter.Write_UInt16(pResponse.asset_format_version);
                mPacket.PWriter.Write_UInt32(pResponse.asset_size);
            }

            mPacket.PWriter.AssertSizeMatched();

            return mPacket;
        }

        public NetworkPacket BuildResponse_AssetData(NetResponse_AssetData pResponse)
        {
            Int32 length = GalaxyPacket.HEADER_SIZE + 16 + 1;
            if (pResponse.asset_success)
            {
                // asset_data must be non-null on success because its Length is read here; on
                // failure no data bytes follow the flag.
                length += pResponse.asset_data.Length + 4;
            }

            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AssetSystem, (byte)Enum_AssetPacket.AssetDataResponse, length);

            mPacket.PWriter.Write_GUID(pResponse.asset_id);
            mPacket.PWriter.Write_Bool(pResponse.asset_success);
            if (pResponse.asset_success)
            {
                mPacket.PWriter.Write_ByteArray(pResponse.asset_data, false);
            }

            mPacket.PWriter.AssertSizeMatched();

            return mPacket;
        }

        public NetRequest_Asset ReadRequest_Asset(NetworkPacket PacketMsg)
        {
            NetRequest_Asset mRequest = new NetRequest_Asset();
            mRequest.asset_id = PacketMsg.PReader.Read_GUID();
            mRequest.asset_meta = PacketMsg.PReader.Read_Bool();

            return mRequest;
        }

        public NetResponse_AssetMeta ReadResponse_AssetMeta(NetworkPacket PacketMsg)
        {
            NetResponse_AssetMeta mResponse = new NetResponse_AssetMeta();
            mResponse.asset_id = PacketMsg.PReader.Read_GUID();
            mResponse.asset_success = PacketMsg.PReader.Read_Bool();
            // On failure the type, version and size are not read and keep the new object's values.
            if (mResponse.asset_success)
            {
                mResponse.asset_type = (Enum_AssetType)PacketMsg.PReader.Read_Byte();
                mResponse.asset_format_version = PacketMsg.PReader.Read_UInt16();
                mResponse.asset_size = PacketMsg.PReader.Read_UInt32();
            }

            return mResponse;
        }

        public NetResponse_AssetData ReadResponse_AssetData(NetworkPacket PacketMsg)
        {
            NetResponse_AssetData mResponse = new NetResponse_AssetData();
            mResponse.asset_id = PacketMsg.PReader.Read_GUID();
            mResponse.asset_success = PacketMsg.PReader.Read_Bool();
            if (mResponse.asset_success)//if success, then read();
            {
                mResponse.asset_data = PacketMsg.PReader.Read_ByteArray();
            }
            return mResponse;
        }
    }
}
