/*
 * An avatar built from a Net_SceneAppearance, whose model ID loads the base model. On finalization
 * it syncs attachments from the appearance and only then fires the supplied callback, so the
 * callback sees the attachments in place. Its preview drawing and its rotation, given as an angle
 * about the up axis, carry every attachment along.
 */
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Physics;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Viewer.Avatar
{
    internal class AvatarDolly : AvatarBase
    {
        private readonly Delegate_GenericCallback Event_DollyReady;

        internal AvatarDolly(Net_SceneAppearance appearance, Delegate_GenericCallback onLoadedEvent) : base(appearance.Model)
        {
            Event_DollyReady = onLoadedEvent;
            SceneAppearance = appearance;
        }

        protected override void FinalizeModel()
        {
            base.FinalizeModel();

            SetAttachments(SceneAppearance.Attachments);
            Event_DollyReady?.Invoke();
        }

        internal void SetAttachments(Net_AttachmentData[] attachments)
        {
            // IDs still in this list after the loop are absent from the new array and are removed.
            // Every ID in the array is added or updated.
            var removeCheck = AvatarAttachments.Keys.ToList();
            foreach (var netAttach in attachments)
            {
                if (removeCheck.Contains(netAttach.AttachmentID))
                    removeCheck.Remove(netAttach.AttachmentID);
                
                Attachment_AddOrUpdate(netAttach);
            }

            foreach (var attachID in removeCheck)
                Attachment_Remove(attachID);
        }

        internal override void Draw_Preview(RenderPreviewMatrices matrices)
        {
            base.Draw_Preview(matrices);

            foreach (var items in AvatarAttachments.Values)
                items.Draw_Preview(matrices);
        }

        internal void SetRotation(float angle)
        {
            // WrapAngle keeps the angle in the range −π to π. AbsoluteRotation is kept equal so
            // that attachments added later get the same rotation.
            WorldRotation = Matrix.CreateFromAxisAngle(Vector3.Up, MathHelper.WrapAngle(angle));
            AbsoluteRotation = WorldRotation;
            UpdateAttachments(WorldPositionS, WorldRotation);
        }
    }
}
