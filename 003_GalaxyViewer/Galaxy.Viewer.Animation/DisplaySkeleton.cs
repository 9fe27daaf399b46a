/*
 * Draws a model's bones as lines for debugging. BuildSkeleton keeps only the non-root bones, taken
 * either directly or from those an animation clip resolves, and sizes a vertex array with two
 * entries per bone. Update copies each bone's and its parent's absolute translations into that
 * array, so it must run after the bones' transforms change for the drawing to follow them.
 * DrawSkeleton then draws one line per bone through a BasicEffect that all instances share.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Animation
{
    /// <summary>
    /// Debug view of a model's skeleton: a line from each bone to its parent, following the bones' current transforms
    /// </summary>
    internal class DisplaySkeleton
    {
        private static readonly BasicEffect LineEffect;

        private Mesh.ModelBone[] Bones;
        private VertexPositionColor[] LineVertices;

        static DisplaySkeleton()
        {
            // Built on the first use of the class, so the game's graphics device must already
            // exist by then
            LineEffect = new BasicEffect(Program.GameCore.GraphicsDevice);
            LineEffect.VertexColorEnabled = true;
        }

        internal DisplaySkeleton()
        {
            Bones = new Mesh.ModelBone[0];
            LineVertices = new VertexPositionColor[0];
        }

        /// <summary>
        /// The bones the clip animates
        /// </summary>
        internal void BuildSkeleton(AnimationClip clip)
        {
            List<Mesh.ModelBone> bones = new List<Mesh.ModelBone>();
            foreach (ClipBone clipBone in clip.ClipBones)
                if (clipBone.Bone != null) bones.Add(clipBone.Bone);
            // Clip bones that resolved no model bone are skipped before the shared build
            BuildSkeleton(bones.ToArray());
        }

        internal void BuildSkeleton(Mesh.ModelBone[] bones)
        {
            List<Mesh.ModelBone> linked = new List<Mesh.ModelBone>();
            foreach (Mesh.ModelBone bone in bones)
                if (!bone.IsRoot) linked.Add(bone);

            Bones = linked.ToArray();
            // Slot 2i holds the parent's end and slot 2i+1 the bone's end, so 3 bones give 6
            // vertices
            LineVertices = new VertexPositionColor[Bones.Length * 2];
            Update();
        }

        internal void Update()
        {
            for (int i = 0; i < Bones.Length; i++)
            {
                LineVertices[i * 2] = new VertexPositionColor(Bones[i].ParentBone.Transform_Abs.Translation, Color.Yellow);
                LineVertices[i * 2 + 1] = new VertexPositionColor(Bones[i].Transform_Abs.Translation, Color.Red);
            }
        }

        internal void DrawSkeleton(Matrix world, Matrix view, Matrix projection)
        {
            if (Bones.Length == 0) return;

            LineEffect.World = world;
            LineEffect.View = view;
            LineEffect.Projection = projection;

            foreach (EffectPass pass in LineEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // The primitive count is in lines, not vertices, so Bones.Length covers the whole
                // array
                Program.GameCore.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, LineVertices, 0, Bones.Length);
            }
        }
    }
}
