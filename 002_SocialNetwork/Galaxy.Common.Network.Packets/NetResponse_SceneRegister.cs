/*
 * Holds a single detail texture ID for a scene registration reply.
 */
using System;


namespace Galaxy.Common.Network.Packets
{
    public class NetResponse_SceneRegister
    {
        public Guid TexDetail;
    }
}
