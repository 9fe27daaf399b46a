/*
 * Holds an avatar's scene appearance: a model ID, four baked texture IDs and an attachment array.
 * Clone builds a new instance with the five IDs copied and a new attachment array filled by
 * Net_AttachmentData.Clone, so the copy does not share the original's array.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class Net_SceneAppearance
    {
        public Guid Model;
        public Guid BakeHead;
        public Guid BakeEye;
        public Guid BakeUpper;
        public Guid BakeLower;
        public Net_AttachmentData[] Attachments;

        public static Net_SceneAppearance Clone(Net_SceneAppearance original)
        {
            Net_SceneAppearance clone = new Net_SceneAppearance();

            clone.Model = original.Model;
            clone.BakeHead = original.BakeHead;
            clone.BakeEye = original.BakeEye;
            clone.BakeUpper = original.BakeUpper;
            clone.BakeLower = original.BakeLower;

            // Attachments must be non-null here; an empty array gives an empty array in the clone.
            clone.Attachments = new Net_AttachmentData[original.Attachments.Length];
            for (Int32 i = 0; i < original.Attachments.Length; i++)
            {
                clone.Attachments[i] = Net_AttachmentData.Clone(original.Attachments[i]);
            }

            return clone;
        }
    }
}
