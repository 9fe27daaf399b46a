/*
 * Applies gravity and exponential velocity damping to bodies with mass during BEPU's pose
 * integration. PrepareForIntegration turns the per-second settings into per-step values once per
 * step, and IntegrateVelocity then applies them to each body, so the prepare call must come first.
 */
using System;
using System.Numerics;
using BepuPhysics;

namespace Galaxy.Viewer.Physics
{
    /// <summary>
    /// Gravity and damping for every body with mass; damping is the fraction of velocity lost per second
    /// </summary>
    internal struct PoseIntegratorCallbacks : IPoseIntegratorCallbacks
    {
        private readonly Vector3 Gravity;
        private readonly float LinearDamping;
        private readonly float AngularDamping;

        private Vector3 GravityDt;
        private float LinearDampingDt;
        private float AngularDampingDt;

        internal PoseIntegratorCallbacks(Vector3 gravity, float linearDamping, float angularDamping) : this()
        {
            Gravity = gravity;
            LinearDamping = linearDamping;
            AngularDamping = angularDamping;
        }

        public void PrepareForIntegration(float dt)
        {
            GravityDt = Gravity * dt;
            // With damping 0.1 and dt 0.5 the factor is 0.9^0.5, about 0.949 per step. The clamp
            // turns damping above 1 into a factor of 0, and damping below 0 into a factor of 1, so
            // velocity never grows.
            LinearDampingDt = MathF.Pow(Math.Clamp(1 - LinearDamping, 0, 1), dt);
            AngularDampingDt = MathF.Pow(Math.Clamp(1 - AngularDamping, 0, 1), dt);
        }

        public void IntegrateVelocity(int bodyIndex, in RigidPose pose, in BodyInertia localInertia, int workerIndex, ref BodyVelocity velocity)
        {
            // Bodies with zero inverse mass keep their velocity untouched.
            if (localInertia.InverseMass > 0)
            {
                // Gravity is added before damping, so this step's gravity is damped too.
                velocity.Linear = (velocity.Linear + GravityDt) * LinearDampingDt;
                velocity.Angular *= AngularDampingDt;
            }
        }
    }
}
