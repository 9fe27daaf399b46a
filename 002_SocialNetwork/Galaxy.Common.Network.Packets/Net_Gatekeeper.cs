/*
 * Plain data classes for the login exchanges. They cover a user logging in by name and password, a
 * planet login, a user planet login carrying a SecToken, token checks, and secondary connections.
 * Each of these requests carries a GalaxyVersion, as do the three login replies.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_UserLogin
    {
        public String UserName;
        public String Password;
        public GalaxyVersion ViewerVersion;
    }

    public class NetResponse_UserLogin
    {
        public Boolean Success;
        public String Message;
        public GalaxyVersion ServerVersion;
        public Guid UserID;
        public Byte UserLevel;
        public Guid DefaultPlanet;
        public Guid SecToken;
        public UInt32 BankBalance;
        public Guid ThumbID;
    }

    public class NetRequest_PlanetLogin
    {
        public Guid PlanetID;
        public String Password;
        public GalaxyVersion PlanetServerVersion;
        public String ViewerIpOverride;
        public Int32 ViewerPort;
    }

    public class NetResponse_PlanetLogin
    {
        public Boolean Success;
        public String Message;
        public GalaxyVersion ServerVersion;
        public String PlanetName;
        public Guid SecToken;
        public Net_SocialGroup SGroupMeta;
        public Net_SocialGroupRole[] SGroupRoles;
    }

    public class NetRequest_UserPlanetLogin
    {
        public Guid UserID;
        public String UserName;
        public Guid SecToken;
        public GalaxyVersion ViewerVersion;
    }

    public class NetResponse_UserPlanetLogin
    {
        public Boolean Success;
        public String Message;
        public GalaxyVersion ServerVersion;
    }

    public class NetRequest_VerifyToken
    {
        public Guid UserID;
        public Guid SecToken;
    }

    public class NetResponse_VerifyToken
    {
        /// <summary>
        /// RoleIDs is allocated at roleCount with every slot set to Guid.Empty, and the caller
        /// fills it by index; roleCount 3 gives a three-element array, and a negative count throws
        /// OverflowException.
        /// </summary>
        public NetResponse_VerifyToken(Guid userID, int roleCount, Enum_NetworkResponse resultCode)
        {
            UserID = userID;
            RoleIDs = new Guid[roleCount];
            ResultCode = resultCode;
        }

        public Guid UserID;
        public Enum_NetworkResponse ResultCode;
        public Guid[] RoleIDs;
    }

    public class NetRequest_SecondaryConnect
    {
        public Guid UserID;
        public Guid SecToken;
    }

    public class NetResponse_SecondaryConnect
    {
        public Boolean Accepted;
        public String Message;
    }
}
