/*
 * Describes a transfer for approval: transfer ID, sender, message and a list of items, each with
 * an ID, parent, name and type. The constructor creates the list empty, and Message stays null
 * until set.
 */
using System;
using System.Collections.Generic;

namespace Galaxy.Common.Network.Packets
{
    public class Net_TransferAuthItem
    {
        public Guid ItemID;
        public Guid ParentID;
        public String ItemName;
        public UInt32 ItemType;
    }
    public class NetRequest_TransferAuth
    {
        public Guid TransferID;
        public Guid SenderID;
        public String Message;
        public List<Net_TransferAuthItem> AuthItems;

        public NetRequest_TransferAuth()
        {
            AuthItems = new List<Net_TransferAuthItem>();
        }
    }
}
