// Stand-in: the default avatar of the default asset set, a plain skinned figure of boxes with its skeleton and
// its walk, run and idle animations.
using System;
using System.Collections.Generic;
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Stubs.DefaultAssets
{
    /// <summary>
    /// The avatar model as the viewer reads it: bone 0 an identity root the meshes hang from; the joints named as in
    /// BVH motion files, so imported animations find them; a bone at each Enum_AttachPoint value, named as the point
    /// in capitals (attachments and the name tag index the bone list by it, so the list runs to the last point);
    /// unused bones in the gaps. Meshes in the order AvatarBase retextures them: eye left, eye right, head, lower, upper.
    /// Feet on y = 0, facing +Z, the avatar's left on +X.
    /// </summary>
    internal static class DefaultAvatar
    {
        private static readonly (string Name, string Parent, Vector3 Position)[] Joints =
        {
            ("hip", null, new Vector3(0, 0.95f, 0)),
            ("abdomen", "hip", new Vector3(0, 1.1f, 0)),
            ("chest", "abdomen", new Vector3(0, 1.3f, 0)),
            ("neck", "chest", new Vector3(0, 1.5f, 0)),
            ("head", "neck", new Vector3(0, 1.6f, 0)),
            ("lCollar", "chest", new Vector3(0.08f, 1.45f, 0)),
            ("lShldr", "lCollar", new Vector3(0.24f, 1.45f, 0)),
            ("lForeArm", "lShldr", new Vector3(0.24f, 1.17f, 0)),
            ("lHand", "lForeArm", new Vector3(0.24f, 0.88f, 0)),
            ("rCollar", "chest", new Vector3(-0.08f, 1.45f, 0)),
            ("rShldr", "rCollar", new Vector3(-0.24f, 1.45f, 0)),
            ("rForeArm", "rShldr", new Vector3(-0.24f, 1.17f, 0)),
            ("rHand", "rForeArm", new Vector3(-0.24f, 0.88f, 0)),
            ("lThigh", "hip", new Vector3(0.1f, 0.92f, 0)),
            ("lShin", "lThigh", new Vector3(0.1f, 0.5f, 0)),
            ("lFoot", "lShin", new Vector3(0.1f, 0.08f, 0)),
            ("rThigh", "hip", new Vector3(-0.1f, 0.92f, 0)),
            ("rShin", "rThigh", new Vector3(-0.1f, 0.5f, 0)),
            ("rFoot", "rShin", new Vector3(-0.1f, 0.08f, 0))
        };

        private static readonly Dictionary<Enum_AttachPoint, (string Joint, Vector3 Position)> AttachPoints = new Dictionary<Enum_AttachPoint, (string, Vector3)>()
        {
            { Enum_AttachPoint.Pelvis, ("hip", new Vector3(0, 0.95f, 0)) },
            { Enum_AttachPoint.Butt, ("hip", new Vector3(0, 0.9f, -0.12f)) },
            { Enum_AttachPoint.Belly, ("abdomen", new Vector3(0, 1.1f, 0.1f)) },
            { Enum_AttachPoint.Left_Handle, ("hip", new Vector3(0.18f, 1f, 0)) },
            { Enum_AttachPoint.Right_Handle, ("hip", new Vector3(-0.18f, 1f, 0)) },
            { Enum_AttachPoint.Lower_Back, ("abdomen", new Vector3(0, 1.1f, -0.1f)) },
            { Enum_AttachPoint.Chest, ("chest", new Vector3(0, 1.35f, 0.1f)) },
            { Enum_AttachPoint.Left_Pec, ("chest", new Vector3(0.09f, 1.38f, 0.1f)) },
            { Enum_AttachPoint.Right_Pec, ("chest", new Vector3(-0.09f, 1.38f, 0.1f)) },
            { Enum_AttachPoint.Upper_Back, ("chest", new Vector3(0, 1.38f, -0.1f)) },
            { Enum_AttachPoint.Neck, ("neck", new Vector3(0, 1.55f, 0)) },
            { Enum_AttachPoint.Head, ("head", new Vector3(0, 1.72f, 0)) },
            { Enum_AttachPoint.L_Clavicle, ("lCollar", new Vector3(0.14f, 1.46f, 0)) },
            { Enum_AttachPoint.L_Upper_Arm, ("lShldr", new Vector3(0.24f, 1.31f, 0)) },
            { Enum_AttachPoint.L_Lower_Arm, ("lForeArm", new Vector3(0.24f, 1.03f, 0)) },
            { Enum_AttachPoint.L_Hand, ("lHand", new Vector3(0.24f, 0.85f, 0)) },
            { Enum_AttachPoint.R_Clavicle, ("rCollar", new Vector3(-0.14f, 1.46f, 0)) },
            { Enum_AttachPoint.R_Upper_Arm, ("rShldr", new Vector3(-0.24f, 1.31f, 0)) },
            { Enum_AttachPoint.R_Lower_Arm, ("rForeArm", new Vector3(-0.24f, 1.03f, 0)) },
            { Enum_AttachPoint.R_Hand, ("rHand", new Vector3(-0.24f, 0.85f, 0)) },
            { Enum_AttachPoint.R_Upper_Leg, ("rThigh", new Vector3(-0.1f, 0.71f, 0)) },
            { Enum_AttachPoint.R_Lower_Leg, ("rShin", new Vector3(-0.1f, 0.29f, 0)) },
            { Enum_AttachPoint.R_Foot, ("rFoot", new Vector3(-0.1f, 0.04f, 0.04f)) },
            { Enum_AttachPoint.L_Upper_Leg, ("lThigh", new Vector3(0.1f, 0.71f, 0)) },
            { Enum_AttachPoint.L_Lower_Leg, ("lShin", new Vector3(0.1f, 0.29f, 0)) },
            { Enum_AttachPoint.L_Foot, ("lFoot", new Vector3(0.1f, 0.04f, 0.04f)) }
        };

        /// <summary>
        /// Bone list index of each joint: the free indices after the root, in order (parents come first)
        /// </summary>
        private static Dictionary<string, int> JointIndices()
        {
            Dictionary<string, int> indices = new Dictionary<string, int>();
            int index = 1;
            foreach (var joint in Joints)
            {
                while (AttachPoints.ContainsKey((Enum_AttachPoint)index))
                {
                    index++;
                }
                indices.Add(joint.Name, index++);
            }
            return indices;
        }

        private static Vector3 JointPosition(string name)
        {
            foreach (var joint in Joints)
            {
                if (joint.Name == name)
                {
                    return joint.Position;
                }
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// The joint's bind offset from its parent
        /// </summary>
        private static Vector3 JointOffset((string Name, string Parent, Vector3 Position) joint)
        {
            return joint.Parent == null ? joint.Position : joint.Position - JointPosition(joint.Parent);
        }

        internal static List<SubAsset_ModelBone> Skeleton()
        {
            int count = 0;
            foreach (Enum_AttachPoint point in AttachPoints.Keys)
            {
                count = Math.Max(count, (int)point + 1);
            }
            SubAsset_ModelBone[] bones = new SubAsset_ModelBone[count];
            bones[0] = new SubAsset_ModelBone() { bone_name = "root", bone_bind = Matrix.Identity, bone_parent = -1 };

            Dictionary<string, int> jointIndices = JointIndices();
            foreach (var joint in Joints)
            {
                bones[jointIndices[joint.Name]] = new SubAsset_ModelBone()
                {
                    bone_name = joint.Name,
                    bone_bind = Matrix.CreateTranslation(JointOffset(joint)),
                    bone_parent = (short)(joint.Parent == null ? 0 : jointIndices[joint.Parent])
                };
            }
            foreach (KeyValuePair<Enum_AttachPoint, (string Joint, Vector3 Position)> point in AttachPoints)
            {
                bones[(int)point.Key] = new SubAsset_ModelBone()
                {
                    bone_name = point.Key.ToString().ToUpperInvariant(),
                    bone_bind = Matrix.CreateTranslation(point.Value.Position - JointPosition(point.Value.Joint)),
                    bone_parent = (short)jointIndices[point.Value.Joint]
                };
            }

            for (int i = 0; i < bones.Length; i++)
            {
                if (bones[i] == null)
                {
                    bones[i] = new SubAsset_ModelBone() { bone_name = "bone_" + i.ToString("000"), bone_bind = Matrix.Identity, bone_parent = 0 };
                }
                bones[i].bone_index = (short)i;
            }
            return new List<SubAsset_ModelBone>(bones);
        }

        /// <summary>
        /// The five meshes' geometries (eye left, eye right, head, lower, upper) with the joints each is skinned to
        /// </summary>
        internal static List<(Asset_Geometry Geometry, List<int> SkeletonSubSet)> Meshes(Guid[] geometryIDs, bool male)
        {
            float chestWidth = male ? 0.4f : 0.34f;
            float hipWidth = male ? 0.32f : 0.36f;
            List<(Asset_Geometry, List<int>)> meshes = new List<(Asset_Geometry, List<int>)>();

            meshes.Add(SkinnedBoxes(geometryIDs[0], ("head", new Vector3(0.035f, 1.7f, 0.1f), new Vector3(0.03f, 0.03f, 0.02f))));
            meshes.Add(SkinnedBoxes(geometryIDs[1], ("head", new Vector3(-0.035f, 1.7f, 0.1f), new Vector3(0.03f, 0.03f, 0.02f))));
            meshes.Add(SkinnedBoxes(geometryIDs[2],
                ("head", new Vector3(0, 1.7f, 0), new Vector3(0.18f, 0.24f, 0.2f)),
                ("neck", new Vector3(0, 1.54f, 0), new Vector3(0.08f, 0.1f, 0.08f))));
            meshes.Add(SkinnedBoxes(geometryIDs[3],
                ("hip", new Vector3(0, 0.95f, 0), new Vector3(hipWidth, 0.2f, 0.2f)),
                ("lThigh", new Vector3(0.1f, 0.71f, 0), new Vector3(0.13f, 0.42f, 0.13f)),
                ("lShin", new Vector3(0.1f, 0.29f, 0), new Vector3(0.11f, 0.42f, 0.11f)),
                ("lFoot", new Vector3(0.1f, 0.04f, 0.04f), new Vector3(0.1f, 0.08f, 0.24f)),
                ("rThigh", new Vector3(-0.1f, 0.71f, 0), new Vector3(0.13f, 0.42f, 0.13f)),
                ("rShin", new Vector3(-0.1f, 0.29f, 0), new Vector3(0.11f, 0.42f, 0.11f)),
                ("rFoot", new Vector3(-0.1f, 0.04f, 0.04f), new Vector3(0.1f, 0.08f, 0.24f))));
            meshes.Add(SkinnedBoxes(geometryIDs[4],
                ("abdomen", new Vector3(0, 1.15f, 0), new Vector3(0.3f, 0.2f, 0.18f)),
                ("chest", new Vector3(0, 1.35f, 0), new Vector3(chestWidth, 0.22f, 0.2f)),
                ("lShldr", new Vector3(0.24f, 1.31f, 0), new Vector3(0.08f, 0.28f, 0.08f)),
                ("lForeArm", new Vector3(0.24f, 1.02f, 0), new Vector3(0.07f, 0.32f, 0.07f)),
                ("rShldr", new Vector3(-0.24f, 1.31f, 0), new Vector3(0.08f, 0.28f, 0.08f)),
                ("rForeArm", new Vector3(-0.24f, 1.02f, 0), new Vector3(0.07f, 0.32f, 0.07f))));
            return meshes;
        }

        /// <summary>
        /// Boxes each wholly skinned to one joint; the skeleton subset lists those joints' bone indices
        /// </summary>
        private static (Asset_Geometry, List<int>) SkinnedBoxes(Guid geometryID, params (string Joint, Vector3 Centre, Vector3 Size)[] boxes)
        {
            Dictionary<string, int> jointIndices = JointIndices();
            GeometryBuilder builder = new GeometryBuilder(true);
            List<int> subSet = new List<int>();
            foreach (var box in boxes)
            {
                int bone = jointIndices[box.Joint];
                if (!subSet.Contains(bone))
                {
                    subSet.Add(bone);
                }
                builder.Bone = (byte)subSet.IndexOf(bone);
                builder.Box(box.Centre, box.Size, false);
            }
            return (builder.ToGeometry(geometryID), subSet);
        }

        internal static Asset_Animation Idle(Guid assetID)
        {
            return Swing(assetID, 2f, 0f, 0f, 0f);
        }

        internal static Asset_Animation Walk(Guid assetID)
        {
            return Swing(assetID, 1f, 25f, 20f, -10f);
        }

        internal static Asset_Animation Run(Guid assetID)
        {
            return Swing(assetID, 0.6f, 45f, 35f, -70f);
        }

        /// <summary>
        /// One looping cycle over every joint: the legs swing about X in turn, each arm against its leg, the forearms
        /// held bent; the other joints keep their bind pose
        /// </summary>
        private static Asset_Animation Swing(Guid assetID, float period, float legDegrees, float armDegrees, float forearmDegrees)
        {
            const int steps = 8;
            Asset_Animation animation = new Asset_Animation(assetID);
            foreach (var joint in Joints)
            {
                Asset_Animation.Bone bone = new Asset_Animation.Bone() { Name = joint.Name };
                for (int step = 0; step <= steps; step++)
                {
                    float swing = (float)Math.Sin(MathHelper.TwoPi * step / steps);
                    float degrees;
                    switch (joint.Name)
                    {
                        case "lThigh": degrees = legDegrees * swing; break;
                        case "rThigh": degrees = -legDegrees * swing; break;
                        case "lShldr": degrees = -armDegrees * swing; break;
                        case "rShldr": degrees = armDegrees * swing; break;
                        case "lForeArm":
                        case "rForeArm": degrees = forearmDegrees; break;
                        default: degrees = 0; break;
                    }
                    bone.Keyframes.Add(new Asset_Animation.Keyframe()
                    {
                        Time = period * step / steps,
                        Translation = JointOffset(joint),
                        Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(degrees))
                    });
                }
                animation.Bones.Add(bone);
            }
            return animation;
        }
    }
}
