// A plain stand-in for BepuPhysics 2.3 (statics), written from the viewer's calls.
using System;
using System.Collections.Generic;
using System.Numerics;
using BepuPhysics.Collidables;

namespace BepuPhysics;

/// <summary>
/// Stores each static's description by handle; unlike Bepu, handles are never reused, and removal
/// keeps the other statics' order in IndexToHandle instead of moving the last static into the gap.
/// </summary>
public struct StaticHandle : IEquatable<StaticHandle>
{
    public int Value;

    public StaticHandle(int value)
    {
        Value = value;
    }

    public bool Equals(StaticHandle other) => Value == other.Value;
    public override bool Equals(object obj) => obj is StaticHandle other && Equals(other);
    public override int GetHashCode() => Value;
    public static bool operator ==(StaticHandle a, StaticHandle b) => a.Value == b.Value;
    public static bool operator !=(StaticHandle a, StaticHandle b) => a.Value != b.Value;
}

public struct StaticDescription
{
    public RigidPose Pose;
    public CollidableDescription Collidable;

    public StaticDescription(in Vector3 position, in Quaternion orientation, in CollidableDescription collidable)
    {
        Pose = new RigidPose(position, orientation);
        Collidable = collidable;
    }
}

public class Statics
{
    private readonly Dictionary<int, StaticDescription> descriptions = new Dictionary<int, StaticDescription>();
    private readonly List<StaticHandle> indexToHandle = new List<StaticHandle>();
    private int nextHandle;

    public int Count => indexToHandle.Count;

    public IReadOnlyList<StaticHandle> IndexToHandle => indexToHandle;

    public StaticHandle Add(in StaticDescription description)
    {
        StaticHandle handle = new StaticHandle(nextHandle++);
        descriptions.Add(handle.Value, description);
        indexToHandle.Add(handle);
        return handle;
    }

    public void Remove(StaticHandle handle)
    {
        if (descriptions.Remove(handle.Value)) indexToHandle.Remove(handle);
    }

    public bool StaticExists(StaticHandle handle) => descriptions.ContainsKey(handle.Value);

    public void GetDescription(StaticHandle handle, out StaticDescription description) => description = descriptions[handle.Value];

    public void ApplyDescription(StaticHandle handle, in StaticDescription description) => descriptions[handle.Value] = description;
}
