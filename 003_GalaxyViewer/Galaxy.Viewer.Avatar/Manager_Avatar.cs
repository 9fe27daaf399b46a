/*
 * Keeps the local player's worn appearance (skin, eyes, layered clothing and model attachments) in
 * step with the universe server and the avatar's baked textures. At login, a FullAppearance
 * request fills SkinInvID, EyeInvID, ClothingLayers, Attachments and SceneAppearance. PostLogin
 * then builds PlayerAvatar and loads that state into the texture baker. Wear and remove actions
 * build a desired set, and RequestFullAppearanceUpdate compares it with the stored dictionaries,
 * marks entries RequestAdd, RequestUpdate or RequestRemove and sends one edit request;
 * Universe_FullAppearanceUpdated settles each entry from the per-item results and starts baking.
 * Finished bakes are uploaded, their asset IDs go back to the server as a basic appearance update,
 * and the reply to that update rebuilds or retextures PlayerAvatar and pushes SceneAppearance to
 * the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Chat;
using static Galaxy.Viewer.GUI.UIGlobals;
using Galaxy.Viewer.Utils;
using Galaxy.Viewer.Network;


namespace Galaxy.Viewer.Avatar
{
    /// <summary>
    /// Initialize registers the packet, gatekeeper and console handlers. PostLogin reads
    /// SceneAppearance directly, so it depends on the FullAppearance reply having been handled
    /// first.
    /// </summary>
    class Manager_Avatar : ManagerBase
    {
        /// <summary>
        /// Builds every outgoing avatar request and parses the universe's replies for this manager.
        /// </summary>
        private readonly PEncoder_Avatar PacketEncoder;

        /// <summary>
        /// Null until PostLogin. It is replaced rather than edited when an accepted basic
        /// appearance carries a different model.
        /// </summary>
        internal AvatarPlayer PlayerAvatar;
        /// <summary>
        /// Attachments keyed by attachment inventory ID. Entries are added before the server
        /// confirms them and carry their request state in WearState until
        /// Universe_FullAppearanceUpdated settles them.
        /// </summary>
        internal Dictionary<Guid, Net_AttachmentData> Attachments;
        /// <summary>
        /// Clothing layers keyed by InventoryID, including layers awaiting a server reply.
        /// LayerSort counts from 1 within each ClothType, as GetNextLayerSort assigns it.
        /// </summary>
        private readonly Dictionary<Guid, Net_ClothingLayer> ClothingLayers;

        /// <summary>
        /// Attachment requests whose model asset is still loading, keyed by inventory item ID.
        /// Attachment_RequestAdd checks this so a repeated request during loading is rejected.
        /// </summary>
        private readonly Dictionary<Guid, PendingAttachment> PendingAttachments;

        /// <summary>
        /// Inventory IDs of the single worn skin and eye items. They are kept outside
        /// ClothingLayers, so IsInventoryWorn checks them separately.
        /// </summary>
        Guid SkinInvID, EyeInvID;
        /// <summary>
        /// Model ID, four bake IDs and an attachment array handed to the scene. Its Attachments
        /// array is a snapshot and is reassigned from Attachments after changes.
        /// </summary>
        internal Net_SceneAppearance SceneAppearance;

        readonly Controller_TextureBakes TextureBaker;
        /// <summary>
        /// Wait-cursor token taken when an appearance change starts and released in
        /// Universe_BasicAppearanceUpdated after the server accepts the new bakes.
        /// </summary>
        Guid WaitToken_Baking;

        internal Manager_Avatar ()
            : base()
        {
            PacketEncoder = new PEncoder_Avatar();
            Attachments = new Dictionary<Guid, Net_AttachmentData>();
            PendingAttachments = new Dictionary<Guid, PendingAttachment>();
            ClothingLayers = new Dictionary<Guid, Net_ClothingLayer>();

            // The two callbacks let the baker hand control back here when bakes are ready and when
            // their upload has finished.
            TextureBaker = new Controller_TextureBakes(OnBakedTexturesReady, OnBakedTexturesUploaded);
        }

        internal override void Initialize()
        {
            // Every AvatarSystem packet from the universe is routed to Handle_UniversePacket.
            Manager.Network.Subscribe_UniversePackets(Enum_Service.AvatarSystem, Handle_UniversePacket);
            // Puts the login-time appearance request into the gatekeeper's DRS_Universe sequence.
            // Universe_ReturnFullAppearance reports back with UniverseDRS_TaskComplete.
            Manager.Gatekeeper.DRS_Universe.Subscribe(1, Enum_DRSOrder.RunLast, Universe_DRSRequest);

            // The handler reads PlayerAvatar, so the command only works after PostLogin.
            Manager.Chat.Command_Add("list avatar bones", Console_WriteBoneListToFile);
        }

        /// <summary>
        /// Asks for the logged-in user's full appearance. The reply arrives as a FullAppearance
        /// packet and is handled by Universe_ReturnFullAppearance.
        /// </summary>
        private void Universe_DRSRequest()
        {
            NetRequest_Generic req = new NetRequest_Generic(Manager.Users.GetUserAccount.UserID);
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.AvatarSystem,
                (byte)Enum_AvatarPacket.FullAppearance, req));
        }


        /// <summary>
        /// Builds the avatar from SceneAppearance and loads skin, eye and clothing into the baker.
        /// RebakeRequiredAll receives true only when BakeHead is Guid.Empty, which is the value
        /// DebugRebakeAll always passes.
        /// </summary>
        internal override void PostLogin()
        {
            PlayerAvatar = new AvatarPlayer(this.SceneAppearance);
            TextureBaker.ApplyAppearance(this.SkinInvID, this.EyeInvID, this.ClothingLayers);
            TextureBaker.RebakeRequiredAll(SceneAppearance.BakeHead == Guid.Empty);
        }



        /// <summary>
        /// UploadBasicAppearance answers the bake update sent by OnBakedTexturesUploaded, and
        /// UploadEditAppearance answers the edit request sent by RequestFullAppearanceUpdate. Any
        /// other packet type throws an Exception naming the type.
        /// </summary>
        private void Handle_UniversePacket(NetworkPacket packet)
        {
            switch ((Enum_AvatarPacket)packet.PacketType)
            {
                case Enum_AvatarPacket.FullAppearance:
                    Universe_ReturnFullAppearance(packet);
                    break;

                case Enum_AvatarPacket.UploadBasicAppearance:
                    Universe_BasicAppearanceUpdated();
                    break;

                case Enum_AvatarPacket.UploadEditAppearance:
                    Universe_FullAppearanceUpdated(packet);
                    break;

                default:
                    throw new Exception("Avatar Manager received unidentified message type: " + packet.PacketType.ToString());
            }
        }

        /// <summary>
        /// Adds rough pick hits for the player's own avatar only in AvatarChase camera mode; in
        /// other modes the list is left unchanged. Any body hit is added before the attachment
        /// hits.
        /// </summary>
        internal void GetPlayerMousePicks_Rough(ref List<MousePickResult> lstResults)
        {
            if (Manager.Cameras.CameraMode == Enum_CameraMode.AvatarChase)
            {
                MousePickResult res;
                if (this.PlayerAvatar.TestMousePick_Rough(out res))
                {
                    lstResults.Add(res);
                }

                PlayerAvatar.AttachmentTestMousePick_Rough(ref lstResults);
            }
        }




        #region WEARABLE INVENTORY MANIPULATION


        #region ADD AND REMOVE ATTACHMENTS

        /// <summary>
        /// Nothing is sent to the server yet. A PendingAttachment is recorded and the model asset
        /// is requested, and Attachment_RequestReady continues once that asset loads.
        /// </summary>
        internal void Attachment_RequestAdd(Guid itemID)
        {
            InventoryItem invItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(itemID);

            // Rejects items already worn or still waiting for their model, so one item never has
            // two add requests in flight.
            if (this.Attachments.ContainsKey(itemID) || PendingAttachments.ContainsKey(itemID))
            {
                Manager.GUI.PopNotes.Create("Already wearing " + invItem.Name, UITheme.ClipManager.ico_lrg_model);
                return;
            }

            // Only inventory items with the Attachment flag set may be worn as attachments.
            if (invItem.Flags.Attachment == false)
            {
                Manager.GUI.PopNotes.Create("Unable to wear " + invItem.Name + "\nAttachment modifier not set",
                    UITheme.ClipManager.ico_lrg_modifiers);
                return;
            }

            PendingAttachment pending = new PendingAttachment();
            pending.AttachmentRequest = new Net_AttachmentData()
            {
                AttachmentID = itemID,
                WearState = Enum_WearState.RequestAdd
            };
            PendingAttachments.Add(itemID, pending);

            // The model asset holds the attach point, so wait for it before requesting the update
            pending.AttachmentModel = Manager.Assets.GetAsset<Asset_Model>(invItem.AssetID, Attachment_RequestReady);
        }

        /// <summary>
        /// Asset-load callback for Attachment_RequestAdd. It finds the pending entry whose model
        /// asset ID equals the finished task ID, copies that model's AvatarAttach point, offset,
        /// rotation and scale into the request, and sends it. A model without that modifier is
        /// dropped from the pending list with no request and no notification. At most one pending
        /// entry is handled per call.
        /// </summary>
        private void Attachment_RequestReady(BaseTaskEventArgs e)
        {
            Guid readyID = Guid.Empty;

            foreach (PendingAttachment pending in PendingAttachments.Values)
            {
                if (pending.AttachmentModel.GetAssetID != e.TaskID)
                    continue;
                // Without an AvatarAttach modifier there is no attach point to send, so the entry
                // is simply discarded.
                if (pending.AttachmentModel.GetModifiers.ContainsKey((int)ModelMod_Types.AvatarAttach) == false)
                {
                    readyID = pending.AttachmentRequest.AttachmentID;
                    break;
                }

                ModSub_AvatarAttach attachMod = pending.AttachmentModel.GetModifiers[(int)ModelMod_Types.AvatarAttach] as ModSub_AvatarAttach;
                pending.AttachmentRequest.AttachPoint = attachMod.AttachPoint;
                pending.AttachmentRequest.Offset = attachMod.AttachOffset;
                pending.AttachmentRequest.Rotation = attachMod.AttachRotation;
                pending.AttachmentRequest.Scale = attachMod.AttachScale;

                // Attachments are passed as a delta: RequestFullAppearanceUpdate looks only at the
                // entries listed here, and the null clothing argument leaves ClothingLayers
                // untouched.
                Dictionary<Guid, Net_AttachmentData> updatedAttachments = new Dictionary<Guid, Net_AttachmentData>();
                updatedAttachments.Add(pending.AttachmentRequest.AttachmentID, pending.AttachmentRequest);

                // Request update
                RequestFullAppearanceUpdate(null, updatedAttachments);

                readyID = pending.AttachmentRequest.AttachmentID;
                break;
            }

            // Removal waits until after the loop because a Dictionary cannot be changed while its
            // Values are being enumerated.
            if (PendingAttachments.ContainsKey(readyID))
            {
                PendingAttachments.Remove(readyID);
            }
        }

        /// <summary>
        /// Sends a detach request using the Detach point and RequestRemove.
        /// RequestFullAppearanceUpdate replaces the stored entry with this one, and the entry
        /// leaves Attachments only when Universe_FullAppearanceUpdated receives the result.
        /// </summary>
        internal void Attachment_RequestRemove(AvatarAttachment pickAttachment)
        {
            if (this.Attachments.ContainsKey(pickAttachment.Data.AttachmentID) == false)
            {
                Manager.GUI.PopNotes.Create("Not wearing item", UITheme.ClipManager.ico_lrg_model);
                return;
            }

            Dictionary<Guid, Net_AttachmentData> updatedAttachments = new Dictionary<Guid, Net_AttachmentData>();

            Net_AttachmentData removeAttachment = new Net_AttachmentData()
            {
                AttachmentID = pickAttachment.Data.AttachmentID,
                AttachPoint = (byte)Enum_AttachPoint.Detach,
                WearState = Enum_WearState.RequestRemove
            };

            updatedAttachments.Add(removeAttachment.AttachmentID, removeAttachment);
            RequestFullAppearanceUpdate(null, updatedAttachments);
        }

        #endregion


        /// <summary>
        /// Inventory interface calls this when user wants to wear or take off inventory item
        /// </summary>
        /// <param name="invItem"></param>
        internal void Wearable_ActivateFromInventory (InventoryItem invItem)
        {
            // While the appearance editor is open it takes every inventory activation, so none of
            // the direct wear paths below run.
            Form_AppearanceEditor appEditor = Manager.GUI.Form_GetInstance(Form_AppearanceEditor.form_name)
                as Form_AppearanceEditor;
            
            if (appEditor != null)
            {
                appEditor.InterceptFromInventory(invItem);
                return;
            }

            // Eyes and skin are single slots that are swapped on the client; models become
            // attachments; other clothing types toggle between add and remove based on IsWorn.
            // Types matching none of these are ignored.
            if (invItem.InvType == Enum_AssetType.ClothingEye)
            {
                Clothing_ChangeEye(invItem);
                return;
            }

            if (invItem.InvType == Enum_AssetType.AvatarSkin)
            {
                Clothing_ChangeSkin(invItem);
                return;
            }

            if (invItem.InvType == Enum_AssetType.Model)
            {
                Attachment_RequestAdd(invItem.InvID);
                return;
            }

            if (InventoryItem.IsClothing(invItem.InvType))
            {
                if (invItem.IsWorn == true)
                {
                    Clothing_RequestRemove(invItem);
                }
                else
                {
                    Clothing_RequestAdd(invItem);
                }

                return;
            }
        }

        
        #region ADD AND REMOVE CLOTHING

        /// <summary>
        /// Builds the complete desired clothing set: a copy of the current layers plus the new item
        /// on top of its type's stack. Example: with ClothingUpper layers at sorts 1 and 2, the new
        /// upper layer gets sort 3.
        /// </summary>
        private void Clothing_RequestAdd(InventoryItem invItem)
        {
            if (this.ClothingLayers.ContainsKey(invItem.ItemID))
            {
                Manager.GUI.PopNotes.Create("Already wearing " + invItem.Name, GetLargeIconClip(invItem.InvType));
                return;
            }

            // The copy keeps the stored layers unchanged until RequestFullAppearanceUpdate
            // compares them with this set.
            Dictionary<Guid, Net_ClothingLayer> updatedClothing = GetClothingListClone();

            Net_ClothingLayer addingClothing = new Net_ClothingLayer()
            {
                InventoryID = invItem.InvID,
                ClothType = invItem.InvType,
                LayerSort = GetNextLayerSort(updatedClothing, invItem.InvType)
            };
            
            updatedClothing.Add(addingClothing.InventoryID, addingClothing);

            // Request update
            RequestFullAppearanceUpdate(updatedClothing, null);
        }

        /// <summary>
        /// The inventory item will affect a layer ID associated with a wearable clothing item
        /// </summary>
        /// <param name="invItem"></param>
        private void Clothing_RequestRemove(InventoryItem invItem)
        {
            if (this.ClothingLayers.ContainsKey(invItem.InvID) == false)
            {
                Manager.GUI.PopNotes.Create("Not wearing item", UITheme.ClipManager.ico_lrg_skin);
                return;
            }

            Dictionary<Guid, Net_ClothingLayer> updatedClothing = GetClothingListClone();

            // This is the copied entry, so the sort shifting below never touches the stored
            // layers.
            Net_ClothingLayer removeClothing = updatedClothing[invItem.InvID];
            
            // Closes the gap left by the removed layer within its own type. Example: upper layers
            // at 1, 2 and 3, removing sort 2, moves 3 down to 2 and leaves 1; other types keep
            // their numbers. The removed layer is skipped by the less-or-equal test.
            foreach (Net_ClothingLayer cloth in updatedClothing.Values.OrderBy(x => x.LayerSort))
            {
                if (cloth.ClothType != invItem.InvType)
                    continue;
                if (cloth.LayerSort <= removeClothing.LayerSort)
                    continue;

                cloth.LayerSort = Convert.ToByte(cloth.LayerSort - 1);
            }

            // Omitting the item makes RequestFullAppearanceUpdate mark the stored layer
            // RequestRemove, and the shifted layers go out as RequestUpdate entries in the same
            // request.
            updatedClothing.Remove(invItem.InvID);
            RequestFullAppearanceUpdate(updatedClothing, null);
        }

        #endregion





        /// <summary>
        /// Swaps the eye slot on the client. Wear flags and baker layers change at once and no edit
        /// request is sent; the new EyeInvID reaches the server only in the basic appearance update
        /// built by OnBakedTexturesUploaded. Unlike RequestFullAppearanceUpdate, this passes true
        /// to AddInventoryItem and does not call StartBaking.
        /// </summary>
        private void Clothing_ChangeEye(InventoryItem inventory)
        {
            if (EyeInvID == inventory.ItemID)
            {
                Manager.GUI.PopNotes.Create("Already wearing " + inventory.Name,
                    GetLargeIconClip(inventory.InvType));
                return;
            }

            Manager.GUI.PopNotes.Create(string.Format("Wearing {0}", inventory.Name),
                 GetLargeIconClip(inventory.InvType));
            // The cursor stays busy until Universe_BasicAppearanceUpdated removes the stored
            // token.
            WaitToken_Baking = Manager.GUI.Cursors.AddWaitCursorToken();

            Manager.Inventory.UpdateInventoryWearState(EyeInvID, false);
            Manager.Inventory.UpdateInventoryWearState(inventory, true);
            // The old eye leaves the baker before EyeInvID is overwritten, because the old ID is
            // needed for that removal.
            this.TextureBaker.RemoveInventoryItem(EyeInvID, false);

            this.EyeInvID = inventory.ItemID;
            this.TextureBaker.AddInventoryItem(inventory, true, 0);
        }

        /// <summary>
        /// Same flow as Clothing_ChangeEye, applied to the skin slot and SkinInvID.
        /// </summary>
        private void Clothing_ChangeSkin(InventoryItem inventory)
        {
            if (SkinInvID == inventory.ItemID)
            {
                Manager.GUI.PopNotes.Create("Already wearing " + inventory.Name,
                    GetLargeIconClip(inventory.InvType));
                return;
            }

            Manager.GUI.PopNotes.Create(string.Format("Wearing {0}", inventory.Name),
                 GetLargeIconClip(inventory.InvType));
            WaitToken_Baking = Manager.GUI.Cursors.AddWaitCursorToken();

            Manager.Inventory.UpdateInventoryWearState(SkinInvID, false);
            Manager.Inventory.UpdateInventoryWearState(inventory, true);
            this.TextureBaker.RemoveInventoryItem(SkinInvID, false);

            this.SkinInvID = inventory.ItemID;
            this.TextureBaker.AddInventoryItem(inventory, true, 0);
        }

        #endregion


        #region UNIVERSE RESPONSES

        /// <summary>
        /// Fills local state from the login-time FullAppearance reply. Dictionary.Add throws on a
        /// repeated ID, so ClothingLayers and Attachments must start empty, as the constructor
        /// leaves them.
        /// </summary>
        private void Universe_ReturnFullAppearance(NetworkPacket packet)
        {
            NetResponse_GetFullAppearance decode = PacketEncoder.ReadResponse_GetFullAppearance(packet);

            SkinInvID = decode.SkinInvID;
            EyeInvID = decode.EyeInvID;
            Manager.Inventory.UpdateInventoryWearState(SkinInvID, true);
            Manager.Inventory.UpdateInventoryWearState(EyeInvID, true);

            this.SceneAppearance = new Net_SceneAppearance()
            {
                Model = decode.ModelID,
                BakeHead = decode.BakedHead,
                BakeEye = decode.BakedEye,
                BakeUpper = decode.BakedUpper,
                BakeLower = decode.BakedLower
            };

            // ClothType and AssetID come from the local inventory item, so GetInventoryEntity must
            // find every worn ID. GetNextLayerSort and Clothing_RequestRemove group layers by this
            // ClothType.
            foreach (Net_ClothingLayer cloth in decode.ClothingLayers)
            {
                this.ClothingLayers.Add(cloth.InventoryID, cloth);
                Manager.Inventory.UpdateInventoryWearState(cloth.InventoryID, true);

                InventoryItem invItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(cloth.InventoryID);
                cloth.ClothType = invItem.InvType;
            }

            foreach (Net_AttachmentData attach in decode.Attachments)
            {
                this.Attachments.Add(attach.AttachmentID, attach);
                Manager.Inventory.UpdateInventoryWearState(attach.AttachmentID, true);
                
                InventoryItem invItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(attach.AttachmentID);
                attach.AssetID = invItem.AssetID;
            }

            // SceneAppearance holds an array snapshot, so it is assigned once all attachments are
            // in the dictionary.
            SceneAppearance.Attachments = Attachments.Values.ToArray();
            // Reports success so the gatekeeper's DRS_Universe sequence can continue.
            Manager.Gatekeeper.UniverseDRS_TaskComplete(true, string.Empty);
        }

        #endregion





        #region REQUESTING AND RECEIVING CLOTHING/ATTACHMENT UPDATE

        /// <summary>
        /// Passes the current model, skin and eye, so only the two dictionaries can produce a
        /// change. Either argument may be null to leave that side alone.
        /// </summary>
        internal void RequestFullAppearanceUpdate(Dictionary<Guid, Net_ClothingLayer> updatedClothing,
            Dictionary<Guid, Net_AttachmentData> updatedAttachments)
        {
            RequestFullAppearanceUpdate(SceneAppearance.Model, SkinInvID, EyeInvID, updatedClothing, updatedAttachments);
        }

        /// <summary>
        /// Applies model, skin and eye changes locally and turns clothing and attachment changes
        /// into one edit request. updatedClothing is the full desired set of layers;
        /// updatedAttachments lists only the attachments to change. When something is sent, baking
        /// waits for the server's reply; when only model, skin or eye changed, baking starts at
        /// once; when nothing differs, the call does nothing.
        /// </summary>
        internal void RequestFullAppearanceUpdate(Guid avNewModel, Guid skinNewInvID, Guid eyeNewInvId,
            Dictionary<Guid, Net_ClothingLayer> updatedClothing,
            Dictionary<Guid, Net_AttachmentData> updatedAttachments)
        {
            bool bakeUpdated = false;

            if (this.SceneAppearance.Model != avNewModel)
            {
                this.SceneAppearance.Model = avNewModel;
                bakeUpdated = true;
            }

            // A skin or eye ID not found in inventory is ignored, and the current item stays worn.
            if (SkinInvID != skinNewInvID)
            {
                InventoryItem skinItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(skinNewInvID);

                if (skinItem != null)
                {
                    // Wear flags and baker layers move from the old item to the new one before
                    // SkinInvID is replaced, because both need the old ID.
                    Manager.Inventory.UpdateInventoryWearState(SkinInvID, false);
                    Manager.Inventory.UpdateInventoryWearState(skinNewInvID, true);
                    this.TextureBaker.RemoveInventoryItem(SkinInvID, false);
                    this.TextureBaker.AddInventoryItem(skinItem, false, 0);
                    SkinInvID = skinNewInvID;
                    bakeUpdated = true;
                }
            }

            if (EyeInvID != eyeNewInvId)
            {
                InventoryItem eyeItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(eyeNewInvId);

                if (eyeItem != null)
                {
                    Manager.Inventory.UpdateInventoryWearState(EyeInvID, false);
                    Manager.Inventory.UpdateInventoryWearState(eyeNewInvId, true);
                    this.TextureBaker.RemoveInventoryItem(EyeInvID, false);
                    this.TextureBaker.AddInventoryItem(eyeItem, false, 0);
                    EyeInvID = eyeNewInvId;
                    bakeUpdated = true;
                }
            }
            
            // The request is filled with the stored objects themselves, so each WearState set
            // below is what Universe_FullAppearanceUpdated later reads back from the dictionaries.
            NetRequest_EditAppearance request = new NetRequest_EditAppearance();

            if (updatedClothing != null)
            {
                // Stored layers missing from the desired set become RequestRemove with LayerSort
                // 0. Layers whose sort differs take the new sort and become RequestUpdate.
                // Unchanged layers are not sent. All of this is changed in place before the server
                // answers.
                foreach (var clothPair in this.ClothingLayers)
                {
                    if (updatedClothing.ContainsKey(clothPair.Key) == false)
                    {
                        // Item is to be removed
                        clothPair.Value.LayerSort = 0;    
                        clothPair.Value.WearState = Enum_WearState.RequestRemove;
                        request.ClothingLayers.Add(clothPair.Key, clothPair.Value);
                        continue;
                    }
                    else
                    {
                        // Already wearing clothing, check if the layer sort changed
                        if (clothPair.Value.LayerSort != updatedClothing[clothPair.Key].LayerSort)
                        {
                            clothPair.Value.LayerSort = updatedClothing[clothPair.Key].LayerSort;
                            clothPair.Value.WearState = Enum_WearState.RequestUpdate;
                            request.ClothingLayers.Add(clothPair.Key, clothPair.Value);
                        }
                    }
                }

                // New layers join ClothingLayers as RequestAdd right away, so IsInventoryWorn and
                // the duplicate checks already see them while the request is pending.
                foreach (var clothPair in updatedClothing)
                {
                    if (this.ClothingLayers.ContainsKey(clothPair.Key) == false)
                    {
                        this.ClothingLayers.Add(clothPair.Key, clothPair.Value);
                        clothPair.Value.WearState = Enum_WearState.RequestAdd;
                        request.ClothingLayers.Add(clothPair.Key, clothPair.Value);
                    }
                }
            }

            if (updatedAttachments != null)
            {
                // Scan updated attachments, send the attachments that were altered
                foreach (var attachPair in updatedAttachments)
                {
                    // Unknown attachments are added as RequestAdd whatever state they arrived
                    // with. Known ones are sent only when marked RequestUpdate or RequestRemove,
                    // and then replace the stored entry; any other state is skipped.
                    if (this.Attachments.ContainsKey(attachPair.Key) == false)
                    {
                        attachPair.Value.WearState = Enum_WearState.RequestAdd;
                        this.Attachments.Add(attachPair.Key, attachPair.Value);
                        request.Attachments.Add(attachPair.Key, attachPair.Value);
                        continue;
                    }

                    // if matching wear state, dont bother updating
                    if (attachPair.Value.WearState != Enum_WearState.RequestUpdate &&
                        attachPair.Value.WearState != Enum_WearState.RequestRemove)
                    {
                        continue;
                    }

                    this.Attachments[attachPair.Key] = attachPair.Value;
                    request.Attachments.Add(attachPair.Key, attachPair.Value);
                }
            }

            // bakeUpdated is not checked on this path; the StartBaking call at the end of
            // Universe_FullAppearanceUpdated is what follows the send.
            if (request.ClothingLayers.Count > 0 || request.Attachments.Count > 0)
            {
                // Clothing has to be updated on the universe before an updated bake can be fulfilled
                WaitToken_Baking = Manager.GUI.Cursors.AddWaitCursorToken();
                Manager.Network.Universe_Send(this.PacketEncoder.BuildRequest_EditAppearance(request));
                return;
            }

            if (bakeUpdated == true)
            {
                // If clothing items were not updated, we can apply a bake right now
                WaitToken_Baking = Manager.GUI.Cursors.AddWaitCursorToken();
                TextureBaker.StartBaking();
                return;
            }
        }

        /// <summary>
        /// Settles every entry named in the server's result pairs, which map an inventory ID to a
        /// success flag. IDs unknown to inventory, or found in neither ClothingLayers nor
        /// Attachments, are skipped. Baking starts once after all results, whatever they were.
        /// </summary>
        private void Universe_FullAppearanceUpdated(NetworkPacket packet)
        {
            // Examine how the response from universe is affected
            // Update the layer wearstate to normal so the update is applied to the avatar model
            // Create notifications to inform User how their avatar customization has changed

            foreach (var result in PacketEncoder.ReadResponse_GenericRefSuccessPairs(packet).ResultPairs)
            {
                InventoryItem invItem = Manager.Inventory
                    .GetInventoryEntity<InventoryItem>(result.Key);

                if (invItem == null)
                    continue;

                #region CLOTHING LAYERS
                // On success a RequestRemove layer leaves ClothingLayers and the baker, a
                // RequestAdd layer becomes Wearing and joins the baker at its LayerSort, and a
                // RequestUpdate layer becomes Wearing with its new sort passed to MarkUpdated.
                if (this.ClothingLayers.ContainsKey(result.Key) == true)
                {
                    Net_ClothingLayer cloth = ClothingLayers[result.Key];

                    if (result.Value == true)
                    {
                        // Appearance edit succeeded
                        if (cloth.WearState == Enum_WearState.RequestRemove)
                        {
                            // We wanted to remove item from clothing layers
                            ClothingLayers.Remove(result.Key);
                            Manager.Inventory.UpdateInventoryWearState(invItem, false);
                            TextureBaker.RemoveInventoryItem(invItem.InvID, false);
                        }
                        else if (cloth.WearState == Enum_WearState.RequestAdd)
                        {
                            // We wanted to add item to clothing layers
                            Manager.GUI.PopNotes.Create(string.Format("Wearing {0}", invItem.Name),
                                GetLargeIconClip(invItem.InvType));
                            Manager.Inventory.UpdateInventoryWearState(invItem, true);
                            cloth.WearState = Enum_WearState.Wearing;
                            TextureBaker.AddInventoryItem(invItem, false, cloth.LayerSort);
                        }
                        else if(cloth.WearState == Enum_WearState.RequestUpdate)
                        {
                            // We wanted to update the layer of this clothing item
                            cloth.WearState = Enum_WearState.Wearing;
                            TextureBaker.MarkUpdated(invItem.InvID, cloth.LayerSort);
                        }
                    }
                    else
                    {
                        // On failure an added layer is dropped from ClothingLayers and a removal
                        // goes back to Wearing, each with a notification.
                        Rectangle pNotesClip = GetLargeIconClip(this.ClothingLayers[result.Key].ClothType);

                        if (cloth.WearState == Enum_WearState.RequestAdd)
                        {
                            // We wanted to add item to clothing layers, but server replied false
                            this.ClothingLayers.Remove(result.Key);
                            Manager.GUI.PopNotes.Create("Unable to wear inventory item!", pNotesClip);
                        }
                        else if (cloth.WearState == Enum_WearState.RequestRemove)
                        {
                            // We wanted to remove an item, but the server dosent want us to!
                            cloth.WearState = Enum_WearState.Wearing;
                            Manager.GUI.PopNotes.Create("Unable to remove clothing item from your avatar!", pNotesClip);
                        }
                    }

                    continue;
                }
                #endregion

                #region ATTACHMENTS
                // On success a removal is queued on the avatar and dropped locally, an add takes
                // its AssetID from inventory and is queued as AddOrUpdate, and any other state is
                // handled as an update.
                if (this.Attachments.ContainsKey(result.Key) == true)
                {
                    Net_AttachmentData attach = Attachments[result.Key];

                    if (result.Value == true)
                    {
                        if (attach.WearState == Enum_WearState.RequestRemove)
                        {
                            // Remove attachment, but do it in the World Thread so the scene doesnt change version during update frame
                            Manager.TaskQueue.QueueTask_LoopUpdate(
                                new TaskQueueWorkItem(this.PlayerAvatar.Attachment_Remove, result.Key));

                            this.Attachments.Remove(result.Key);
                            Manager.Inventory.UpdateInventoryWearState(result.Key, false);
                        }
                        else if (attach.WearState == Enum_WearState.RequestAdd)
                        {
                            // We wanted to add item to attachments
                            Manager.GUI.PopNotes.Create(string.Format("Attached {0} to your {1}",
                                invItem.Name,
                                GetAttachPointName((Enum_AttachPoint)attach.AttachPoint)),
                                UITheme.ClipManager.ico_lrg_model);
                            attach.AssetID = invItem.AssetID;
                            attach.WearState = Enum_WearState.Wearing;

                            // Add attachment, but do it in the World Thread so the scene doesnt change version during update frame
                            Manager.TaskQueue.QueueTask_LoopUpdate(
                                new TaskQueueWorkItem(this.PlayerAvatar.Attachment_AddOrUpdate, attach));

                            Manager.Inventory.UpdateInventoryWearState(invItem, true);
                        }
                        else 
                        {
                            // We wanted to update the attachment to the avatar
                            attach.WearState = Enum_WearState.Wearing;

                            // Add attachment, but do it in the World Thread so the scene doesnt change version during update frame
                            Manager.TaskQueue.QueueTask_LoopUpdate(
                                new TaskQueueWorkItem(this.PlayerAvatar.Attachment_AddOrUpdate, attach));

                            Manager.Inventory.UpdateInventoryWearState(invItem, true);
                        }

                        // Update the scene appearance attachments
                        SceneAppearance.Attachments = Attachments.Values.ToArray();
                    }
                    else
                    {
                        // Failure to edit attachments
                        if (this.Attachments.ContainsKey(result.Key) == true)
                        {
                            this.Attachments.Remove(result.Key);
                        }

                        if (attach.WearState == Enum_WearState.RequestAdd)
                        {
                            // We wanted to add item to attachments, but server replied false
                            Manager.GUI.PopNotes.Create("Unable to attach inventory item to your avatar!",
                                UITheme.ClipManager.ico_lrg_model);
                        }
                        else if (attach.WearState == Enum_WearState.RequestRemove)
                        {
                            // We wanted to remove an item, but the server dosent want us to!
                            Manager.GUI.PopNotes.Create("Unable to detach inventory item from your avatar!",
                                UITheme.ClipManager.ico_lrg_model);
                        }
                        else if (attach.WearState == Enum_WearState.RequestUpdate)
                        {
                            // We wanted to update the attachment to the avatar
                            Manager.GUI.PopNotes.Create("Unable to update avatar attachment!",
                                UITheme.ClipManager.ico_lrg_model);
                        }
                    }

                    continue;
                }
                #endregion
            }

            // StartBaking runs even when every result failed. The chain then continues through
            // OnBakedTexturesReady and OnBakedTexturesUploaded.
            TextureBaker.StartBaking();
        }

        /// <summary>
        /// Handles the universe accepting the basic appearance sent by OnBakedTexturesUploaded,
        /// which is the last step of an appearance change.
        /// </summary>
        private void Universe_BasicAppearanceUpdated()
        {
            // User appearance update was accepted by universe, update the avatar model/textures
            if (SceneAppearance.Model !=
                PlayerAvatar.Asset_Model.GetAssetID)
            {
                // Trashes child controllers, so set new version in memeroy first
                AvatarPlayer oldPlayer = PlayerAvatar;
                // The replacement is built from SceneAppearance and takes over position, rotation
                // and input mode before the old avatar is disposed, so the player keeps their
                // place and controls.
                PlayerAvatar = new AvatarPlayer(SceneAppearance);
                PlayerAvatar.AvatarPositionS = oldPlayer.AvatarPositionS;
                PlayerAvatar.WorldRotation = oldPlayer.WorldRotation;
                PlayerAvatar.AvatarInputMode = oldPlayer.AvatarInputMode;
                oldPlayer.Dispose();
            }
            else
            {
                // Model matches, just update textures
                PlayerAvatar.RefreshTextures();
            }
            
            // Releases the token stored by whichever call last started an appearance change.
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken_Baking);   

            // Apply updates to scene
            Manager.Scene.UpdateSceneAppearance(SceneAppearance);
        }

        #endregion



        #region TEXTURE BAKING

        /// <summary>
        /// First baker callback: starts the upload of the finished bakes. The baker's second
        /// callback, OnBakedTexturesUploaded, carries the chain on.
        /// </summary>
        private void OnBakedTexturesReady()
        {
            TextureBaker.UploadBakedTextures();
        }

        /// <summary>
        /// Copies each region's final bake ID into SceneAppearance and keeps the previous ID for
        /// any baker whose FinalBakeAssetID is Guid.Empty. It then sends skin, eye, model and all
        /// four bakes; the UploadBasicAppearance reply leads to Universe_BasicAppearanceUpdated.
        /// </summary>
        private void OnBakedTexturesUploaded()
        {
            if (TextureBaker.Baker_Eye.FinalBakeAssetID != Guid.Empty)
                SceneAppearance.BakeEye = TextureBaker.Baker_Eye.FinalBakeAssetID;
            if (TextureBaker.Baker_Head.FinalBakeAssetID != Guid.Empty)
                SceneAppearance.BakeHead = TextureBaker.Baker_Head.FinalBakeAssetID;
            if (TextureBaker.Baker_Upper.FinalBakeAssetID != Guid.Empty)
                SceneAppearance.BakeUpper = TextureBaker.Baker_Upper.FinalBakeAssetID;
            if (TextureBaker.Baker_Lower.FinalBakeAssetID != Guid.Empty)
                SceneAppearance.BakeLower = TextureBaker.Baker_Lower.FinalBakeAssetID;

            NetRequest_UpdateBasicAppearance update = new NetRequest_UpdateBasicAppearance()
            {
                SkinInvID = SkinInvID,
                EyeInvID = EyeInvID,
                Model = SceneAppearance.Model,
                BakeHead = SceneAppearance.BakeHead,
                BakeEye = SceneAppearance.BakeEye,
                BakeUpper = SceneAppearance.BakeUpper,
                BakeLower = SceneAppearance.BakeLower
            };

            // Tell the universe we uploaded textures, and those get updated now for presence on avatar changed
            Manager.Network.Universe_Send(this.PacketEncoder.BuildRequest_UpdateBasicAppearance(update));
        }



        /// <summary>
        /// Takes a wait token and rebakes with true, the value PostLogin passes only when no head
        /// bake is stored.
        /// </summary>
        internal void DebugRebakeAll()
        {
            WaitToken_Baking = Manager.GUI.Cursors.AddWaitCursorToken();
            TextureBaker.RebakeRequiredAll(true);
        }
        #endregion

        #region OTHER


        /// <summary>
        /// Hands out copies of the clothing and attachment entries plus the skin and eye IDs.
        /// Callers edit the copies and pass them back to RequestFullAppearanceUpdate. Editing the
        /// stored objects instead would hide the change from its comparison, which checks stored
        /// entries against passed ones.
        /// </summary>
        internal void GetClothingData(out Dictionary<Guid, Net_ClothingLayer> clothing, out Dictionary<Guid, Net_AttachmentData> attachments,
            out Guid skinID, out Guid eyeID)
        {
            skinID = this.SkinInvID;
            eyeID = this.EyeInvID;
            clothing = GetClothingListClone();
            attachments = GetAttachListClone();
        }

        /// <summary>
        /// True for the skin or eye slot, or for any key in Attachments or ClothingLayers,
        /// including entries still awaiting a server reply.
        /// </summary>
        internal bool IsInventoryWorn(Guid inventoryID)
        {
            if (inventoryID == SkinInvID || inventoryID == EyeInvID)
                return true;
            if (Attachments.ContainsKey(inventoryID))
                return true;
            if (this.ClothingLayers.ContainsKey(inventoryID))
                return true;
            return false;
        }

        /// <summary>
        /// ClothingUpper and any unlisted type fall through to the upper-clothing icon.
        /// </summary>
        internal Rectangle GetLargeIconClip(Enum_AssetType enAsset)
        {
            switch (enAsset)
            {
                case Enum_AssetType.ClothingEye:
                    return UITheme.ClipManager.ico_lrg_eye;
                case Enum_AssetType.ClothingHead:
                    return UITheme.ClipManager.ico_lrg_cloth_head;
                case Enum_AssetType.ClothingLower:
                    return UITheme.ClipManager.ico_lrg_cloth_lower;
                case Enum_AssetType.AvatarSkin:
                    return UITheme.ClipManager.ico_lrg_skin;
                case Enum_AssetType.Model:
                    return UITheme.ClipManager.ico_lrg_model;
                default:
                    return UITheme.ClipManager.ico_lrg_cloth_upper;
            }
        }

        /// <summary>
        /// Search is based on number of clothing items in this collection, no checking for resorting
        /// </summary>
        /// <param name="clothLayers"></param>
        /// <returns></returns>
        internal byte GetNextLayerSort(Dictionary<Guid, Net_ClothingLayer> clothLayers, Enum_AssetType clothType)
        {
            // The result is 1 plus the number of layers of the same type, so gaps in existing
            // sorts are not reused. Example: head layers at 1 and 2 give 3; no head layers give 1.
            // Convert.ToByte throws OverflowException once the result would pass 255.
            int sort = 1;
            foreach (Net_ClothingLayer cloth in clothLayers.Values)
            {
                if (cloth.ClothType == clothType)
                    sort++;
            }

            return Convert.ToByte(sort);
        }

        /// <summary>
        /// Names shown in the attach notification. Butt displays as Booty, and values not listed
        /// display as Unknown Point.
        /// </summary>
        internal static string GetAttachPointName(Enum_AttachPoint enPoint)
        {
            switch (enPoint)
            {
                case Enum_AttachPoint.Belly:
                    return "Belly";
                case Enum_AttachPoint.Butt:
                    return "Booty";
                case Enum_AttachPoint.Chest:
                    return "Chest";
                case Enum_AttachPoint.Head:
                    return "Head";
                case Enum_AttachPoint.Left_Handle:
                    return "Left Handle";
                case Enum_AttachPoint.Left_Pec:
                    return "Left Pec";
                case Enum_AttachPoint.Lower_Back:
                    return "Lower Back";
                case Enum_AttachPoint.L_Clavicle:
                    return "Left Clavicle";
                case Enum_AttachPoint.L_Foot:
                    return "Left Foot";
                case Enum_AttachPoint.L_Hand:
                    return "Left Hand";
                case Enum_AttachPoint.L_Lower_Arm:
                    return "Left Lower Arm";
                case Enum_AttachPoint.L_Lower_Leg:
                    return "Left Lower Leg";
                case Enum_AttachPoint.L_Upper_Arm:
                    return "Left Upper Arm";
                case Enum_AttachPoint.L_Upper_Leg:
                    return "Left Upper Leg";
                case Enum_AttachPoint.Neck:
                    return "Neck";
                case Enum_AttachPoint.Pelvis:
                    return "Pelvis";
                case Enum_AttachPoint.Right_Handle:
                    return "Right Handle";
                case Enum_AttachPoint.Right_Pec:
                    return "Right Pec";
                case Enum_AttachPoint.R_Clavicle:
                    return "Right Clavicle";
                case Enum_AttachPoint.R_Foot:
                    return "Right Foot";
                case Enum_AttachPoint.R_Hand:
                    return "Right Hand";
                case Enum_AttachPoint.R_Lower_Arm:
                    return "Right Lower Arm";
                case Enum_AttachPoint.R_Lower_Leg:
                    return "Right Lower Leg";
                case Enum_AttachPoint.R_Upper_Arm:
                    return "Right Upper Arm";
                case Enum_AttachPoint.R_Upper_Leg:
                    return "Right Upper Leg";
                case Enum_AttachPoint.Upper_Back:
                    return "Upper Back";
                default:
                    return "Unknown Point";
            }
        }

        /// <summary>
        /// The command arguments are ignored. Writes every bone of PlayerAvatar with a zero-padded
        /// three-digit index, then a second section listing only the all-uppercase bones as name,
        /// equals sign, index and trailing comma, one per line.
        /// </summary>
        private void Console_WriteBoneListToFile(string[] cmd)
        {
            DebugLogger boneLog = new DebugLogger(BaseUtils.AssemblyPath, "BoneList");
            boneLog.AddSectionHeader("All Bones");
            foreach (ModelBone bone in PlayerAvatar.GetBones)
            {
                boneLog.AddLine(bone.BoneIndex.ToString("000") + "\t" + bone.Name);
            }

            boneLog.AddSectionHeader("Attachment Points");
            foreach (ModelBone bone in PlayerAvatar.GetBones)
            {
                // A name equal to its upper-case form counts as an attachment point; any name with
                // a lowercase letter is skipped.
                if (bone.Name != bone.Name.ToUpper())
                    continue;

                boneLog.AddLine(bone.Name + " = " + bone.BoneIndex.ToString() + ",");
            }

            boneLog.WriteToFile();

            Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Console, "Bone list was written to file!");
        }

        #endregion

        #region INTERNAL

        /// <summary>
        /// Builds a dictionary with the same keys and a Net_ClothingLayer.Clone of each value. The
        /// wear and remove paths edit these copies so the stored layers stay the baseline for the
        /// comparison.
        /// </summary>
        private Dictionary<Guid, Net_ClothingLayer> GetClothingListClone()
        {
            Dictionary<Guid, Net_ClothingLayer> clone =
                new Dictionary<Guid, Net_ClothingLayer>(ClothingLayers.Count);

            foreach (var pair in ClothingLayers)
            {
                clone.Add(pair.Key, Net_ClothingLayer.Clone(pair.Value));
            }

            return clone;
        }

        /// <summary>
        /// The same per-entry copying for attachments; used by GetClothingData.
        /// </summary>
        private Dictionary<Guid, Net_AttachmentData> GetAttachListClone()
        {
            Dictionary<Guid, Net_AttachmentData> clone =
                new Dictionary<Guid, Net_AttachmentData>(Attachments.Count);

            foreach (var pair in Attachments)
            {
                clone.Add(pair.Key, Net_AttachmentData.Clone(pair.Value));
            }

            return clone;
        }
        #endregion

    }
}
