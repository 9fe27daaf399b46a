/*
 * Plain data giving a folder ID, its parent folder ID and its name.
 */
using System;


namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_InvCreateFolder
    {
        public Guid FolderID;
        public Guid FolderParentID;
        public String FolderName;
    }
}
