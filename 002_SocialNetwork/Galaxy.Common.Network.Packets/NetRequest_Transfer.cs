/*
 * Holds a transfer ID, a target ID, a message, and the folder and item IDs involved. The
 * constructor creates both lists empty and sets the message to an empty string.
 */
using System;
using System.Collections.Generic;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_Transfer
    {
        public Guid TransferID;
        public Guid TargetID;
        public String Message;
        public List<Guid> Folders;
        public List<Guid> Items;

        public NetRequest_Transfer()
        {
            Folders = new List<Guid>();
            Items = new List<Guid>();
            Message = String.Empty;
        }

    }
}
