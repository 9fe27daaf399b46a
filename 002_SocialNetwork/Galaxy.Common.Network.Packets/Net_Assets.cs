/*
 * Plain field containers for asset traffic: requesting an asset by ID, the metadata and data
 * replies, and uploading a new asset with an inventory folder and name, followed by its result.
 * None of them has any behaviour of its own.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_Asset
    {
        public Guid asset_id;
        public Boolean asset_meta;
    }

    public class NetRequest_AssetUpload
    {
        public Guid asset_id;
        public Enum_AssetType asset_type;
        public UInt16 asset_format_version;
        public Guid inventory_folder;
        public String inventory_name;
        public Byte[] asset_data;
    }

    public class NetResponse_AssetUpload
    {
        public Guid RequestID;
        public Boolean IsSuccess;
        public Boolean ContainsMsg;
        public Boolean ContainsOverride;
        public Guid OverrideID;
        public String Message;
    }

    public class NetResponse_AssetMeta
    {
        public Guid asset_id;
        public Boolean asset_success;
        public Enum_AssetType asset_type;
        public UInt16 asset_format_version;
        /// <summary>
        /// Unsigned 32-bit, so a reported size can be at most 4,294,967,295 bytes.
        /// </summary>
        public UInt32 asset_size;
    }

    public class NetResponse_AssetData
    {
        public Guid asset_id;
        public Boolean asset_success;
        public Byte[] asset_data;
    }
}
