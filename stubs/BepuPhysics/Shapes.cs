// A plain stand-in for BepuPhysics 2.3 (shapes and collidables), written from the viewer's calls.
using System.Collections.Generic;
using System.Numerics;
using BepuUtilities;
using BepuUtilities.Memory;

namespace BepuPhysics.Collidables;

public struct TypedIndex
{
    public TypedIndex(int type, int index)
    {
        Type = type;
        Index = index;
    }

    public int Type { get; }
    public int Index { get; }
}

public struct CollidableReference { }

/// <summary>The collidable a body carries: its shape</summary>
public struct Collidable
{
    public TypedIndex Shape;
}

public struct CollidableDescription
{
    public TypedIndex Shape;
    public float SpeculativeMargin;

    public CollidableDescription(TypedIndex shape, float speculativeMargin)
    {
        Shape = shape;
        SpeculativeMargin = speculativeMargin;
    }
}

public interface IShape
{
    int TypeId { get; }
}

public struct Sphere : IShape
{
    public const int Id = 0;
    public float Radius;

    public Sphere(float radius)
    {
        Radius = radius;
    }

    public readonly int TypeId => Id;

    public readonly void ComputeInertia(float mass, out BodyInertia inertia)
    {
        inertia = new BodyInertia { InverseMass = 1f / mass };
        float value = inertia.InverseMass / (0.4f * Radius * Radius);
        inertia.InverseInertiaTensor = new Symmetric3x3 { XX = value, YY = value, ZZ = value };
    }
}

public struct Capsule : IShape
{
    public const int Id = 1;
    public float Radius;
    public float HalfLength;

    public Capsule(float radius, float length)
    {
        Radius = radius;
        HalfLength = length * 0.5f;
    }

    public readonly int TypeId => Id;
}

public struct Box : IShape
{
    public const int Id = 2;
    public float HalfWidth;
    public float HalfHeight;
    public float HalfLength;

    public Box(float width, float height, float length)
    {
        HalfWidth = width * 0.5f;
        HalfHeight = height * 0.5f;
        HalfLength = length * 0.5f;
    }

    public readonly int TypeId => Id;

    public readonly void ComputeInertia(float mass, out BodyInertia inertia)
    {
        inertia = new BodyInertia { InverseMass = 1f / mass };
        float x2 = HalfWidth * HalfWidth, y2 = HalfHeight * HalfHeight, z2 = HalfLength * HalfLength;
        inertia.InverseInertiaTensor = new Symmetric3x3
        {
            XX = inertia.InverseMass * 3f / (y2 + z2),
            YY = inertia.InverseMass * 3f / (x2 + z2),
            ZZ = inertia.InverseMass * 3f / (x2 + y2)
        };
    }
}

public struct Triangle : IShape
{
    public const int Id = 3;
    public Vector3 A, B, C;

    public Triangle(Vector3 a, Vector3 b, Vector3 c)
    {
        A = a;
        B = b;
        C = c;
    }

    public readonly int TypeId => Id;
}

public struct Cylinder : IShape
{
    public const int Id = 4;
    public float Radius;
    public float HalfLength;

    public Cylinder(float radius, float length)
    {
        Radius = radius;
        HalfLength = length * 0.5f;
    }

    public readonly int TypeId => Id;

    public readonly void ComputeInertia(float mass, out BodyInertia inertia)
    {
        inertia = new BodyInertia { InverseMass = 1f / mass };
        float r2 = Radius * Radius;
        float side = inertia.InverseMass / (0.25f * r2 + HalfLength * HalfLength / 3f);
        inertia.InverseInertiaTensor = new Symmetric3x3 { XX = side, YY = 2f * inertia.InverseMass / r2, ZZ = side };
    }
}

public struct CompoundChild
{
    public RigidPose LocalPose;
    public TypedIndex ShapeIndex;
}

public struct Compound : IShape
{
    public const int Id = 6;
    public Buffer<CompoundChild> Children;

    public Compound(Buffer<CompoundChild> children)
    {
        Children = children;
    }

    public readonly int TypeId => Id;
}

public struct Mesh : IShape
{
    public const int Id = 8;
    public Buffer<Triangle> Triangles;
    public Vector3 Scale;

    /// <summary>
    /// pool is ignored; BepuPhysics builds the mesh's acceleration tree from it.
    /// </summary>
    public Mesh(Buffer<Triangle> triangles, in Vector3 scale, BufferPool pool)
    {
        Triangles = triangles;
        Scale = scale;
    }

    public readonly int TypeId => Id;
}

/// <summary>Keeps the shapes so they can be added and removed; a removed index is handed out again.</summary>
public class Shapes
{
    private readonly List<object> shapes = new List<object>();
    private readonly Stack<int> freeIndices = new Stack<int>();

    public TypedIndex Add<TShape>(in TShape shape) where TShape : struct, IShape
    {
        int index;
        if (freeIndices.Count > 0)
        {
            index = freeIndices.Pop();
            shapes[index] = shape;
        }
        else
        {
            // Indices here are shared by all shape types; BepuPhysics numbers each type's shapes
            // separately.
            index = shapes.Count;
            shapes.Add(shape);
        }
        return new TypedIndex(shape.TypeId, index);
    }

    /// <summary>
    /// Returns a copy; BepuPhysics returns a ref to the stored shape, so edits there persist.
    /// </summary>
    public TShape GetShape<TShape>(int shapeIndex) where TShape : struct, IShape => (TShape)shapes[shapeIndex];

    public void Remove(TypedIndex shapeIndex)
    {
        if (shapeIndex.Index >= shapes.Count || shapes[shapeIndex.Index] == null) return;
        shapes[shapeIndex.Index] = null;
        freeIndices.Push(shapeIndex.Index);
    }

    /// <summary>Removes the shape; its buffers are managed arrays, so nothing goes back to the pool.</summary>
    public void RemoveAndDispose(TypedIndex shapeIndex, BufferPool pool) => Remove(shapeIndex);
}

public struct CompoundBuilder
{
    private readonly BufferPool pool;
    private readonly List<(TypedIndex Shape, RigidPose Pose, Symmetric3x3 InverseInertia, float Weight)> children;

    public CompoundBuilder(BufferPool pool, Shapes shapes, int builderCapacity)
    {
        this.pool = pool;
        children = new List<(TypedIndex, RigidPose, Symmetric3x3, float)>(builderCapacity);
    }

    public void Add(TypedIndex shape, in RigidPose localPose, in Symmetric3x3 localInverseInertia, float weight)
    {
        children.Add((shape, localPose, localInverseInertia, weight));
    }

    /// <summary>Centres the children on their weighted centre; the inertia sums the children's about that centre.</summary>
    public void BuildDynamicCompound(out Buffer<CompoundChild> children, out BodyInertia inertia, out Vector3 center)
    {
        float totalWeight = 0f;
        center = Vector3.Zero;
        foreach (var child in this.children)
        {
            center += child.Pose.Position * child.Weight;
            totalWeight += child.Weight;
        }
        center /= totalWeight;

        pool.Take(this.children.Count, out children);
        Vector3 inertiaDiagonal = Vector3.Zero;
        for (int i = 0; i < this.children.Count; i++)
        {
            var child = this.children[i];
            Vector3 offset = child.Pose.Position - center;
            children[i] = new CompoundChild { LocalPose = new RigidPose(offset, child.Pose.Orientation), ShapeIndex = child.Shape };
            // Only diagonal terms are summed and child orientation is ignored, unlike BepuPhysics,
            // which sums each child's rotated full tensor.
            inertiaDiagonal += new Vector3(1f / child.InverseInertia.XX, 1f / child.InverseInertia.YY, 1f / child.InverseInertia.ZZ) +
                child.Weight * new Vector3(offset.Y * offset.Y + offset.Z * offset.Z, offset.X * offset.X + offset.Z * offset.Z, offset.X * offset.X + offset.Y * offset.Y);
        }
        inertia = new BodyInertia
        {
            InverseMass = 1f / totalWeight,
            InverseInertiaTensor = new Symmetric3x3 { XX = 1f / inertiaDiagonal.X, YY = 1f / inertiaDiagonal.Y, ZZ = 1f / inertiaDiagonal.Z }
        };
    }

    public void Reset()
    {
        children.Clear();
    }
}
