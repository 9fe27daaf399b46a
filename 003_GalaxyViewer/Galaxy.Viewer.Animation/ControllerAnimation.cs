using System;
using System.Collections.Generic;
using Galaxy.Viewer.Mesh;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Animation
{
    /// <summary>
    /// Plays a skinned model's animation clips: the newest clip blends in over the running ones, which stop once it has,
    /// and every frame the bones' transforms and the meshes' skinning matrices are rebuilt from the pose
    /// </summary>
    internal class ControllerAnimation
    {
        private readonly BaseModel Model;
        private readonly Dictionary<Guid, AnimationClip> Clips;
        private readonly List<AnimationClip> RunningClips;
        private AnimationClip LastClip;
        private AnimationClip RequestedClip;

        // Bind pose of each bone (GetBones order), and the pose being built each frame
        private readonly Vector3[] BindScale, BindTranslation, PoseTranslation;
        private readonly Quaternion[] BindRotation, PoseRotation;

        internal int RunningAnimCount { get { return RunningClips.Count; } }

        internal ControllerAnimation(BaseModel model)
        {
            Model = model;
            Clips = new Dictionary<Guid, AnimationClip>();
            RunningClips = new List<AnimationClip>();

            int count = model.GetBones.Count;
            BindScale = new Vector3[count];
            BindTranslation = new Vector3[count];
            BindRotation = new Quaternion[count];
            PoseTranslation = new Vector3[count];
            PoseRotation = new Quaternion[count];
            for (int i = 0; i < count; i++)
                model.GetBones[i].Transform_Local.Decompose(out BindScale[i], out BindRotation[i], out BindTranslation[i]);

            UpdateSkinTransforms();
        }

        /// <summary>
        /// Plays the animation asset, once it is loaded
        /// </summary>
        internal void PlayAnimation(Guid assetId)
        {
            if (Clips.TryGetValue(assetId, out AnimationClip clip))
            {
                if (clip.ClipBones != null)
                {
                    RequestedClip = null;
                    PlayAnimation(clip);
                }
                else
                    RequestedClip = clip;
                return;
            }

            clip = new AnimationClip(assetId, Model, ClipReady);
            Clips.Add(assetId, clip);
            RequestedClip = clip;
        }

        /// <summary>
        /// Starts the clip on top of the running ones; FALSE if the clip is not loaded
        /// </summary>
        internal bool PlayAnimation(AnimationClip clip)
        {
            if (clip == null || clip.ClipBones == null) return false;
            if (clip == LastClip && clip.Playing) return true;

            RunningClips.Remove(clip);
            clip.Playing = true;
            clip.Reset();
            RunningClips.Add(clip);
            LastClip = clip;
            return true;
        }

        internal AnimationClip GetLastAnimation()
        {
            return LastClip;
        }

        private void ClipReady(AnimationClip clip)
        {
            // Only the latest request is played, an older one that loads late is not
            if (clip == RequestedClip)
            {
                RequestedClip = null;
                PlayAnimation(clip);
            }
        }

        internal void Update(GameTime gTime)
        {
            if (RunningClips.Count == 0) return;

            float elapsed = (float)gTime.ElapsedGameTime.TotalSeconds;

            foreach (AnimationClip clip in RunningClips)
            {
                clip.Position += elapsed * clip.SpeedModifier;
                float length = GetLength(clip);
                if (length > 0 && clip.Position > length) clip.Position %= length;

                if (clip == LastClip && clip.BlendAmount < 1f)
                    clip.BlendAmount = clip.BlendDuration > 0 ? Math.Min(1f, clip.BlendAmount + elapsed / clip.BlendDuration) : 1f;
            }

            // The newest clip has blended in: the ones under it stop
            if (RunningClips.Count > 1 && LastClip.BlendAmount >= 1f && LastClip.Position >= LastClip.StopPreviousAnimationTime)
            {
                foreach (AnimationClip clip in RunningClips)
                    if (clip != LastClip) clip.Playing = false;
                RunningClips.RemoveAll(c => c != LastClip);
            }

            BuildPose();
            UpdateSkinTransforms();
        }

        private static float GetLength(AnimationClip clip)
        {
            float length = 0;
            foreach (ClipBone clipBone in clip.ClipBones)
                length = Math.Max(length, clipBone.Duration);
            return length;
        }

        /// <summary>
        /// Bind pose, then each running clip from the oldest blended over it by its blend amount; bones a clip lacks keep the pose under it
        /// </summary>
        private void BuildPose()
        {
            List<ModelBone> bones = Model.GetBones;

            Array.Copy(BindTranslation, PoseTranslation, bones.Count);
            Array.Copy(BindRotation, PoseRotation, bones.Count);

            foreach (AnimationClip clip in RunningClips)
            {
                foreach (ClipBone clipBone in clip.ClipBones)
                {
                    if (clipBone.Bone == null) continue;
                    if (!clipBone.GetPose(clip.Position, out Vector3 translation, out Quaternion rotation)) continue;

                    int i = clipBone.Bone.BoneIndex;
                    PoseTranslation[i] = Vector3.Lerp(PoseTranslation[i], translation, clip.BlendAmount);
                    PoseRotation[i] = Quaternion.Slerp(PoseRotation[i], rotation, clip.BlendAmount);
                }
            }

            for (int i = 0; i < bones.Count; i++)
                bones[i].Transform_Local = Matrix.CreateScale(BindScale[i]) * Matrix.CreateFromQuaternion(PoseRotation[i]) * Matrix.CreateTranslation(PoseTranslation[i]);

            foreach (ModelBone bone in bones)
                if (bone.IsRoot) bone.ComputeAbsoluteTransforms();
        }

        /// <summary>
        /// Each mesh's skinning matrices, in the order of its skeleton subset: from the bind pose to the bone's current pose
        /// </summary>
        private void UpdateSkinTransforms()
        {
            List<ModelBone> bones = Model.GetBones;

            foreach (BaseMesh mesh in Model.GetMeshList)
            {
                if (mesh.SkeletonTransforms == null) continue;

                List<int> subSet = mesh.AssetMesh.SkeletonSubSet;
                for (int i = 0; i < subSet.Count; i++)
                    mesh.SkeletonTransforms[i] = bones[subSet[i]].Transform_Skin * bones[subSet[i]].Transform_Abs;
            }
        }
    }
}
