/*
 * Converts the shared packet shapes used across services to and from NetworkPacket byte layouts: a
 * GUID with a result code and optional message, a bare GUID request, GUID lists, GUID-to-bool
 * result pairs, and paged search terms. Each Build method first sums the byte size, counting 16
 * per GUID and two bytes of length before each UTF-8 string. It then creates the packet with that
 * size, writes the fields through PWriter and calls AssertSizeMatched last. Each Read method takes
 * the same fields in the same order through PReader, so a builder and its reader must change
 * together. The caller passes in the service and packet type, so one layout serves many services.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    /// <summary>
    /// Holds no fields, so nothing carries over between calls. PEncoder_Inventory derives from this
    /// class, so these layouts are also reachable through an inventory encoder.
    /// </summary>
    public class PEncoder_Generic
    {
        //The response packets are basic, one just gives success/failure and the second can give additional info.
        #region Response Packets
        public NetworkPacket BuildResponse_Generic(Enum_Service enService, byte enPacket, NetResponse_Generic pResponse)
        {
            // set the initial size
            int bufferSize = 16 + sizeof(byte) + sizeof(bool) + sizeof(Int16);

            //calculate the correct buffer size (factor utf8 unicode chars too)
            if (pResponse.ContainsString == true)
            {
                // Bytes, not characters, are counted. For example, "Café" is 4 characters but 5
                // UTF-8 bytes, so 5 + 2 = 7 bytes are added here.
                bufferSize += Encoding.UTF8.GetByteCount(pResponse.Message) + sizeof(Int16); //adding the string and place holder for string count
            }

            // The size is fixed when the packet is created, so every optional field must be
            // decided before this point. With no message, the size is 16 + 1 + 1 + 2 = 20.
            NetworkPacket retPacket = new NetworkPacket(enService, enPacket, bufferSize);

            //build the packet
            retPacket.PWriter.Write_GUID(pResponse.GenericID);
            // Field order here (GUID, result code, flag, optional message) is exactly the order
            // ReadResponse_Generic consumes.
            retPacket.PWriter.Write_ServerResponse(pResponse.ResultCode);
            retPacket.PWriter.Write_Bool(pResponse.ContainsString);
            // This uses the same ContainsString test as the size step, so the message is written
            // only when its bytes were counted.
            if (pResponse.ContainsString == true)
            {
                retPacket.PWriter.Write_String(pResponse.Message);
            }
            // Called only after the last write. Any field added above must also be added to
            // bufferSize, or the sizes no longer line up.
            retPacket.PWriter.AssertSizeMatched();

            return retPacket;
        }

        public NetResponse_Generic ReadResponse_Generic(NetworkPacket PacketMsg)
        {
            NetResponse_Generic retResponse = new NetResponse_Generic(PacketMsg.PReader.Read_GUID());
            retResponse.ResultCode = PacketMsg.PReader.Read_ServerResponse();
            retResponse.ContainsString = PacketMsg.PReader.Read_Bool();
            // When the flag is clear, no string is read and Message becomes string.Empty rather
            // than null.
            retResponse.Message = retResponse.ContainsString == true ? PacketMsg.PReader.Read_String() : string.Empty;

            return retResponse;
        }
        #endregion

        //Generic Request packet, Guid only
        #region Request Packets
        public NetworkPacket BuildRequest_Generic(Enum_Service enService, byte enPacket, NetRequest_Generic pRequest)
        {
            // 16 bytes for the GUID plus the UInt16 that other builders label the service header,
            // 18 in all.
            NetworkPacket retPacket = new NetworkPacket(enService, enPacket, 16 + sizeof(Int16));

            retPacket.PWriter.Write_GUID(pRequest.GenericID);
            retPacket.PWriter.AssertSizeMatched();

            return retPacket;
        }

        public NetRequest_Generic ReadRequest_Generic(NetworkPacket PacketMsg)
        {
            return new NetRequest_Generic(PacketMsg.PReader.Read_GUID());
        }
        #endregion

        //Used when requesting a list of ID's
        #region Request/Response GUID Lists
        //Get a list of GUIDS from service, with the boolean success / fail

        public NetResponse_GenericRefList ReadResponse_GenericRefList(NetworkPacket PacketMsg)
        {
            NetResponse_GenericRefList retResponse = new NetResponse_GenericRefList();

            retResponse.GenericID = PacketMsg.PReader.Read_GUID();
            retResponse.ResultCode = PacketMsg.PReader.Read_ServerResponse();
            // The flag written by Write_Bool is read back here as a raw byte, and any nonzero
            // value counts as true.
            retResponse.ContainsString = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());
            retResponse.Message = retResponse.ContainsString == true ? PacketMsg.PReader.Read_String() : string.Empty;
            // The count comes after the optional message, so the message must be consumed first. A
            // count of 0 leaves RefList empty.
            int refCount = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            for (int i = 0; i < refCount; i++)
            {
                retResponse.RefList.Add(PacketMsg.PReader.Read_GUID());
            }

            return retResponse;
        }

        public NetworkPacket BuildResponse_GenericRefList(Enum_Service enService, byte enPacket, NetResponse_GenericRefList pResponse)
        {
            // With two GUIDs and no message: 2 + (16 + 1 + 1 + 2) + 32 = 54 bytes.
            int bufferSize = sizeof(UInt16) + (16 + sizeof(byte) + sizeof(bool) + sizeof(Int16)) + (16 * pResponse.RefList.Count);

            //factor extra bits for utf8 strings
            if (pResponse.ContainsString == true)
            {
                bufferSize += Encoding.UTF8.GetByteCount(pResponse.Message) + sizeof(Int16); //adding the string and place holder for string count
            }

            NetworkPacket retPacket = new NetworkPacket(enService, enPacket, bufferSize);

            retPacket.PWriter.Write_GUID(pResponse.GenericID);
            retPacket.PWriter.Write_ServerResponse(pResponse.ResultCode);
            retPacket.PWriter.Write_Bool(pResponse.ContainsString);
            if (pResponse.ContainsString == true)
            {
                retPacket.PWriter.Write_String(pResponse.Message);
            }
            // Convert.ToUInt16 throws OverflowException if RefList holds more than 65535 GUIDs.
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.RefList.Count));
            foreach (Guid refID in pResponse.RefList)
            {
                retPacket.PWriter.Write_GUID(refID);
            }
            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }
        #endregion

        #region Request/Response Result Pairs
        public NetworkPacket BuildResponse_GenericRefSuccessPairs(Enum_Service enService, byte enPacket, NetResponse_GenericRefResultPairs pResponse)
        {
            // Four fixed bytes (the count and a UInt16 header), then 17 per pair: a 16-byte GUID
            // and a 1-byte bool. Three pairs give 4 + 51 = 55.
            int bufferSize = 4 + ((16 + 1) * pResponse.ResultPairs.Count);

            NetworkPacket retPacket = new NetworkPacket(enService, enPacket, bufferSize);

            // This packet has no GenericID, result code or message, only the count followed by
            // GUID/bool pairs.
            retPacket.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.ResultPairs.Count));
            foreach (var item in pResponse.ResultPairs)
            {
                retPacket.PWriter.Write_GUID(item.Key);
                retPacket.PWriter.Write_Bool(item.Value);
            }

            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetResponse_GenericRefResultPairs ReadResponse_GenericRefSuccessPairs(NetworkPacket PacketMsg)
        {
            NetResponse_GenericRefResultPairs retResponse = new NetResponse_GenericRefResultPairs();
            // The number of pairs read is taken from this count, not from the packet length.
            int resultCount = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            for (int i = 0; i < resultCount; i++)
            {
                Guid refID = PacketMsg.PReader.Read_GUID();
                bool refResult = PacketMsg.PReader.Read_Bool();

                retResponse.ResultPairs.Add(refID, refResult);
            }

            return retResponse;
        }
        #endregion

        /// <summary>
        /// Generic search string packet to request a page of data. The number represents the page to view and the length the size of get.
        /// Is a generic search where the sender must have a pre-established page list.
        /// </summary>
        #region Search String & Paging Generics
        public NetworkPacket BuildRequest_GenericSearch(Enum_Service enService, byte enPacket, NetRequest_GenericSearch pRequest)
        {
            // Two UInt16 slots (the header and the string's length prefix), one byte each for page
            // start and length, and the term's UTF-8 bytes. For "cat": 2 + 2 + 1 + 1 + 3 = 9.
            int bufferSize = sizeof(UInt16) + sizeof(UInt16) + sizeof(byte) + sizeof(byte) + Encoding.UTF8.GetByteCount(pRequest.SearchTerm);
            NetworkPacket retPacket = new NetworkPacket(enService, enPacket, bufferSize);

            retPacket.PWriter.Write_String(pRequest.SearchTerm);
            // Page values must lie in 0–255. Convert.ToByte throws OverflowException for anything
            // outside that range.
            retPacket.PWriter.Write_Byte(Convert.ToByte(pRequest.PageStart));
            retPacket.PWriter.Write_Byte(Convert.ToByte(pRequest.PageLength));

            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public NetRequest_GenericSearch ReadRequest_GenericSearch(NetworkPacket PacketMsg)
        {
            NetRequest_GenericSearch retRequest = new NetRequest_GenericSearch();
            // The term is read first because it was written first; the two page bytes follow it.
            retRequest.SearchTerm = PacketMsg.PReader.Read_String();
            retRequest.PageStart = PacketMsg.PReader.Read_Byte();
            retRequest.PageLength = PacketMsg.PReader.Read_Byte();

            return retRequest;
        }
        #endregion
    }
}
