using System;
using System.Collections.Generic;
using System.Text;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    /// <summary>
    /// Packet Encoder struct for the Scene Services
    /// </summary>
    public class PEncoder_Scene : PEncoder_Generic
    {
        /// <summary>
        /// Build a NetworkPacket to respond to a Scene Server Registration Request
        /// </summary>
        /// <param name="pResponse">The response data to send to the requesting Scene server</param>
        /// <returns>Contents of pResponse, ready to send to Scene server</returns>
        public NetworkPacket BuildResponse_SceneRegister(NetResponse_SceneRegister pResponse)
        {
            // Packet consists of a single GUID, 16 bytes, for a total of 18
            NetworkPacket Output = new NetworkPacket(Enum_Service.Scene,
                (byte)Enum_PackScene.ServerRegReply, 18);

            // Output data and make sure we matched our expectations
            Output.PWriter.Write_GUID(pResponse.TexDetail);
            // AssertSizeMatched checks the bytes written against the length given to the
            // constructor. Every length in this class runs 2 bytes over the fields it writes, so
            // here it is 16 for the GUID plus 2, giving 18.
            Output.PWriter.AssertSizeMatched();

            return Output;
        }

        /// <summary>
        /// Decode a NetworkPacket into a Scene Response Data Object, 
        /// used by the Login Server
        /// </summary>
        /// <param name="PacketMsg">Data read from the network that we need to decode</param>
        /// <returns>An instance of NetResponse_SceneRegister containing 
        /// the data sent to us</returns>
        public NetResponse_SceneRegister ReadResponse_SceneRegister(NetworkPacket PacketMsg)
        {
            // Create the Output Container
            NetResponse_SceneRegister Output = new NetResponse_SceneRegister();

            // Transfer the Data
            Output.TexDetail = PacketMsg.PReader.Read_GUID();

            return Output;
        }

        /// <summary>
        /// Build a NetworkPacket for Planet settings data, can be either a simple
        /// Settings Update, or a more complex Refresh for a Planetary connection
        /// </summary>
        /// <param name="pRequest">The data to send</param>
        /// <param name="isRefresh">True if we're sending a Refresh</param>
        /// <returns>The Packet to send</returns>
        public NetworkPacket BuildRequest_SettingsUpdate(
            NetRequest_UpdatePlanet pRequest, bool isRefresh)
        {
            // Save our type
            Enum_PackScene pType = isRefresh ? Enum_PackScene.RefreshSettings :
                Enum_PackScene.SettingsUpdate;

            // Packet consists of Nine GUIDs, one String, 
            // running a UTF8 Bytecount 
            int PacketLength = 148 +
                Encoding.UTF8.GetByteCount(pRequest.WelcomeMsg);

            // Create the Output Packet
            NetworkPacket Output = new NetworkPacket(Enum_Service.Scene, (byte)pType, 
                PacketLength);

            // Output data and make sure we matched our expectations
            Output.PWriter.Write_GUID(pRequest.PlanetID);
            // WelcomeMsg must sit between PlanetID and the eight texture and image GUIDs, because
            // ReadRequest_SettingsUpdate reads in exactly this order. For the length, 148 is nine
            // GUIDs (144), the usual 2, and 2 more for the string beyond its UTF8 bytes, so a
            // 5-byte message gives 153. A null WelcomeMsg makes Encoding.UTF8.GetByteCount throw
            // before any packet is built.
            Output.PWriter.Write_String(pRequest.WelcomeMsg);
            Output.PWriter.Write_GUID(pRequest.TexSnow);
            Output.PWriter.Write_GUID(pRequest.TexRock);
            Output.PWriter.Write_GUID(pRequest.TexGrass);
            Output.PWriter.Write_GUID(pRequest.TexSand);
            Output.PWriter.Write_GUID(pRequest.TexWater);
            Output.PWriter.Write_GUID(pRequest.TexDetail);
            Output.PWriter.Write_GUID(pRequest.ImageID);
            Output.PWriter.Write_GUID(pRequest.ThumbID);
            // RefreshSettings and SettingsUpdate share this layout, and only the packet type byte
            // tells them apart.
            Output.PWriter.AssertSizeMatched();

            return Output;
        }

        /// <summary>
        /// Decode a NetworkPacket containing Planet Settings info, which can 
        /// either be a simple Settings Update, or a more complex Refresh for 
        /// a Planetary connection
        /// </summary>
        /// <param name="PacketMsg">Data read from the network that 
        /// we need to decode</param>
        /// <returns>An instance of NetRequest_UpdatePlanet containing 
        /// the data sent to us</returns>
        public NetRequest_UpdatePlanet ReadRequest_SettingsUpdate(
            NetworkPacket PacketMsg)
        {
            // Create the Output Container
            NetRequest_UpdatePlanet Output = new NetRequest_UpdatePlanet();

            // Transfer the Data
            Output.PlanetID = PacketMsg.PReader.Read_GUID();
            // This read order mirrors BuildRequest_SettingsUpdate. The packet type is not checked
            // here, so this one reader decodes both RefreshSettings and SettingsUpdate.
            Output.WelcomeMsg = PacketMsg.PReader.Read_String();
            Output.TexSnow = PacketMsg.PReader.Read_GUID();
            Output.TexRock = PacketMsg.PReader.Read_GUID();
            Output.TexGrass = PacketMsg.PReader.Read_GUID();
            Output.TexSand = PacketMsg.PReader.Read_GUID();
            Output.TexWater = PacketMsg.PReader.Read_GUID();
            Output.TexDetail = PacketMsg.PReader.Read_GUID();
            Output.ImageID = PacketMsg.PReader.Read_GUID();
            Output.ThumbID = PacketMsg.PReader.Read_GUID();

            return Output;
        }

        /// <summary>
        /// Build a Request for Zone Content
        /// </summary>
        /// <param name="pRequest">Data to transfer in this packet</param>
        /// <returns>An encoded packet for transport over our networks</returns>
        public NetworkPacket BuildRequest_ZoneContents(
            NetRequest_ZoneContents pRequest)
        {
            // Encode our Bitmask byte
            byte bBits = 0;
            // Bit 0 carries UserEntering and bit 1 carries IsAvatarZone. ReadRequest_ZoneContents
            // reads the same positions, so the two must be changed together.
            BitMaskHelper.SetBit(ref bBits, 0, pRequest.UserEntering);
            BitMaskHelper.SetBit(ref bBits, 1, pRequest.IsAvatarZone);

            // Calculate the Packet Length
            int PacketLength = 19;
            // 19 is the zone GUID (16), the flag byte (1) and the usual 2. A user entering adds
            // the 4-byte CacheTime, for 23.
            if (pRequest.UserEntering)
            { PacketLength += 4; } // Add Cache Result

            // Create the Output Packet
            NetworkPacket Output = new NetworkPacket(Enum_Service.Scene,
                (byte)Enum_PackScene.ZoneContentsReq, PacketLength);

            // Populate
            Output.PWriter.Write_GUID(pRequest.ZoneHash);

            Output.PWriter.Write_Byte(bBits);

            // CacheTime is written only when UserEntering is set, matching the length above. The
            // reader decides from bit 0 whether to read it.
            if (pRequest.UserEntering)
            { Output.PWriter.Write_UInt32(pRequest.CacheTime); }

            Output.PWriter.AssertSizeMatched();

            return Output;
        }

        /// <summary>
        /// Convert a packet into a Zone Content Request
        /// </summary>
        /// <param name="PacketMsg">Raw packet data to read 
        /// from the network that we need to decode</param>
        /// <returns>An instance of NetRequest_ZoneContents
        /// containing the data sent to us</returns>
        public NetRequest_ZoneContents ReadRequest_ZoneContents(NetworkPacket PacketMsg)
        {
            // Create the Output Container
            NetRequest_ZoneContents Output = new NetRequest_ZoneContents();

            // Populate Generic Data
            Output.ZoneHash = PacketMsg.PReader.Read_GUID();

            // Decode bitmask
            byte bBits = PacketMsg.PReader.Read_Byte();
            // Bit 0 also decides whether a CacheTime follows. When the bit is clear, CacheTime
            // keeps whatever the new instance holds.
            Output.UserEntering = BitMaskHelper.GetBit(bBits, 0);
            Output.IsAvatarZone = BitMaskHelper.GetBit(bBits, 1);

            // Decode Optionals
            if (Output.UserEntering) { Output.CacheTime = PacketMsg.PReader.Read_UInt32(); }

            return Output;
        }


        /// <summary>
        /// Build a ZoneContent Response Packet
        /// </summary>
        /// <param name="pResponse">Data to transfer in this packet</param>
        /// <returns>An encoded packet for transport over our networks</returns>
        public NetworkPacket BuildResponse_ZoneContents(
            NetResponse_ZoneContents pResponse)
        {
            // Calculate the Content lengths for the packet
            int TotalAttachments = 0;
            // The attachment count across all avatars feeds the length. Each avatar's own count is
            // later written as one byte, so Convert.ToByte throws OverflowException above 255. For
            // the sizes, 23 is the zone GUID (16), the flag byte (1), the avatar count (4) and the
            // usual 2. Each avatar takes 125 (16+12+4+12+80+1) and each attachment 69
            // (16+16+1+36). Two avatars with three attachments in total and no model list give 23
            // + 250 + 207 = 480.
            foreach (Net_AvatarRemote iAvatar in pResponse.List_Avatars)
            { TotalAttachments += iAvatar.Appearance.Attachments.Length; }

            // Packet consists of a GUID, a Byte, a single Int32, 
            // and per avatar we need:
            // GUID (16) + Position Vector (12) + Rotation Float (4) + Scale Vector (12) +
            // GUID[5] (16x5) + Attachment Count (1), totaling 125 in length
            // Lastly, we need EXTRA per appearance Attach Entry, which add up to:
            // GUID[2] (16x2) + Byte + Vector3[3] (12x3), totaling 69 in length.
            // Finally plus 23 for the header, zone, bitmask and avatar count.
            int PacketLength = 23 + 125 * pResponse.List_Avatars.Length +
                69 * TotalAttachments;


            // Do we need to append the Models Content List?
            if (!pResponse.CacheOK || pResponse.ModelUpdates)
            {
                // Total needed is 4 for the counter, then 85 bytes per info
                PacketLength += 4 + (68 + 17) * pResponse.List_Models.Length;
            }


            // Setup the Packet buildout
            NetworkPacket Output = new NetworkPacket(Enum_Service.Scene,
                (byte)Enum_PackScene.ZoneContentsRep, 
                PacketLength);

            // Populate with data
            Output.PWriter.Write_GUID(pResponse.ZoneHash);

            // Encode Bitmask bac
            byte bBits = 0;
            // Bit 0 is CacheOK and bit 1 is ModelUpdates. The model list is present whenever the
            // cache is not OK or updates are flagged. The length calculation, this writer and
            // ReadResponse_ZoneContents must all test that same condition, or every later field is
            // misaligned. When the condition is false, List_Models is never touched here.
            BitMaskHelper.SetBit(ref bBits, 0, pResponse.CacheOK);
            BitMaskHelper.SetBit(ref bBits, 1, pResponse.ModelUpdates);
            Output.PWriter.Write_Byte(bBits);

            // Append Models List?
            if (!pResponse.CacheOK || pResponse.ModelUpdates)
            {
                // Write Count
                Output.PWriter.Write_UInt32(Convert.ToUInt32(pResponse.List_Models.Length));

                // Write each Model
                foreach (Net_ModelInfoBasic iModel in pResponse.List_Models)
                {
                    // Identification
                    Output.PWriter.Write_GUID(iModel.ModelID);
                    // Each model takes 85 bytes: three GUIDs (48), the perms byte and three
                    // Vector3s (36). Three models with the count add 4 + 255 = 259.
                    Output.PWriter.Write_GUID(iModel.ModelAssetID);
                    Output.PWriter.Write_GUID(iModel.ModelOwner);
                    Output.PWriter.Write_Byte(iModel.ModelPerms);

                    // Position / Scale
                    Output.PWriter.Write_Vector3(iModel.WorldPosition);
                    Output.PWriter.Write_Vector3(iModel.WorldRotation);
                    Output.PWriter.Write_Vector3(iModel.WorldScale);
                }
            }

            // Write Count
            Output.PWriter.Write_UInt32(Convert.ToUInt32(pResponse.List_Avatars.Length));

            // Write each Avatar
            foreach (Net_AvatarRemote IAvatar in pResponse.List_Avatars)
            {
                // Avatar ID, Position and Rotation
                Output.PWriter.Write_GUID(IAvatar.UserID);
                // Avatar fields must keep this order, matching the avatar loop in
                // ReadResponse_ZoneContents: ID, position, float rotation, scale, five appearance
                // GUIDs, the attachment count byte, then the attachments.
                Output.PWriter.Write_Vector3(IAvatar.Position);
                Output.PWriter.Write_Float(IAvatar.Rotation);
                Output.PWriter.Write_Vector3(IAvatar.Scale);


                // Output appearance
                Output.PWriter.Write_GUID(IAvatar.Appearance.Model);
                Output.PWriter.Write_GUID(IAvatar.Appearance.BakeEye);
                Output.PWriter.Write_GUID(IAvatar.Appearance.BakeHead);
                Output.PWriter.Write_GUID(IAvatar.Appearance.BakeUpper);
                Output.PWriter.Write_GUID(IAvatar.Appearance.BakeLower);

                // Output Total Attachments on the avatar
                Output.PWriter.Write_Byte(Convert.ToByte(
                    IAvatar.Appearance.Attachments.Length));

                // Write each attachment
                foreach (Net_AttachmentData iAttach in IAvatar.Appearance.Attachments)
                {
                    // Each attachment takes 69 bytes: two GUIDs, the attach point byte and three
                    // Vector3s. Every method in this class writes and reads attachments in this
                    // same order.
                    Output.PWriter.Write_GUID(iAttach.AttachmentID);
                    Output.PWriter.Write_GUID(iAttach.AssetID);
                    Output.PWriter.Write_Byte(iAttach.AttachPoint);
                    Output.PWriter.Write_Vector3(iAttach.Offset);
                    Output.PWriter.Write_Vector3(iAttach.Rotation);
                    Output.PWriter.Write_Vector3(iAttach.Scale);
                }
            }

            // This check fails if the 125 per avatar, 69 per attachment or 85 per model counted
            // above no longer match what the loops wrote.
            Output.PWriter.AssertSizeMatched();
            return Output;
        }

        /// <summary>
        /// Decode a packet containing Zone Content data
        /// </summary>
        /// <param name="PacketMsg">Data read from the network
        /// that we need to decode</param>
        /// <returns>An instance of NetResponse_ZoneContents 
        /// containing the data sent to us</returns>
        public NetResponse_ZoneContents ReadResponse_ZoneContents(NetworkPacket PacketMsg)
        {
            // Create the Output Container
            NetResponse_ZoneContents Output = new NetResponse_ZoneContents();

            // Decode the Zone Hash ID
            Output.ZoneHash = PacketMsg.PReader.Read_GUID();

            // Decode bitmask
            byte bBits = PacketMsg.PReader.Read_Byte();
            // These are the same bit positions the builder sets. When the model list is absent,
            // List_Models stays as the new instance holds it. A count of zero gives an empty
            // array.
            Output.CacheOK = BitMaskHelper.GetBit(bBits, 0);
            Output.ModelUpdates = BitMaskHelper.GetBit(bBits, 1);

            // Any Model Updates?
            if (!Output.CacheOK || Output.ModelUpdates)
            {
                // Read total Models
                uint iTotal = PacketMsg.PReader.Read_UInt32();
                List<Net_ModelInfoBasic> Models = new List<Net_ModelInfoBasic>();

                // The loop runs for whatever count the packet holds, and each pass consumes 85
                // bytes.
                for (uint i = 0; i < iTotal; i++)
                {
                    // Decode basic info
                    Net_ModelInfoBasic Model = new Net_ModelInfoBasic();
                    // ZoneHash is not on the wire for each model; it is copied from the packet's
                    // zone.
                    Model.ZoneHash = Output.ZoneHash;
                    Model.ModelID = PacketMsg.PReader.Read_GUID();
                    Model.ModelAssetID = PacketMsg.PReader.Read_GUID();
                    Model.ModelOwner = PacketMsg.PReader.Read_GUID();
                    Model.ModelPerms = PacketMsg.PReader.Read_Byte();
                    Model.WorldPosition = PacketMsg.PReader.Read_Vector3();
                    Model.WorldRotation = PacketMsg.PReader.Read_Vector3();
                    Model.WorldScale = PacketMsg.PReader.Read_Vector3();

                    // Append
                    Models.Add(Model);
                }
                Output.List_Models = Models.ToArray();
            }

            // Read total of Avatars
            uint iBigTotal = PacketMsg.PReader.Read_UInt32();
            List<Net_AvatarRemote> Avatars = new List<Net_AvatarRemote>();

            // Each avatar is read in the builder's order, and each one consumes 125 bytes plus 69
            // per attachment.
            for (uint i = 0; i < iBigTotal; i++)
            {
                // Decode basic info
                Net_AvatarRemote Av = new Net_AvatarRemote();
                Av.UserID = PacketMsg.PReader.Read_GUID();
                Av.Position = PacketMsg.PReader.Read_Vector3();
                Av.Rotation = PacketMsg.PReader.Read_Float();
                Av.Scale = PacketMsg.PReader.Read_Vector3();

                // Decode their appearance
                Av.Appearance.Model = PacketMsg.PReader.Read_GUID();
                Av.Appearance.BakeEye = PacketMsg.PReader.Read_GUID();
                Av.Appearance.BakeHead = PacketMsg.PReader.Read_GUID();
                Av.Appearance.BakeUpper = PacketMsg.PReader.Read_GUID();
                Av.Appearance.BakeLower = PacketMsg.PReader.Read_GUID();

                // Determine # of Attachments
                int iAttachTotal = PacketMsg.PReader.Read_Byte();
                // The count is a single byte, so an avatar holds at most 255 attachments, and zero
                // yields an empty array.
                Av.Appearance.Attachments = new Net_AttachmentData[iAttachTotal];

                // Decode attachments
                for(int a = 0; a < iAttachTotal; a++)
                {
                    Net_AttachmentData NewData = new Net_AttachmentData();
                    NewData.AttachmentID = PacketMsg.PReader.Read_GUID();
                    NewData.AssetID = PacketMsg.PReader.Read_GUID();
                    NewData.AttachPoint = PacketMsg.PReader.Read_Byte();
                    NewData.Offset = PacketMsg.PReader.Read_Vector3();
                    NewData.Rotation = PacketMsg.PReader.Read_Vector3();
                    NewData.Scale = PacketMsg.PReader.Read_Vector3();

                    // Append
                    Av.Appearance.Attachments[a] = NewData;
                }

                // Append
                Avatars.Add(Av);
            }
            Output.List_Avatars = Avatars.ToArray();

            return Output;
        }

        /// <summary>
        /// Build a Network Packet to notify another server 
        /// that the user has entered a new Zone
        /// </summary>
        /// <param name="pUpdate">Data to transfer in this packet</param>
        /// <returns>An encoded packet for transport over our networks</returns>
        public NetworkPacket Build_AvatarZoneChange(
            Net_AvatarZoneChange pUpdate)
        {
            // Calculate the packet length, 'cause it varies!
            int PacketLength = 159 + (pUpdate.Avatar.Appearance.Attachments.Length * 69);

            // Create the packet to send
            NetworkPacket Output = new NetworkPacket(Enum_Service.Scene,
                (byte)Enum_PackScene.AvatarChangeZone,
                PacketLength);

            // Write our Outputs
            Output.PWriter.Write_GUID(pUpdate.Avatar.UserID);
            // 159 is UserID (16), position (12), rotation (4), scale (12), the leaving and
            // entering zones (32), five appearance GUIDs (80), the count byte (1) and the usual 2,
            // so one attachment gives 228. More than 255 attachments makes Convert.ToByte throw.
            Output.PWriter.Write_Vector3(pUpdate.Avatar.Position);
            Output.PWriter.Write_Float(pUpdate.Avatar.Rotation);
            Output.PWriter.Write_Vector3(pUpdate.Avatar.Scale);
            Output.PWriter.Write_GUID(pUpdate.Zone_Leaving);
            Output.PWriter.Write_GUID(pUpdate.Zone_Entering);

            // Write Appearance & Attachments
            Output.PWriter.Write_GUID(pUpdate.Avatar.Appearance.Model);
            Output.PWriter.Write_GUID(pUpdate.Avatar.Appearance.BakeEye);
            Output.PWriter.Write_GUID(pUpdate.Avatar.Appearance.BakeHead);
            Output.PWriter.Write_GUID(pUpdate.Avatar.Appearance.BakeUpper);
            Output.PWriter.Write_GUID(pUpdate.Avatar.Appearance.BakeLower);

            // Output Total Attachments on the avatar
            Output.PWriter.Write_Byte(Convert.ToByte(
                pUpdate.Avatar.Appearance.Attachments.Length));

            // Write each attachment
            foreach (Net_AttachmentData iAttach in
                pUpdate.Avatar.Appearance.Attachments)
            {
                Output.PWriter.Write_GUID(iAttach.AttachmentID);
                Output.PWriter.Write_GUID(iAttach.AssetID);
                Output.PWriter.Write_Byte(iAttach.AttachPoint);
                Output.PWriter.Write_Vector3(iAttach.Offset);
                Output.PWriter.Write_Vector3(iAttach.Rotation);
                Output.PWriter.Write_Vector3(iAttach.Scale);
            }

            Output.PWriter.AssertSizeMatched();
            return Output;
        }

        /// <summary>
        /// Decode a NetworkPacket containing a Request data to send to all users in a Zone
        /// </summary>
        /// <param name="PacketMsg">Data read from the network that we need to decode</param>
        /// <returns>An instance of Net_AvatarZoneChange containing the data sent to us</returns>
        public Net_AvatarZoneChange Read_AvatarZoneChange(NetworkPacket PacketMsg)
        {
            // Create the Output Container
            Net_AvatarZoneChange Output = new Net_AvatarZoneChange();
            // Fields are read in the order Build_AvatarZoneChange writes them. Both zone GUIDs sit
            // between the avatar's scale and its appearance.
            Output.Avatar.UserID = PacketMsg.PReader.Read_GUID();
            Output.Avatar.Position = PacketMsg.PReader.Read_Vector3();
            Output.Avatar.Rotation = PacketMsg.PReader.Read_Float();
            Output.Avatar.Scale = PacketMsg.PReader.Read_Vector3();
            Output.Zone_Leaving = PacketMsg.PReader.Read_GUID();
            Output.Zone_Entering = PacketMsg.PReader.Read_GUID();

            // Read in appearance & customization data
            Output.Avatar.Appearance.Model = PacketMsg.PReader.Read_GUID();
            Output.Avatar.Appearance.BakeEye = PacketMsg.PReader.Read_GUID();
            Output.Avatar.Appearance.BakeHead = PacketMsg.PReader.Read_GUID();
            Output.Avatar.Appearance.BakeUpper = PacketMsg.PReader.Read_GUID();
            Output.Avatar.Appearance.BakeLower = PacketMsg.PReader.Read_GUID();

            // Determine # of Attachments
            int iAttachTotal = PacketMsg.PReader.Read_Byte();
            // With one count byte, this array holds 0 to 255 entries.
            Output.Avatar.Appearance.Attachments = new Net_AttachmentData[iAttachTotal];

            // Decode attachments
            for (int a = 0; a < iAttachTotal; a++)
            {
                Net_AttachmentData NewData = new Net_AttachmentData();
                NewData.AttachmentID = PacketMsg.PReader.Read_GUID();
                NewData.AssetID = PacketMsg.PReader.Read_GUID();
                NewData.AttachPoint = PacketMsg.PReader.Read_Byte();
                NewData.Offset = PacketMsg.PReader.Read_Vector3();
                NewData.Rotation = PacketMsg.PReader.Read_Vector3();
                NewData.Scale = PacketMsg.PReader.Read_Vector3();

                // Append
                Output.Avatar.Appearance.Attachments[a] = NewData;
            }

            return Output;
        }

        /// <summary>
        /// Build a packet containing a State Position Update
        /// </summary>
        /// <param name="pUpdate">Data to transfer in this packet</param>
        /// <param name="isBroadcast">True if we're a client -> server packet</param>
        /// <returns>Our State Position Update in NW Format</returns>
        public NetworkPacket Build_PosUpdate(Net_AvatarPosUpdate pUpdate, bool isBroadcast)
        {
            // Do we have a zone to include?
            bool hasZone = (pUpdate.ZoneID != Guid.Empty);

            // Calculate Packet Length
            int BaseLength = 19;
            // 19 is the flag byte (1), position (12), rotation (4) and the usual 2. A broadcast
            // that carries a zone reaches 51.
            if (isBroadcast) { BaseLength += 16; } // AvatarID
            if (hasZone) { BaseLength += 16; } // ZoneID

            // Create the packet to send
            NetworkPacket Output = new NetworkPacket(Enum_Service.Scene,
                (byte)Enum_PackScene.AvatarPosUpdate,
                BaseLength);

            // Encode our Bitmask byte
            byte bBits = 0;
            // Bit 0 records whether ZoneID was non-empty. A Guid.Empty zone therefore costs no
            // bytes and comes back as Guid.Empty.
            BitMaskHelper.SetBit(ref bBits, 0, hasZone);
            BitMaskHelper.SetBit(ref bBits, 1, pUpdate.FromTeleport);

            // Begin encoding
            Output.PWriter.Write_Byte(bBits);
            // Whether AvatarID is present is not stored in the flags. Both ends must pass the same
            // isBroadcast, or every later field is read 16 bytes off. AvatarID must also stay
            // ahead of ZoneID.
            if (isBroadcast) { Output.PWriter.Write_GUID(pUpdate.AvatarID); }
            if (hasZone) { Output.PWriter.Write_GUID(pUpdate.ZoneID); }

            Output.PWriter.Write_Vector3(pUpdate.AvPosition);
            Output.PWriter.Write_Float(pUpdate.AvRotation);

            Output.PWriter.AssertSizeMatched();


            return Output;
        }

        /// <summary>
        /// Decode a packet containing a State Position Update
        /// </summary>
        /// <param name="PacketMsg">The Packet contents to decode</param>
        /// <param name="isBroadcast">True if we're a client -> server packet</param>
        /// <returns>A Net_AvatarPosUpdate reflecting it</returns>
        public Net_AvatarPosUpdate Read_PosUpdate(NetworkPacket PacketMsg,
            bool isBroadcast)
        {
            // Create the return container
            Net_AvatarPosUpdate Output = new Net_AvatarPosUpdate();

            // Decode bitmask
            byte bBits = PacketMsg.PReader.Read_Byte();
            // hasZone comes from the packet, but isBroadcast must be the value the sender used.
            bool hasZone = BitMaskHelper.GetBit(bBits, 0);
            Output.FromTeleport = BitMaskHelper.GetBit(bBits, 1);

            // Begin Decoding
            if (isBroadcast) { Output.AvatarID = PacketMsg.PReader.Read_GUID(); }

            // Decode Zone, Position
            if (hasZone) { Output.ZoneID = PacketMsg.PReader.Read_GUID(); }
            else { Output.ZoneID = Guid.Empty; }
            Output.AvPosition = PacketMsg.PReader.Read_Vector3();
            Output.AvRotation = PacketMsg.PReader.Read_Float();

            return Output;
        }

        /// <summary>
        /// Build a packet containing an Avatar's appearance settings
        /// </summary>
        /// <param name="pUpdate">Data to transfer in this packet</param>
        /// <param name="pType">What 'type' of packet is this?  MyAppearnce or RefreshApp</param>
        /// <returns>An encoded packet for transport over our networks</returns>
        public NetworkPacket Build_MyAppearance(Net_SceneAppearance pUpdate, 
            Enum_PackScene pType)
        {
            // Calculate the Packet Length
            // For an instance, we have 83 bytes, plus 69 per attachment
            int PacketLength = 83 + (pUpdate.Attachments.Length * 69);

            // Create the Packet outputter
            NetworkPacket Output = new NetworkPacket(Enum_Service.Scene,
                (byte)pType,
                PacketLength);
            
            // Populate out details
            Output.PWriter.Write_GUID(pUpdate.Model);
            // 83 is five GUIDs (80), the count byte and the usual 2, so two attachments give 221.
            // pType only sets the packet type; the layout is the same for either value. More than
            // 255 attachments makes Convert.ToByte throw before the size check.
            Output.PWriter.Write_GUID(pUpdate.BakeEye);
            Output.PWriter.Write_GUID(pUpdate.BakeHead);
            Output.PWriter.Write_GUID(pUpdate.BakeUpper);
            Output.PWriter.Write_GUID(pUpdate.BakeLower);

            // Output Total Attachments
            Output.PWriter.Write_Byte(Convert.ToByte(pUpdate.Attachments.Length));

            // Write each attachment
            foreach (Net_AttachmentData iAttach in pUpdate.Attachments)
            {
                Output.PWriter.Write_GUID(iAttach.AttachmentID);
                Output.PWriter.Write_GUID(iAttach.AssetID);
                Output.PWriter.Write_Byte(iAttach.AttachPoint);
                Output.PWriter.Write_Vector3(iAttach.Offset);
                Output.PWriter.Write_Vector3(iAttach.Rotation);
                Output.PWriter.Write_Vector3(iAttach.Scale);
            }

            Output.PWriter.AssertSizeMatched();
            return Output;
        }

        /// <summary>
        /// Convert a NetworkPacket into a Net_SceneAppearance instance, 
        /// used for Avatar Appearance Updates
        /// </summary>
        /// <param name="PacketMsg">Data read from the network 
        /// that we need to decode</param>
        /// <returns>An instance of Net_SceneAppearance containing 
        /// the data sent to us</returns>
        public Net_SceneAppearance Read_MyAppearance(NetworkPacket PacketMsg)
        {
            // Create the Output Container
            Net_SceneAppearance Output = new Net_SceneAppearance();

            // This is the same layout as Build_MyAppearance for any pType, and the packet type is
            // not checked.
            Output.Model = PacketMsg.PReader.Read_GUID();
            Output.BakeEye = PacketMsg.PReader.Read_GUID();
            Output.BakeHead = PacketMsg.PReader.Read_GUID();
            Output.BakeUpper = PacketMsg.PReader.Read_GUID();
            Output.BakeLower = PacketMsg.PReader.Read_GUID();

            // Determine # of Attachments
            int iAttachTotal = PacketMsg.PReader.Read_Byte();
            Output.Attachments = new Net_AttachmentData[iAttachTotal];

            // Decode attachments
            for (int a = 0; a < iAttachTotal; a++)
            {
                Net_AttachmentData NewData = new Net_AttachmentData();
                NewData.AttachmentID = PacketMsg.PReader.Read_GUID();
                NewData.AssetID = PacketMsg.PReader.Read_GUID();
                NewData.AttachPoint = PacketMsg.PReader.Read_Byte();
                NewData.Offset = PacketMsg.PReader.Read_Vector3();
                NewData.Rotation = PacketMsg.PReader.Read_Vector3();
                NewData.Scale = PacketMsg.PReader.Read_Vector3();

                // Append
                Output.Attachments[a] = NewData;
            }

            return Output;
        }



        /// <summary>
        /// Build a Remote Avatar Appearance Update
        /// </summary>
        /// <param name="pUpdate">Data to transfer in this packet</param>
        /// <returns>An encoded packet for transport over our networks</returns>
        public NetworkPacket Build_RemoteSceneAppearance(
            NetUpdate_RemoteSceneAppearance pUpdate)
        {
            // Calculate the Packet Length
            // For an instance, we have 99 bytes, plus 69 per attachment
            int PacketLength = 99 + (pUpdate.Appearance.Attachments.Length * 69);

            // Create our output packet
            NetworkPacket Output = new NetworkPacket(Enum_Service.Scene, 
                (byte)Enum_PackScene.RemoteAppearUpd,
                PacketLength);

            // Write out our data
            Output.PWriter.Write_GUID(pUpdate.AvatarID);
            // 99 is the 83 of Build_MyAppearance plus the leading AvatarID (16). One attachment
            // gives 168.
            Output.PWriter.Write_GUID(pUpdate.Appearance.Model);
            Output.PWriter.Write_GUID(pUpdate.Appearance.BakeEye);
            Output.PWriter.Write_GUID(pUpdate.Appearance.BakeHead);
            Output.PWriter.Write_GUID(pUpdate.Appearance.BakeUpper);
            Output.PWriter.Write_GUID(pUpdate.Appearance.BakeLower);

            // Output Total Attachments on the avatar
            Output.PWriter.Write_Byte(Convert.ToByte(
                pUpdate.Appearance.Attachments.Length));

            // Write each attachment
            foreach (Net_AttachmentData iAttach in
                pUpdate.Appearance.Attachments)
            {
                Output.PWriter.Write_GUID(iAttach.AttachmentID);
                Output.PWriter.Write_GUID(iAttach.AssetID);
                Output.PWriter.Write_Byte(iAttach.AttachPoint);
                Output.PWriter.Write_Vector3(iAttach.Offset);
                Output.PWriter.Write_Vector3(iAttach.Rotation);
                Output.PWriter.Write_Vector3(iAttach.Scale);
            }

            Output.PWriter.AssertSizeMatched();
            return Output;
        }

        /// <summary>
        /// Decode a packet containing a Remote Avatar Appearance Update
        /// </summary>
        /// <param name="PacketMsg">Data read from the network 
        /// that we need to decode</param>
        /// <returns>An instance of NetUpdate_RemoteSceneAppearance
        /// containing the data sent to us</returns>
        public NetUpdate_RemoteSceneAppearance Read_RemoteSceneAppearance(
            NetworkPacket PacketMsg)
        {
            NetUpdate_RemoteSceneAppearance Output = new NetUpdate_RemoteSceneAppearance();

            // AvatarID comes first, ahead of an appearance block that is read the same way as in
            // Read_MyAppearance.
            Output.AvatarID = PacketMsg.PReader.Read_GUID();
            Output.Appearance.Model = PacketMsg.PReader.Read_GUID();
            Output.Appearance.BakeEye = PacketMsg.PReader.Read_GUID();
            Output.Appearance.BakeHead = PacketMsg.PReader.Read_GUID();
            Output.Appearance.BakeUpper = PacketMsg.PReader.Read_GUID();
            Output.Appearance.BakeLower = PacketMsg.PReader.Read_GUID();

            // Determine # of Attachments
            int iAttachTotal = PacketMsg.PReader.Read_Byte();
            Output.Appearance.Attachments = new Net_AttachmentData[iAttachTotal];

            // Decode attachments
            for (int a = 0; a < iAttachTotal; a++)
            {
                Net_AttachmentData NewData = new Net_AttachmentData();
                NewData.AttachmentID = PacketMsg.PReader.Read_GUID();
                NewData.AssetID = PacketMsg.PReader.Read_GUID();
                NewData.AttachPoint = PacketMsg.PReader.Read_Byte();
                NewData.Offset = PacketMsg.PReader.Read_Vector3();
                NewData.Rotation = PacketMsg.PReader.Read_Vector3();
                NewData.Scale = PacketMsg.PReader.Read_Vector3();

                // Append
                Output.Appearance.Attachments[a] = NewData;
            }

            return Output;
        }
    }

}
