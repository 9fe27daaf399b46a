/*
 * Holds a position in double precision and supplies the vector math used on it: lengths,
 * distances, interpolation, per-component clamping, transforms by an XNA Matrix and a
 * cube-to-sphere mapping. Conversions to and from Vector3 are implicit both ways, and + also
 * accepts a Vector3, so float offsets can be added straight to a double position.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Utils;

/// <summary>
///     Double precision vector for planet and star system positions (float loses metres at planet scale)
/// </summary>
public struct DVector3
{
    public double X;
    public double Y;
    public double Z;

    public DVector3(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public static DVector3 Zero => new DVector3(0, 0, 0);

    public static DVector3 Up => new DVector3(0, 1, 0);

    public double Length()
    {
        return Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    /// <summary>
    /// A zero vector has length 0, so each component becomes NaN (0/0).
    /// </summary>
    public void Normalize()
    {
        double length = Length();
        X /= length;
        Y /= length;
        Z /= length;
    }

    /// <summary>
    /// The argument is a copy of the caller's struct, so the caller's value is left unchanged and
    /// the normalized copy is returned.
    /// </summary>
    public static DVector3 Normalize(DVector3 value)
    {
        value.Normalize();
        return value;
    }

    /// <summary>
    ///     Maps a point on a face of the cube [-1,1] onto the unit sphere (spherified cube, evenly spread quads)
    /// </summary>
    public DVector3 ProjectUnitPlaneToUnitSphere()
    {
        // Example: the cube corner (1, 1, 1) scales each part by sqrt(1 - 1/2 - 1/2 + 1/3) =
        // sqrt(1/3), giving length 1, while a face centre such as (0, 0, 1) stays as it is.
        double x2 = X * X, y2 = Y * Y, z2 = Z * Z;
        return new DVector3(
            X * Math.Sqrt(1 - y2 / 2 - z2 / 2 + y2 * z2 / 3),
            Y * Math.Sqrt(1 - z2 / 2 - x2 / 2 + z2 * x2 / 3),
            Z * Math.Sqrt(1 - x2 / 2 - y2 / 2 + x2 * y2 / 3));
    }

    /// <summary>
    /// Treats v as a row vector with w = 1, as XNA does: the rotation part is M11..M33, the
    /// translation comes from M41..M43, and there is no perspective divide.
    /// </summary>
    public static DVector3 Transform(DVector3 v, Matrix m)
    {
        return new DVector3(
            v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
            v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
            v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
    }

    public static double Dot(DVector3 a, DVector3 b)
    {
        return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    public static double DistanceSquared(DVector3 a, DVector3 b)
    {
        DVector3 d = a - b;
        return Dot(d, d);
    }

    public static double Distance(DVector3 a, DVector3 b)
    {
        return Math.Sqrt(DistanceSquared(a, b));
    }

    public static DVector3 Lerp(DVector3 a, DVector3 b, double amount)
    {
        // The amount is not clamped, so values outside 0..1 extrapolate: from (0,0,0) to (10,0,0)
        // with 2 gives (20,0,0).
        return a + (b - a) * amount;
    }

    public static DVector3 SmoothStep(DVector3 a, DVector3 b, double amount)
    {
        // After clamping, the amount becomes 3t² - 2t³, so 0.25 gives 0.15625 and 0.5 stays 0.5,
        // easing in and out at both ends.
        amount = amount < 0 ? 0 : amount > 1 ? 1 : amount;
        return Lerp(a, b, amount * amount * (3 - 2 * amount));
    }

    public static DVector3 Clamp(DVector3 v, DVector3 min, DVector3 max)
    {
        return new DVector3(
            GalaxyMathHelper.Clamp(v.X, min.X, max.X),
            GalaxyMathHelper.Clamp(v.Y, min.Y, max.Y),
            GalaxyMathHelper.Clamp(v.Z, min.Z, max.Z));
    }

    public static DVector3 operator +(DVector3 a, DVector3 b)
    {
        return new DVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public static DVector3 operator +(DVector3 a, Vector3 b)
    {
        return new DVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public static DVector3 operator -(DVector3 a, DVector3 b)
    {
        return new DVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public static DVector3 operator *(DVector3 a, double scale)
    {
        return new DVector3(a.X * scale, a.Y * scale, a.Z * scale);
    }

    public static bool operator ==(DVector3 a, DVector3 b)
    {
        return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    }

    public static bool operator !=(DVector3 a, DVector3 b)
    {
        return !(a == b);
    }

    public static implicit operator DVector3(Vector3 v)
    {
        return new DVector3(v.X, v.Y, v.Z);
    }

    /// <summary>
    /// This conversion is implicit although each part is rounded to float, so a double position can
    /// pass into float code without a cast.
    /// </summary>
    public static implicit operator Vector3(DVector3 v)
    {
        return new Vector3((float)v.X, (float)v.Y, (float)v.Z);
    }

    public override bool Equals(object obj)
    {
        return obj is DVector3 other && this == other;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(X, Y, Z);
    }

    /// <summary>
    ///     Round-trip and culture invariant: zone hashes are built from this text, so it must not vary between machines
    /// </summary>
    public override string ToString()
    {
        return "{X:" + X.ToString("R", CultureInfo.InvariantCulture) +
               " Y:" + Y.ToString("R", CultureInfo.InvariantCulture) +
               " Z:" + Z.ToString("R", CultureInfo.InvariantCulture) + "}";
    }
}
