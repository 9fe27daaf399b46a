using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Xunit;

namespace Galaxy.Tests.Network
{
    /// <summary>
    /// Each encoder family's packets written by its Build method and read back by its Read method, as the other side receives them
    /// </summary>
    public class PacketRoundTripTests
    {
        // What the receiving side gets: the bytes sent, wrapped again
        private static NetworkPacket Received(NetworkPacket sent)
        {
            // A packet built from the raw bytes reads from the start, header included, the way a
            // received packet does, so service and type parsing are covered too.
            return new NetworkPacket(sent.PWriter.ToArray());
        }

        private static void AssertAllRead(NetworkPacket received)
        {
            // Zero bytes left means the reader used exactly what the builder wrote. A field added
            // on one side only leaves bytes over or runs short.
            Assert.Equal(0, received.PReader.Remaining);
        }

        [Fact]
        public void Generic_ResponseWithMessage_AndRefList()
        {
            PEncoder_Generic enc = new PEncoder_Generic();
            Guid id = Guid.NewGuid();
            // The message has a non-ASCII character, so strings are checked beyond plain ASCII.
            NetResponse_Generic res = new NetResponse_Generic(id, Enum_NetworkResponse.NameExists) { ContainsString = true, Message = "Gruppe é" };

            // Service and packet type are arguments, so the generic response can travel under any
            // service; both must come back unchanged.
            NetworkPacket rx = Received(enc.BuildResponse_Generic(Enum_Service.SocialGroups, 5, res));
            Assert.Equal(Enum_Service.SocialGroups, rx.Service);
            Assert.Equal(5, rx.PacketType);
            NetResponse_Generic back = enc.ReadResponse_Generic(rx);
            Assert.Equal(id, back.GenericID);
            Assert.Equal(Enum_NetworkResponse.NameExists, back.ResultCode);
            Assert.Equal("Gruppe é", back.Message);
            AssertAllRead(rx);

            NetResponse_GenericRefList list = new NetResponse_GenericRefList { GenericID = id, ResultCode = Enum_NetworkResponse.Success };
            list.RefList.Add(Guid.NewGuid());
            list.RefList.Add(Guid.NewGuid());
            rx = Received(enc.BuildResponse_GenericRefList(Enum_Service.INVENTORY, 3, list));
            NetResponse_GenericRefList listBack = enc.ReadResponse_GenericRefList(rx);
            Assert.Equal(list.RefList, listBack.RefList);
            // No message was set on the list response, and it reads back as the empty string
            // rather than null.
            Assert.Equal(string.Empty, listBack.Message);
            AssertAllRead(rx);
        }

        [Fact]
        public void Gatekeeper_LoginSuccessCarriesAccount_FailureOnlyMessage()
        {
            PEncoder_Gatekeeper enc = new PEncoder_Gatekeeper();
            NetworkPacket rx = Received(enc.BuildRequest_UserLogin(new NetRequest_UserLogin { UserName = "Ann Smith", Password = "Secret12", ViewerVersion = new GalaxyVersion(1, 2, 3, 4) }));
            NetRequest_UserLogin req = enc.ReadRequest_UserLogin(rx);
            Assert.Equal("Ann Smith", req.UserName);
            Assert.Equal("Secret12", req.Password);
            Assert.Equal("1.2.3.4", req.ViewerVersion.ToString());

            NetResponse_UserLogin ok = new NetResponse_UserLogin { Success = true, Message = "Welcome", UserID = Guid.NewGuid(), UserLevel = 2, DefaultPlanet = Guid.NewGuid(), SecToken = Guid.NewGuid(), BankBalance = 1500, ThumbID = Guid.NewGuid() };
            rx = Received(enc.BuildResponse_UserLogin("0.9.0.0", ok));
            NetResponse_UserLogin okBack = enc.ReadResponse_UserLogin(rx);
            Assert.True(okBack.Success);
            Assert.Equal(ok.UserID, okBack.UserID);
            Assert.Equal(ok.SecToken, okBack.SecToken);
            Assert.Equal(ok.DefaultPlanet, okBack.DefaultPlanet);
            // BankBalance comes back as an unsigned value, hence 1500u.
            Assert.Equal(1500u, okBack.BankBalance);
            AssertAllRead(rx);

            // A failed login carries only its message. The all-read check shows the reader expects
            // no account fields after it.
            rx = Received(enc.BuildResponse_UserLogin("0.9.0.0", new NetResponse_UserLogin { Success = false, Message = "Wrong password" }));
            NetResponse_UserLogin failBack = enc.ReadResponse_UserLogin(rx);
            Assert.False(failBack.Success);
            Assert.Equal("Wrong password", failBack.Message);
            AssertAllRead(rx);

            rx = Received(PEncoder_Gatekeeper.Build_ServerIdent(true));
            // The ident packet goes out under the ClientConnect type, and its payload is read as a
            // single string.
            Assert.Equal((byte)Enum_PackGatekeeper.ClientConnect, rx.PacketType);
            Assert.Equal("HELO:UNI:ALPHA", rx.PReader.Read_String());
        }

        [Fact]
        public void Universe_StarSystem_FoundAndNotFound()
        {
            PEncoder_Universe enc = new PEncoder_Universe();
            Guid planet = Guid.NewGuid();
            NetResponse_SolarSystem found = new NetResponse_SolarSystem
            {
                RequestID = planet,
                StarData = new NetData_Star { StarID = Guid.NewGuid(), Exists = true, Name = "Sol", GridX = 1, GridY = -2, GridZ = 3 },
                PlanetData = new[] { new NetData_PlanetMeta { PlanetID = planet, Exists = true, Name = "Terra", Online = true, ServerIP = "127.0.0.1", ServerPort = 9001, TexGrass = Guid.NewGuid() } }
            };
            NetworkPacket rx = Received(enc.BuildResponse(found));
            NetResponse_SolarSystem back = enc.ReadResponse(rx);
            Assert.Equal(planet, back.RequestID);
            // A negative grid coordinate checks that signed values survive.
            Assert.Equal(-2, back.StarData.GridY);
            NetData_PlanetMeta meta = Assert.Single(back.PlanetData);
            Assert.Equal("Terra", meta.Name);
            Assert.Equal("127.0.0.1", meta.ServerIP);
            Assert.Equal(9001, meta.ServerPort);
            Assert.Equal(found.PlanetData[0].TexGrass, meta.TexGrass);
            AssertAllRead(rx);

            // A star that doesn't exist carries no planet list
            rx = Received(enc.BuildResponse(new NetResponse_SolarSystem { RequestID = planet, StarData = new NetData_Star { Exists = false }, PlanetData = new NetData_PlanetMeta[0] }));
            back = enc.ReadResponse(rx);
            Assert.False(back.StarData.Exists);
            // A star with no planets reads back as an empty, non-null array.
            Assert.Empty(back.PlanetData);
            AssertAllRead(rx);
        }

        [Fact]
        public void Users_ResolveProfileAndSearch()
        {
            PEncoder_Users enc = new PEncoder_Users();
            Guid[] ids = { Guid.NewGuid(), Guid.NewGuid() };
            NetworkPacket rx = Received(enc.BuildRequest_UserResolveIDs(new NetRequest_UserResolveIDs { Request = ids }));
            // The ID array must come back in the same order.
            Assert.Equal(ids, enc.ReadRequest_UserResolveIDs(rx).Request);

            Net_UserData user = new Net_UserData(ids[0]) { UserName = "Bob Jones", ImgThumbID = Guid.NewGuid() };
            rx = Received(enc.BuildResponse_UserResolveIDs(new NetResponse_UserResolveIDs { Results = new[] { user } }));
            Net_UserData userBack = Assert.Single(enc.ReadResponse_UserResolveIDs(rx).Results);
            Assert.Equal("Bob Jones", userBack.UserName);
            Assert.Equal(user.ImgThumbID, userBack.ImgThumbID);
            AssertAllRead(rx);

            Net_UserProfile profile = new Net_UserProfile(ids[1], false, 1700000000, true) { ImgAssetID = Guid.NewGuid(), AboutText = "About me" };
            rx = Received(enc.BuildResponse_UserProfile(profile));
            Net_UserProfile profileBack = enc.ReadResponse_UserProfile(rx);
            Assert.Equal(ids[1], profileBack.UserID);
            Assert.True(profileBack.IsOnline);
            // UserCreated is carried as unsigned seconds, hence 1700000000u.
            Assert.Equal(1700000000u, profileBack.UserCreated);
            Assert.Equal("About me", profileBack.AboutText);
            AssertAllRead(rx);

            rx = Received(enc.BuildRequest_UpdateProfile(new NetRequest_ProfileUpdate { ImgAssetID = ids[0], ImgThumbID = ids[1], AboutText = "New" }));
            NetRequest_ProfileUpdate update = enc.ReadRequest_UpdateProfile(rx);
            Assert.Equal(ids[1], update.ImgThumbID);
            Assert.Equal("New", update.AboutText);

            // Two results with only 50 as the page length show the count travels apart from
            // PageLength. The same user twice shows results are not merged.
            rx = Received(enc.BuildResponse_UserSearch(new NetResponse_UserSearch { PageStart = 0, PageLength = 50, Results = new[] { user, user } }));
            NetResponse_UserSearch search = enc.ReadResponse_UserSearch(rx);
            Assert.Equal(50, search.PageLength);
            Assert.Equal(2, search.Results.Length);
            AssertAllRead(rx);
        }

        [Fact]
        public void Inventory_FolderContents()
        {
            PEncoder_Inventory enc = new PEncoder_Inventory();
            NetResponse_InvContents res = new NetResponse_InvContents
            {
                FolderID = Guid.NewGuid(),
                IsTransfer = true,
                Folders = new[] { new Net_InvFolder { FolderID = Guid.NewGuid(), FolderName = "Textures", Created = 10, Modified = 20 } },
                Items = new[] { new Net_InvItem { ItemID = Guid.NewGuid(), ItemName = "Brick", ItemType = 3, ItemAssetID = Guid.NewGuid(), ItemCreator = Guid.NewGuid(), ItemPerms = 7 } }
            };
            NetworkPacket rx = Received(enc.BuildResponse_InvContents(res));
            NetResponse_InvContents back = enc.ReadResponse_InvContents(rx);
            Assert.True(back.IsTransfer);
            // IsRemove was never set and must read back false beside the set IsTransfer.
            Assert.False(back.IsRemove);
            Assert.Equal(res.FolderID, back.FolderID);
            Assert.Equal("Textures", Assert.Single(back.Folders).FolderName);
            Net_InvItem item = Assert.Single(back.Items);
            Assert.Equal("Brick", item.ItemName);
            Assert.Equal(res.Items[0].ItemAssetID, item.ItemAssetID);
            Assert.Equal(7, item.ItemPerms);
            AssertAllRead(rx);
        }

        [Fact]
        public void SocialGroups_MetaAndMembers()
        {
            PEncoder_SocialGroups enc = new PEncoder_SocialGroups();
            Guid group = Guid.NewGuid();
            NetworkPacket rx = Received(enc.BuildRequest_CreateGroup(new NetRequest_CreateGroup { RequestID = group, GroupName = "Builders", Description = "We build" }));
            NetRequest_CreateGroup create = enc.ReadRequest_CreateGroup(rx);
            Assert.Equal("Builders", create.GroupName);
            Assert.Equal("We build", create.Description);
            AssertAllRead(rx);

            // MemberID is Guid.Empty, so only GroupID says anything about the round trip.
            rx = Received(enc.BuildRequest_KickUser(new NetRequest_KickMember { GroupID = group, MemberID = Guid.Empty }));
            Assert.Equal(group, enc.ReadRequest_KickUser(rx).GroupID);
            AssertAllRead(rx);
        }

        [Fact]
        public void Economy_PaymentReceipt()
        {
            PEncoder_Economy enc = new PEncoder_Economy();
            NetResponse_PaymentReceipt receipt = new NetResponse_PaymentReceipt { TransactionID = Guid.NewGuid(), SenderID = Guid.NewGuid(), RecipientID = Guid.NewGuid(), Successful = true, Amount = 250, Message = "Thanks" };
            NetworkPacket rx = Received(enc.BuildResponse_PaymentReceipt(receipt));
            NetResponse_PaymentReceipt back = enc.ReadResponse_PaymentReceipt(rx);
            Assert.Equal(receipt.SenderID, back.SenderID);
            Assert.Equal(receipt.RecipientID, back.RecipientID);
            // Amount is unsigned on the wire, hence 250u.
            Assert.Equal(250u, back.Amount);
            Assert.Equal("Thanks", back.Message);
            AssertAllRead(rx);

            rx = Received(enc.Build_BankBalance(new Net_EconomyBalance { BankBalance = 42 }));
            Assert.Equal(42u, enc.Read_BankBalance(rx).BankBalance);
        }

        [Fact]
        public void Friends_StatusBitsAndRequests()
        {
            PEncoder_Friends enc = new PEncoder_Friends();
            // The two friends hold opposite online/new pairs. Swapping the two flags, or mixing
            // one friend's flags with the other's, then fails the test.
            Net_FriendStatusGroup group = new Net_FriendStatusGroup
            {
                friend_list = new[] { new Net_FriendStatus { friend_id = Guid.NewGuid(), friend_online = true, friend_new = false }, new Net_FriendStatus { friend_id = Guid.NewGuid(), friend_online = false, friend_new = true } },
                friend_requests = new[] { new Net_FriendRequest { request_id = Guid.NewGuid(), from_id = Guid.NewGuid() } }
            };
            NetworkPacket rx = Received(enc.Build_FriendStatusGroup(true, group));
            // Passing true to the builder selects the PopulateList packet type.
            Assert.Equal((byte)Enum_PackFriends.PopulateList, rx.PacketType);
            Net_FriendStatusGroup back = enc.Read_FriendStatusGroup(rx);
            Assert.True(back.friend_list[0].friend_online);
            Assert.False(back.friend_list[0].friend_new);
            Assert.False(back.friend_list[1].friend_online);
            Assert.True(back.friend_list[1].friend_new);
            Assert.Equal(group.friend_requests[0].from_id, Assert.Single(back.friend_requests).from_id);
            AssertAllRead(rx);
        }

        [Fact]
        public void MessengerAndChat_Text()
        {
            PEncoder_Messenger messenger = new PEncoder_Messenger();
            Net_LiveMessage msg = new Net_LiveMessage { MsgSession = Guid.NewGuid(), MsgMessage = "hello there", UserOffline = true };
            NetworkPacket rx = Received(messenger.Build_LiveMessage(msg));
            Assert.Equal(Enum_PacketCommon.LiveMessage, rx.PacketType);
            Net_LiveMessage back = messenger.Read_LiveMessage(rx);
            Assert.Equal(msg.MsgSession, back.MsgSession);
            Assert.Equal("hello there", back.MsgMessage);
            Assert.True(back.UserOffline);
            // UserIsAdmin was not set and must read back false next to the set UserOffline flag.
            Assert.False(back.UserIsAdmin);
            AssertAllRead(rx);

            PEncoder_Chat chat = new PEncoder_Chat();
            rx = Received(chat.Build_ChatMessage_ToViewer(new Net_ChatMessage { MsgType = Enum_ChatMsgType.World, MsgFrom = "Ann Smith", MsgText = "hi all" }));
            Net_ChatMessage line = chat.Read_ChatMessage_ToViewer(rx);
            Assert.Equal(Enum_ChatMsgType.World, line.MsgType);
            Assert.Equal("Ann Smith", line.MsgFrom);
            Assert.Equal("hi all", line.MsgText);
            AssertAllRead(rx);
        }

        [Fact]
        public void Scene_PositionUpdate_SentAndBroadcast()
        {
            PEncoder_Scene enc = new PEncoder_Scene();
            // The position has negative, fractional and large parts. 0.25 is exact in float, so
            // the rotation can be compared exactly.
            Net_AvatarPosUpdate pos = new Net_AvatarPosUpdate { AvatarID = Guid.NewGuid(), ZoneID = Guid.NewGuid(), AvPosition = new Vector3(1.5f, -2f, 300f), AvRotation = 0.25f, FromTeleport = true };

            // The viewer sends without its ID, the server broadcasts with it
            NetworkPacket rx = Received(enc.Build_PosUpdate(pos, false));
            Net_AvatarPosUpdate fromViewer = enc.Read_PosUpdate(rx, false);
            // With false the ID is not written, and it reads back as Guid.Empty. Reader and
            // builder must get the same flag, or every later field is read from the wrong place.
            Assert.Equal(Guid.Empty, fromViewer.AvatarID);
            Assert.Equal(pos.ZoneID, fromViewer.ZoneID);
            AssertAllRead(rx);

            rx = Received(enc.Build_PosUpdate(pos, true));
            Net_AvatarPosUpdate broadcast = enc.Read_PosUpdate(rx, true);
            Assert.Equal(pos.AvatarID, broadcast.AvatarID);
            Assert.Equal(pos.AvPosition, broadcast.AvPosition);
            Assert.Equal(0.25f, broadcast.AvRotation);
            Assert.True(broadcast.FromTeleport);
            AssertAllRead(rx);
        }

        [Fact]
        public void Building_ModelSpawnAndEditWindow()
        {
            PEncoder_Building enc = new PEncoder_Building();
            // GroupID is Guid.Empty, so spawning with no group must still round-trip.
            NetRequest_ModelSpawn spawn = new NetRequest_ModelSpawn { ModelID = Guid.NewGuid(), AssetID = Guid.NewGuid(), InventoryID = Guid.NewGuid(), ZoneHash = Guid.NewGuid(), GroupID = Guid.Empty, ModelName = "Box", ScenePosition = new Vector3(4, 5, 6) };
            NetworkPacket rx = Received(enc.BuildRequest_ModelSpawn(spawn));
            NetRequest_ModelSpawn spawnBack = enc.ReadRequest_ModelSpawn(rx);
            Assert.Equal(spawn.AssetID, spawnBack.AssetID);
            Assert.Equal("Box", spawnBack.ModelName);
            Assert.Equal(new Vector3(4, 5, 6), spawnBack.ScenePosition);
            AssertAllRead(rx);

            NetResponse_ModelEditWindow window = new NetResponse_ModelEditWindow { ResultCode = Enum_NetworkResponse.Success };
            // InfoExtra is filled in place, so a new response already holds an instance.
            window.InfoExtra.ModelID = spawn.ModelID;
            window.InfoExtra.ModelName = "Box";
            window.InfoExtra.ModelCreated = 99;
            rx = Received(enc.BuildResponse_ModelEditWindow(window));
            NetResponse_ModelEditWindow windowBack = enc.ReadResponse_ModelEditWindow(rx);
            Assert.Equal(spawn.ModelID, windowBack.InfoExtra.ModelID);
            Assert.Equal(99u, windowBack.InfoExtra.ModelCreated);
            AssertAllRead(rx);
        }

        [Fact]
        public void Avatar_FullAppearance()
        {
            PEncoder_Avatar enc = new PEncoder_Avatar();
            NetResponse_GetFullAppearance app = new NetResponse_GetFullAppearance
            {
                ModelID = Guid.NewGuid(), SkinInvID = Guid.NewGuid(), EyeInvID = Guid.NewGuid(), BakedHead = Guid.NewGuid(), BakedEye = Guid.NewGuid(), BakedUpper = Guid.NewGuid(), BakedLower = Guid.NewGuid(),
                ClothingLayers = new[] { new Net_ClothingLayer { InventoryID = Guid.NewGuid(), LayerSort = 3 } },
                Attachments = new[] { new Net_AttachmentData { AttachmentID = Guid.NewGuid(), AttachPoint = 4, Offset = new Vector3(0, 1, 0), Rotation = Vector3.Zero, Scale = Vector3.One } }
            };
            NetworkPacket rx = Received(enc.BuildResponse_GetFullAppearance(app));
            NetResponse_GetFullAppearance back = enc.ReadResponse_GetFullAppearance(rx);
            Assert.Equal(app.BakedHead, back.BakedHead);
            Assert.Equal(app.BakedLower, back.BakedLower);
            // One layer and one attachment each check the per-entry fields of both lists.
            Assert.Equal(3, Assert.Single(back.ClothingLayers).LayerSort);
            Net_AttachmentData attach = Assert.Single(back.Attachments);
            Assert.Equal(4, attach.AttachPoint);
            // Scale is Vector3.One, so it is not confused with the zero rotation beside it.
            Assert.Equal(Vector3.One, attach.Scale);
            AssertAllRead(rx);
        }

        [Fact]
        public void Assets_UploadAndLargeData()
        {
            PEncoder_Assets enc = new PEncoder_Assets();
            byte[] data = new byte[200000];
            new Random(7).NextBytes(data);

            // 200000 bytes of data is more than a 16-bit length can hold.
            NetworkPacket rx = Received(enc.BuildRequest_AssetUpload(new NetRequest_AssetUpload { asset_id = Guid.NewGuid(), asset_type = Enum_AssetType.Texture, asset_format_version = 2, inventory_folder = Guid.NewGuid(), inventory_name = "Stone", asset_data = data }));
            NetRequest_AssetUpload upload = enc.ReadRequest_AssetUpload(rx);
            Assert.Equal(Enum_AssetType.Texture, upload.asset_type);
            Assert.Equal("Stone", upload.inventory_name);
            Assert.Equal(data, upload.asset_data);
            AssertAllRead(rx);

            // The meta response carries only the size; asset_size must come back as 200000u with
            // no data attached.
            rx = Received(enc.BuildResponse_AssetMeta(new NetResponse_AssetMeta { asset_id = Guid.NewGuid(), asset_success = true, asset_type = Enum_AssetType.Texture, asset_format_version = 1, asset_size = 200000 }));
            NetResponse_AssetMeta meta = enc.ReadResponse_AssetMeta(rx);
            Assert.True(meta.asset_success);
            Assert.Equal(200000u, meta.asset_size);
            AssertAllRead(rx);
        }

        [Fact]
        public void Writer_RefusesAPacketOfAnotherSize()
        {
            NetworkPacket packet = new NetworkPacket(Enum_Service.Chat, 1, 10);
            packet.PWriter.Write_Int32(5);
            // The packet is made for 10 bytes and only a 4-byte Int32 is written, so the size
            // check throws.
            Assert.Throws<InvalidOperationException>(() => packet.PWriter.AssertSizeMatched());
        }
    }
}
