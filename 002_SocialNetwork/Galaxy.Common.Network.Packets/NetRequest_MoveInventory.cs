/*
 * Lists folder and item IDs to move into one target folder under a request ID. The constructor
 * creates both lists empty, so callers can add to them directly.
 */
using System;
using System.Collections.Generic;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_MoveInventory
    {
        public Guid RequestID;
        public Guid TargetFolder;
        public List<Guid> MoveFolders;
        public List<Guid> MoveItems;

        public NetRequest_MoveInventory()
        {
            MoveFolders = new List<Guid>();
            MoveItems = new List<Guid>();
        }
    }
}
