using System;
using System.Text;

namespace Galaxy.Common.Network.Packets
{
    /// <summary>
    /// User names, profiles and people search. A request goes out under the packet type its reply comes back with.
    /// </summary>
    public class PEncoder_Users : PEncoder_Generic
    {
        #region Resolve IDs

        /// <summary>
        /// Sends the IDs to resolve. The count goes out as a UInt16, so Convert.ToUInt16 throws
        /// OverflowException past 65535 IDs. Size example: 3 IDs give 4 + 16 * 3 = 52.
        /// </summary>
        public NetworkPacket BuildRequest_UserResolveIDs(NetRequest_UserResolveIDs pRequest)
        {
            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.Users, (Byte)Enum_PackUsers.ResolutionResponse, 4 + 16 * pRequest.Request.Length);

            PacketOut.PWriter.Write_UInt16(Convert.ToUInt16(pRequest.Request.Length));
            foreach (Guid UserID in pRequest.Request)
                PacketOut.PWriter.Write_GUID(UserID);

            // Every field written above must also be counted in the size given to the packet,
            // because this check runs only after all the writes.
            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        /// <summary>
        /// Reads in the same order BuildRequest_UserResolveIDs writes: a UInt16 count, then that
        /// many 16-byte GUIDs. A count of zero yields an empty array.
        /// </summary>
        public NetRequest_UserResolveIDs ReadRequest_UserResolveIDs(NetworkPacket PacketMsg)
        {
            NetRequest_UserResolveIDs NetReq = new NetRequest_UserResolveIDs();

            NetReq.Request = new Guid[PacketMsg.PReader.Read_UInt16()];
            for (int i = 0; i < NetReq.Request.Length; i++)
                NetReq.Request[i] = PacketMsg.PReader.Read_GUID();

            return NetReq;
        }

        public NetworkPacket BuildResponse_UserResolveIDs(NetResponse_UserResolveIDs pResponse)
        {
            // Each entry costs 34 bytes plus the UTF-8 bytes of its name; see UserDataSize.
            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.Users, (Byte)Enum_PackUsers.ResolutionResponse, 4 + UserDataSize(pResponse.Results));

            PacketOut.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.Results.Length));
            Write_UserData(PacketOut.PWriter, pResponse.Results);

            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        public NetResponse_UserResolveIDs ReadResponse_UserResolveIDs(NetworkPacket PacketMsg)
        {
            NetResponse_UserResolveIDs NetRes = new NetResponse_UserResolveIDs();

            NetRes.Results = Read_UserData(PacketMsg.PReader, PacketMsg.PReader.Read_UInt16());

            return NetRes;
        }

        #endregion

        #region User Profile

        public NetworkPacket BuildResponse_UserProfile(Net_UserProfile pResponse)
        {
            // 16 UserID, 1 Empty, 4 UserCreated, 1 IsOnline, 16 ImgAssetID and a 2-byte length
            // prefix, then the UTF-8 bytes of AboutText. AboutText must not be null, since
            // GetByteCount throws on null. Example: an AboutText of "Hi" adds 40 + 2 = 42 bytes to
            // the header.
            Int32 PacketSize = GalaxyPacket.HEADER_SIZE + 16 + 1 + 4 + 1 + 16 + 2 + Encoding.UTF8.GetByteCount(pResponse.AboutText);
            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.Users, (Byte)Enum_PackUsers.UserProfileResponse, PacketSize);

            PacketOut.PWriter.Write_GUID(pResponse.UserID);
            PacketOut.PWriter.Write_Bool(pResponse.Empty);
            PacketOut.PWriter.Write_UInt32(pResponse.UserCreated);
            PacketOut.PWriter.Write_Bool(pResponse.IsOnline);
            PacketOut.PWriter.Write_GUID(pResponse.ImgAssetID);
            PacketOut.PWriter.Write_String(pResponse.AboutText);

            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        public Net_UserProfile ReadResponse_UserProfile(NetworkPacket PacketMsg)
        {
            // C# evaluates arguments left to right, so these four reads follow the wire order
            // UserID, Empty, UserCreated, IsOnline. Reordering the constructor parameters means
            // reordering the writes as well.
            Net_UserProfile NetRes = new Net_UserProfile(PacketMsg.PReader.Read_GUID(), PacketMsg.PReader.Read_Bool(), PacketMsg.PReader.Read_UInt32(), PacketMsg.PReader.Read_Bool());

            NetRes.ImgAssetID = PacketMsg.PReader.Read_GUID();
            NetRes.AboutText = PacketMsg.PReader.Read_String();

            return NetRes;
        }

        public NetworkPacket BuildRequest_UpdateProfile(NetRequest_ProfileUpdate pRequest)
        {
            // 16 ImgAssetID, 16 ImgThumbID and a 2-byte length prefix, then the UTF-8 bytes of
            // AboutText, which must not be null.
            Int32 PacketSize = GalaxyPacket.HEADER_SIZE + 16 + 16 + 2 + Encoding.UTF8.GetByteCount(pRequest.AboutText);
            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.Users, (Byte)Enum_PackUsers.UpdateProfileResponse, PacketSize);

            PacketOut.PWriter.Write_GUID(pRequest.ImgAssetID);
            PacketOut.PWriter.Write_GUID(pRequest.ImgThumbID);
            PacketOut.PWriter.Write_String(pRequest.AboutText);

            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        public NetRequest_ProfileUpdate ReadRequest_UpdateProfile(NetworkPacket PacketMsg)
        {
            NetRequest_ProfileUpdate NetReq = new NetRequest_ProfileUpdate();

            NetReq.ImgAssetID = PacketMsg.PReader.Read_GUID();
            NetReq.ImgThumbID = PacketMsg.PReader.Read_GUID();
            NetReq.AboutText = PacketMsg.PReader.Read_String();

            return NetReq;
        }

        #endregion

        #region User Search

        public NetworkPacket BuildResponse_UserSearch(NetResponse_UserSearch pResponse)
        {
            // 5 bytes plus the entries. PageStart, PageLength and the result count each go out as
            // one byte, so Convert.ToByte throws OverflowException above 255. One page carries at
            // most 255 users.
            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.Users, (Byte)Enum_PackUsers.UserSearchResponse, 5 + UserDataSize(pResponse.Results));

            PacketOut.PWriter.Write_Byte(Convert.ToByte(pResponse.PageStart));
            PacketOut.PWriter.Write_Byte(Convert.ToByte(pResponse.PageLength));
            PacketOut.PWriter.Write_Byte(Convert.ToByte(pResponse.Results.Length));
            Write_UserData(PacketOut.PWriter, pResponse.Results);

            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        public NetResponse_UserSearch ReadResponse_UserSearch(NetworkPacket PacketMsg)
        {
            NetResponse_UserSearch NetRes = new NetResponse_UserSearch();

            NetRes.PageStart = PacketMsg.PReader.Read_Byte();
            NetRes.PageLength = PacketMsg.PReader.Read_Byte();
            // The result count is the third byte, read after PageStart and PageLength.
            NetRes.Results = Read_UserData(PacketMsg.PReader, PacketMsg.PReader.Read_Byte());

            return NetRes;
        }

        #endregion

        // User data entries: G UserID, S UserName, G ImgThumbID
        private Int32 UserDataSize(Net_UserData[] Users)
        {
            // 34 = 16 UserID + 2 length prefix + 16 ImgThumbID. A null name counts as zero bytes.
            // Example: "Ann" gives 34 + 3 = 37.
            Int32 Size = 0;
            foreach (Net_UserData User in Users)
                Size += 34 + Encoding.UTF8.GetByteCount(User.UserName ?? String.Empty);
            return Size;
        }

        /// <summary>
        /// Field order must match Read_UserData and the sizing in UserDataSize.
        /// </summary>
        private void Write_UserData(Packet_Writer Writer, Net_UserData[] Users)
        {
            foreach (Net_UserData User in Users)
            {
                Writer.Write_GUID(User.UserID);
                Writer.Write_String(User.UserName);
                Writer.Write_GUID(User.ImgThumbID);
            }
        }

        private Net_UserData[] Read_UserData(Packet_Reader Reader, Int32 Count)
        {
            Net_UserData[] Users = new Net_UserData[Count];
            for (int i = 0; i < Count; i++)
            {
                Users[i] = new Net_UserData(Reader.Read_GUID());
                Users[i].UserName = Reader.Read_String();
                Users[i].ImgThumbID = Reader.Read_GUID();
            }
            return Users;
        }
    }
}
