using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Users UsersEncoder = new PEncoder_Users();

        private void Users_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackUsers)packet.PacketType)
            {
                // every user is granted admin status: the reply carries a new admin token
                case Enum_PackUsers.UniverseAdminRequest:
                    session.Send(UsersEncoder.BuildResponse_Generic(Enum_Service.Users, (byte)Enum_PackUsers.UniverseAdminResponse, new NetResponse_Generic(Guid.NewGuid(), Enum_NetworkResponse.Success)));
                    break;

                case Enum_PackUsers.PlanetAdminRequest:
                    session.Send(UsersEncoder.BuildResponse_Generic(Enum_Service.Users, (byte)Enum_PackUsers.PlanetAdminResponse, new NetResponse_Generic(Guid.NewGuid(), Enum_NetworkResponse.Success)));
                    break;

                case Enum_PackUsers.ResolutionResponse:
                    List<Net_UserData> found = new List<Net_UserData>();
                    foreach (Guid userID in UsersEncoder.ReadRequest_UserResolveIDs(packet).Request)
                    {
                        Account account = AccountByID(userID);
                        if (account != null) { found.Add(new Net_UserData(userID) { UserName = account.Name }); }
                    }
                    session.Send(UsersEncoder.BuildResponse_UserResolveIDs(new NetResponse_UserResolveIDs { Results = found.ToArray() }));
                    break;
            }
        }
    }
}
