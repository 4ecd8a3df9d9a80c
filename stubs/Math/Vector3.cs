// Stand-in for XNA Game Studio 3.1's Vector3 (Microsoft.Xna.Framework).
// Only the members the game uses: X/Y/Z fields, Up/Right/Forward/One, Normalize, Cross, Dot,
// Transform by Matrix or Quaternion, + - * and equality. XNA's conventions: right-handed,
// Forward = (0,0,-1), row vectors (v * M). Leaves out the other static helpers and serialisation.
using System;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>A 3D vector with public float fields.</summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 One
        {
            get { return new Vector3(1f, 1f, 1f); }
        }

        public static Vector3 Up
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public static Vector3 Right
        {
            get { return new Vector3(1f, 0f, 0f); }
        }

        public static Vector3 Forward
        {
            get { return new Vector3(0f, 0f, -1f); }
        }

        /// <summary>Scales this vector to length one (a zero vector becomes NaN, as in XNA).</summary>
        public void Normalize()
        {
            float inverse = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            X *= inverse;
            Y *= inverse;
            Z *= inverse;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>The point v * m (row vector, w = 1).</summary>
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        /// <summary>v rotated by the quaternion q.</summary>
        public static Vector3 Transform(Vector3 v, Quaternion q)
        {
            return From(SN.Vector3.Transform(v.ToNumerics(), q.ToNumerics()));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator *(Vector3 v, float s)
        {
            return new Vector3(v.X * s, v.Y * s, v.Z * s);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public bool Equals(Vector3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y, Z);
        }

        public override string ToString()
        {
            return "{X:" + X + " Y:" + Y + " Z:" + Z + "}";
        }

        internal SN.Vector3 ToNumerics()
        {
            return new SN.Vector3(X, Y, Z);
        }

        internal static Vector3 From(SN.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }
    }
}
