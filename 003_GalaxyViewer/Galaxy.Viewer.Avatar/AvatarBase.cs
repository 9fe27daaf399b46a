/*
 * Base for rendered avatars. It holds the avatar position, a model offset that places the mesh
 * relative to that position, four baked body textures, the current animation state, and a
 * dictionary of attachments keyed by attachment ID. On finalization it measures the bounding box
 * into AvatarScale, applies the walking-capsule offset, requests the textures and asks for the
 * idle animation. Texture callbacks route each baked texture to fixed mesh indices. Attachments
 * are built or updated from network data on the bone picked by their attach point, follow the
 * avatar's WorldPositionS and AbsoluteRotation, and are drawn through AttachmentDrawCalls after
 * the body.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Mesh;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Viewer.Avatar
{
    internal class AvatarBase : BaseModel
    {
        protected double _Altitude;
        protected double _GroundHeight;
        /// <summary>
        /// Holds the width, height and depth of the original bounding box, measured in
        /// FinalizeModel. Y also serves as AvatarHeight.
        /// </summary>
        internal Vector3 AvatarScale;

        private DVector3 _AvPositionS;
        /// <summary>
        /// Each set also moves WorldPositionS to this value plus ModelOffset rotated by
        /// RotationBaseMatrix.
        /// </summary>
        internal virtual DVector3 AvatarPositionS
        {
            get { return _AvPositionS; }
            set
            {
                _AvPositionS = value;
                WorldPositionS = value + DVector3.Transform((DVector3)ModelOffset, RotationBaseMatrix);
            }
        }
        protected Vector3 ModelOffset;
        protected Matrix AbsoluteRotation;
        internal float AvatarHeight { get { return AvatarScale.Y; } }

        internal float FacingY;
        /// <summary>
        /// Reads the third row of WorldRotation, which XNA exposes as Matrix.Backward.
        /// </summary>
        internal Vector3 AvatarFacing { get { return new Vector3(WorldRotation.M31, WorldRotation.M32, WorldRotation.M33); } }

        internal Net_SceneAppearance SceneAppearance;
        protected Asset_Texture Texture_Head, Texture_Eye, Texture_Upper, Texture_Lower;
        protected Enum_AvatarActionState CurrentActionState;

        /// <summary>
        /// Entries are added or updated by Attachment_AddOrUpdate. Attachment_Remove deletes them
        /// together with their draw subscription.
        /// </summary>
        protected Dictionary<Guid, AvatarAttachment> AvatarAttachments;

        /// <summary>
        /// A multicast delegate to which each attachment adds its Draw_Model. It is invoked after
        /// the avatar body draws.
        /// </summary>
        internal Delegate_DrawCommon AttachmentDrawCalls;

        internal AvatarBase(Guid ModelID) : base(ModelID)
        {
            AvatarAttachments = new Dictionary<Guid, AvatarAttachment>();
            // Going through the setter also initializes WorldPositionS. ModelOffset is still zero
            // here, so both start at the origin.
            AvatarPositionS = DVector3.Zero;
        }

        protected override void FinalizeModel()
        {
            base.FinalizeModel();

            // calculate avatarHeight
            float x = GroupBounding.Bounding_Original.Max.X - GroupBounding.Bounding_Original.Min.X;
            float y = GroupBounding.Bounding_Original.Max.Y - GroupBounding.Bounding_Original.Min.Y;
            float z = GroupBounding.Bounding_Original.Max.Z - GroupBounding.Bounding_Original.Min.Z;
            AvatarScale = new Vector3(x, y, z);
            // This needs AvatarScale from just above, because the capsule offset is derived from
            // AvatarHeight.
            SetModelOffset(Enum_AvatarInputMode.WalkingCapsule);

            // Load textures into appropriate meshes
            Texture_Head = Manager.Assets.GetAsset<Asset_Texture>(SceneAppearance.BakeHead, AvatarTextureReady);
            Texture_Eye = Manager.Assets.GetAsset<Asset_Texture>(SceneAppearance.BakeEye, AvatarTextureReady);
            Texture_Upper = Manager.Assets.GetAsset<Asset_Texture>(SceneAppearance.BakeUpper, AvatarTextureReady);
            Texture_Lower = Manager.Assets.GetAsset<Asset_Texture>(SceneAppearance.BakeLower, AvatarTextureReady);

            // SetAnimationState acts only when the state differs from CurrentActionState and
            // geometry is loaded.
            SetAnimationState(Enum_AvatarActionState.Idle);
        }

        internal virtual void SetModelOffset(Enum_AvatarInputMode enInputMode)
        {
            if (enInputMode == Enum_AvatarInputMode.WalkingCapsule)
            {
                // For example, a height of 1.8 with Min.Y of 0 gives an idleOffset of 0.9. That
                // places the model origin 0.9 below AvatarPositionS.
                float idleOffset = AvatarHeight / 2f - GroupBounding.Bounding_Original.Min.Y;
                ModelOffset = new Vector3(0, -idleOffset, 0);
            }
            else
            {
                ModelOffset = Vector3.Zero;
            }

            AvatarPositionS = AvatarPositionS;  // Force update from PositionS since ModelOffset was modified
        }

        internal void RefreshTextures()
        {
            // Each texture is re-requested only when its asset ID no longer matches the baked ID
            // in SceneAppearance, so unchanged textures are kept.
            if (Texture_Head.GetAssetID != SceneAppearance.BakeHead)
                Texture_Head = Manager.Assets.GetAsset<Asset_Texture>(SceneAppearance.BakeHead, AvatarTextureReady);

            if (Texture_Eye.GetAssetID != SceneAppearance.BakeEye)
                Texture_Eye = Manager.Assets.GetAsset<Asset_Texture>(SceneAppearance.BakeEye, AvatarTextureReady);

            if (Texture_Upper.GetAssetID != SceneAppearance.BakeUpper)
                Texture_Upper = Manager.Assets.GetAsset<Asset_Texture>(SceneAppearance.BakeUpper, AvatarTextureReady);

            if (Texture_Lower.GetAssetID != SceneAppearance.BakeLower)
                Texture_Lower = Manager.Assets.GetAsset<Asset_Texture>(SceneAppearance.BakeLower, AvatarTextureReady);
        }

        /// <summary>
        /// Matches the finished task's ID against the baked IDs in order, and the first match wins.
        /// If two baked IDs are equal, only the earlier branch runs.
        /// </summary>
        private void AvatarTextureReady(BaseTaskEventArgs e)
        {
            // Mesh indices used: 2 takes the head, 0 and 1 take the eye, 4 takes the upper body
            // and 3 takes the lower body.
            if (e.TaskID == SceneAppearance.BakeHead)
                ChangeTexture(2, Texture_Head);
            else if (e.TaskID == SceneAppearance.BakeEye)
            {
                ChangeTexture(0, Texture_Eye);
                ChangeTexture(1, Texture_Eye);
            }
            else if (e.TaskID == SceneAppearance.BakeUpper)
                ChangeTexture(4, Texture_Upper);
            else if (e.TaskID == SceneAppearance.BakeLower)
                ChangeTexture(3, Texture_Lower);
        }

        private void ChangeTexture(int PartIndex, Asset_Texture texture)
        {
            // Avatar SkeletonMeshes only have one mesh part
            GetMeshList[PartIndex].GetParts[0].AssetTexture = texture;
            GetMeshList[PartIndex].GetParts[0].ResetShader();
        }

        protected static DVector3 UpdateTranslation(DVector3 vCurrent, Vector3 vDirection, float Amount)
        {
            // Moves vCurrent by vDirection scaled by Amount. For example, a direction of (1,0,0)
            // with Amount 2 adds 2 to X.
            return DVector3.Transform(vCurrent, Matrix.CreateTranslation(vDirection * Amount));
        }

        protected void UpdateAttachments(DVector3 vPosition, Matrix mRotation)
        {
            // Passes one position and rotation to every attachment, and each attachment recomputes
            // its bounds.
            foreach (var att in AvatarAttachments.Values)
                att.SetAvatarPosition(vPosition, mRotation);
        }

        internal void Attachment_AddOrUpdate(BaseTaskEventArgs e)
            => Attachment_AddOrUpdate(e.PassObject as Net_AttachmentData);

        internal void Attachment_AddOrUpdate(Net_AttachmentData netAttach)
        {
            // A new attachment ID creates an attachment. A known ID updates the existing
            // attachment in place.
            if (!AvatarAttachments.ContainsKey(netAttach.AttachmentID))
            {
                // The attach point's integer value indexes GetBones directly, so it must be a
                // valid bone index.
                var bone = GetBones[(int)netAttach.AttachPoint];
                // The new attachment starts at the avatar's current WorldPositionS and
                // AbsoluteRotation, and its constructor clones netAttach.
                AvatarAttachments.Add(netAttach.AttachmentID, new AvatarAttachment(this, netAttach, bone, WorldPositionS, AbsoluteRotation));
            }
            else
            {
                var attPoint = AvatarAttachments[netAttach.AttachmentID];
                // This comparison runs before Data is replaced, because afterwards both sides
                // would hold the new attach point.
                bool ChangingBones = (attPoint.Data.AttachPoint != netAttach.AttachPoint);
                // A fresh clone always differs by reference, so the Data setter rebuilds the scale
                // and offset rotation.
                attPoint.Data = Net_AttachmentData.Clone(netAttach);
                
                // Only a bone change needs ChangePoint, and both branches recompute the bounds.
                if (ChangingBones)
                    attPoint.ChangePoint(GetBones[(int)netAttach.AttachPoint], WorldPositionS, AbsoluteRotation);
                else
                    attPoint.SetAvatarPosition(WorldPositionS, AbsoluteRotation);
            }
        }

        internal void Attachment_Remove(BaseTaskEventArgs e)
            => Attachment_Remove(e.TaskID);

        internal void Attachment_Remove(Guid attachmentID)
        {
            // Unknown IDs are ignored.
            if (AvatarAttachments.ContainsKey(attachmentID))
            {
                // Unsubscribing before removing the entry stops the dropped attachment from being
                // drawn.
                AttachmentDrawCalls -= AvatarAttachments[attachmentID].Draw_Model;
                AvatarAttachments.Remove(attachmentID);
            }
        }

        internal override void Draw_Model(CameraData camera)
        {
            if (!GeometryLoaded)
                return;                                 // Don't draw empty mesh

            base.Draw_Model(camera);                    // Render Avatar

            // Render any connected attachments
            AttachmentDrawCalls?.Invoke(camera);
        }

        internal override void Draw_ClickAABB(CameraData camera)
        {
            base.Draw_ClickAABB(camera);

            // Draw Attachments
            foreach (var att in AvatarAttachments.Values)
            {
                if (att.GeometryLoaded)
                    att.Draw_ClickAABB(camera);
            }
        }

        internal void SetAnimationState(Enum_AvatarActionState enNewState)
        {
            // An unchanged state or unloaded geometry leaves the current animation running.
            if (CurrentActionState != enNewState && GeometryLoaded)
            {
                CurrentActionState = enNewState;
                switch (enNewState)
                {
                    case Enum_AvatarActionState.Walking:
                        mAnimation.PlayAnimation(Manager.Assets.GetDefaultID.anim_walk);
                        break;
                    case Enum_AvatarActionState.Running:
                        mAnimation.PlayAnimation(Manager.Assets.GetDefaultID.anim_run);
                        break;
                    // Any state other than Walking or Running, Idle included, plays the idle clip.
                    default:
                        mAnimation.PlayAnimation(Manager.Assets.GetDefaultID.anim_idle);
                        break;
                }
            }
        }
    }
}
