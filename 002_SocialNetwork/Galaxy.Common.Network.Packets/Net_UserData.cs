/*
 * Defines user data types: a request for resolving user IDs, resolve and search replies that carry
 * user records, and holders for a profile, a profile update and an admin token. Each user record
 * and each profile takes its user ID through its constructor. The profile constructor also sets
 * the empty flag, the creation time and the online flag, and starts the about text as an empty
 * string. The image asset ID is left at Guid.Empty.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_UserResolveIDs
    {
        public Guid[] Request;
    }

    public class NetResponse_UserResolveIDs
    {
        public Net_UserData[] Results;
    }

    public class NetResponse_UserSearch : NetResponse_GenericSearch
    {
        public Net_UserData[] Results;
    }

    public class Net_UserData
    {
        public Net_UserData(Guid userID)
        {
            UserID = userID;
        }

        public Guid UserID;
        public String UserName;
        public Guid ImgThumbID;
    }

    public class Net_UserProfile
    {
        public Net_UserProfile(Guid userID, Boolean isEmpty, UInt32 userCreated, Boolean isOnline)
        {
            UserID = userID;
            Empty = isEmpty;
            UserCreated = userCreated;
            IsOnline = isOnline;
            AboutText = String.Empty;
        }

        public Guid UserID;
        public Boolean Empty;
        public UInt32 UserCreated;
        public Boolean IsOnline;
        public Guid ImgAssetID;
        public String AboutText;
    }

    public class NetRequest_ProfileUpdate
    {
        public Guid ImgAssetID;
        public Guid ImgThumbID;
        public String AboutText;
    }

    public class NetRequest_AdminSecToken
    {
        public Guid UserID;
        public Guid SecToken;
    }
}
