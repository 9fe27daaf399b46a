// A plain stand-in for BepuPhysics 2.3 (simulation and timestepping), written from the viewer's calls; no solver, no contacts.
using System;
using System.Numerics;
using BepuPhysics.Collidables;
using BepuPhysics.CollisionDetection;
using BepuUtilities;
using BepuUtilities.Memory;

namespace BepuPhysics;

/// <summary>
/// Runs bodies with no solver and no broad or narrow phase: a timestep only moves each body by its
/// velocity on the calling thread (worker index 0), then raises the two events. Unlike Bepu, no
/// contacts, constraints or sleeping happen, and the buffer pool passed to Create is ignored.
/// </summary>
public interface IPoseIntegratorCallbacks
{
    /// <summary>Called once per timestep before any body's velocity is integrated.</summary>
    void PrepareForIntegration(float dt);

    /// <summary>Called for each body once its pose has moved; changes the body's velocity (gravity, damping).</summary>
    void IntegrateVelocity(int bodyIndex, in RigidPose pose, in BodyInertia localInertia, int workerIndex, ref BodyVelocity velocity);
}

public delegate void TimestepperStageHandler(float dt, IThreadDispatcher threadDispatcher);

public interface ITimestepper
{
    event TimestepperStageHandler BeforeCollisionDetection;
    event TimestepperStageHandler CollisionsDetected;

    void Timestep(Simulation simulation, float dt, IThreadDispatcher threadDispatcher = null);
}

public class PositionFirstTimestepper : ITimestepper
{
    public event TimestepperStageHandler BeforeCollisionDetection;
    public event TimestepperStageHandler CollisionsDetected;

    public void Timestep(Simulation simulation, float dt, IThreadDispatcher threadDispatcher = null)
    {
        simulation.IntegrateBodies(dt);
        BeforeCollisionDetection?.Invoke(dt, threadDispatcher);
        CollisionsDetected?.Invoke(dt, threadDispatcher);
    }
}

public class Simulation : IDisposable
{
    private IPoseIntegratorCallbacks poseIntegratorCallbacks;

    public Bodies Bodies { get; } = new Bodies();
    public Statics Statics { get; } = new Statics();
    public Shapes Shapes { get; } = new Shapes();
    public IslandAwakener Awakener { get; } = new IslandAwakener();
    public ITimestepper Timestepper { get; private set; }

    public static Simulation Create<TNarrowPhaseCallbacks, TPoseIntegratorCallbacks>(BufferPool bufferPool,
        TNarrowPhaseCallbacks narrowPhaseCallbacks, TPoseIntegratorCallbacks poseIntegratorCallbacks, ITimestepper timestepper)
        where TNarrowPhaseCallbacks : struct, INarrowPhaseCallbacks
        where TPoseIntegratorCallbacks : struct, IPoseIntegratorCallbacks
    {
        Simulation simulation = new Simulation { poseIntegratorCallbacks = poseIntegratorCallbacks, Timestepper = timestepper };
        narrowPhaseCallbacks.Initialize(simulation);
        return simulation;
    }

    public void Timestep(float dt)
    {
        Timestepper.Timestep(this, dt);
    }

    /// <summary>Moves each body by its velocity, then lets the pose-integrator callbacks change the velocity.</summary>
    internal void IntegrateBodies(float dt)
    {
        poseIntegratorCallbacks.PrepareForIntegration(dt);
        ref BodySet set = ref Bodies.ActiveSet;
        for (int i = 0; i < set.Count; i++)
        {
            ref RigidPose pose = ref set.Poses[i];
            ref BodyVelocity velocity = ref set.Velocities[i];
            pose.Position += velocity.Linear * dt;
            float angularSpeed = velocity.Angular.Length();
            if (angularSpeed > 0f)
                pose.Orientation = Quaternion.Normalize(Quaternion.Concatenate(pose.Orientation,
                    Quaternion.CreateFromAxisAngle(velocity.Angular / angularSpeed, angularSpeed * dt)));
            poseIntegratorCallbacks.IntegrateVelocity(i, pose, set.LocalInertias[i], 0, ref velocity);
        }
    }

    /// <summary>Nothing to free: the stand-in holds managed memory only.</summary>
    public void Dispose() { }
}
