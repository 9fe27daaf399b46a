/*
 * Encodes the gatekeeper handshake and login traffic: user login, planet-server login, a user's
 * login to a planet, security-token checks, secondary connections and the server greeting. Each
 * Build method computes the packet size (2 base bytes plus its fields, with 2 plus UTF-8 bytes per
 * string), creates the packet with a Gatekeeper opcode, writes through PWriter in order and calls
 * AssertSizeMatched. Each Read method consumes PReader in the same order. Login replies put a
 * success flag first, and the readers use it to decide whether success-only fields follow. Several
 * request readers catch any exception and return null.
 */
using System;
using System.Text;

using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class PEncoder_Gatekeeper : PEncoder_Generic
    {
        #region --- Gatekeeper - Connect ---


        public NetworkPacket BuildRequest_UserLogin(NetRequest_UserLogin pRequest)
        {
            // The version travels as text, and ReadRequest_UserLogin turns it back with
            // GalaxyVersion.ParseString, so ToString and ParseString must round-trip.
            string VersionStr = pRequest.ViewerVersion.ToString();

            // 8 = 2 base + three string prefixes (2 each); the rest is the UTF-8 length of the
            // user name, password and version text. A 3-byte name, 4-byte password and 5-byte
            // version give 8 + 12 = 20.
            int sizeExpected = 8 + System.Text.Encoding.UTF8.GetByteCount(pRequest.UserName) + System.Text.Encoding.UTF8.GetByteCount(pRequest.Password) + System.Text.Encoding.UTF8.GetByteCount(VersionStr);

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.UserLogin, sizeExpected);

            result.PWriter.Write_String(pRequest.UserName);
            result.PWriter.Write_String(pRequest.Password);
            result.PWriter.Write_String(VersionStr);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetRequest_UserLogin ReadRequest_UserLogin(NetworkPacket PacketMsg)
        {
            // Any exception from the reads or from ParseString is swallowed and null is returned,
            // so the caller must check for null before using the request.
            try
            {
                NetRequest_UserLogin pResponse = new NetRequest_UserLogin();

                pResponse.UserName = PacketMsg.PReader.Read_String();
                pResponse.Password = PacketMsg.PReader.Read_String();
                pResponse.ViewerVersion = GalaxyVersion.ParseString(PacketMsg.PReader.Read_String());

                return pResponse;
            }
            catch
            {
                return null;
            }
        }

        public NetworkPacket BuildResponse_UserLogin(string serverVer, NetResponse_UserLogin pResponse)
        {
            // 7 = 2 base + Success (1) + two string prefixes, and serverVer comes from the
            // parameter rather than from pResponse. Success adds 69: UserID, DefaultPlanet,
            // SecToken and ThumbID (16 each), UserLevel (1) and BankBalance (4).
            int sizeExpected = 7 + System.Text.Encoding.UTF8.GetByteCount(pResponse.Message) + System.Text.Encoding.UTF8.GetByteCount(serverVer);
            if (pResponse.Success) {
                sizeExpected += 16 + 1 + 16 + 16 + 4 + 16;
            }

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.UserLogin, sizeExpected);

            result.PWriter.Write_Bool(pResponse.Success);
            result.PWriter.Write_String(pResponse.Message);
            result.PWriter.Write_String(serverVer);
            // Uses the same test as the sizing above and as ReadResponse_UserLogin, so a failed
            // login carries only the flag, the message and the version.
            if (pResponse.Success)
            {
                result.PWriter.Write_GUID(pResponse.UserID);
                result.PWriter.Write_Byte(pResponse.UserLevel);
                result.PWriter.Write_GUID(pResponse.DefaultPlanet);
                result.PWriter.Write_GUID(pResponse.SecToken);
                result.PWriter.Write_UInt32(pResponse.BankBalance);
                result.PWriter.Write_GUID(pResponse.ThumbID);
            }

            result.PWriter.AssertSizeMatched();
            return result;
        }

        /// <summary>
        /// Nothing here is wrapped in try/catch, unlike the request reader, so any exception from
        /// the reads or ParseString reaches the caller.
        /// </summary>
        public NetResponse_UserLogin ReadResponse_UserLogin(NetworkPacket PacketMsg)
        {
            NetResponse_UserLogin pResponse = new NetResponse_UserLogin();

            pResponse.Success = PacketMsg.PReader.Read_Bool();
            pResponse.Message = PacketMsg.PReader.Read_String();
            pResponse.ServerVersion = GalaxyVersion.ParseString(PacketMsg.PReader.Read_String());
            // The flag decides whether the six success-only fields follow; on failure this method
            // leaves them unset.
            if (pResponse.Success)
            {
                pResponse.UserID = PacketMsg.PReader.Read_GUID();
                pResponse.UserLevel = PacketMsg.PReader.Read_Byte();
                pResponse.DefaultPlanet = PacketMsg.PReader.Read_GUID();
                pResponse.SecToken = PacketMsg.PReader.Read_GUID();
                pResponse.BankBalance = PacketMsg.PReader.Read_UInt32();
                pResponse.ThumbID = PacketMsg.PReader.Read_GUID();
            }

            return pResponse;
        }
		
		
		
		
		// - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public NetworkPacket BuildRequest_PlanetLogin(NetRequest_PlanetLogin pRequest)
        {
            string VersionStr = pRequest.PlanetServerVersion.ToString();

            // 28 = 2 base + PlanetID (16) + three string prefixes (6) + ViewerPort (4).
            // ViewerIpOverride goes through GetByteCount, so it must be a string (possibly empty),
            // not null.
            int sizeExpected = 28 + System.Text.Encoding.UTF8.GetByteCount(pRequest.Password) + System.Text.Encoding.UTF8.GetByteCount(VersionStr) + System.Text.Encoding.UTF8.GetByteCount(pRequest.ViewerIpOverride);

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.UserLogin, sizeExpected);

            result.PWriter.Write_GUID(pRequest.PlanetID);
            result.PWriter.Write_String(pRequest.Password);
            result.PWriter.Write_String(VersionStr);
            result.PWriter.Write_String(pRequest.ViewerIpOverride);
            result.PWriter.Write_Int32(pRequest.ViewerPort);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetRequest_PlanetLogin ReadRequest_PlanetLogin(NetworkPacket PacketMsg)
        {
            // As with the user login reader, any exception gives null instead of propagating.
            try
            {
                NetRequest_PlanetLogin pResponse = new NetRequest_PlanetLogin();

                pResponse.PlanetID = PacketMsg.PReader.Read_GUID();
                pResponse.Password = PacketMsg.PReader.Read_String();
                pResponse.PlanetServerVersion = GalaxyVersion.ParseString(PacketMsg.PReader.Read_String());
                pResponse.ViewerIpOverride = PacketMsg.PReader.Read_String();
                pResponse.ViewerPort = PacketMsg.PReader.Read_Int32();

                return pResponse;
            }
            catch
            {
                return null;
            }
        }

        public NetworkPacket BuildResponse_PlanetLogin(string serverVer, NetResponse_PlanetLogin pResponse)
        {
            // The base 7 matches the user login reply. Success adds 93 = PlanetName prefix (2) +
            // SecToken (16) + four group GUIDs (64) + Name and Description prefixes (4) + Created
            // (4) + Rating (1) + OpenJoin (1) + role count (1), plus the three strings' bytes.
            int sizeExpected = 7 + System.Text.Encoding.UTF8.GetByteCount(pResponse.Message) + System.Text.Encoding.UTF8.GetByteCount(serverVer);
            if (pResponse.Success)
            {
                sizeExpected += 93 + System.Text.Encoding.UTF8.GetByteCount(pResponse.PlanetName) + System.Text.Encoding.UTF8.GetByteCount(pResponse.SGroupMeta.Name) + System.Text.Encoding.UTF8.GetByteCount(pResponse.SGroupMeta.Description);
                // Each role costs 24 = RoleID (16) + two string prefixes (4) + Powers (4), plus
                // its title and description bytes. The sizing budgets exactly 4 bytes for Powers
                // and the reader reads back exactly 4, so Powers must hold 4 bytes for the layout
                // to line up.
                for (int i = 0; i < pResponse.SGroupRoles.Length; i++) {
                    sizeExpected += 24 + System.Text.Encoding.UTF8.GetByteCount(pResponse.SGroupRoles[i].Title) + System.Text.Encoding.UTF8.GetByteCount(pResponse.SGroupRoles[i].Description);
                }
            }

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.UserLogin, sizeExpected);

            result.PWriter.Write_Bool(pResponse.Success);
            result.PWriter.Write_String(pResponse.Message);
            result.PWriter.Write_String(serverVer);
            if (pResponse.Success)
            {
                result.PWriter.Write_String(pResponse.PlanetName);
                result.PWriter.Write_GUID(pResponse.SecToken);
                result.PWriter.Write_GUID(pResponse.SGroupMeta.GroupID);
                result.PWriter.Write_GUID(pResponse.SGroupMeta.CreatorID);
                result.PWriter.Write_GUID(pResponse.SGroupMeta.ImageID);
                result.PWriter.Write_GUID(pResponse.SGroupMeta.ThumbID);
                result.PWriter.Write_String(pResponse.SGroupMeta.Name);
                result.PWriter.Write_String(pResponse.SGroupMeta.Description);
                result.PWriter.Write_UInt32(pResponse.SGroupMeta.Created);
                result.PWriter.Write_Byte(pResponse.SGroupMeta.Rating);
                // OpenJoin goes out as one byte (1 for true, 0 for false). The reader turns it
                // back with Convert.ToBoolean, where any nonzero byte means true.
                result.PWriter.Write_Byte(Convert.ToByte(pResponse.SGroupMeta.OpenJoin));
                // The role count is a single byte, so Convert.ToByte throws OverflowException for
                // more than 255 roles.
                result.PWriter.Write_Byte(Convert.ToByte(pResponse.SGroupRoles.Length));
                for (int i = 0; i < pResponse.SGroupRoles.Length; i++) {
                    result.PWriter.Write_GUID(pResponse.SGroupRoles[i].RoleID);
                    result.PWriter.Write_String(pResponse.SGroupRoles[i].Title);
                    result.PWriter.Write_String(pResponse.SGroupRoles[i].Description);
                    result.PWriter.Write_ByteArray(pResponse.SGroupRoles[i].Powers, true);
                }
            }

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetResponse_PlanetLogin ReadResponse_PlanetLogin(NetworkPacket PacketMsg)
        {
            NetResponse_PlanetLogin pResponse = new NetResponse_PlanetLogin();

            pResponse.Success = PacketMsg.PReader.Read_Bool();
            pResponse.Message = PacketMsg.PReader.Read_String();
            pResponse.ServerVersion = GalaxyVersion.ParseString(PacketMsg.PReader.Read_String());
            // The flag again gates everything after the version, mirroring
            // BuildResponse_PlanetLogin.
            if (pResponse.Success)
            {
                pResponse.PlanetName = PacketMsg.PReader.Read_String();
                pResponse.SecToken = PacketMsg.PReader.Read_GUID();
                // The GroupID read is the constructor argument, so it is consumed before the
                // initializer runs. C# runs initializer assignments in the order written, which
                // keeps CreatorID through OpenJoin in the builder's order.
                pResponse.SGroupMeta = new Net_SocialGroup(PacketMsg.PReader.Read_GUID()) {
                    CreatorID = PacketMsg.PReader.Read_GUID(),
                    ImageID = PacketMsg.PReader.Read_GUID(),
                    ThumbID = PacketMsg.PReader.Read_GUID(),
                    Name = PacketMsg.PReader.Read_String(),
                    Description = PacketMsg.PReader.Read_String(),
                    Created = PacketMsg.PReader.Read_UInt32(),
                    Rating = PacketMsg.PReader.Read_Byte(),
                    OpenJoin = Convert.ToBoolean(PacketMsg.PReader.Read_Byte()),
                };
                // The role count byte sets the array size, so a count of 0 gives an empty array
                // and SGroupRoles is never null on success.
                int nRoles = Convert.ToInt32(PacketMsg.PReader.Read_Byte());
                pResponse.SGroupRoles = new Net_SocialGroupRole[nRoles];
                for (int i = 0; i < nRoles; i++) {
                    // The same ordering rule applies here: RoleID as the constructor argument,
                    // then Title, Description and the 4-byte Powers.
                    pResponse.SGroupRoles[i] = new Net_SocialGroupRole(PacketMsg.PReader.Read_GUID()) {
                        Title = PacketMsg.PReader.Read_String(),
                        Description = PacketMsg.PReader.Read_String(),
                        Powers = PacketMsg.PReader.Read_ByteArray(4),
                    };
                }
            }

            return pResponse;
        }

        public NetworkPacket BuildRequest_Viewer2PlanetLogin(NetRequest_UserPlanetLogin pRequest)
        {
            string ViewerStr = pRequest.ViewerVersion.ToString();

            // 38 = 2 base + UserID (16) + SecToken (16) + two string prefixes (4), plus the user
            // name and version bytes.
            int sizeExpected = 38 + System.Text.Encoding.UTF8.GetByteCount(pRequest.UserName) + System.Text.Encoding.UTF8.GetByteCount(ViewerStr);

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.UserLogin, sizeExpected);

            result.PWriter.Write_GUID(pRequest.UserID);
            result.PWriter.Write_String(pRequest.UserName);
            result.PWriter.Write_GUID(pRequest.SecToken);
            result.PWriter.Write_String(ViewerStr);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetworkPacket BuildResponse_Viewer2PlanetLogin(NetResponse_UserPlanetLogin pResponse)
        {
            string ServerVerStr = pResponse.ServerVersion.ToString();

            // 7 = 2 base + Success (1) + two string prefixes. This reply has no success-only
            // fields, so the layout is the same either way.
            int sizeExpected = 7 + System.Text.Encoding.UTF8.GetByteCount(pResponse.Message) + System.Text.Encoding.UTF8.GetByteCount(ServerVerStr);

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.UserLogin, sizeExpected);

            result.PWriter.Write_Bool(pResponse.Success);
            result.PWriter.Write_String(pResponse.Message);
            result.PWriter.Write_String(ServerVerStr);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        /// <summary>
        /// Unlike ReadRequest_UserLogin, this has no try/catch, so any exception from the reads or
        /// ParseString reaches the caller.
        /// </summary>
        public NetRequest_UserPlanetLogin ReadRequest_Viewer2PlanetLogin(NetworkPacket PacketMsg)
        {
            NetRequest_UserPlanetLogin pResponse = new NetRequest_UserPlanetLogin();

            pResponse.UserID = PacketMsg.PReader.Read_GUID();
            pResponse.UserName = PacketMsg.PReader.Read_String();
            pResponse.SecToken = PacketMsg.PReader.Read_GUID();
            pResponse.ViewerVersion = GalaxyVersion.ParseString(PacketMsg.PReader.Read_String());

            return pResponse;
        }

        public NetResponse_UserPlanetLogin ReadResponse_Viewer2PlanetLogin(NetworkPacket PacketMsg)
        {
            NetResponse_UserPlanetLogin pResponse = new NetResponse_UserPlanetLogin();

            pResponse.Success = PacketMsg.PReader.Read_Bool();
            pResponse.Message = PacketMsg.PReader.Read_String();
            pResponse.ServerVersion = GalaxyVersion.ParseString(PacketMsg.PReader.Read_String());

            return pResponse;
        }

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public NetworkPacket BuildRequest_VerifyToken(NetRequest_VerifyToken pRequest)
        {
            // 34 = 2 base + UserID and SecToken (16 each).
            int sizeExpected = 34;

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.VerifyToken, sizeExpected);

            result.PWriter.Write_GUID(pRequest.UserID);
            result.PWriter.Write_GUID(pRequest.SecToken);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetRequest_VerifyToken ReadRequest_VerifyToken(NetworkPacket PacketMsg)
        {
            NetRequest_VerifyToken pResponse = new NetRequest_VerifyToken();

            pResponse.UserID = PacketMsg.PReader.Read_GUID();
            pResponse.SecToken = PacketMsg.PReader.Read_GUID();

            return pResponse;
        }

        public NetworkPacket BuildResponse_VerifyToken(NetResponse_VerifyToken pResponse)
        {
            // 20 = 2 base + UserID (16) + result code (1) + role count (1), and each role ID adds
            // 16; two roles give 52. RoleIDs must be non-null, since both the size and the count
            // use its Length.
            int sizeExpected = 20 + (16 * pResponse.RoleIDs.Length);

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.VerifyToken, sizeExpected);

            result.PWriter.Write_GUID(pResponse.UserID);
            result.PWriter.Write_ServerResponse(pResponse.ResultCode);
			// Convert.ToByte throws OverflowException past 255 role IDs.
			result.PWriter.Write_Byte(Convert.ToByte(pResponse.RoleIDs.Length));
			foreach (Guid role_id in pResponse.RoleIDs) {
				result.PWriter.Write_GUID(role_id);
			}

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetResponse_VerifyToken ReadResponse_VerifyToken(NetworkPacket PacketMsg)
        {
            // Reads into locals first because the result object can be created only once the role
            // count is known.
            Guid userID = PacketMsg.PReader.Read_GUID();
            Enum_NetworkResponse pResponse = PacketMsg.PReader.Read_ServerResponse();
			int pRoleCount = Convert.ToInt32(PacketMsg.PReader.Read_Byte());
			// The loop below writes into pResult.RoleIDs by index, so it relies on this
			// constructor creating RoleIDs with at least pRoleCount slots.
			NetResponse_VerifyToken pResult = new NetResponse_VerifyToken(userID, pRoleCount, pResponse);
			for (int i = 0; i < pRoleCount; i++) {
				pResult.RoleIDs[i] = PacketMsg.PReader.Read_GUID();
			}
            return pResult;
        }
		
		// - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public NetworkPacket BuildRequest_SCon(NetRequest_SecondaryConnect pRequest)
        {
            // Same 34-byte layout as the VerifyToken request: UserID, then SecToken.
            int sizeExpected = 34;

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.SCon, sizeExpected);

            result.PWriter.Write_GUID(pRequest.UserID);
            result.PWriter.Write_GUID(pRequest.SecToken);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetRequest_SecondaryConnect ReadRequest_SCon(NetworkPacket PacketMsg)
        {
            // Returns null on any read failure, like the user and planet login request readers.
            try
            {
                NetRequest_SecondaryConnect pResponse = new NetRequest_SecondaryConnect();

                pResponse.UserID = PacketMsg.PReader.Read_GUID();
                pResponse.SecToken = PacketMsg.PReader.Read_GUID();

                return pResponse;
            }
            catch
            {
                return null;
            }
        }

        public NetworkPacket BuildResponse_SCon(NetResponse_SecondaryConnect pResponse)
        {
            // 5 = 2 base + Accepted (1) + message prefix (2).
            int sizeExpected = 5 + System.Text.Encoding.UTF8.GetByteCount(pResponse.Message);

            NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.SCon, sizeExpected);

            result.PWriter.Write_Bool(pResponse.Accepted);
            result.PWriter.Write_String(pResponse.Message);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetResponse_SecondaryConnect ReadResponse_SCon(NetworkPacket PacketMsg)
        {
            NetResponse_SecondaryConnect pResponse = new NetResponse_SecondaryConnect();

            pResponse.Accepted = PacketMsg.PReader.Read_Bool();
            pResponse.Message = PacketMsg.PReader.Read_String();

            return pResponse;
        }

        #endregion


        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public static NetworkPacket Build_ServerIdent(bool isUniverse)
        {
			// 4 = 2 base + the string's 2-byte prefix. Both greeting literals are 14 ASCII
			// characters, so the total is 18 either way.
			int sizeExpected = 4;
			if (isUniverse) {
				sizeExpected += System.Text.Encoding.UTF8.GetByteCount("HELO:UNI:ALPHA");
			} else {
				sizeExpected += System.Text.Encoding.UTF8.GetByteCount("HELO:PLT:ALPHA");
			}

			// Static, so it needs no encoder instance. The isUniverse flag picks the literal both
			// when counting and when writing, and the two if blocks must pick the same one.
			NetworkPacket result = new NetworkPacket(Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.ClientConnect, sizeExpected);

			if (isUniverse) {
				result.PWriter.Write_String("HELO:UNI:ALPHA");
			} else {
				result.PWriter.Write_String("HELO:PLT:ALPHA");
			}

            result.PWriter.AssertSizeMatched();
            return result;
        }



    }
}
