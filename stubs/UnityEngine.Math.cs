// Stand-in for the Unity engine's math types, with Unity's conventions: left-handed, +Z forward, +Y
// up, Euler angles applied Z, then X, then Y. Only the members that are called.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public float magnitude => MathF.Sqrt(x * x + y * y);
}

public struct Vector2Int
{
    public int x, y;

    public Vector2Int(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y) : this(x, y, 0f)
    {
    }

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 left => new Vector3(-1f, 0f, 0f);
    public static Vector3 right => new Vector3(1f, 0f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public static Vector3 back => new Vector3(0f, 0f, -1f);

    public float magnitude => MathF.Sqrt(Dot(this, this));
    /// <summary>
    /// A zero vector gives NaN components in this stub, whereas Unity returns the zero vector when
    /// the magnitude is below about 1e-5.
    /// </summary>
    public Vector3 normalized => this / magnitude;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public static Vector3 Cross(Vector3 a, Vector3 b) =>
        new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Vector4
{
    public float x, y, z, w;

    public static Vector4 zero => default;
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    /// <summary>
    /// Degrees about X, Y and Z, each in [0, 360), that Euler turns back into this rotation.
    /// </summary>
    public Vector3 eulerAngles
    {
        get
        {
            // Terms of the rotation matrix R = Ry * Rx * Rz that isolate each angle.
            float m12 = 2f * (y * z - w * x);
            float m02 = 2f * (x * z + w * y);
            float m22 = 1f - 2f * (x * x + y * y);
            float m10 = 2f * (x * y + w * z);
            float m11 = 1f - 2f * (x * x + z * z);
            return new Vector3(
                Degrees(MathF.Asin(Math.Clamp(-m12, -1f, 1f))),
                Degrees(MathF.Atan2(m02, m22)),
                Degrees(MathF.Atan2(m10, m11)));
        }
    }

    private static float Degrees(float radians)
    {
        float degrees = radians * 180f / MathF.PI;
        return degrees < 0f ? degrees + 360f : degrees;
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion rotation, Vector3 point)
    {
        Vector3 axis = new Vector3(rotation.x, rotation.y, rotation.z);
        Vector3 twice = 2f * Vector3.Cross(axis, point);
        return point + rotation.w * twice + Vector3.Cross(axis, twice);
    }

    public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    private static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        float half = angle * MathF.PI / 360f;
        Vector3 unit = axis.normalized * MathF.Sin(half);
        return new Quaternion(unit.x, unit.y, unit.z, MathF.Cos(half));
    }

    /// <summary>
    /// The rotation whose +Z is forward and whose +Y is as close to upwards as forward allows.
    /// </summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        // A zero forward turns into NaN through normalized in this stub, whereas Unity logs a
        // message and returns identity.
        Vector3 f = forward.normalized;
        Vector3 r = Vector3.Cross(upwards, f);
        Vector3 u = Vector3.Cross(f, r);
        // The angles of Euler's R = Ry * Rx * Rz whose third column is f and whose right is r.
        return Euler(Degrees(MathF.Asin(-f.y)), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
    }

    /// <summary>
    /// Along the shorter arc, with t clamped to [0, 1].
    /// </summary>
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
    {
        t = Math.Clamp(t, 0f, 1f);
        float cos = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        float sign = cos < 0f ? -1f : 1f;
        float angle = MathF.Acos(Math.Min(cos * sign, 1f));
        if (angle < 1e-4f) return b;
        float wa = MathF.Sin((1f - t) * angle) / MathF.Sin(angle);
        float wb = sign * MathF.Sin(t * angle) / MathF.Sin(angle);
        return new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
    }
}

public struct Matrix4x4
{
    public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

    /// <summary>
    /// An off-axis perspective projection whose edges pass through the given points on the near
    /// plane.
    /// </summary>
    public static Matrix4x4 Frustum(float left, float right, float bottom, float top, float zNear, float zFar) => new Matrix4x4
    {
        m00 = 2f * zNear / (right - left),
        m02 = (right + left) / (right - left),
        m11 = 2f * zNear / (top - bottom),
        m12 = (top + bottom) / (top - bottom),
        m22 = -(zFar + zNear) / (zFar - zNear),
        m23 = -2f * zFar * zNear / (zFar - zNear),
        m32 = -1f,
    };

    /// <summary>
    /// The four rows on one line.
    /// </summary>
    public override string ToString() => string.Format(CultureInfo.InvariantCulture,
        "{0:F3} {1:F3} {2:F3} {3:F3} | {4:F3} {5:F3} {6:F3} {7:F3} | {8:F3} {9:F3} {10:F3} {11:F3} | {12:F3} {13:F3} {14:F3} {15:F3}",
        m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
}

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Abs(float f) => Math.Abs(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b) : this(r, g, b, 1f)
    {
    }

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color white => new Color(1f, 1f, 1f);
}
