/*
 * Reusable shapes: a request and reply keyed by a GenericID Guid, a reply carrying a list of
 * Guids, Guid-to-bool result pairs, and paged search parameters.
 */
using System;
using System.Collections.Generic;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_Generic
    {
        public NetRequest_Generic(Guid genericID)
        {
            GenericID = genericID;
        }

        public Guid GenericID;
    }

    public class NetResponse_Generic
    {
        public NetResponse_Generic(Guid genericID)
        {
            GenericID = genericID;
            // Message starts empty rather than null, so a reply built without one still has a
            // string to read.
            Message = String.Empty;
        }

        /// <summary>
        /// Chains to the first constructor, so GenericID and the empty Message are set before
        /// ResultCode is assigned.
        /// </summary>
        public NetResponse_Generic(Guid genericID, Enum_NetworkResponse resultCode) : this(genericID)
        {
            ResultCode = resultCode;
        }

        public Guid GenericID;
        public Enum_NetworkResponse ResultCode;
        public Boolean ContainsString;
        public String Message;
    }

    public class NetResponse_GenericRefList
    {
        public Guid GenericID;
        public Enum_NetworkResponse ResultCode;
        public Boolean ContainsString;
        public String Message = String.Empty;
        /// <summary>
        /// Starts empty, so IDs can be added without creating the list first.
        /// </summary>
        public List<Guid> RefList = new List<Guid>();
    }

    public class NetResponse_GenericRefResultPairs
    {
        public Dictionary<Guid, Boolean> ResultPairs = new Dictionary<Guid, Boolean>();
    }

    public class NetRequest_GenericSearch
    {
        public String SearchTerm;
        public Int32 PageStart;
        public Int32 PageLength;
    }

    public class NetResponse_GenericSearch
    {
        public Int32 PageStart;
        public Int32 PageLength;
    }
}
