using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// One asset waiting for, or sent in, an upload to the asset server
    /// </summary>
    public class AssetUploadJob
    {
        public Guid RequestID;
        public Guid OverrideID;
        public Enum_AssetType AssetType;
        public ushort AssetFormatVersion;
        public byte[] AssetByteData;
        public string AssetHash;
        public string AssetTempPath { get; set; }
        public long DiskSize;
        public string InventoryName;
        public Guid TargetInventoryFolder;
        public Enum_UploadState UploadState;
        public string ErrorMsg;
        public TaskQueueDelegate Event_AssetUpload;

        /// <summary>
        /// The ID the asset ends up under: the server's existing asset when it already held the same content
        /// </summary>
        public Guid FinalID
        {
            get { return OverrideID != Guid.Empty ? OverrideID : RequestID; }
        }

        public AssetUploadJob(Guid assetId, string tempPath, Enum_AssetType assetType, ushort formatVersion)
        {
            RequestID = assetId;
            AssetTempPath = tempPath;
            AssetType = assetType;
            AssetFormatVersion = formatVersion;
            InventoryName = string.Empty;
            UploadState = Enum_UploadState.upload_queued;
        }
    }
}
