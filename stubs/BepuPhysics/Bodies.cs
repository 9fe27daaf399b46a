// A plain stand-in for BepuPhysics 2.3 (bodies), written from the viewer's calls; no sleeping: every body stays in the active set.
using System;
using System.Collections.Generic;
using System.Numerics;
using BepuPhysics.Collidables;
using BepuUtilities;
using BepuUtilities.Memory;

namespace BepuPhysics;

/// <summary>
/// Keeps every body in the one active set, with parallel buffers, a handle-to-index map and handles
/// counted up from 0; unlike Bepu, which recycles the ids of removed bodies, this stub never reuses
/// a handle.
/// </summary>
public struct BodyHandle : IEquatable<BodyHandle>
{
    public int Value;

    public BodyHandle(int value)
    {
        Value = value;
    }

    public bool Equals(BodyHandle other) => Value == other.Value;
    public override bool Equals(object obj) => obj is BodyHandle other && Equals(other);
    public override int GetHashCode() => Value;
    public static bool operator ==(BodyHandle a, BodyHandle b) => a.Value == b.Value;
    public static bool operator !=(BodyHandle a, BodyHandle b) => a.Value != b.Value;
}

public struct ConstraintHandle { }

// The wide inertia type: the viewer only names it as a field type.
public struct BodyInertias { }

public struct RigidPose
{
    public Vector3 Position;
    public Quaternion Orientation;

    public RigidPose(in Vector3 position, in Quaternion orientation)
    {
        Position = position;
        Orientation = orientation;
    }
}

public struct BodyVelocity
{
    public Vector3 Linear;
    public Vector3 Angular;
}

public struct BodyInertia
{
    public Symmetric3x3 InverseInertiaTensor;
    public float InverseMass;
}

public struct BodyActivityDescription
{
    public float SleepThreshold;

    public BodyActivityDescription(float sleepThreshold)
    {
        SleepThreshold = sleepThreshold;
    }
}

public struct BodyDescription
{
    public RigidPose Pose;
    public BodyVelocity Velocity;
    public BodyInertia LocalInertia;
    public CollidableDescription Collidable;
    public BodyActivityDescription Activity;

    public static BodyDescription CreateDynamic(in RigidPose pose, in BodyInertia inertia, in CollidableDescription collidable, in BodyActivityDescription activity)
    {
        return new BodyDescription { Pose = pose, LocalInertia = inertia, Collidable = collidable, Activity = activity };
    }

    public static BodyDescription CreateDynamic(in Vector3 position, in BodyInertia inertia, in CollidableDescription collidable, in BodyActivityDescription activity)
    {
        return CreateDynamic(new RigidPose(position, Quaternion.Identity), inertia, collidable, activity);
    }
}

public struct BodySet
{
    public Buffer<BodyHandle> IndexToHandle;
    public Buffer<RigidPose> Poses;
    public Buffer<BodyVelocity> Velocities;
    public Buffer<BodyInertia> LocalInertias;
    public Buffer<Collidable> Collidables;
    public int Count;
}

public class Bodies
{
    private BodySet activeSet;
    private readonly Dictionary<int, int> handleToIndex = new Dictionary<int, int>();
    private int nextHandle;

    public ref BodySet ActiveSet => ref activeSet;

    public BodyHandle Add(in BodyDescription description)
    {
        int index = activeSet.Count;
        if (index == activeSet.Poses.Length)
        {
            int length = Math.Max(16, index * 2);
            activeSet.IndexToHandle.Resize(length);
            activeSet.Poses.Resize(length);
            activeSet.Velocities.Resize(length);
            activeSet.LocalInertias.Resize(length);
            activeSet.Collidables.Resize(length);
        }

        BodyHandle handle = new BodyHandle(nextHandle++);
        activeSet.IndexToHandle[index] = handle;
        activeSet.Poses[index] = description.Pose;
        activeSet.Velocities[index] = description.Velocity;
        activeSet.LocalInertias[index] = description.LocalInertia;
        // Only the shape is kept: the sleep threshold and the collidable's other settings are
        // dropped, unlike Bepu, which stores them.
        activeSet.Collidables[index] = new Collidable { Shape = description.Collidable.Shape };
        activeSet.Count++;
        handleToIndex.Add(handle.Value, index);
        return handle;
    }

    /// <summary>Moves the last body into the removed body's slot, as Bepu does.</summary>
    public void Remove(BodyHandle handle)
    {
        int index = handleToIndex[handle.Value];
        handleToIndex.Remove(handle.Value);
        int last = --activeSet.Count;
        if (index == last) return;

        BodyHandle moved = activeSet.IndexToHandle[last];
        activeSet.IndexToHandle[index] = moved;
        activeSet.Poses[index] = activeSet.Poses[last];
        activeSet.Velocities[index] = activeSet.Velocities[last];
        activeSet.LocalInertias[index] = activeSet.LocalInertias[last];
        activeSet.Collidables[index] = activeSet.Collidables[last];
        handleToIndex[moved.Value] = index;
    }

    public bool BodyExists(BodyHandle handle) => handleToIndex.ContainsKey(handle.Value);

    internal int GetIndex(BodyHandle handle) => handleToIndex[handle.Value];
}

public struct BodyReference
{
    public BodyHandle Handle;
    public Bodies Bodies;

    public BodyReference(BodyHandle handle, Bodies bodies)
    {
        Handle = handle;
        Bodies = bodies;
    }

    /// <summary>
    /// True for every existing body here, since none sleeps; in Bepu this is false for a body
    /// resting in a sleeping set.
    /// </summary>
    public bool Awake => Bodies.BodyExists(Handle);

    public ref RigidPose Pose => ref Bodies.ActiveSet.Poses[Bodies.GetIndex(Handle)];

    public ref BodyVelocity Velocity => ref Bodies.ActiveSet.Velocities[Bodies.GetIndex(Handle)];

    public ref BodyInertia LocalInertia => ref Bodies.ActiveSet.LocalInertias[Bodies.GetIndex(Handle)];

    public ref Collidable Collidable => ref Bodies.ActiveSet.Collidables[Bodies.GetIndex(Handle)];
}

public class IslandAwakener
{
    /// <summary>Nothing sleeps in the stand-in, so there is nothing to wake.</summary>
    public void AwakenBody(BodyHandle bodyHandle) { }
}
