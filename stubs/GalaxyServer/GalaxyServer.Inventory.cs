using System;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Inventory InventoryEncoder = new PEncoder_Inventory();

        private void Inventory_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackInventory)packet.PacketType)
            {
                case Enum_PackInventory.V1_FOLDER_CONTENTS:
                    NetRequest_InvContents request = InventoryEncoder.ReadRequest_InvContents(packet);
                    NetResponse_InvContents contents;
                    lock (Lock) { contents = session.Account.Inventory.Contents(request.FolderID); }
                    session.Send(InventoryEncoder.BuildResponse_InvContents(contents));
                    break;
            }
        }
    }
}
