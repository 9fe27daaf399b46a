/*
 * Encodes and decodes the SocialGroups service's messages in Build/Read pairs. A builder sums the
 * payload size, creates a NetworkPacket with that size, writes each field through PWriter and ends
 * with AssertSizeMatched. Its reader pulls the same fields from PReader in the same order. The
 * field order of each pair is the wire format, so a change to one side of a pair has to be made on
 * the other side and in the size sum. The methods keep no state of their own, and readers take the
 * counts found in the packet as given.
 */
using System;
using System.Text;

using Galaxy.Common.Utils;

using Galaxy.Common.Network.Packets;

namespace Galaxy.Common.Network.Packets
{
    /// <summary>
    /// Each builder declares two bytes more than the fields it writes. KickUser, for example,
    /// writes two 16-byte GUIDs and declares 34, and the worked sizes below include that constant.
    /// </summary>
    public class PEncoder_SocialGroups: PEncoder_Generic
    {
        #region Request_UsersSGroups

        public NetworkPacket BuildResponse_UsersSocialGroups(Net_SocialGroupList pResponse)
        {
            // The base of 8 is the three UInt16 counts (6 bytes) plus the two extra bytes.
            Int32 iPacketSize = 8;
            // 79 per group: four GUIDs (64), Created and JoinDate (8), and Rating, OpenJoin and
            // NetFlags (3) make 75. That leaves 4 bytes for the overhead of the two strings beyond
            // their text, whose UTF-8 bytes the loop below adds.
            iPacketSize += (79 * pResponse.SocialGroupList.Length);
            // 44 per role: RoleID and GroupID (32), JoinDate (4), the 4 bytes of Powers that the
            // reader takes with Read_ByteArray(4), and 4 bytes of overhead for Title and
            // Description.
            iPacketSize += (44 * pResponse.SocialGroupRoles.Length);
            // 68 per invite: four GUIDs (64) and Created (4). Invites carry no strings, so no
            // length loop follows for them.
            iPacketSize += (68 * pResponse.SocialGroupInvites.Length);

            //String length
            foreach (Net_SocialGroup SGroup in pResponse.SocialGroupList)
            {
                // This counts UTF-8 bytes, not characters, so a name such as "Café" adds 5 bytes,
                // not 4.
                iPacketSize += Encoding.UTF8.GetByteCount(SGroup.Name);
                iPacketSize += Encoding.UTF8.GetByteCount(SGroup.Description);
            }

            foreach (Net_SocialGroupRole SGroupRole in pResponse.SocialGroupRoles)
            {
                iPacketSize += Encoding.UTF8.GetByteCount(SGroupRole.Title);
                iPacketSize += Encoding.UTF8.GetByteCount(SGroupRole.Description);
            }

            NetworkPacket PacketResponse = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.C2C_UsersGroups, iPacketSize);

            // All three counts go first so the reader can size its arrays before reading any
            // record. Convert.ToUInt16 throws OverflowException if a list holds more than 65535
            // entries.
            PacketResponse.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.SocialGroupList.Length));
            PacketResponse.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.SocialGroupRoles.Length));
            PacketResponse.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.SocialGroupInvites.Length));

            //Populate Groups
            foreach (Net_SocialGroup SGroup in pResponse.SocialGroupList)
            {
                PacketResponse.PWriter.Write_GUID(SGroup.GroupID);
                PacketResponse.PWriter.Write_GUID(SGroup.CreatorID);
                PacketResponse.PWriter.Write_GUID(SGroup.ImageID);
                PacketResponse.PWriter.Write_GUID(SGroup.ThumbID);

                PacketResponse.PWriter.Write_String(SGroup.Name);
                PacketResponse.PWriter.Write_String(SGroup.Description);

                PacketResponse.PWriter.Write_UInt32(SGroup.Created);
                PacketResponse.PWriter.Write_Byte(SGroup.Rating);

                // OpenJoin goes as a byte of 1 or 0, and the reader takes any nonzero byte as
                // true.
                PacketResponse.PWriter.Write_Byte(Convert.ToByte(SGroup.OpenJoin));
                PacketResponse.PWriter.Write_UInt32(SGroup.JoinDate);

                PacketResponse.PWriter.Write_Byte(SGroup.NetFlags);
            }

            //Populate Group Roles
            foreach (Net_SocialGroupRole SGroupRole in pResponse.SocialGroupRoles)
            {
                PacketResponse.PWriter.Write_GUID(SGroupRole.RoleID);
                PacketResponse.PWriter.Write_GUID(SGroupRole.GroupID);
                PacketResponse.PWriter.Write_String(SGroupRole.Title);
                PacketResponse.PWriter.Write_String(SGroupRole.Description);
                // The reader takes a fixed 4 bytes here, and the size sum budgets 4, so Powers is
                // expected to hold exactly 4 bytes.
                PacketResponse.PWriter.Write_ByteArray(SGroupRole.Powers, true);
                PacketResponse.PWriter.Write_UInt32(SGroupRole.JoinDate);
            }

            //Populate Group Invites
            foreach (Net_SocialGroupInvite SGroupInvite in pResponse.SocialGroupInvites)
            {
                PacketResponse.PWriter.Write_GUID(SGroupInvite.InviteID);
                PacketResponse.PWriter.Write_GUID(SGroupInvite.GroupID);
                PacketResponse.PWriter.Write_GUID(SGroupInvite.RoleID);
                PacketResponse.PWriter.Write_GUID(SGroupInvite.InvitedBy);
                PacketResponse.PWriter.Write_UInt32(SGroupInvite.Created);
            }

            // This call ends every builder. The sums above have to equal the bytes actually
            // written, so any field added to the writes needs its bytes added to the size too.
            PacketResponse.PWriter.AssertSizeMatched();
            return PacketResponse;
        }

        /// <summary>
        /// This reverses BuildResponse_UsersSocialGroups field for field: three counts, then the
        /// group block, the role block and the invite block, in that order.
        /// </summary>
        public Net_SocialGroupList ReadResponse_UsersSocialGroups(NetworkPacket PacketMsg)
        {
            Int32 iSGroups = Convert.ToInt32(PacketMsg.PReader.Read_UInt16()); //Social Groups
            Int32 iRoles = Convert.ToInt32(PacketMsg.PReader.Read_UInt16()); //Social Group Roles
            Int32 iInvites = Convert.ToInt32(PacketMsg.PReader.Read_UInt16()); //Social Group Invites

            // Only the group and invite counts reach the constructor. The loops below assign into
            // SocialGroupList and SocialGroupInvites by index, so those arrays must come from it
            // already sized; the roles array is created separately before its loop.
            Net_SocialGroupList SGroupList = new Net_SocialGroupList(iSGroups, iInvites);

            //Populate Social Groups
            for (Int32 i = 0; i < iSGroups; i++)
            {
                // The first GUID of each record is the GroupID. It goes to the constructor rather
                // than to a property, which matches the write order.
                Net_SocialGroup SGroup = new Net_SocialGroup(PacketMsg.PReader.Read_GUID());

                SGroup.CreatorID = PacketMsg.PReader.Read_GUID();

                SGroup.ImageID = PacketMsg.PReader.Read_GUID();
                SGroup.ThumbID = PacketMsg.PReader.Read_GUID();

                SGroup.Name = PacketMsg.PReader.Read_String();
                SGroup.Description = PacketMsg.PReader.Read_String();

                SGroup.Created = PacketMsg.PReader.Read_UInt32();
                SGroup.Rating = PacketMsg.PReader.Read_Byte();

                // Any nonzero byte reads as true.
                SGroup.OpenJoin = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());
                SGroup.JoinDate = PacketMsg.PReader.Read_UInt32();

                SGroup.NetFlags = PacketMsg.PReader.Read_Byte();

                SGroupList.SocialGroupList[i] = SGroup;
            }

            //Populate Social Group Roles
            SGroupList.SocialGroupRoles = new Net_SocialGroupRole[iRoles];

            for (Int32 i = 0; i < iRoles; i++)
            {
                Net_SocialGroupRole SRole = new Net_SocialGroupRole(PacketMsg.PReader.Read_GUID());

                SRole.GroupID = PacketMsg.PReader.Read_GUID();
                SRole.Title = PacketMsg.PReader.Read_String();
                SRole.Description = PacketMsg.PReader.Read_String();

                // Reads a fixed 4 bytes, the size the builder budgets for Powers.
                SRole.Powers = PacketMsg.PReader.Read_ByteArray(4);

                SRole.JoinDate = PacketMsg.PReader.Read_UInt32();

                SGroupList.SocialGroupRoles[i] = SRole;
            }

            //Populate Social Group Invites
            for (Int32 i = 0; i < iInvites; i++)
            {
                Net_SocialGroupInvite SInvite = new Net_SocialGroupInvite(PacketMsg.PReader.Read_GUID());

                SInvite.GroupID = PacketMsg.PReader.Read_GUID();
                SInvite.RoleID = PacketMsg.PReader.Read_GUID();
                SInvite.InvitedBy = PacketMsg.PReader.Read_GUID();
                SInvite.Created = PacketMsg.PReader.Read_UInt32();

                SGroupList.SocialGroupInvites[i] = SInvite;
            }

            return SGroupList;
        }

        #endregion

        #region Social Group Meta

        /// <summary>
        /// GroupID and the result code are always sent. The group details follow only when
        /// ResultCode is Success, so a failure reply is just that header.
        /// </summary>
        public NetworkPacket BuildResponse_SGroupMeta(NetResponse_GroupMeta pResponse)
        {
            // 16 for GroupID plus three bytes: the result code and the two extra bytes.
            Int32 iPacketSize = 16 + sizeof(Byte) * 3;

            if (pResponse.ResultCode == Enum_NetworkResponse.Success)
            {
                // 58 on success: CreatorID, ImageID and ThumbID (48), Created (4), Rating and
                // OpenJoin (2), and 4 bytes of overhead for Name and Description. Unlike a user's
                // group list entry, this block has no JoinDate or NetFlags.
                iPacketSize += 58;

                //String length
                iPacketSize += Encoding.UTF8.GetByteCount(pResponse.Meta.Name);
                iPacketSize += Encoding.UTF8.GetByteCount(pResponse.Meta.Description);
            }

            NetworkPacket PacketResponse = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.C2C_GroupMeta, iPacketSize);

            PacketResponse.PWriter.Write_GUID(pResponse.GroupID);
            PacketResponse.PWriter.Write_ServerResponse(pResponse.ResultCode);

            if (pResponse.ResultCode == Enum_NetworkResponse.Success)
            {
                PacketResponse.PWriter.Write_GUID(pResponse.Meta.CreatorID);

                PacketResponse.PWriter.Write_GUID(pResponse.Meta.ImageID);
                PacketResponse.PWriter.Write_GUID(pResponse.Meta.ThumbID);

                PacketResponse.PWriter.Write_String(pResponse.Meta.Name);
                PacketResponse.PWriter.Write_String(pResponse.Meta.Description);

                PacketResponse.PWriter.Write_UInt32(pResponse.Meta.Created);
                PacketResponse.PWriter.Write_Byte(pResponse.Meta.Rating);

                PacketResponse.PWriter.Write_Byte(Convert.ToByte(pResponse.Meta.OpenJoin));
            }

            PacketResponse.PWriter.AssertSizeMatched();
            return PacketResponse;
        }

        /// <summary>
        /// The header is read first. For any result other than Success, nothing more is read and
        /// Meta is not assigned here.
        /// </summary>
        public NetResponse_GroupMeta ReadResponse_SGroupMeta(NetworkPacket PacketMsg)
        {
            NetResponse_GroupMeta Response = new NetResponse_GroupMeta(PacketMsg.PReader.Read_GUID());
            Response.ResultCode = PacketMsg.PReader.Read_ServerResponse();

            if (Response.ResultCode == Enum_NetworkResponse.Success)
            {
                // The GroupID already read from the header is reused, because the details block
                // does not repeat it.
                Net_SocialGroup SGroup = new Net_SocialGroup(Response.GroupID);
                SGroup.CreatorID = PacketMsg.PReader.Read_GUID();

                SGroup.ImageID = PacketMsg.PReader.Read_GUID();
                SGroup.ThumbID = PacketMsg.PReader.Read_GUID();

                SGroup.Name = PacketMsg.PReader.Read_String();
                SGroup.Description = PacketMsg.PReader.Read_String();

                SGroup.Created = PacketMsg.PReader.Read_UInt32();
                SGroup.Rating = PacketMsg.PReader.Read_Byte();

                SGroup.OpenJoin = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());

                Response.Meta = SGroup;
            }

            return Response;
        }

        #endregion

        #region Request_CreateGroup

        public NetworkPacket BuildRequest_CreateGroup(NetRequest_CreateGroup pRequest)
        {
            // 16 for RequestID, 4 bytes of overhead for GroupName and Description, plus the two
            // extra bytes.
            Int32 iPacketSize = 16 + sizeof(Byte) * 6;
            iPacketSize += Encoding.UTF8.GetByteCount(pRequest.GroupName);
            iPacketSize += Encoding.UTF8.GetByteCount(pRequest.Description);

            NetworkPacket PacketRequest = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.C2S_CreateGroup, iPacketSize);

            PacketRequest.PWriter.Write_GUID(pRequest.RequestID);
            PacketRequest.PWriter.Write_String(pRequest.GroupName);
            PacketRequest.PWriter.Write_String(pRequest.Description);

            PacketRequest.PWriter.AssertSizeMatched();
            return PacketRequest;
        }

        /// <summary>
        /// Reads RequestID, GroupName and Description in the order BuildRequest_CreateGroup writes
        /// them.
        /// </summary>
        public NetRequest_CreateGroup ReadRequest_CreateGroup(NetworkPacket PacketMsg)
        {
            NetRequest_CreateGroup NetRec = new NetRequest_CreateGroup();

            NetRec.RequestID = PacketMsg.PReader.Read_GUID();

            NetRec.GroupName = PacketMsg.PReader.Read_String();
            NetRec.Description = PacketMsg.PReader.Read_String();

            return NetRec;
        }

        #endregion

        #region Request_UpdateMeta

        /// <summary>
        /// Sends GroupID, both image IDs, Description, Rating and OpenJoin. The group name is not
        /// part of this message.
        /// </summary>
        public NetworkPacket BuildRequest_UpdateMeta(NetRequest_GroupMetaUpdate pRequest)
        {
            // 48 for three GUIDs, 2 for the Description overhead, 2 for Rating and OpenJoin, and
            // the two extra bytes.
            Int32 iPacketSize = 16 * 3 + sizeof(Byte) * 6;
            iPacketSize += Encoding.UTF8.GetByteCount(pRequest.Description);

            NetworkPacket PacketRequest = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.C2S_UpdateMeta, iPacketSize);

            PacketRequest.PWriter.Write_GUID(pRequest.GroupID);
            PacketRequest.PWriter.Write_GUID(pRequest.ImageID);
            PacketRequest.PWriter.Write_GUID(pRequest.ThumbID);
            PacketRequest.PWriter.Write_String(pRequest.Description);

            PacketRequest.PWriter.Write_Byte(pRequest.Rating);
            PacketRequest.PWriter.Write_Byte(Convert.ToByte(pRequest.OpenJoin));

            PacketRequest.PWriter.AssertSizeMatched();
            return PacketRequest;
        }

        public NetRequest_GroupMetaUpdate ReadRequest_UpdateMeta(NetworkPacket PacketMsg)
        {
            // The first GUID is the GroupID and is handed to the constructor.
            NetRequest_GroupMetaUpdate NetRec = new NetRequest_GroupMetaUpdate(PacketMsg.PReader.Read_GUID());

            NetRec.ImageID = PacketMsg.PReader.Read_GUID();
            NetRec.ThumbID = PacketMsg.PReader.Read_GUID();
            NetRec.Description = PacketMsg.PReader.Read_String();

            NetRec.Rating = PacketMsg.PReader.Read_Byte();
            NetRec.OpenJoin = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());

            return NetRec;
        }

        #endregion

        #region Request_MembersList

        public NetworkPacket BuildResponse_MemberList(NetResponse_SocialGroupMembers pResponse)
        {
            // 20 covers the UInt16 count (2), GroupID (16) and the two extra bytes. Each member
            // adds UserID (16), Online (1) and JoinDate (4). Three members give 20 + 63 = 83.
            Int32 PacketSize = 20;
            PacketSize += 21 * pResponse.Members.Length;

            NetworkPacket NetRes = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.S2C_MemberList, PacketSize);

            // The count goes before GroupID, and ReadResponse_MemberList reads them in the same
            // order.
            NetRes.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.Members.Length));
            NetRes.PWriter.Write_GUID(pResponse.GroupID);
            foreach (Net_SGroupMember member in pResponse.Members)
            {
                NetRes.PWriter.Write_GUID(member.UserID);
                NetRes.PWriter.Write_Byte(Convert.ToByte(member.Online));
                NetRes.PWriter.Write_UInt32(member.JoinDate);
            }

            NetRes.PWriter.AssertSizeMatched();
            return NetRes;
        }

        public NetResponse_SocialGroupMembers ReadResponse_MemberList(NetworkPacket PacketMsg)
        {
            Int32 iMembers = PacketMsg.PReader.Read_UInt16();

            // The count goes to the constructor, and the loop writes Members[i] directly, so
            // Members must come from the constructor with that length.
            NetResponse_SocialGroupMembers NetRes = new NetResponse_SocialGroupMembers(iMembers);

            NetRes.GroupID = PacketMsg.PReader.Read_GUID();

            for (Int32 i = 0; i < iMembers; i++)
            {
                NetRes.Members[i] = new Net_SGroupMember();

                NetRes.Members[i].UserID = PacketMsg.PReader.Read_GUID();
                NetRes.Members[i].Online = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());
                NetRes.Members[i].JoinDate = PacketMsg.PReader.Read_UInt32();
            }

            return NetRes;
        }

        #endregion

        #region SGroup Events

        public NetworkPacket BuildRequest_CreateInvite(NetRequest_CreateSGroupInvite pRequest)
        {
            // 50 = UserID, GroupID and RoleID (48) plus the two extra bytes.
            NetworkPacket NewPacket = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.C2S_CreateInvite, 50);

            NewPacket.PWriter.Write_GUID(pRequest.UserID);
            NewPacket.PWriter.Write_GUID(pRequest.GroupID);
            NewPacket.PWriter.Write_GUID(pRequest.RoleID);

            NewPacket.PWriter.AssertSizeMatched();
            return NewPacket;
        }
        public NetRequest_CreateSGroupInvite ReadRequest_CreateInvite(NetworkPacket PacketMsg)
        {
            NetRequest_CreateSGroupInvite NetRec = new NetRequest_CreateSGroupInvite();

            NetRec.UserID = PacketMsg.PReader.Read_GUID();
            NetRec.GroupID = PacketMsg.PReader.Read_GUID();
            NetRec.RoleID = PacketMsg.PReader.Read_GUID();

            return NetRec;
        }

        public NetworkPacket BuildRequest_SendInvite(Net_SocialGroupInvite pRequest)
        {
            // 70 = four GUIDs (64), Created (4) and the two extra bytes. The layout matches an
            // invite record in the user's group list.
            NetworkPacket NewPacket = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.C2S_SendInvite, 70);

            NewPacket.PWriter.Write_GUID(pRequest.InviteID);
            NewPacket.PWriter.Write_GUID(pRequest.GroupID);
            NewPacket.PWriter.Write_GUID(pRequest.RoleID);
            NewPacket.PWriter.Write_GUID(pRequest.InvitedBy);
            NewPacket.PWriter.Write_UInt32(pRequest.Created);

            NewPacket.PWriter.AssertSizeMatched();
            return NewPacket;
        }
        public Net_SocialGroupInvite ReadRequest_SendInvite(NetworkPacket PacketMsg)
        {
            // The first GUID is InviteID and goes to the constructor.
            Net_SocialGroupInvite Invite = new Net_SocialGroupInvite(PacketMsg.PReader.Read_GUID());

            Invite.GroupID = PacketMsg.PReader.Read_GUID();
            Invite.RoleID = PacketMsg.PReader.Read_GUID();
            Invite.InvitedBy = PacketMsg.PReader.Read_GUID();
            Invite.Created = PacketMsg.PReader.Read_UInt32();

            return Invite;
        }

        #endregion

        #region Request_KickLeaveGroup

        public NetworkPacket BuildRequest_KickUser(NetRequest_KickMember pRequest)
        {
            // 34 = GroupID and MemberID (32) plus the two extra bytes.
            NetworkPacket PacketRequest = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.C2S_KickGroupUser, 34);

            PacketRequest.PWriter.Write_GUID(pRequest.GroupID);
            PacketRequest.PWriter.Write_GUID(pRequest.MemberID);

            PacketRequest.PWriter.AssertSizeMatched();
            return PacketRequest;
        }

        public NetRequest_KickMember ReadRequest_KickUser(NetworkPacket PacketMsg)
        {
            NetRequest_KickMember NetRec = new NetRequest_KickMember();

            NetRec.GroupID = PacketMsg.PReader.Read_GUID();
            NetRec.MemberID = PacketMsg.PReader.Read_GUID();

            return NetRec;
        }

        #endregion

        #region Request_SocialGroupSearch

        public NetworkPacket BuildResponse_SocialGroupSearch(NetResponse_SocialGroupSearch pResponse)
        {
            // 5 covers the PageStart, PageLength and count bytes plus the two extra bytes. Each
            // result adds 74: four GUIDs (64), Created (4), Rating and OpenJoin (2), and 4 bytes
            // of string overhead. There is no JoinDate or NetFlags here.
            Int32 iPacketSize = 5 + 74 * pResponse.Results.Length;

            //String length
            foreach (Net_SocialGroup Result in pResponse.Results)
            {
                iPacketSize += Encoding.UTF8.GetByteCount(Result.Name);
                iPacketSize += Encoding.UTF8.GetByteCount(Result.Description);
            }

            NetworkPacket PacketResponse = new NetworkPacket(Enum_Service.SocialGroups, (Byte)Enum_GroupPackets.S2C_SearchResult, iPacketSize);
            // All three values go as single bytes. Convert.ToByte throws OverflowException outside
            // 0..255, so a page can list at most 255 results.
            PacketResponse.PWriter.Write_Byte(Convert.ToByte(pResponse.PageStart));
            PacketResponse.PWriter.Write_Byte(Convert.ToByte(pResponse.PageLength));
            PacketResponse.PWriter.Write_Byte(Convert.ToByte(pResponse.Results.Length));

            //Populate Results
            foreach (Net_SocialGroup Result in pResponse.Results)
            {
                PacketResponse.PWriter.Write_GUID(Result.GroupID);
                PacketResponse.PWriter.Write_GUID(Result.CreatorID);

                PacketResponse.PWriter.Write_GUID(Result.ImageID);
                PacketResponse.PWriter.Write_GUID(Result.ThumbID);

                PacketResponse.PWriter.Write_String(Result.Name);
                PacketResponse.PWriter.Write_String(Result.Description);

                PacketResponse.PWriter.Write_UInt32(Result.Created);
                PacketResponse.PWriter.Write_Byte(Result.Rating);
                PacketResponse.PWriter.Write_Byte(Convert.ToByte(Result.OpenJoin));
            }

            PacketResponse.PWriter.AssertSizeMatched();
            return PacketResponse;
        }

        /// <summary>
        /// Takes a raw packet and returns a NetResponse_SocialGroupSearch packet for use.
        /// </summary>
        public NetResponse_SocialGroupSearch ReadResponse_SocialGroupSearch(NetworkPacket PacketMsg)
        {
            NetResponse_SocialGroupSearch NetRes = new NetResponse_SocialGroupSearch();

            NetRes.PageStart = PacketMsg.PReader.Read_Byte();
            NetRes.PageLength = PacketMsg.PReader.Read_Byte();

            // The count is 0..255, and 0 gives an empty Results array rather than null.
            int iResults = PacketMsg.PReader.Read_Byte();

            NetRes.Results = new Net_SocialGroup[iResults];

            //Populate Results
            for (Int32 i = 0; i < iResults; i++)
            {
                Net_SocialGroup SGroup = new Net_SocialGroup(PacketMsg.PReader.Read_GUID());

                SGroup.CreatorID = PacketMsg.PReader.Read_GUID();

                SGroup.ImageID = PacketMsg.PReader.Read_GUID();
                SGroup.ThumbID = PacketMsg.PReader.Read_GUID();

                SGroup.Name = PacketMsg.PReader.Read_String();
                SGroup.Description = PacketMsg.PReader.Read_String();

                SGroup.Created = PacketMsg.PReader.Read_UInt32();
                SGroup.Rating = PacketMsg.PReader.Read_Byte();

                SGroup.OpenJoin = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());

                NetRes.Results[i] = SGroup;
            }

            return NetRes;
        }

        #endregion
    }
}
