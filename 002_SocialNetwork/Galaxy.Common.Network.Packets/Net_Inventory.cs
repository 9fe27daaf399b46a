/*
 * Plain data for reading an inventory folder: the request names a folder and a UInt32 cache date,
 * and the reply returns its subfolders and items as arrays, along with two flags.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_InvContents
    {
        public Guid FolderID;
        public UInt32 CacheDate;
    }

    public class NetResponse_InvContents
    {
        public Guid FolderID;
        public Boolean IsRemove;
        public Boolean IsTransfer;
        public Net_InvFolder[] Folders;
        public Net_InvItem[] Items;
    }

    public class Net_InvFolder
    {
        public Guid FolderID;
        public String FolderName;
        public UInt32 Created;
        public UInt32 Modified;
    }
}
