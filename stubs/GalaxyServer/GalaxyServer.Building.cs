// Stand-in for Galaxy's planet server: the building service, the models of each zone.
using System;
using System.Collections.Generic;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Stubs.GalaxyServer
{
    /// <summary>
    /// The building service: the models of each zone, which the zone contents carry to the viewers that load the zone
    /// </summary>
    public partial class GalaxyServer
    {
        private readonly PEncoder_Building BuildingEncoder = new PEncoder_Building();
        private readonly Dictionary<Guid, Net_ModelInfoBasic> Models = new Dictionary<Guid, Net_ModelInfoBasic>();
        private readonly Dictionary<Guid, Net_ModelInfoExtra> ModelsExtra = new Dictionary<Guid, Net_ModelInfoExtra>();
        private readonly Dictionary<Guid, PlanetServer> ModelsPlanet = new Dictionary<Guid, PlanetServer>();

        private void Building_Packet(Session session, NetworkPacket packet)
        {
            Enum_PackBuilding type = (Enum_PackBuilding)packet.PacketType;
            switch (type)
            {
                case Enum_PackBuilding.ModelSpawn:
                    NetRequest_ModelSpawn spawn = BuildingEncoder.ReadRequest_ModelSpawn(packet);
                    Net_ModelInfoBasic model = new Net_ModelInfoBasic
                    {
                        ZoneHash = spawn.ZoneHash, ModelID = spawn.ModelID, ModelAssetID = spawn.AssetID, ModelOwner = session.Account.UserID,
                        ModelPerms = 0xFF, WorldPosition = spawn.ScenePosition, WorldRotation = Vector3.Zero, WorldScale = Vector3.One
                    };
                    lock (Lock)
                    {
                        Models[model.ModelID] = model;
                        ModelsPlanet[model.ModelID] = session.Planet;
                        ModelsExtra[model.ModelID] = new Net_ModelInfoExtra
                        {
                            ModelID = model.ModelID, ModelName = spawn.ModelName, ModelCreated = GalaxyTimeStamp.Now, ModelModified = GalaxyTimeStamp.Now, GroupID = spawn.GroupID
                        };
                    }
                    Building_Reply(session, type, spawn.ModelID, Enum_NetworkResponse.Success);
                    Models_Push(model);
                    break;

                case Enum_PackBuilding.ModelEditInfo:
                    Guid queried = BuildingEncoder.ReadRequest_Generic(packet).GenericID;
                    NetResponse_ModelEditWindow info = new NetResponse_ModelEditWindow { ResultCode = Enum_NetworkResponse.NotFound };
                    lock (Lock)
                    {
                        if (ModelsExtra.TryGetValue(queried, out Net_ModelInfoExtra extra))
                        {
                            info.ResultCode = Enum_NetworkResponse.Success;
                            info.InfoExtra = extra;
                        }
                    }
                    info.InfoExtra.ModelID = queried;
                    session.Send(BuildingEncoder.BuildResponse_ModelEditWindow(info));
                    break;

                case Enum_PackBuilding.ModelEditSend:
                    NetRequest_ModelEdit edit = BuildingEncoder.ReadRequest_ModelEdit(packet);
                    Net_ModelInfoBasic edited;
                    lock (Lock)
                    {
                        if (Models.TryGetValue(edit.InfoBasic.ModelID, out edited))
                        {
                            edited.ModelAssetID = edit.InfoBasic.ModelAssetID;
                            edited.WorldPosition = edit.InfoBasic.WorldPosition;
                            edited.WorldRotation = edit.InfoBasic.WorldRotation;
                            edited.WorldScale = edit.InfoBasic.WorldScale;
                            edited.ModelPerms = edit.InfoBasic.ModelPerms;
                            ModelsExtra[edited.ModelID].ModelName = edit.InfoExtra.ModelName;
                            ModelsExtra[edited.ModelID].ModelModified = GalaxyTimeStamp.Now;
                        }
                    }
                    Building_Reply(session, type, edit.InfoBasic.ModelID, edited != null ? Enum_NetworkResponse.Success : Enum_NetworkResponse.NotFound);
                    if (edited != null) { Models_Push(edited); }
                    break;

                case Enum_PackBuilding.ModelDelete:
                    NetRequest_ModelDelete delete = BuildingEncoder.ReadRequest_ModelDelete(packet);
                    if (!Models_Remove(delete.ModelID)) { Building_Reply(session, type, delete.ModelID, Enum_NetworkResponse.NotFound); }
                    break;

                case Enum_PackBuilding.ModelTake:
                    NetRequest_ModelTake take = BuildingEncoder.ReadRequest_ModelTake(packet);
                    Net_ModelInfoBasic taken;
                    lock (Lock)
                    {
                        if (Models.TryGetValue(take.ModelID, out taken))
                        {
                            Net_InvItem item = session.Account.Inventory.AddItem(Constants.FolderModels, ModelsExtra[take.ModelID].ModelName, Enum_AssetType.Model, taken.ModelAssetID, session.Account.UserID);
                            // flag bit 0: the model can be worn as an attachment
                            item.ItemFlags = take.IsAttachable ? (byte)1 : (byte)0;
                        }
                    }
                    Building_Reply(session, type, take.ModelID, taken != null ? Enum_NetworkResponse.Success : Enum_NetworkResponse.NotFound);
                    if (taken != null)
                    {
                        NetResponse_InvContents contents;
                        lock (Lock) { contents = session.Account.Inventory.Contents(Constants.FolderModels); }
                        SendToUser(session.Account, InventoryEncoder.BuildResponse_InvContents(contents));
                    }
                    if (taken != null && take.RemoveFromScene) { Models_Remove(take.ModelID); }
                    break;
            }
        }

        private void Building_Reply(Session session, Enum_PackBuilding type, Guid modelID, Enum_NetworkResponse result)
        {
            session.Send(BuildingEncoder.BuildResponse_Generic(Enum_Service.Building, (byte)type, new NetResponse_Generic(modelID, result)));
        }

        /// <summary>
        /// The models the zone of the session's planet holds, for its zone contents (call under Lock)
        /// </summary>
        private Net_ModelInfoBasic[] ZoneModels(Session session, Guid zoneHash)
        {
            return new List<Net_ModelInfoBasic>(Models.Values).FindAll(m => m.ZoneHash == zoneHash && ModelsPlanet[m.ModelID] == session.Planet).ToArray();
        }

        /// <summary>
        /// Sends a new or changed model, as zone contents with model updates, to every viewer that has its zone loaded
        /// </summary>
        private void Models_Push(Net_ModelInfoBasic model)
        {
            NetworkPacket update = SceneEncoder.BuildResponse_ZoneContents(new NetResponse_ZoneContents
            {
                ZoneHash = model.ZoneHash, CacheOK = true, ModelUpdates = true, List_Models = new[] { model }, List_Avatars = new Net_AvatarRemote[0]
            });
            List<Session> loaded;
            lock (Lock) { loaded = Sessions.FindAll(s => s.Account != null && s.Planet == ModelsPlanet[model.ModelID] && s.LoadedZones.Contains(model.ZoneHash)); }
            foreach (Session other in loaded) { other.Send(update); }
        }

        /// <summary>
        /// Removes a model from its zone; every viewer on the planet is sent the delete reply, on which the viewer removes it
        /// </summary>
        private bool Models_Remove(Guid modelID)
        {
            PlanetServer planet;
            lock (Lock)
            {
                if (!Models.Remove(modelID)) { return false; }
                ModelsExtra.Remove(modelID);
                planet = ModelsPlanet[modelID];
                ModelsPlanet.Remove(modelID);
            }
            SendToPlanet(planet, BuildingEncoder.BuildResponse_Generic(Enum_Service.Building, (byte)Enum_PackBuilding.ModelDelete, new NetResponse_Generic(modelID, Enum_NetworkResponse.Success)));
            return true;
        }
    }
}
