/*
 * Encodes and decodes avatar appearance packets: the full appearance reply, a basic appearance
 * upload of seven GUIDs, and an edit-appearance upload of clothing layers and attachments. Each
 * Build method works out the byte length first, writes the fields through PWriter and calls
 * AssertSizeMatched. Its Read counterpart takes the same fields in the same order. Each list has
 * its own count byte, and both counts are written before either list, so readers take both counts
 * first.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Network.Packets
{
    public class PEncoder_Avatar : PEncoder_Generic
    {
        public NetworkPacket BuildResponse_GetFullAppearance(NetResponse_GetFullAppearance pResponse)
        {
            // Seven GUIDs take 112 bytes. A clothing layer is a GUID plus a sort byte (17 bytes);
            // an attachment is a GUID, a point byte and three Vector3 values of 12 bytes each (16
            // + 1 + 36 = 53). Two layers and one attachment give HEADER_SIZE + 114 + 34 + 53.
            Int32 length = 
                GalaxyPacket.HEADER_SIZE +
                16*7 + //ModelID, SkinID, EyeID, 4 bakes
                1 + //clothing count
                1 + //attachment count
                (17*pResponse.ClothingLayers.Length) +
                (53*pResponse.Attachments.Length);

            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AvatarSystem, (byte)Enum_AvatarPacket.FullAppearance, length);

            mPacket.PWriter.Write_GUID(pResponse.ModelID);
            mPacket.PWriter.Write_GUID(pResponse.SkinInvID);
            mPacket.PWriter.Write_GUID(pResponse.EyeInvID);
            mPacket.PWriter.Write_GUID(pResponse.BakedHead);
            mPacket.PWriter.Write_GUID(pResponse.BakedEye);
            mPacket.PWriter.Write_GUID(pResponse.BakedUpper);
            mPacket.PWriter.Write_GUID(pResponse.BakedLower);

            // Convert.ToByte throws OverflowException for more than 255 layers or attachments,
            // which caps each list at 255.
            mPacket.PWriter.Write_Byte(Convert.ToByte(pResponse.ClothingLayers.Length));
            mPacket.PWriter.Write_Byte(Convert.ToByte(pResponse.Attachments.Length));

            foreach (var clothing in pResponse.ClothingLayers)
            {
                mPacket.PWriter.Write_GUID(clothing.InventoryID);
                mPacket.PWriter.Write_Byte(clothing.LayerSort);
            }

            foreach (var attach in pResponse.Attachments)
            {
                mPacket.PWriter.Write_GUID(attach.AttachmentID);
                mPacket.PWriter.Write_Byte(attach.AttachPoint);

                mPacket.PWriter.Write_Vector3(attach.Offset);
                mPacket.PWriter.Write_Vector3(attach.Rotation);
                mPacket.PWriter.Write_Vector3(attach.Scale);
            }

            mPacket.PWriter.AssertSizeMatched();
            return mPacket;
        }

        //response
        public NetResponse_GetFullAppearance ReadResponse_GetFullAppearance(NetworkPacket PacketMsg)
        {
            // Object initializers run in the order written, so these seven reads follow the write
            // order of BuildResponse_GetFullAppearance.
            NetResponse_GetFullAppearance mResponse = new NetResponse_GetFullAppearance
            {
                ModelID = PacketMsg.PReader.Read_GUID(),
                SkinInvID = PacketMsg.PReader.Read_GUID(),
                EyeInvID = PacketMsg.PReader.Read_GUID(),
                BakedHead = PacketMsg.PReader.Read_GUID(),
                BakedEye = PacketMsg.PReader.Read_GUID(),
                BakedUpper = PacketMsg.PReader.Read_GUID(),
                BakedLower = PacketMsg.PReader.Read_GUID()
            };

            Byte cCount = PacketMsg.PReader.Read_Byte();
            Byte aCount = PacketMsg.PReader.Read_Byte();

            mResponse.ClothingLayers = new Net_ClothingLayer[cCount];

            // A byte counter is enough because cCount is at most 255, and the loop stops before
            // the counter could wrap.
            for (Byte i = 0; i < cCount; i++)
            {
                Net_ClothingLayer cl = new Net_ClothingLayer
                {
                    InventoryID = PacketMsg.PReader.Read_GUID(),
                    LayerSort = PacketMsg.PReader.Read_Byte()
                };

                mResponse.ClothingLayers[i] = cl;
            }

            mResponse.Attachments = new Net_AttachmentData[aCount];
            // In this packet every attachment carries offset, rotation and scale, unlike the
            // edit-appearance upload, where unattached entries leave them out.
            for (Byte i = 0; i < aCount; i++)
            {
                Net_AttachmentData attach_item = new Net_AttachmentData
                {
                    AttachmentID = PacketMsg.PReader.Read_GUID(),
                    AttachPoint = PacketMsg.PReader.Read_Byte(),
                    Offset = PacketMsg.PReader.Read_Vector3(),
                    Rotation = PacketMsg.PReader.Read_Vector3(),
                    Scale = PacketMsg.PReader.Read_Vector3()
                };
                mResponse.Attachments[i] = attach_item;
            }

            return mResponse;
        }



        public NetworkPacket BuildRequest_UpdateBasicAppearance(NetRequest_UpdateBasicAppearance pUpdate)
        {
            // Seven GUIDs and nothing else: HEADER_SIZE + 112.
            Int32 length = GalaxyPacket.HEADER_SIZE + (16*7);

            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AvatarSystem, (byte)Enum_AvatarPacket.UploadBasicAppearance, length);
            // This field order (skin, eye, model, then the eye, head, upper and lower bakes)
            // differs from the full appearance reply. ReadRequest_UpdateBasicAppearance reads the
            // same order.
            mPacket.PWriter.Write_GUID(pUpdate.SkinInvID);
            mPacket.PWriter.Write_GUID(pUpdate.EyeInvID);
            mPacket.PWriter.Write_GUID(pUpdate.Model);
            mPacket.PWriter.Write_GUID(pUpdate.BakeEye);
            mPacket.PWriter.Write_GUID(pUpdate.BakeHead);
            mPacket.PWriter.Write_GUID(pUpdate.BakeUpper);
            mPacket.PWriter.Write_GUID(pUpdate.BakeLower);

            mPacket.PWriter.AssertSizeMatched();
            return mPacket;
        }

        public NetRequest_UpdateBasicAppearance ReadRequest_UpdateBasicAppearance(NetworkPacket PacketMsg)
        {
            NetRequest_UpdateBasicAppearance mUpdate = new NetRequest_UpdateBasicAppearance
            {
                SkinInvID = PacketMsg.PReader.Read_GUID(),
                EyeInvID = PacketMsg.PReader.Read_GUID(),
                Model = PacketMsg.PReader.Read_GUID(),
                BakeEye = PacketMsg.PReader.Read_GUID(),
                BakeHead = PacketMsg.PReader.Read_GUID(),
                BakeUpper = PacketMsg.PReader.Read_GUID(),
                BakeLower = PacketMsg.PReader.Read_GUID()
            };

            return mUpdate;
        }

        public NetworkPacket BuildRequest_EditAppearance(NetRequest_EditAppearance pRequest)
        {
            //standard size plus clothing and attachments
            Int32 length = (GalaxyPacket.HEADER_SIZE + 1 + 1) + (17*pRequest.ClothingLayers.Count) + (17*pRequest.Attachments.Count);
            //Attachments, with position data, add 9 floats per item (offset, rotation, scale) (+36)
            foreach (var att in pRequest.Attachments.Values)
            {
                // Only attachments with a non-zero point carry the 36 bytes of offset, rotation
                // and scale. One layer and two attachments, one of them attached, give HEADER_SIZE
                // + 2 + 17 + 34 + 36.
                if (att.AttachPoint > 0)
                {
                    length += (4*9);
                }
            }

            NetworkPacket mPacket = new NetworkPacket(Enum_Service.AvatarSystem, (byte)Enum_AvatarPacket.UploadEditAppearance, length);

            // The counts come from the two collections; more than 255 entries in either makes
            // Convert.ToByte throw OverflowException.
            mPacket.PWriter.Write_Byte(Convert.ToByte(pRequest.ClothingLayers.Count));
            mPacket.PWriter.Write_Byte(Convert.ToByte(pRequest.Attachments.Count));

            foreach (var clothing in pRequest.ClothingLayers.Values)
            {
                mPacket.PWriter.Write_GUID(clothing.InventoryID);
                mPacket.PWriter.Write_Byte(clothing.LayerSort);
            }
            foreach (var atch in pRequest.Attachments.Values)
            {
                mPacket.PWriter.Write_GUID(atch.AttachmentID);
                mPacket.PWriter.Write_Byte(atch.AttachPoint);

                if (atch.AttachPoint > 0) //only add the "actual" attach data if it's attached
                {
                    mPacket.PWriter.Write_Vector3(atch.Offset);
                    mPacket.PWriter.Write_Vector3(atch.Rotation);
                    mPacket.PWriter.Write_Vector3(atch.Scale);
                }
            }

            mPacket.PWriter.AssertSizeMatched();
            return mPacket;
        }

        public NetRequest_EditAppearance ReadRequest_EditAppearance(NetworkPacket PacketMsg)
        {
            NetRequest_EditAppearance mRequest = new NetRequest_EditAppearance();

            Byte cCount = PacketMsg.PReader.Read_Byte();
            Byte aCount = PacketMsg.PReader.Read_Byte();
            for (Byte clothes = 0; clothes < cCount; clothes++)
            {
                Net_ClothingLayer cLayer = new Net_ClothingLayer
                {
                    InventoryID = PacketMsg.PReader.Read_GUID(), 
                    LayerSort = PacketMsg.PReader.Read_Byte()
                };
                // Layers are keyed by InventoryID, so each ID should appear only once per packet.
                mRequest.ClothingLayers.Add(cLayer.InventoryID, cLayer);
            }

            for (Byte attach = 0; attach < aCount; attach++)
            {
                Net_AttachmentData aData = new Net_AttachmentData
                {
                    AttachmentID = PacketMsg.PReader.Read_GUID(),
                    AttachPoint = PacketMsg.PReader.Read_Byte()
                };

                // This test must match the writer's AttachPoint > 0 test. For point 0 the three
                // vectors are not sent and keep the new object's values.
                if (aData.AttachPoint > 0)
                {
                    aData.Offset = PacketMsg.PReader.Read_Vector3();
                    aData.Rotation = PacketMsg.PReader.Read_Vector3();
                    aData.Scale = PacketMsg.PReader.Read_Vector3();
                }

                // Attachments are keyed by AttachmentID, so each ID should appear only once per
                // packet.
                mRequest.Attachments.Add(aData.AttachmentID, aData);
            }

            return mRequest;
        }
    }
}
