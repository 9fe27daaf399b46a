/*
 * Keeps a list of short-lived particles for each modifier instance. Update ages and moves them
 * each frame, drops the expired ones and spawns new ones at a steady rate. Draw turns each
 * particle into a two-vertex line running from where it was a tenth of a second earlier to where
 * it is now. Spawned particles start above the model's bounds, fly along its up axis with a random
 * tilt and fade out over their life. Remove discards them, leaving nothing to draw.
 */
using System;
using System.Collections.Generic;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Modifiers
{
    /// <summary>
    /// A fountain of particles rising from the top of the model while applied, each drawn as a short fading streak
    /// </summary>
    internal class Mod_Particles : Mod_Base
    {
        private static readonly float SpawnPerSecond = 25f;
        /// <summary>
        /// With 25 spawns a second and 2 seconds of life, about 50 particles are alive at once
        /// </summary>
        private static readonly float ParticleLife = 2f;
        private static readonly float ParticleSpeed = 1.5f;
        private static readonly float StreakSeconds = 0.1f;

        private static readonly Random Rand = new Random();
        private static BasicEffect ParticleEffect;

        private readonly List<Particle> Particles;
        private float SpawnDue;
        private VertexPositionColor[] StreakVertices;

        internal Mod_Particles(BaseModel model, ISubAssetModelMod modifier) : base(model, modifier)
        {
            Particles = new List<Particle>();
            StreakVertices = new VertexPositionColor[0];
        }

        internal override void Remove()
        {
            Particles.Clear();
        }

        internal override void Update(GameTime gTime)
        {
            float elapsed = (float)gTime.ElapsedGameTime.TotalSeconds;

            // Walks backwards so that RemoveAt does not shift a particle that has yet to be
            // visited
            for (int i = Particles.Count - 1; i >= 0; i--)
            {
                Particle p = Particles[i];
                p.TTL -= elapsed;
                if (p.TTL <= 0)
                {
                    Particles.RemoveAt(i);
                    continue;
                }
                p.Position = p.Position + p.Direction * elapsed;
                // Alpha falls with the remaining life: 0.5 s left of 2 s gives 0.25
                p.Colour.W = p.TTL / ParticleLife;
                Particles[i] = p;
            }

            // Fractions carry over between frames: at 60 frames a second each frame adds about
            // 0.42, so a particle is added every second or third frame
            SpawnDue += elapsed * SpawnPerSecond;
            while (SpawnDue >= 1f)
            {
                Particles.Add(Spawn());
                SpawnDue -= 1f;
            }
        }

        private Particle Spawn()
        {
            // Bounding box is axis aligned around the model's position, in world orientation
            BoundingBox box = Model.GroupBounding.Bounding_AABox;
            Vector3 up = Vector3.TransformNormal(Vector3.Up, Model.RotationBaseMatrix);
            // Box centre pushed along up by half the box diagonal: a box from (-1,0,-1) to (1,2,1)
            // with up (0,1,0) gives (0,2.73,0)
            Vector3 top = (box.Min + box.Max) * 0.5f + up * (box.Max - box.Min).Length() * 0.5f;

            Vector3 spread = new Vector3((float)Rand.NextDouble() - 0.5f, (float)Rand.NextDouble() - 0.5f, (float)Rand.NextDouble() - 0.5f);
            // Each spread component lies in [-0.5, 0.5) and tilts the direction, which is then
            // scaled to 1.5 units a second
            Vector3 direction = Vector3.Normalize(up + spread) * ParticleSpeed;

            return new Particle
            {
                Position = Model.WorldPositionS + top,
                Direction = direction,
                Colour = new Vector4(1f, 0.6f + 0.4f * (float)Rand.NextDouble(), 0.2f, 1f),
                TTL = ParticleLife
            };
        }

        internal override void Draw(CameraData camera)
        {
            if (Particles.Count == 0) return;

            if (ParticleEffect == null)
            {
                ParticleEffect = new BasicEffect(Program.GameCore.GraphicsDevice);
                ParticleEffect.VertexColorEnabled = true;
            }

            // The array only grows; entries past Particles.Count * 2 are leftovers and are not
            // drawn
            if (StreakVertices.Length < Particles.Count * 2)
                StreakVertices = new VertexPositionColor[Particles.Count * 2];

            for (int i = 0; i < Particles.Count; i++)
            {
                // Vertices are made relative to camera.PositionS and drawn with an identity world
                // matrix
                Vector3 head = Particles[i].Position - camera.PositionS;
                // The tail sits 0.15 units behind the head (1.5 units a second times 0.1 s) and
                // takes half the colour, alpha included
                Vector3 tail = head - (Vector3)Particles[i].Direction * StreakSeconds;
                StreakVertices[i * 2] = new VertexPositionColor(tail, new Color(Particles[i].Colour * 0.5f));
                StreakVertices[i * 2 + 1] = new VertexPositionColor(head, new Color(Particles[i].Colour));
            }

            ParticleEffect.World = Matrix.Identity;
            ParticleEffect.View = camera.View;
            ParticleEffect.Projection = camera.Projection;

            foreach (EffectPass pass in ParticleEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Program.GameCore.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, StreakVertices, 0, Particles.Count);
            }
        }
    }
}
