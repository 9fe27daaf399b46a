using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Utils;

public static class GalaxyMathHelper
{
    /// <summary>
    ///     Rotates <paramref name="current"/> by the smallest turn that takes its Up onto <paramref name="up"/>
    /// </summary>
    public static Matrix UpdateBaseRotation(Matrix current, DVector3 up)
    {
        Vector3 from = Vector3.Normalize(current.Up);
        Vector3 to = Vector3.Normalize(up);
        float dot = MathHelper.Clamp(Vector3.Dot(from, to), -1f, 1f);

        if (dot > 0.9999999f)
            return current;

        Vector3 axis = dot < -0.9999999f ? Vector3.Normalize(current.Right) : Vector3.Normalize(Vector3.Cross(from, to));
        return current * Matrix.CreateFromAxisAngle(axis, (float)Math.Acos(dot));
    }

    /// <summary>
    ///     Star system position to zone space: relative to the zone anchor (planet space) and turned so the anchor's up is +Y
    /// </summary>
    public static Vector3 AbsToZone(DVector3 planetPosS, DVector3 anchorPosP, DVector3 posS)
    {
        Matrix zoneRotation = UpdateBaseRotation(Matrix.Identity, DVector3.Normalize(anchorPosP));
        return DVector3.Transform(posS - planetPosS - anchorPosP, Matrix.Transpose(zoneRotation));
    }

    /// <summary>
    ///     Zone space position back to star system space, the inverse of <see cref="AbsToZone"/>
    /// </summary>
    public static DVector3 ZoneToAbs(DVector3 planetPosS, DVector3 anchorPosP, Vector3 posZone)
    {
        Matrix zoneRotation = UpdateBaseRotation(Matrix.Identity, DVector3.Normalize(anchorPosP));
        return planetPosS + anchorPosP + DVector3.Transform(posZone, zoneRotation);
    }

    /// <summary>
    ///     Scale that keeps an overlay the same size on screen: grows with its distance from the camera
    /// </summary>
    public static float CalculateThalesScale(Vector3 camSpacePos, float size)
    {
        return camSpacePos.Length() / size;
    }

    public static double Clamp(double value, double min, double max)
    {
        return value < min ? min : value > max ? max : value;
    }

    public static bool NearlyEqual(float a, float b, float epsilon)
    {
        return Math.Abs(a - b) < epsilon;
    }

    public static float Range(float a, float b)
    {
        return Math.Abs(a - b);
    }

    public static float PointDistance(Point a, Point b)
    {
        float dx = a.X - b.X;
        float dy = a.Y - b.Y;
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    ///     Hover map colour of a pick id: the id's low, middle and high bytes in red, green and blue (0 = nothing)
    /// </summary>
    public static Vector4 ClickMapIDToVector(int id)
    {
        return new Vector4((id & 0xFF) / 255f, ((id >> 8) & 0xFF) / 255f, ((id >> 16) & 0xFF) / 255f, 1f);
    }

    /// <summary>
    ///     Pick id of a colour sampled from the 8 bit hover map, the inverse of <see cref="ClickMapIDToVector"/>
    /// </summary>
    public static int ColourToClickMapID(Vector4 colour)
    {
        int r = (int)Math.Round(colour.X * 255f);
        int g = (int)Math.Round(colour.Y * 255f);
        int b = (int)Math.Round(colour.Z * 255f);
        return r | (g << 8) | (b << 16);
    }

    public static double ConvertBytesToMegabytes(long bytes)
    {
        return bytes / 1024d / 1024d;
    }

    public static string StringFormatBytes(long bytes)
    {
        string[] units = { "KB", "MB", "GB", "TB" };
        if (Math.Abs(bytes) < 1024)
            return bytes.ToString(CommonUtils.StrFormat_Thou) + " B";

        double value = bytes / 1024d;
        int unit = 0;
        while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
        {
            value /= 1024;
            unit++;
        }
        return value.ToString(CommonUtils.StrFormat_Thou_1DP) + " " + units[unit];
    }

    public static Vector3 Round(Vector3 v, int digits)
    {
        return new Vector3((float)Math.Round(v.X, digits), (float)Math.Round(v.Y, digits), (float)Math.Round(v.Z, digits));
    }

    public static Vector2 Truncate(Vector2 v, int digits)
    {
        return new Vector2(TruncateValue(v.X, digits), TruncateValue(v.Y, digits));
    }

    private static float TruncateValue(float value, int digits)
    {
        // rounded first at 4 more places, so 0.29f (0.28999999...) stays 0.29
        double factor = Math.Pow(10, digits);
        return (float)(Math.Truncate(Math.Round(value * factor, 4)) / factor);
    }

    /// <summary>
    ///     UV offset rounded to <paramref name="digits"/> places and wrapped into [0, 1)
    /// </summary>
    public static Vector2 WrapUVOffset(Vector2 v, int digits)
    {
        return new Vector2(WrapValue(v.X, digits), WrapValue(v.Y, digits));
    }

    private static float WrapValue(float value, int digits)
    {
        double rounded = Math.Round(value, digits);
        return (float)(rounded - Math.Floor(rounded));
    }

    /// <summary>
    ///     Euler angles in radians (X pitch, Y yaw, Z roll) of a rotation made by Quaternion.CreateFromYawPitchRoll
    /// </summary>
    public static Vector3 ToEulerAngle(Quaternion q)
    {
        double sinPitch = Clamp(2.0 * (q.W * q.X - q.Y * q.Z), -1.0, 1.0);
        double pitch = Math.Asin(sinPitch);
        double yaw = Math.Atan2(2.0 * (q.W * q.Y + q.X * q.Z), 1.0 - 2.0 * (q.X * q.X + q.Y * q.Y));
        double roll = Math.Atan2(2.0 * (q.W * q.Z + q.X * q.Y), 1.0 - 2.0 * (q.X * q.X + q.Z * q.Z));
        return new Vector3((float)pitch, (float)yaw, (float)roll);
    }

    /// <summary>
    ///     Radians to degrees, each wrapped into [0, 360)
    /// </summary>
    public static Vector3 ToWrappedDegree(Vector3 radians)
    {
        return new Vector3(WrapDegree(radians.X), WrapDegree(radians.Y), WrapDegree(radians.Z));
    }

    private static float WrapDegree(float radians)
    {
        float degrees = MathHelper.ToDegrees(radians) % 360f;
        if (degrees < 0)
            degrees += 360f;
        return degrees >= 360f ? 0f : degrees;
    }
}
