/*
 * Encodes and decodes UniverseData service messages: ID lookups, solar-system replies with star
 * and planet data, planet metadata updates and planet search results. Like the social-group
 * encoder, each builder sums an exact size, writes through PWriter and ends with
 * AssertSizeMatched, and each reader takes the fields back in the same order. Star and planet
 * records go through private Write_ and Read_ helper pairs. These write an ID and an Exists flag,
 * and write the remaining fields only when Exists is true, so a reader branches on the same flag
 * the writer used.
 */
using System;
using System.Text;

using Galaxy.Common.Utils;

using Galaxy.Common.Network.Packets;

namespace Galaxy.Common.Network.Packets
{
    public class PEncoder_Universe : PEncoder_Generic
    {
        #region SolarSystem Request / Response

        /// <summary>
        /// The layout is the same for whichever Enum_PackUniverse type is passed in, and
        /// ReadRequest_SearchByID decodes any of them.
        /// </summary>
        public NetworkPacket BuildRequest(NetRequest_SearchByID pRequest, Enum_PackUniverse enPacketType)
        {
            // 4 covers the UInt16 count plus the two extra bytes, and each ID adds 16. Three IDs
            // give 52.
            Int32 PacketSize = (pRequest.SearchIDs.Length * 16) + 4;

            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.UniverseData, (Byte)enPacketType, PacketSize);

            PacketOut.PWriter.Write_UInt16(Convert.ToUInt16(pRequest.SearchIDs.Length));
            foreach (Guid SearchID in pRequest.SearchIDs)
                PacketOut.PWriter.Write_GUID(SearchID);

            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        public NetRequest_SearchByID ReadRequest_SearchByID(NetworkPacket PacketMsg)
        {
            NetRequest_SearchByID pRequest = new NetRequest_SearchByID();

            // Up to 65535 IDs. A count of 0 gives an empty SearchIDs array.
            Int32 iResults = Convert.ToInt32(PacketMsg.PReader.Read_UInt16());

            pRequest.SearchIDs = new Guid[iResults];
            for (int i = 0; i < iResults; i++)
                pRequest.SearchIDs[i] = PacketMsg.PReader.Read_GUID();

            return pRequest;
        }

        public NetworkPacket BuildResponse(NetResponse_SolarSystem pResponse)
        {
            // 35 = RequestID (16), StarID (16), the Exists flag (1) and the two extra bytes.
            Int32 PacketSize = 16 + 1 + 1 + 16 + 1;

            // + Star Data
            if (pResponse.StarData.Exists)
            {
                // A star that exists adds 16: StarType (1), three Int32 grid coordinates (12), the
                // planet count byte (1) and 2 bytes of Name overhead.
                PacketSize += 16;

                PacketSize += Encoding.UTF8.GetByteCount(pResponse.StarData.Name);

                foreach (NetData_PlanetMeta PlanetMeta in pResponse.PlanetData)
                {
                    // 189 per planet: eleven GUIDs (176: PlanetID, ParentStarID, OwnerID,
                    // OrbitalTarget, two image IDs and five textures), Radius and OrbitalDistance
                    // (8), the Exists and Online flags (2), PlanetType (1), and 2 bytes of Name
                    // overhead.
                    PacketSize += 189;

                    PacketSize += Encoding.UTF8.GetByteCount(PlanetMeta.Name);

                    // An online planet adds ServerPort (4), 2 bytes of overhead and the UTF-8
                    // bytes of ServerIP.
                    if (PlanetMeta.Online)
                        PacketSize += 6 + Encoding.UTF8.GetByteCount(PlanetMeta.ServerIP);
                }
            }

            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.UniverseData, (Byte)Enum_PackUniverse.S2C_SolarSystemResponse, PacketSize);

            PacketOut.PWriter.Write_GUID(pResponse.RequestID);

            Write_StarMeta(PacketOut.PWriter, pResponse.StarData);

            if (pResponse.StarData.Exists)
            {
                // The planet count is sent only when the star exists, as one byte, so
                // Convert.ToByte throws on more than 255 planets.
                PacketOut.PWriter.Write_Byte(Convert.ToByte(pResponse.PlanetData.Length));

                foreach (NetData_PlanetMeta PlanetMeta in pResponse.PlanetData)
                    Write_PlanetMeta(PacketOut.PWriter, PlanetMeta);
            }

            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        public NetResponse_SolarSystem ReadResponse(NetworkPacket PacketMsg)
        {
            NetResponse_SolarSystem NetRes = new NetResponse_SolarSystem();

            NetRes.RequestID = PacketMsg.PReader.Read_GUID();
            NetRes.StarData = Read_StarMeta(PacketMsg.PReader);

            // Without a star no count byte was written, so none is read, and PlanetData becomes an
            // empty array rather than null.
            Int32 iPlanets = NetRes.StarData.Exists ? Convert.ToInt32(PacketMsg.PReader.Read_Byte()) : 0;
            NetRes.PlanetData = new NetData_PlanetMeta[iPlanets];
            for (int i = 0; i < iPlanets; i++)
                NetRes.PlanetData[i] = Read_PlanetMeta(PacketMsg.PReader);

            return NetRes;
        }

        #endregion

        public NetworkPacket BuildRequest_UpdatePlanetMeta(NetRequest_UpdateMeta pRequest)
        {
            // 7 GUIDs (112) plus the two extra bytes. The texture order here (Snow, Rock, Grass,
            // Sand, Water) differs from the planet record (Grass, Rock, Sand, Snow, Water), and
            // each reader follows its own writer.
            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.UniverseData, (Byte)Enum_PackUniverse.C2S_UpdateMeta, 7 * 16 + 2);

            PacketOut.PWriter.Write_GUID(pRequest.TexSnow);
            PacketOut.PWriter.Write_GUID(pRequest.TexRock);
            PacketOut.PWriter.Write_GUID(pRequest.TexGrass);
            PacketOut.PWriter.Write_GUID(pRequest.TexSand);
            PacketOut.PWriter.Write_GUID(pRequest.TexWater);
            PacketOut.PWriter.Write_GUID(pRequest.ImageID);
            PacketOut.PWriter.Write_GUID(pRequest.ThumbID);

            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        public NetRequest_UpdateMeta ReadRequest_UpdatePlanetMeta(NetworkPacket PacketMsg)
        {
            NetRequest_UpdateMeta NetPacket = new NetRequest_UpdateMeta();

            NetPacket.TexSnow = PacketMsg.PReader.Read_GUID();
            NetPacket.TexRock = PacketMsg.PReader.Read_GUID();
            NetPacket.TexGrass = PacketMsg.PReader.Read_GUID();
            NetPacket.TexSand = PacketMsg.PReader.Read_GUID();
            NetPacket.TexWater = PacketMsg.PReader.Read_GUID();
            NetPacket.ImageID = PacketMsg.PReader.Read_GUID();
            NetPacket.ThumbID = PacketMsg.PReader.Read_GUID();

            return NetPacket;
        }

        //Universe Search

        public NetworkPacket BuildResponse_PlanetSearch(NetResponse_PlanetSearch pResponse)
        {
            // 3 covers the count byte plus the two extra bytes. Each result adds ID (16), Online
            // (1) and 2 bytes of Name overhead.
            Int32 PacketSize = (pResponse.Results.Length * 19) + 3;

            foreach (Net_PlanetSearchResult SearchResult in pResponse.Results)
                PacketSize += Encoding.UTF8.GetByteCount(SearchResult.Name);

            NetworkPacket PacketOut = new NetworkPacket(Enum_Service.UniverseData, (Byte)Enum_PackUniverse.S2C_PlanetSearchResponse, PacketSize);

            // One byte, so Convert.ToByte throws on more than 255 results.
            PacketOut.PWriter.Write_Byte(Convert.ToByte(pResponse.Results.Length));
            foreach (Net_PlanetSearchResult SearchResult in pResponse.Results)
            {
                PacketOut.PWriter.Write_GUID(SearchResult.ID);
                PacketOut.PWriter.Write_String(SearchResult.Name);
                PacketOut.PWriter.Write_Byte(Convert.ToByte(SearchResult.Online));
            }

            PacketOut.PWriter.AssertSizeMatched();
            return PacketOut;
        }

        public NetResponse_PlanetSearch ReadResponse_PlanetSearch(NetworkPacket PacketMsg)
        {
            NetResponse_PlanetSearch NetPacket = new NetResponse_PlanetSearch();

            Int32 iResults = Convert.ToInt32(PacketMsg.PReader.Read_Byte());
            NetPacket.Results = new Net_PlanetSearchResult[iResults];
            for (int i = 0; i < iResults; i++)
            {
                NetPacket.Results[i] = new Net_PlanetSearchResult();
                NetPacket.Results[i].ID = PacketMsg.PReader.Read_GUID();
                NetPacket.Results[i].Name = PacketMsg.PReader.Read_String();
                NetPacket.Results[i].Online = Convert.ToBoolean(PacketMsg.PReader.Read_Byte());
            }

            return NetPacket;
        }


        #region Packet Parsing Objects

        /// <summary> Nullable Object </summary>
        private void Write_StarMeta(Packet_Writer PWriter, NetData_Star pStar)
        {
            // StarID is written even when Exists is false, so the reader always gets an ID back.
            PWriter.Write_GUID(pStar.StarID);

            PWriter.Write_Bool(pStar.Exists);

            if (pStar.Exists)
            {
                // StarType goes as its numeric value in one byte.
                PWriter.Write_Byte(Convert.ToByte(pStar.StarType));

                PWriter.Write_String(pStar.Name);

                PWriter.Write_Int32(pStar.GridX);
                PWriter.Write_Int32(pStar.GridY);
                PWriter.Write_Int32(pStar.GridZ);
            }
        }

        /// <summary> Nullable Object </summary>
        private void Write_PlanetMeta(Packet_Writer PWriter, NetData_PlanetMeta pPlanet)
        {
            PWriter.Write_GUID(pPlanet.PlanetID);

            PWriter.Write_Bool(pPlanet.Exists);

            if (pPlanet.Exists)
            {
                //General Data
                PWriter.Write_Byte(Convert.ToByte(pPlanet.PlanetType));
                PWriter.Write_String(pPlanet.Name);

                //Relationships
                PWriter.Write_GUID(pPlanet.ParentStarID);
                PWriter.Write_GUID(pPlanet.OwnerID);

                //Display Data
                PWriter.Write_UInt32(pPlanet.Radius);

                PWriter.Write_GUID(pPlanet.OrbitalTarget);
                PWriter.Write_UInt32(pPlanet.OrbitalDistance);

                //Resources
                PWriter.Write_GUID(pPlanet.PreviewImgID);
                PWriter.Write_GUID(pPlanet.ThumbImgID);

                PWriter.Write_GUID(pPlanet.TexGrass);
                PWriter.Write_GUID(pPlanet.TexRock);
                PWriter.Write_GUID(pPlanet.TexSand);
                PWriter.Write_GUID(pPlanet.TexSnow);
                PWriter.Write_GUID(pPlanet.TexWater);

                // ServerIP and ServerPort follow only for an online planet, and Read_PlanetMeta
                // branches on the same flag.
                PWriter.Write_Bool(pPlanet.Online);

                if (pPlanet.Online)
                {
                    PWriter.Write_String(pPlanet.ServerIP);
                    PWriter.Write_Int32(pPlanet.ServerPort);
                }
            }
        }

        private NetData_Star Read_StarMeta(Packet_Reader PReader)
        {
            NetData_Star NewStar = new NetData_Star();

            NewStar.StarID = PReader.Read_GUID();

            NewStar.Exists = PReader.Read_Bool();

            if (NewStar.Exists)
            {
                // Any byte value casts to Enum_StarType, including values with no named member.
                NewStar.StarType = (Enum_StarType)PReader.Read_Byte();

                NewStar.Name = PReader.Read_String();

                NewStar.GridX = PReader.Read_Int32();
                NewStar.GridY = PReader.Read_Int32();
                NewStar.GridZ = PReader.Read_Int32();
            }

            return NewStar;
        }

        private NetData_PlanetMeta Read_PlanetMeta(Packet_Reader PReader)
        {
            NetData_PlanetMeta NewPlanet = new NetData_PlanetMeta();

            NewPlanet.PlanetID = PReader.Read_GUID();
            NewPlanet.Exists = PReader.Read_Bool();

            if (NewPlanet.Exists)
            {
                //General Data
                NewPlanet.PlanetType = (Enum_PlanetType)PReader.Read_Byte();
                NewPlanet.Name = PReader.Read_String();

                //Relationships
                NewPlanet.ParentStarID = PReader.Read_GUID();
                NewPlanet.OwnerID = PReader.Read_GUID();

                //Display Data
                NewPlanet.Radius = PReader.Read_UInt32();
                NewPlanet.OrbitalTarget = PReader.Read_GUID();
                NewPlanet.OrbitalDistance = PReader.Read_UInt32();

                //Resources
                NewPlanet.PreviewImgID = PReader.Read_GUID();
                NewPlanet.ThumbImgID = PReader.Read_GUID();

                NewPlanet.TexGrass = PReader.Read_GUID();
                NewPlanet.TexRock = PReader.Read_GUID();
                NewPlanet.TexSand = PReader.Read_GUID();
                NewPlanet.TexSnow = PReader.Read_GUID();
                NewPlanet.TexWater = PReader.Read_GUID();

                //Routing
                NewPlanet.Online = PReader.Read_Bool();
                if (NewPlanet.Online)
                {
                    NewPlanet.ServerIP = PReader.Read_String();
                    NewPlanet.ServerPort = PReader.Read_Int32();
                }
                else
                {
                    // An existing planet that is offline gets an empty ServerIP and port 0, so
                    // these fields have defined values. For a planet whose Exists is false, none
                    // of the fields after the flag are set here.
                    NewPlanet.ServerIP = String.Empty;
                    NewPlanet.ServerPort = 0;
                }
            }

            return NewPlanet;
        }

        #endregion
    }
}
