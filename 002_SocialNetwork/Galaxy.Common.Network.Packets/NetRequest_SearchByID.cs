/*
 * Holds an array of IDs to search by; the array is null until assigned.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_SearchByID
    {
        public Guid[] SearchIDs;
    }
}
