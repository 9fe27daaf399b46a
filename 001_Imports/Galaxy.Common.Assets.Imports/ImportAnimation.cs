/*
 * Turns a BVH motion capture file into an animation asset and queues its upload. The text is split
 * into whitespace-separated tokens walked by one cursor: ReadBone reads the hierarchy recursively,
 * listing bones in file order, then each motion frame supplies values in that order, one per
 * channel, which CreateKeyframe turns into a pose. Bones the avatar model lacks are dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Galaxy.Common.Assets.Imports
{
    /// <summary>
    /// Imports a BVH motion capture file as an animation asset for the avatar model
    /// </summary>
    public class ImportAnimation : ImportBase
    {
        /// <summary>
        /// Bones are matched to this skeleton by name; null keeps all of them.
        /// </summary>
        private readonly Asset_Model AvatarModel;

        /// <summary>
        /// Tokens of the file, with TokenIndex as the shared cursor, both reset by each Import.
        /// </summary>
        private string[] Tokens;
        private int TokenIndex;

        public ImportAnimation(string appPath, ContentManager content, Asset_Model avatarModel)
            : base(appPath, content, Enum_AssetType.Animation, null)
        {
            AvatarModel = avatarModel;
        }

        /// <summary>
        /// Reads the BVH file and writes the animation asset to the working folder as JobRef.gxa
        /// </summary>
        /// <returns>TRUE for success, FALSE for Failure (ErrorMsg will be Populated)</returns>
        public override bool Import(string bvhPath)
        {
            try
            {
                // Null separators split on whitespace, so line layout is ignored and "Frame Time:"
                // arrives as two tokens.
                Tokens = File.ReadAllText(bvhPath).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                TokenIndex = 0;
                List<BVF_Bone> bones = new List<BVF_Bone>();

                Expect("HIERARCHY");
                Expect("ROOT");
                ReadBone(null, bones);

                Expect("MOTION");
                Expect("Frames:");
                int frameCount = int.Parse(Next(), CultureInfo.InvariantCulture);
                Expect("Frame");
                Expect("Time:");
                float frameTime = ReadFloat();

                // With a root of 6 channels and one joint of 3, each frame holds 9 values; a frame
                // time of 0.0333 puts frame 3 at 0.0999 seconds.
                for (int f = 0; f < frameCount; f++)
                {
                    foreach (BVF_Bone bone in bones)
                    {
                        foreach (string channel in bone.channels)
                        {
                            bone.channelValues[channel] = ReadFloat();
                        }
                        bone.KeyFrames.Add(CreateKeyframe(bone, f * frameTime));
                    }
                }

                Asset_Animation animation = new Asset_Animation(JobRef);
                foreach (BVF_Bone bone in bones)
                {
                    // Filtering happens after all frames are read, so dropped bones still consume
                    // their values and the cursor stays aligned for later bones.
                    if (AvatarModel == null || AvatarModel.GetBones.Any(b => b.bone_name == bone.bone_name))
                    {
                        animation.Bones.Add(new Asset_Animation.Bone() { Name = bone.bone_name, Keyframes = bone.KeyFrames });
                    }
                }

                Directory.CreateDirectory(Path_Base + Path_WorkingDir);
                JobName = Path.GetFileNameWithoutExtension(bvhPath);
                Path_TempFull = Path_Base + Path_WorkingDir + JobRef.ToString("N") + animation.GetExtention;
                new IO_Animation().Write_Animation(Path_TempFull, animation);

                UploadJob_Main = CreateUploadJob(Enum_AssetType.Animation, Asset_Animation.CurrentFormat, Path_TempFull, Constants.FolderAnimation);
                // RequestID becomes JobRef, the ID the animation asset was built with.
                UploadJob_Main.RequestID = JobRef;
                UploadJob_Main.InventoryName = JobName;
                // Keyed by JobRef, so a second Import without ResetImporter throws
                // ArgumentException, which the catch filter does not handle.
                ImportedItems.Add(JobRef, UploadJob_Main);
                return true;
            }
            catch (Exception ex) when (ex is GalaxyImportException || ex is FormatException)
            {
                // Only malformed content is caught; a missing file, for one, reaches the caller.
                ErrorMsg = ex.Message;
                Logger?.AddException(ex, 1);
                return false;
            }
        }

        /// <summary>
        /// Reads a ROOT or JOINT block (name first) and its children; End Sites are not bones
        /// </summary>
        private void ReadBone(BVF_Bone parent, List<BVF_Bone> bones)
        {
            BVF_Bone bone = new BVF_Bone() { bone_name = Next(), bone_parent = parent };
            parent?.bone_children.Add(bone);
            bones.Add(bone);

            Expect("{");
            Expect("OFFSET");
            bone.bone_offset = new Vector3(ReadFloat(), ReadFloat(), ReadFloat());
            Expect("CHANNELS");
            int channelCount = int.Parse(Next(), CultureInfo.InvariantCulture);
            for (int i = 0; i < channelCount; i++)
            {
                // Channel order is both the order frame values are read in and the order rotations
                // are applied.
                bone.Add(Next());
            }

            string token;
            // A nested JOINT recurses and consumes its own braces, so this loop ends at this
            // block's closing brace.
            while ((token = Next()) != "}")
            {
                if (token == "JOINT")
                {
                    ReadBone(bone, bones);
                }
                else if (token == "End")
                {
                    Expect("Site");
                    Expect("{");
                    Expect("OFFSET");
                    // End Site offsets are skipped; they make no bone and take no frame values.
                    ReadFloat(); ReadFloat(); ReadFloat();
                    Expect("}");
                }
                else
                {
                    throw new GalaxyImportException("Unexpected '" + token + "' in the BVH hierarchy");
                }
            }
        }

        /// <summary>
        /// The bone's pose from its current channel values: offset plus position channels, rotations applied in channel order
        /// </summary>
        private static Asset_Animation.Keyframe CreateKeyframe(BVF_Bone bone, float time)
        {
            // Rotations multiply in channel order, so channels listed z, x, y give rz * rx * ry;
            // other channels leave it unchanged.
            Quaternion rotation = Quaternion.Identity;
            foreach (string channel in bone.channels)
            {
                float angle = MathHelper.ToRadians(bone[channel]);
                switch (channel)
                {
                    case "xrotation": rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitX, angle); break;
                    case "yrotation": rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, angle); break;
                    case "zrotation": rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitZ, angle); break;
                }
            }

            return new Asset_Animation.Keyframe()
            {
                Time = time,
                Translation = bone.bone_offset + new Vector3(bone["xposition"], bone["yposition"], bone["zposition"]),
                Rotation = rotation
            };
        }

        private string Next()
        {
            if (TokenIndex >= Tokens.Length)
            {
                // Truncated input surfaces here, and Import reports it as false with ErrorMsg set.
                throw new GalaxyImportException("The BVH file ended early");
            }
            return Tokens[TokenIndex++];
        }

        private void Expect(string token)
        {
            string found = Next();
            // Keywords match ignoring case, so Hierarchy passes for HIERARCHY.
            if (!string.Equals(found, token, StringComparison.OrdinalIgnoreCase))
            {
                throw new GalaxyImportException("Expected '" + token + "' in the BVH file, found '" + found + "'");
            }
        }

        private float ReadFloat()
        {
            // Invariant culture needs a dot as decimal separator on any locale; 1,5 throws
            // FormatException, which Import catches.
            return float.Parse(Next(), CultureInfo.InvariantCulture);
        }
    }
}
