/*
 * Runs every registered character once per simulation timestep, after collision detection, by
 * subscribing to the timestepper in Initialize. Characters live densely in an array indexed
 * through a body-handle map; removal moves the last character into the freed slot. Each update
 * casts a ray down the character's local up axis against every static, using simple ray tests for
 * meshes, boxes, cylinders and spheres. It then uses the hit distance and normal to decide
 * support, snap the character to the ground, jump, steer horizontally, or push it out of the
 * surface. Only the body's pose and velocity are changed.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using BepuPhysics;
using BepuPhysics.Collidables;
using BepuUtilities;
using BepuUtilities.Memory;

namespace Galaxy.Viewer.Physics
{
    /// <summary>
    /// Walking characters without a solver. After each timestep a character looks for the ground below its capsule among
    /// the statics: standing on a walkable slope it is set on the ground, moves toward its target velocity (X to the
    /// right of its view direction, Y along it) as fast as its horizontal force allows, and jumps when asked; in the air
    /// it falls under gravity until it lands, and it never sinks into what is below it
    /// </summary>
    internal class CharacterControllers
    {
        /// <summary>
        /// Null until Initialize runs; UpdateCharacters depends on it
        /// </summary>
        private Simulation Simulation;
        /// <summary>
        /// Slots 0 to CharacterCount-1 are live; the array starts at 4 and doubles when full (4, 8,
        /// 16...)
        /// </summary>
        private CharacterController[] Characters = new CharacterController[4];
        private int CharacterCount;
        /// <summary>
        /// Kept in step with the array by the swap in RemoveCharacterByBodyHandle
        /// </summary>
        private readonly Dictionary<BodyHandle, int> BodyHandleToCharacter = new Dictionary<BodyHandle, int>();

        internal CharacterControllers(BufferPool pool)
        {
        }

        /// <summary>
        /// Called by the narrow phase callbacks when the simulation is created
        /// </summary>
        internal void Initialize(Simulation simulation)
        {
            Simulation = simulation;
            // From here on every timestep updates all characters after collision detection
            simulation.Timestepper.CollisionsDetected += UpdateCharacters;
        }

        internal ref CharacterController AllocateCharacter(BodyHandle bodyHandle)
        {
            if (CharacterCount == Characters.Length) Array.Resize(ref Characters, CharacterCount * 2);

            // A handle already registered throws before the count changes
            BodyHandleToCharacter.Add(bodyHandle, CharacterCount);
            // The returned ref points into the array, so it goes stale after a later allocation
            // resizes it or a removal moves entries
            ref CharacterController character = ref Characters[CharacterCount++];
            character = new CharacterController { BodyHandle = bodyHandle };
            return ref character;
        }

        internal ref CharacterController GetCharacterByBodyHandle(BodyHandle bodyHandle)
        {
            // An unregistered handle throws KeyNotFoundException
            return ref Characters[BodyHandleToCharacter[bodyHandle]];
        }

        internal void RemoveCharacterByBodyHandle(BodyHandle bodyHandle)
        {
            int index = BodyHandleToCharacter[bodyHandle];
            BodyHandleToCharacter.Remove(bodyHandle);

            // Swap-remove: with 5 characters, removing index 1 moves the one at index 4 into slot
            // 1, updates its map entry and clears slot 4, so the order of characters is not kept
            int last = --CharacterCount;
            if (index != last)
            {
                Characters[index] = Characters[last];
                BodyHandleToCharacter[Characters[index].BodyHandle] = index;
            }
            Characters[last] = default;
        }

        private void UpdateCharacters(float dt, IThreadDispatcher threadDispatcher)
        {
            // Characters are updated one after another; the thread dispatcher is not used
            for (int i = 0; i < CharacterCount; i++) UpdateCharacter(ref Characters[i], dt);
        }

        private void UpdateCharacter(ref CharacterController character, float dt)
        {
            BodyReference body = new BodyReference(character.BodyHandle, Simulation.Bodies);
            // The body's shape must be a capsule for this read to be valid
            Capsule capsule = Simulation.Shapes.GetShape<Capsule>(body.Collidable.Shape.Index);
            ref RigidPose pose = ref body.Pose;
            ref BodyVelocity velocity = ref body.Velocity;

            QuaternionEx.Transform(character.LocalUp, pose.Orientation, out Vector3 up);
            // Vertical speed along the character's own up axis, negative while falling
            float upSpeed = Vector3.Dot(velocity.Linear, up);

            //The ray starts at the top of the capsule, or where a fast fall began, and reaches past the feet
            float feet = capsule.HalfLength + capsule.Radius;
            // With HalfLength 0.5 and Radius 0.5, feet is 1; falling at 10 units a second with dt
            // 1/60 adds about 0.17, so the ray starts about 1.17 above the centre
            float rayStart = feet + Math.Max(0f, -upSpeed * dt);
            bool grounded = FindGround(pose.Position + up * rayStart, -up, rayStart + feet - character.MinimumSupportContinuationDepth,
                out float groundT, out Vector3 groundNormal);
            // Ray distance minus the stretch from start to feet: with rayStart 1, feet 1 and a hit
            // at 2.05, the feet are 0.05 above the ground; a negative value means the capsule has
            // sunk in
            float gap = grounded ? groundT - rayStart - feet : float.MaxValue; //Height of the feet above the ground

            //A new support must touch the ground; a kept one may leave it by the continuation depth (walking downhill)
            float supportGap = character.Supported ? -character.MinimumSupportContinuationDepth : -character.MinimumSupportDepth;
            // Support needs a hit, a slope within the limit (a CosMaximumSlope of 0.707 rejects
            // anything steeper than 45 degrees), a small enough gap, and, for new support, no
            // upward speed, so a character that has just jumped is not caught again on the way up
            character.Supported = grounded && Vector3.Dot(groundNormal, up) >= character.CosMaximumSlope && gap <= supportGap
                && (character.Supported || upSpeed <= 0f);

            if (character.Supported)
            {
                if (character.TryJump)
                {
                    // Sets the vertical speed to exactly JumpVelocity whatever it was: upSpeed
                    // -0.2 with JumpVelocity 5 adds 5.2
                    velocity.Linear += up * (character.JumpVelocity - upSpeed);
                    character.Supported = false;
                }
                else
                {
                    // Moves the feet onto the ground and cancels the vertical speed, which keeps
                    // the character on downhill slopes
                    pose.Position -= up * gap;
                    velocity.Linear -= up * upSpeed;
                }

                Vector3 right = Vector3.Cross(character.ViewDirection, up);
                // A view direction parallel to up gives no right axis, so horizontal steering is
                // skipped for that step
                if (right.LengthSquared() > 1e-10f)
                {
                    right = Vector3.Normalize(right);
                    // Forward is the view direction flattened onto the plane perpendicular to up
                    Vector3 forward = Vector3.Cross(up, right);
                    Vector3 target = right * character.TargetVelocity.X + forward * character.TargetVelocity.Y;
                    // Only the horizontal part of the velocity is steered; the vertical part is
                    // left alone
                    Vector3 change = target - (velocity.Linear - up * Vector3.Dot(velocity.Linear, up));

                    // Largest speed change per step from F = m·a: force 1000, inverse mass 0.0125
                    // and dt 1/60 allow about 0.21; an inverse mass of 0 allows none
                    float maximumChange = character.MaximumHorizontalForce * body.LocalInertia.InverseMass * dt;
                    float length = change.Length();
                    // Shortens the change to that limit while keeping its direction
                    if (length > maximumChange) change *= maximumChange / length;
                    velocity.Linear += change;
                }
            }
            else if (grounded && gap < 0f)
            {
                //Too steep to stand on, or landing: rest on the surface instead of sinking into it
                pose.Position -= up * gap;
                // Only downward speed is removed, so a character moving up keeps its speed
                if (upSpeed < 0f) velocity.Linear -= up * upSpeed;
            }
        }

        /// <summary>
        /// Nearest static surface along the ray: terrain meshes, boxes and spheres (cylinders by their bounding box)
        /// </summary>
        private bool FindGround(Vector3 origin, Vector3 direction, float maximumT, out float groundT, out Vector3 groundNormal)
        {
            // Starting at maximumT makes hits beyond the ray's reach lose the t < groundT test
            groundT = maximumT;
            groundNormal = Vector3.Zero;
            bool found = false;

            for (int i = 0; i < Simulation.Statics.Count; i++)
            {
                Simulation.Statics.GetDescription(Simulation.Statics.IndexToHandle[i], out StaticDescription description);
                Quaternion inverse = Quaternion.Conjugate(description.Pose.Orientation);
                // The ray is moved into the static's local frame with the inverse rotation;
                // rotation keeps lengths, so the local t is also the world distance
                Vector3 localOrigin = Vector3.Transform(origin - description.Pose.Position, inverse);
                Vector3 localDirection = Vector3.Transform(direction, inverse);
                TypedIndex shape = description.Collidable.Shape;

                bool hit;
                float t;
                Vector3 normal;
                if (shape.Type == BepuPhysics.Collidables.Mesh.Id)
                {
                    hit = RayMesh(Simulation.Shapes.GetShape<BepuPhysics.Collidables.Mesh>(shape.Index), localOrigin, localDirection, out t, out normal);
                }
                else if (shape.Type == Box.Id)
                {
                    Box box = Simulation.Shapes.GetShape<Box>(shape.Index);
                    hit = RayBox(localOrigin, localDirection, new Vector3(box.HalfWidth, box.HalfHeight, box.HalfLength), out t, out normal);
                }
                else if (shape.Type == Cylinder.Id)
                {
                    Cylinder cylinder = Simulation.Shapes.GetShape<Cylinder>(shape.Index);
                    hit = RayBox(localOrigin, localDirection, new Vector3(cylinder.Radius, cylinder.HalfLength, cylinder.Radius), out t, out normal);
                }
                else if (shape.Type == Sphere.Id)
                {
                    hit = RaySphere(localOrigin, localDirection, Simulation.Shapes.GetShape<Sphere>(shape.Index).Radius, out t, out normal);
                }
                else continue;

                if (hit && t < groundT)
                {
                    groundT = t;
                    // The local normal is rotated back into world space before the slope test
                    groundNormal = Vector3.Transform(normal, description.Pose.Orientation);
                    found = true;
                }
            }

            return found;
        }

        private static bool RayMesh(BepuPhysics.Collidables.Mesh mesh, Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
        {
            t = float.MaxValue;
            normal = Vector3.Zero;
            for (int i = 0; i < mesh.Triangles.Length; i++)
            {
                Triangle triangle = mesh.Triangles[i];
                // Vertices are scaled per axis by the mesh scale; every triangle is tested and the
                // nearest hit is kept
                if (RayTriangle(origin, direction, triangle.A * mesh.Scale, triangle.B * mesh.Scale, triangle.C * mesh.Scale, out float tTriangle, out Vector3 nTriangle)
                    && tTriangle < t)
                {
                    t = tTriangle;
                    normal = nTriangle;
                }
            }
            return t < float.MaxValue;
        }

        //Both faces count: the normal returned faces the ray's origin
        private static bool RayTriangle(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.Zero;
            Vector3 ab = b - a, ac = c - a;
            Vector3 p = Vector3.Cross(direction, ac);
            float det = Vector3.Dot(ab, p);
            // A determinant near zero means the ray runs parallel to the triangle's plane
            if (Math.Abs(det) < 1e-12f) return false;

            Vector3 s = origin - a;
            float u = Vector3.Dot(s, p) / det;
            // u and v are barycentric coordinates; the hit lies inside only when u ≥ 0, v ≥ 0 and
            // u + v ≤ 1
            if (u < 0f || u > 1f) return false;

            Vector3 q = Vector3.Cross(s, ab);
            float v = Vector3.Dot(direction, q) / det;
            if (v < 0f || u + v > 1f) return false;

            t = Vector3.Dot(ac, q) / det;
            // Hits behind the origin are rejected
            if (t < 0f) return false;

            normal = Vector3.Normalize(Vector3.Cross(ab, ac));
            if (Vector3.Dot(normal, direction) > 0f) normal = -normal;
            return true;
        }

        //A ray starting inside the box does not hit it
        private static bool RayBox(Vector3 origin, Vector3 direction, Vector3 halfExtents, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.Zero;
            float tNear = float.MinValue, tFar = float.MaxValue;
            int nearAxis = -1;

            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis], h = halfExtents[axis];
                // A ray parallel to an axis misses unless its origin lies within that axis's slab
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < -h || o > h) return false;
                    continue;
                }

                float t1 = (-h - o) / d, t2 = (h - o) / d;
                // Per axis, t1 is where the ray enters the slab and t2 where it leaves; the box is
                // hit where all entries come before all exits
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear) { tNear = t1; nearAxis = axis; }
                if (t2 < tFar) tFar = t2;
            }

            // With origin (0,5,0), direction (0,-1,0) and half extents (1,1,1), the y axis gives
            // tNear 4 and the x and z axes are parallel and inside, so the hit is at t 4; nearAxis
            // stays -1 only for a zero direction
            if (nearAxis < 0 || tNear > tFar || tNear < 0f) return false;

            t = tNear;
            // The hit face opposes the ray: a ray going down the y axis gets the normal (0,1,0)
            normal[nearAxis] = direction[nearAxis] > 0f ? -1f : 1f;
            return true;
        }

        private static bool RaySphere(Vector3 origin, Vector3 direction, float radius, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.Zero;
            // This form of the quadratic takes direction as unit length: origin (0,3,0), direction
            // (0,-1,0) and radius 1 give b -3, discriminant 1 and t 2
            float b = Vector3.Dot(origin, direction);
            float discriminant = b * b - (Vector3.Dot(origin, origin) - radius * radius);
            if (discriminant < 0f) return false;

            t = -b - MathF.Sqrt(discriminant);
            // A negative near root means the origin is inside the sphere or the sphere lies behind
            // it, and either counts as a miss
            if (t < 0f) return false;

            normal = Vector3.Normalize(origin + direction * t);
            return true;
        }
    }
}
