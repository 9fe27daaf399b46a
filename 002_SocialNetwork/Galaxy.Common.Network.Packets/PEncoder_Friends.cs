/*
 * Serializes a friend list and pending friend requests into one packet, sent as PopulateList at
 * login and as StatusUpdate otherwise. Both counts are written first, so the reader can size its
 * arrays before reading entries. Each friend packs its two flags into one byte.
 */
using System;

using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class PEncoder_Friends : PEncoder_Generic
    {
        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - 

        public NetworkPacket Build_FriendStatusGroup(bool isLogin, Net_FriendStatusGroup pResponse)
        {
            // 6 = 2 base + two UInt16 counts. Each friend costs 17 (GUID + flag byte) and each
            // request 32 (two GUIDs), so three friends and one request give 6 + 51 + 32 = 89. Both
            // arrays must be non-null.
            int sizeExpected = 6 + (17 * pResponse.friend_list.Length) + (32 * pResponse.friend_requests.Length);

            Enum_PackFriends PackType = isLogin ? Enum_PackFriends.PopulateList : Enum_PackFriends.StatusUpdate;
            NetworkPacket result = new NetworkPacket(Enum_Service.Friends, (byte)PackType, sizeExpected);

            // Convert.ToUInt16 throws OverflowException if either array holds more than 65535
            // entries.
            result.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.friend_list.Length));
            result.PWriter.Write_UInt16(Convert.ToUInt16(pResponse.friend_requests.Length));
            foreach(Net_FriendStatus friend in pResponse.friend_list) {
                // Bit 0 carries friend_online and bit 1 carries friend_new; Read_FriendStatusGroup
                // reads the same bit positions.
                byte bitmask = 0;
                BitMaskHelper.SetBit(ref bitmask, 0, friend.friend_online);
                BitMaskHelper.SetBit(ref bitmask, 1, friend.friend_new);
                result.PWriter.Write_GUID(friend.friend_id);
                result.PWriter.Write_Byte(bitmask);
            }
            foreach (Net_FriendRequest request in pResponse.friend_requests)
            {
                result.PWriter.Write_GUID(request.request_id);
                result.PWriter.Write_GUID(request.from_id);
            }

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public Net_FriendStatusGroup Read_FriendStatusGroup(NetworkPacket PacketMsg)
        {
            Net_FriendStatusGroup result = new Net_FriendStatusGroup();

            // Both counts come before any entry, matching the writer, and they set how many
            // entries each loop reads.
            int count_list = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            int count_requests = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());
            result.friend_list = new Net_FriendStatus[count_list];
            result.friend_requests = new Net_FriendRequest[count_requests];
            for(int i=0; i<count_list; i++)
            {
                Net_FriendStatus friend = new Net_FriendStatus();
                friend.friend_id = PacketMsg.PReader.Read_GUID();
                byte bitmask = PacketMsg.PReader.Read_Byte();
                friend.friend_online = BitMaskHelper.GetBit(bitmask, 0);
                friend.friend_new = BitMaskHelper.GetBit(bitmask, 1);
                result.friend_list[i] = friend;
            }
            for (int i = 0; i < count_requests; i++)
            {
                Net_FriendRequest request = new Net_FriendRequest();
                request.request_id = PacketMsg.PReader.Read_GUID();
                request.from_id = PacketMsg.PReader.Read_GUID();
                result.friend_requests[i] = request;
            }

            return result;
        }

    }
}
