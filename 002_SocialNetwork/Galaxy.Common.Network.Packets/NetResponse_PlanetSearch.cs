/*
 * Planet search reply: extends the generic search response with an array of results, each holding
 * an ID, a name and an online flag.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetResponse_PlanetSearch : NetResponse_GenericSearch
    {
        public Net_PlanetSearchResult[] Results;
    }

    public class Net_PlanetSearchResult
    {
        public Guid ID;
        public String Name;
        public Boolean Online;
    }
}
