// Stand-in for Galaxy's universe server: the avatar service, each user's appearance.
using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Avatar AvatarEncoder = new PEncoder_Avatar();

        private void Avatar_Packet(Session session, NetworkPacket packet)
        {
            Account account = session.Account;
            switch ((Enum_AvatarPacket)packet.PacketType)
            {
                case Enum_AvatarPacket.FullAppearance:
                    // the appearance of the user asked for
                    account = AccountByID(AvatarEncoder.ReadRequest_Generic(packet).GenericID) ?? account;
                    NetResponse_GetFullAppearance full;
                    lock (Lock)
                    {
                        full = account.Appearance ?? new NetResponse_GetFullAppearance { ModelID = Defaults.Mod_Avatar_Female };
                        full.ClothingLayers = account.Clothing.Values.ToArray();
                        full.Attachments = account.Attachments.Values.ToArray();
                    }
                    session.Send(AvatarEncoder.BuildResponse_GetFullAppearance(full));
                    break;

                case Enum_AvatarPacket.UploadBasicAppearance:
                    NetRequest_UpdateBasicAppearance basic = AvatarEncoder.ReadRequest_UpdateBasicAppearance(packet);
                    lock (Lock)
                    {
                        account.Appearance = new NetResponse_GetFullAppearance
                        {
                            ModelID = basic.Model, SkinInvID = basic.SkinInvID, EyeInvID = basic.EyeInvID,
                            BakedHead = basic.BakeHead, BakedEye = basic.BakeEye, BakedUpper = basic.BakeUpper, BakedLower = basic.BakeLower
                        };
                    }
                    session.Send(AvatarEncoder.BuildResponse_Generic(Enum_Service.AvatarSystem, (byte)Enum_AvatarPacket.UploadBasicAppearance,
                        new NetResponse_Generic(account.UserID, Enum_NetworkResponse.Success)));
                    break;

                case Enum_AvatarPacket.UploadEditAppearance:
                    session.Send(AvatarEncoder.BuildResponse_GenericRefSuccessPairs(Enum_Service.AvatarSystem, (byte)Enum_AvatarPacket.UploadEditAppearance,
                        Avatar_EditAppearance(account, AvatarEncoder.ReadRequest_EditAppearance(packet))));
                    break;
            }
        }

        /// <summary>
        /// Layer sort 0 takes clothing off and attach point 0 detaches; only items of the user's inventory are worn
        /// </summary>
        private NetResponse_GenericRefResultPairs Avatar_EditAppearance(Account account, NetRequest_EditAppearance request)
        {
            NetResponse_GenericRefResultPairs result = new NetResponse_GenericRefResultPairs();
            lock (Lock)
            {
                foreach (Net_ClothingLayer cloth in request.ClothingLayers.Values)
                {
                    bool owned = account.Inventory.Items.ContainsKey(cloth.InventoryID);
                    if (cloth.LayerSort == 0) { account.Clothing.Remove(cloth.InventoryID); }
                    else if (owned) { account.Clothing[cloth.InventoryID] = cloth; }
                    result.ResultPairs[cloth.InventoryID] = owned || cloth.LayerSort == 0;
                }
                foreach (Net_AttachmentData attach in request.Attachments.Values)
                {
                    bool owned = account.Inventory.Items.ContainsKey(attach.AttachmentID);
                    if (attach.AttachPoint == 0) { account.Attachments.Remove(attach.AttachmentID); }
                    else if (owned) { account.Attachments[attach.AttachmentID] = attach; }
                    result.ResultPairs[attach.AttachmentID] = owned || attach.AttachPoint == 0;
                }
            }
            return result;
        }
    }

    internal partial class Account
    {
        // Model, skin, eyes and bakes; null until the viewer first uploads its bakes
        internal NetResponse_GetFullAppearance Appearance;
        internal readonly Dictionary<Guid, Net_ClothingLayer> Clothing = new Dictionary<Guid, Net_ClothingLayer>();
        internal readonly Dictionary<Guid, Net_AttachmentData> Attachments = new Dictionary<Guid, Net_AttachmentData>();
    }
}
