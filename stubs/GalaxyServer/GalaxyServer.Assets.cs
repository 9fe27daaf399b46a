// Stand-in for Galaxy's asset server: the asset service on the viewer's secondary channels, requests and uploads.
using System;
using System.IO;
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    /// <summary>
    /// The asset service: assets are files &lt;id&gt;&lt;ext&gt; with their meta &lt;id&gt;.met in the asset folder
    /// </summary>
    public partial class GalaxyServer
    {
        private readonly PEncoder_Assets AssetsEncoder = new PEncoder_Assets();
        private readonly IO_AssetMeta MetaFiles = new IO_AssetMeta();

        private void Assets_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_AssetPacket)packet.PacketType)
            {
                case Enum_AssetPacket.AssetRequest:
                    NetRequest_Asset request = AssetsEncoder.ReadRequest_Asset(packet);
                    StoredAsset stored = FindAsset(request.asset_id);
                    if (request.asset_meta)
                    {
                        NetResponse_AssetMeta meta = new NetResponse_AssetMeta { asset_id = request.asset_id, asset_success = stored != null };
                        if (stored != null)
                        {
                            meta.asset_type = stored.GetAssetType;
                            meta.asset_format_version = stored.GetFileFormatVersion;
                            meta.asset_size = (uint)stored.GetSize;
                        }
                        session.Send(AssetsEncoder.BuildResponse_AssetMeta(meta));
                    }
                    else
                    {
                        NetResponse_AssetData data = new NetResponse_AssetData { asset_id = request.asset_id, asset_success = stored != null };
                        if (stored != null) { data.asset_data = File.ReadAllBytes(AssetPath(stored.GetAssetID, stored.GetExtention)); }
                        session.Send(AssetsEncoder.BuildResponse_AssetData(data));
                    }
                    break;

                case Enum_AssetPacket.MasterUpload:
                    NetRequest_AssetUpload upload = AssetsEncoder.ReadRequest_AssetUpload(packet);
                    StoredAsset asset = new StoredAsset(upload.asset_id, upload.asset_type)
                    {
                        GetFileFormatVersion = upload.asset_format_version,
                        GetSize = upload.asset_data.Length,
                        GetAccessTime = GalaxyTimeStamp.Now
                    };
                    lock (Lock)
                    {
                        File.WriteAllBytes(AssetPath(asset.GetAssetID, asset.GetExtention), upload.asset_data);
                        MetaFiles.Write_Meta(AssetPath(asset.GetAssetID, ".met"), asset);
                        if (upload.inventory_folder != Guid.Empty)
                        {
                            session.Account.Inventory.AddItem(upload.inventory_folder, upload.inventory_name, upload.asset_type, upload.asset_id, session.Account.UserID);
                        }
                    }
                    session.Send(AssetsEncoder.BuildResponse_AssetUpload(new NetResponse_AssetUpload { RequestID = upload.asset_id, IsSuccess = true }));
                    break;
            }
        }

        private string AssetPath(Guid assetID, string extension)
        {
            return Path.Combine(Settings.AssetFolder, assetID.ToString("N") + extension);
        }

        /// <summary>
        /// The stored asset's meta, or null when the folder does not hold it
        /// </summary>
        private StoredAsset FindAsset(Guid assetID)
        {
            string metaPath = AssetPath(assetID, ".met");
            if (!File.Exists(metaPath)) { return null; }

            // the meta names the asset type, which the reader checks against the asset it fills
            Enum_AssetType type = (Enum_AssetType)File.ReadAllBytes(metaPath)[2];
            StoredAsset asset = new StoredAsset(assetID, type);
            return MetaFiles.Read_Meta(metaPath, asset) && File.Exists(AssetPath(assetID, asset.GetExtention)) ? asset : null;
        }

        private class StoredAsset : Asset_Base
        {
            internal StoredAsset(Guid assetID, Enum_AssetType assetType) : base(assetID, assetType)
            {
            }
        }
    }
}
