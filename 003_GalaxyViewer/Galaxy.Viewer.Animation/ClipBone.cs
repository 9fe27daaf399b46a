using System.Collections.Generic;
using Galaxy.Common.Assets;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Animation
{
    /// <summary>
    /// The keyframes of one bone of an animation clip, bound to the model bone of the same name (null when the model has none)
    /// </summary>
    internal class ClipBone
    {
        internal readonly Asset_Animation.Bone AssetBone;
        internal readonly Mesh.ModelBone Bone;

        private int CurrentFrame;

        /// <summary>
        /// Time of the last keyframe, in seconds
        /// </summary>
        internal float Duration
        {
            get { return AssetBone.Keyframes.Count > 0 ? AssetBone.Keyframes[AssetBone.Keyframes.Count - 1].Time : 0f; }
        }

        internal ClipBone(Asset_Animation.Bone assetBone, Mesh.ModelBone bone)
        {
            AssetBone = assetBone;
            Bone = bone;
            CurrentFrame = 0;
        }

        /// <summary>
        /// The bone's pose relative to its parent at a time, interpolated between the keyframes around it; FALSE when the bone has no keyframes
        /// </summary>
        internal bool GetPose(float time, out Vector3 translation, out Quaternion rotation)
        {
            List<Asset_Animation.Keyframe> frames = AssetBone.Keyframes;
            if (frames.Count == 0)
            {
                translation = Vector3.Zero;
                rotation = Quaternion.Identity;
                return false;
            }

            if (time <= frames[0].Time || frames.Count == 1)
            {
                translation = frames[0].Translation;
                rotation = frames[0].Rotation;
                return true;
            }
            if (time >= frames[frames.Count - 1].Time)
            {
                translation = frames[frames.Count - 1].Translation;
                rotation = frames[frames.Count - 1].Rotation;
                return true;
            }

            // Playing forward mostly, so search on from the last frame used
            if (CurrentFrame >= frames.Count - 1 || frames[CurrentFrame].Time > time) CurrentFrame = 0;
            while (frames[CurrentFrame + 1].Time <= time) CurrentFrame++;

            Asset_Animation.Keyframe from = frames[CurrentFrame];
            Asset_Animation.Keyframe to = frames[CurrentFrame + 1];
            float amount = (time - from.Time) / (to.Time - from.Time);

            translation = Vector3.Lerp(from.Translation, to.Translation, amount);
            rotation = Quaternion.Slerp(from.Rotation, to.Rotation, amount);
            return true;
        }
    }
}
