// A plain stand-in for BepuPhysics 2.3 (BepuUtilities math), written from the viewer's calls.
using System.Numerics;

namespace BepuUtilities;

public static class QuaternionEx
{
    public static void Transform(in Vector3 v, in Quaternion rotation, out Vector3 result)
    {
        result = Vector3.Transform(v, rotation);
    }
}

public struct Symmetric3x3
{
    public float XX, YX, YY, ZX, ZY, ZZ;
}

// The wide (SIMD) types: the viewer only names them as field types.
public struct Vector2Wide { }
/// <summary>
/// Has no fields in this stub, unlike BepuUtilities, whose Vector3Wide holds X, Y and Z.
/// </summary>
public struct Vector3Wide { }
public struct QuaternionWide { }
public struct Symmetric2x2Wide { }

public interface IThreadDispatcher { }
