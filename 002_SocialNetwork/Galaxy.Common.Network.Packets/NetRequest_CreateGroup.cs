/*
 * Plain data for a group creation request: request ID, name and description.
 */
using System;


namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_CreateGroup
    {
        public Guid RequestID;
        public String GroupName;
        public String Description;
    }
}
