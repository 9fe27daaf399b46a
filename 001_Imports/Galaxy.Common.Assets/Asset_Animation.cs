using System;
using System.Collections.Generic;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A skeletal animation: for each bone, by name, its keyframes
    /// </summary>
    public class Asset_Animation : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public List<Bone> Bones { get; set; }

        public Asset_Animation(Guid assetID) : base(assetID, Enum_AssetType.Animation)
        {
            Bones = new List<Bone>();
        }

        public class Bone
        {
            public string Name;
            public List<Keyframe> Keyframes = new List<Keyframe>();
        }

        /// <summary>
        /// The pose of one bone, relative to its parent, at a time in seconds from the start
        /// </summary>
        public class Keyframe
        {
            public float Time;
            public Vector3 Translation;
            public Quaternion Rotation;
        }
    }
}
