// Stand-in for Galaxy's universe server: the users service, admin requests, profiles and people search.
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
                        if (account != null) { found.Add(UserData(account)); }
                    }
                    session.Send(UsersEncoder.BuildResponse_UserResolveIDs(new NetResponse_UserResolveIDs { Results = found.ToArray() }));
                    break;

                case Enum_PackUsers.UserProfileRequest:
                    Account user = AccountByID(UsersEncoder.ReadRequest_Generic(packet).GenericID);
                    if (user == null) { return; }
                    Net_UserProfile profile;
                    lock (Lock)
                    {
                        profile = new Net_UserProfile(user.UserID, user.AboutText.Length == 0 && user.ImageID == Guid.Empty, user.Created, UniverseSession(user.UserID) != null)
                        {
                            ImgAssetID = user.ImageID,
                            AboutText = user.AboutText
                        };
                    }
                    session.Send(UsersEncoder.BuildResponse_UserProfile(profile));
                    break;

                case Enum_PackUsers.UpdateProfileResponse:
                    NetRequest_ProfileUpdate update = UsersEncoder.ReadRequest_UpdateProfile(packet);
                    lock (Lock)
                    {
                        session.Account.AboutText = update.AboutText;
                        session.Account.ImageID = update.ImgAssetID;
                        session.Account.ThumbID = update.ImgThumbID;
                    }
                    session.Send(UsersEncoder.BuildResponse_Generic(Enum_Service.Users, (byte)Enum_PackUsers.UpdateProfileResponse,
                        new NetResponse_Generic(session.Account.UserID, Enum_NetworkResponse.Success)));
                    break;

                case Enum_PackUsers.UserSearchRequest:
                    NetRequest_GenericSearch search = UsersEncoder.ReadRequest_GenericSearch(packet);
                    List<Net_UserData> matches = new List<Net_UserData>();
                    lock (Lock)
                    {
                        foreach (Account account in Accounts.Values)
                        {
                            if (account.Name.Contains(search.SearchTerm, StringComparison.OrdinalIgnoreCase) && matches.Count < search.PageLength) { matches.Add(UserData(account)); }
                        }
                    }
                    session.Send(UsersEncoder.BuildResponse_UserSearch(new NetResponse_UserSearch { PageStart = search.PageStart, PageLength = search.PageLength, Results = matches.ToArray() }));
                    break;
            }
        }

        private static Net_UserData UserData(Account account)
        {
            return new Net_UserData(account.UserID) { UserName = account.Name, ImgThumbID = account.ThumbID };
        }
    }

    /// <summary>
    /// The user's profile, as its owner last saved it
    /// </summary>
    internal partial class Account
    {
        internal readonly uint Created = GalaxyTimeStamp.Now;
        internal string AboutText = string.Empty;
        internal Guid ImageID;
        internal Guid ThumbID;
    }
}
