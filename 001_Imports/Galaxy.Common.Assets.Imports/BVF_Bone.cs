/*
 * Holds one bone of an imported skeleton: its name, offset, parent and child links and keyframe
 * list. It also holds named animation channels, whose values are kept in a dictionary keyed by the
 * lower-cased channel name.
 */
using System;
using System.Collections.Generic;

namespace Galaxy.Common.Assets.Imports
{
    class BVF_Bone
    {
        public string bone_name;
        public Microsoft.Xna.Framework.Vector3 bone_offset;
        public BVF_Bone bone_parent;
        public List<BVF_Bone> bone_children;

        public Dictionary<string, float> channelValues = new Dictionary<string, float>();
        public List<string> channels = new List<string>();
        public List<Galaxy.Common.Assets.Asset_Animation.Keyframe> KeyFrames;

        public BVF_Bone()
        {
            bone_children = new List<BVF_Bone>();
            KeyFrames = new List<Asset_Animation.Keyframe>();
        }

        /// <summary>
        /// The list and the dictionary both take the lower-cased name, so a duplicate in any case
        /// makes the dictionary Add throw after the list has already grown.
        /// </summary>
        public void Add(string channel)
        {
            channels.Add(channel.ToLower());
            channelValues.Add(channel.ToLower(), 0f);
        }

        /// <summary>
        /// The lookup lowers the key, so it ignores case, and an unknown channel reads as 0 instead
        /// of throwing.
        /// </summary>
        public float this[string channel]
        {
            get
            {
                if (channelValues.ContainsKey(channel.ToLower()))
                {
                    return channelValues[channel.ToLower()];
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
