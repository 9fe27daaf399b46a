/*
 * Runs in-world building for the viewer. Initialize subscribes to world packets for the Building
 * service, and Handle_WorldPacket sends each reply to a handler by packet type. Scene methods
 * build requests with PacketEncoder and send them to the planet. Each spawn waits in SpawnPending
 * under a random GUID that is also its wait-cursor token. OnSpawnModelLoaded sends the spawn
 * request, and the ModelSpawn reply removes and disposes the entry. Edit windows are found by form
 * name plus the model ID in "N" format. Initialize must run before PostLogin, which builds the
 * scale overlay's box.
 */
using System;  
using System.Collections.Generic;
using System.Threading;
using Galaxy.Common;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Network;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Building
{
    internal class Manager_Build : ManagerBase
    {
        /// <summary>
        /// Builds the outgoing building requests and decodes the replies read in the network
        /// handlers.
        /// </summary>
        internal readonly PEncoder_Building PacketEncoder;
        internal Controller_ModelMods ControllerMods     { get; private set; }

        /// <summary>
        /// The key is the random GUID from Scene_SpawnModel, which is also the ModelID in the
        /// request and the GenericID in the reply; every access is under a lock on the dictionary.
        /// </summary>
        private readonly Dictionary<Guid, SpawnModel> SpawnPending;             // List of models awaiting spawn network response / asset check
        internal DragOverlay_Position DragOverlay_Pos;
        internal DragOverlay_Scale DragOverlay_Scale;                           // Used for Edit Model Scale

        /// <summary>
        /// Holds the model ID from the last successful edit-info reply; Scene_ModelMerge merges
        /// into that model's edit window, and the field stays Guid.Empty until such a reply
        /// arrives.
        /// </summary>
        private Guid LastEditWindowID;

        internal Manager_Build()
        {
            SpawnPending            = new Dictionary<Guid,SpawnModel>();
            PacketEncoder           = new PEncoder_Building();
            ControllerMods          = new Controller_ModelMods();
            LastEditWindowID        = Guid.Empty;
        }

        internal override void Initialize()
        {
            Manager.Network.Subscribe_WorldPackets(Enum_Service.Building, Handle_WorldPacket);
            DragOverlay_Pos       = new DragOverlay_Position();
            DragOverlay_Scale     = new DragOverlay_Scale();
        }

        internal override void PostLogin()
        {
            // The scale overlay is created in Initialize, so this only works when Initialize has
            // already run.
            DragOverlay_Scale.BuildBox();
        }

        private void Handle_WorldPacket(NetworkPacket packet)
        {
            // Any packet type not listed below throws.
            switch ((Enum_PackBuilding) packet.PacketType)
            {
                case Enum_PackBuilding.ModelEditSend:
                    Network_ModelEditResponse(packet);
                    break;
                case Enum_PackBuilding.ModelSpawn:
                    Network_ModelSpawnResponse(packet);
                    break;
                case Enum_PackBuilding.ModelDelete:
                    Network_ModelDeleteResponse(packet);
                    break;
                case Enum_PackBuilding.ModelEditInfo:
                    Network_ExtraPropsResponse(packet);
                    break;
                case Enum_PackBuilding.ModelTake:
                    Network_ModelTakeResponse(packet);
                    break;
                default:
                    throw new Exception("Building Manager received unidentified message type: " + packet.PacketType);
            }
        }

        #region Scene Methods

        internal void Scene_ModelSelected(WorldModel model)
        {
            // Selected models and edit clones are skipped, so clicking them does not open another
            // edit form.
            if(model.IsSelected) return;
            if(model.IsEditClone) return;
            Form_ModelEdit editForm  = new Form_ModelEdit(model);
            Manager.GUI.Form_Open(editForm);
        }

        internal void Scene_EditModelClicked(MousePickResult result)
        {
            // The click reaches the model's edit form only if one is open for that model ID;
            // otherwise it is ignored.
            if (GetModelEditForm(result.Pick_Model.PropBasic.ModelID, out Form_ModelEdit editWindow))
            {
                editWindow.Event_ModelClicked(result.Pick_Mesh, result.Pick_Part, result.Pick_Triangle);
            }
        }

        internal void Scene_SpawnModel(QuadNode qNode, Guid inventoryID, Guid assetID, DVector3 vPosition, string modelName)
        {
            // This GUID is the pending-spawn key, the wait-cursor token and the ModelID sent to
            // the server, which echoes it back in the reply.
            Guid randomGUID     = Guid.NewGuid();
            Manager.GUI.Cursors.AddWaitCursorToken(randomGUID);

            // A quad zone is needed both to convert the absolute position into a zone-relative one
            // and to supply the zone hash for the request; without one the method throws.
            if (qNode.QuadZone != null)
            {
                // Calculated World Position
                Vector3 vWorldPos    = GalaxyMathHelper.AbsToZone(Manager.Scene.CurrentPlanet.PositionS, qNode.QuadZone.AnchorPos, vPosition);

                // Fetch Asset List To Check For Asset Completeness
                SpawnModel spawn    = new SpawnModel(randomGUID, inventoryID, assetID, OnSpawnModelLoaded) {BuildZone = qNode.QuadZone, WorldPosition = vWorldPos, ModelName = modelName};

                lock (SpawnPending)
                {
                    // The SpawnModel calls OnSpawnModelLoaded with this GUID once its asset check
                    // completes.
                    SpawnPending.Add(randomGUID, spawn);
                }
            }
            else
            {
                throw new Exception("Unable to spawn model at this time! Failed to find BuildZone!");
            }

        }

        /// <summary>
        /// Callback from SpawnModel: looks up the pending entry under lock and sends the spawn
        /// request; the entry stays pending until the ModelSpawn reply arrives.
        /// </summary>
        private void OnSpawnModelLoaded(Guid modelID, bool success)
        {
            SpawnModel spawnModel;
            lock (SpawnPending)
            {
                spawnModel    = SpawnPending[modelID];
            }


            // Send Network Packet
            NetRequest_ModelSpawn request = new NetRequest_ModelSpawn() { ModelID = spawnModel.ModelID, ModelName = spawnModel.ModelName, InventoryID = spawnModel.InventoryID, AssetID = spawnModel.AssetID, ZoneHash = spawnModel.BuildZone.ZoneHash, ScenePosition = spawnModel.WorldPosition, GroupID = Guid.Empty};
            Manager.Network.Planet_Send(PacketEncoder.BuildRequest_ModelSpawn(request), false);
        }

        internal void Scene_DeleteModel(WorldModel model)
        {
            NetRequest_ModelDelete request = new NetRequest_ModelDelete() {ModelID = model.PropBasic.ModelID, ZoneHash = model.PropBasic.ZoneHash};
            Manager.Network.Planet_Send(PacketEncoder.BuildRequest_ModelDelete(request), false);
        }

        internal void Scene_TakeModelToInventory(WorldModel model, bool removeFromWorld)
        {
            // Determine Modifiers to tell server whether or not this model can be attached to an avatar
            bool isAttachable   = model.Asset_Model.GetModifiers.ContainsKey((int)ModelMod_Types.AvatarAttach);

            NetRequest_ModelTake request = new NetRequest_ModelTake() { ModelID = model.PropBasic.ModelID, ZoneHash = model.PropBasic.ZoneHash, RemoveFromScene = removeFromWorld, IsAttachable = isAttachable};
            Manager.Network.Planet_Send(PacketEncoder.BuildRequest_ModelTake(request), false);
        }

        /// <summary>
        /// Returns true only when an edit form is open for the model and the material was handed to
        /// it, so the caller knows whether the drop was used.
        /// </summary>
        internal bool Scene_DropMaterial(InventoryItem inventory, WorldModel model, BaseMeshPart part)
        {
            if (GetModelEditForm(model.PropBasic.ModelID, out Form_ModelEdit editWindow))
            {
                editWindow.UpdateMaterial(part, inventory);
                return true;
            }
            return false;
        }

        internal void Scene_ModelMerge(WorldModel model)
        {
            // Merges into the window for the model from the last successful edit-info reply; does
            // nothing if that window is no longer open.
            if(! GetModelEditForm(LastEditWindowID, out Form_ModelEdit editWindow)){return;}
            editWindow.Editor.Model_Merge(model);
        }

        internal void Scene_ShowSeedInfo(WorldModel model)
        {
            Form_ErrorSeedInfo errorForm = new Form_ErrorSeedInfo(model);
            Manager.GUI.Form_Open(errorForm);
        }

        #endregion

        #region Network Events

        private void Network_ModelEditResponse(NetworkPacket packet)
        {
            NetResponse_Generic response  = PacketEncoder.ReadResponse_Generic(packet);

            // A failure shows a note, but the edit form for the returned ID is closed in both
            // cases.
            if (response.ResultCode != Enum_NetworkResponse.Success)
            {
                string strMessage = "Unable to edit model: Failed " + response.ResultCode;
                Manager.GUI.PopNotes.Create(strMessage, UIGlobals.UITheme.ClipManager.ico_model);
            }

            if (GetModelEditForm(response.GenericID, out Form_ModelEdit editWindow))
            {
                editWindow.Window_CloseRequest(null);
            }
        }

        private void Network_ModelSpawnResponse(NetworkPacket packet)
        {
            NetResponse_Generic response = PacketEncoder.ReadResponse_Generic(packet);

            if (response.ResultCode != Enum_NetworkResponse.Success)
            {
                string strMessage = "Unable to spawn model: Failed " + response.ResultCode;
                Manager.GUI.PopNotes.Create(strMessage, UIGlobals.UITheme.ClipManager.ico_model);
            }

            SpawnModel spawnModel;
            lock (SpawnPending)
            {
                // Dictionary.Remove with an out value sets spawnModel to null when the ID is not
                // pending, hence the null check below.
                SpawnPending.Remove(response.GenericID, out spawnModel);
            }

            if (spawnModel != null)
            {
                Thread.Sleep(100);
                spawnModel.Dispose();
            }
            
            // The cursor token is removed even on failure or when no pending entry was found.
            Manager.GUI.Cursors.RemoveWaitCursorToken(response.GenericID);
        }

        private void Network_ModelDeleteResponse(NetworkPacket packet)
        {
            NetResponse_Generic response = PacketEncoder.ReadResponse_Generic(packet);

            if (response.ResultCode == Enum_NetworkResponse.Success)
            {
                // Removing the model is queued to the loop update instead of being done inside the
                // packet handler.
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Manager.Scene.CurrentPlanet.Models_RemoveModel, response.GenericID));
            }
            else
            {
                string strMessage = "Unable to delete model: Failed " + response.ResultCode;
                Manager.GUI.PopNotes.Create(strMessage, UIGlobals.UITheme.ClipManager.ico_model);
            }
        }

        private void Network_ModelTakeResponse(NetworkPacket packet)
        {
            NetResponse_Generic response = PacketEncoder.ReadResponse_Generic(packet);

            if (response.ResultCode == Enum_NetworkResponse.Success)
            {
                Manager.GUI.PopNotes.Create("Model was added to inventory", UIGlobals.UITheme.ClipManager.ico_lrg_model);
            }
            else
            {
                string strMessage = "Unable to take model: Failed " + response.ResultCode;
                Manager.GUI.PopNotes.Create(strMessage, UIGlobals.UITheme.ClipManager.ico_lrg_model);
            }
        }

        private void Network_ExtraPropsResponse(NetworkPacket packet)
        {
            NetResponse_ModelEditWindow response = PacketEncoder.ReadResponse_ModelEditWindow(packet);
            // Decodes the packet, then queues the overload below to run later from the task
            // queue's loop update, passing the response as PassObject.
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Network_ExtraPropsResponse, response));
        }

        private void Network_ExtraPropsResponse(BaseTaskEventArgs e)
        {
            NetResponse_ModelEditWindow response = e.PassObject as NetResponse_ModelEditWindow;

            // The form name follows the same pattern as GetModelEditForm: the form name followed
            // by the model ID in 32-digit "N" format.
            Form_ModelEdit editWindow = Manager.GUI.Form_GetInstance($"{Form_ModelEdit.form_name}{response.InfoExtra.ModelID:N}") as Form_ModelEdit;

            if (response.ResultCode == Enum_NetworkResponse.Success)
            {
                LastEditWindowID            = response.InfoExtra.ModelID;

                if (editWindow != null)
                {
                    editWindow.Event_ExtraProps(response.InfoExtra);
                }
                else if(Manager.GUI.Form_GetInstance($"{Form_ErrorSeedInfo.form_name}{response.InfoExtra.ModelID:N}") is Form_ErrorSeedInfo errorForm)
                {
                    errorForm.Event_ExtraProps(response.InfoExtra);
                }
            }
            else
            {
                // On failure any open edit form for the model is closed; a ModelLocked result gets
                // its own message, and every other code gets a generic one.
                editWindow?.Window_CloseRequest(null);

                string strMessage = response.ResultCode == Enum_NetworkResponse.ModelLocked ? "The model is being edited by another user, please try again later" : "Unable to display model edit window";
                Manager.GUI.PopNotes.Create(strMessage, UIGlobals.UITheme.ClipManager.ico_lrg_model);
            }
        }

        internal void ModelEdit_CloseWindow(Net_ModelInfoBasic basicInfo)
        {
            // Only the model's owner sends the edit-stop query; for other users closing the window
            // sends nothing.
            if (basicInfo.ModelOwner != Manager.Users.GetUserAccount.UserID) return;

            Manager.Network.Planet_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.Building, (byte)Enum_PackBuilding.Query_ModelEditStop, new NetRequest_Generic(basicInfo.ModelID)), false);
        }

        internal void ModelEdit_StoreProps(WorldModel model, bool updateExtra)
        {
            // Both basic and extra properties are sent in one request.
            NetRequest_ModelEdit request = new NetRequest_ModelEdit() {InfoBasic = model.PropBasic, InfoExtra = model.PropExtra};
            Manager.Network.Planet_Send(PacketEncoder.BuildRequest_ModelEdit(request), false);
        }

        #endregion

        #region Utilities

        private static bool GetModelEditForm(Guid modelID, out Form_ModelEdit editWindow)
        {
            // Returns false when no window with that name is open or when the window found is not
            // a Form_ModelEdit.
            editWindow      = Manager.GUI.Form_GetInstance(Form_ModelEdit.form_name + modelID.ToString("N")) as Form_ModelEdit;
            return editWindow != null;
        }
        #endregion

        internal override void ManagerShutdown()
        {
            // Disposes the overlays created in Initialize.
            DragOverlay_Pos.Dispose();
            DragOverlay_Scale.Dispose();
        }
    }
}
