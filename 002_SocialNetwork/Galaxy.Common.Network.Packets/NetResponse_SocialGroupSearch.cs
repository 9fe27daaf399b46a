/*
 * Group search reply: extends the generic search response with an array of group records.
 */
namespace Galaxy.Common.Network.Packets
{
    public class NetResponse_SocialGroupSearch : NetResponse_GenericSearch
    {
        public Net_SocialGroup[] Results;
    }
}
