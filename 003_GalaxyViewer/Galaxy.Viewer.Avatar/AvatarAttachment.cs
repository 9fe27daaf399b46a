/*
 * Places a model on a bone of a parent avatar and keeps its bounds, render matrix and preview
 * matrix in step with that avatar. The attachment data supplies a scale, a rotation in degrees and
 * an offset. Setting the data rebuilds cached scale and rotation matrices, which each transform
 * method chains with the bone's absolute transform and the avatar's position and rotation. The
 * parent pushes new positions through SetAvatarPosition or ChangePoint, and both refresh the
 * bounds. The attachment also registers its draw method on the parent's attachment delegate, so it
 * renders in the avatar's draw pass.
 */
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Mesh;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Avatar
{
    internal class AvatarAttachment : BaseModel
    {
        private ModelBone LinkPointBone;
        private Net_AttachmentData _data;
        internal Net_AttachmentData Data
        {
            get { return _data; }
            set
            {
                // The reference check skips the rebuild when the same object is assigned again.
                // Callers pass a fresh clone, so new data always rebuilds the matrices.
                if (!ReferenceEquals(_data, value))
                {
                    _data = value;
                    WorldScale = Matrix.CreateScale(_data.Scale);
                    // Rotation is in degrees: Y feeds yaw, Z feeds pitch and X feeds roll. For
                    // example, a Rotation of (0, 90, 0) gives a 90 degree yaw about the up axis.
                    OffsetRotation = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(_data.Rotation.Y), MathHelper.ToRadians(_data.Rotation.Z), MathHelper.ToRadians(_data.Rotation.X));
                }
            }
        }

        private Matrix OffsetRotation;
        private readonly AvatarBase ParentAvatar;

        internal AvatarAttachment(AvatarBase avatar, Net_AttachmentData attachment, ModelBone linkBone, DVector3 avatarPosition, Matrix avatarRotation) : base(attachment.AssetID)
        {
            LinkPointBone = linkBone;
            ParentAvatar = avatar;
            
            // Assigning through the property builds WorldScale and OffsetRotation before
            // SetAvatarPosition uses them for the bounds.
            Data = Net_AttachmentData.Clone(attachment);
            SetAvatarPosition(avatarPosition, avatarRotation);
        }

        protected override void FinalizeModel()
        {
            base.FinalizeModel();

            // Attachment_Remove in AvatarBase unsubscribes this same method.
            ParentAvatar.AttachmentDrawCalls += Draw_Model;
        }

        internal void SetAvatarPosition(DVector3 avatarPosition, Matrix avatarRotation)
        {
            WorldPositionS = avatarPosition;
            WorldRotation = avatarRotation;
            Update_AxisBounding();
        }

        internal void ChangePoint(ModelBone linkBone, DVector3 worldPositionS, Matrix absoluteRotation)
        {
            LinkPointBone = linkBone;
            SetAvatarPosition(worldPositionS, absoluteRotation);
        }

        internal override void Update_AxisBounding(bool ExpectMeshEdit = false)
        {
            // Without geometry there are no mesh bounds to move.
            if (!GeometryLoaded)
                return;

            if (ExpectMeshEdit)
                CalculateBoundingBox();

            // The chain applies scale, then offset rotation, then the bone pose, then the data
            // offset, and last the avatar rotation. The offset is therefore turned with the avatar
            // but not with the bone.
            var combinedMatrix = WorldScale * OffsetRotation * LinkPointBone.Transform_Abs * Matrix.CreateTranslation(_data.Offset) * WorldRotation;
            foreach (var m in GetMeshList)
                m.PartBounding.UpdateAxisAlignedBounding(m.MeshOffset * combinedMatrix);

            GroupBounding.UpdateAxisAlignedBounding(combinedMatrix);
        }

        protected override void CalculateWorldMatrix(CameraData camera)
        {
            // The position is worked out in DVector3 and cast to Vector3 only after the camera
            // position is subtracted. The data offset is first rotated by the avatar rotation.
            var vDiff = (WorldPositionS + DVector3.Transform((DVector3)_data.Offset, WorldRotation)) - camera.PositionS;
            WorldBaseMatrix = WorldScale * OffsetRotation * LinkPointBone.Transform_Abs * WorldRotation * Matrix.CreateTranslation((Vector3)vDiff);
        }

        internal override void Draw_Preview(RenderPreviewMatrices matrices)
        {
            var newMatrices = RenderPreviewMatrices.Clone(matrices);
            // The preview leaves out WorldRotation and places the attachment at WorldPositionS
            // plus the unrotated data offset.
            newMatrices.WorldMatrix = WorldScale * OffsetRotation * LinkPointBone.Transform_Abs * Matrix.CreateTranslation((Vector3)(WorldPositionS + (DVector3)_data.Offset));
            base.Draw_Preview(newMatrices);
        }

        internal bool TestMousePick_Rough(out MousePickResult obResult)
        {
            // Before geometry loads, no hit is reported and the result is null.
            if (GeometryLoaded)
                return TestMousePick_Rough(out obResult, Enum_MousePickType.PickAvatarAttach);

            obResult = null;
            return false;
        }
    }
}
