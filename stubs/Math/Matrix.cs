// Stand-in for XNA Game Studio 3.1's Matrix (Microsoft.Xna.Framework).
// XNA's conventions: right-handed, row vectors (v * M), so A * B applies A first; translation in
// M41..M43. System.Numerics.Matrix4x4 (same layout and conventions) does the arithmetic.
// Only the members the game uses; leaves out the other factories, Decompose, Lerp and serialisation.
using System;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>A 4x4 row-major matrix with public fields M11..M44.</summary>
    public struct Matrix : IEquatable<Matrix>
    {
        /// <summary>
        /// This stub has no ToString override, so ToString gives the type name, unlike XNA's
        /// Matrix, which lists its sixteen fields.
        /// </summary>
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return From(SN.Matrix4x4.Identity); }
        }

        /// <summary>Row 1: (M11, M12, M13).</summary>
        public Vector3 Right
        {
            get { return new Vector3(M11, M12, M13); }
            set { M11 = value.X; M12 = value.Y; M13 = value.Z; }
        }

        /// <summary>Row 2: (M21, M22, M23).</summary>
        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set { M21 = value.X; M22 = value.Y; M23 = value.Z; }
        }

        /// <summary>Minus row 3: (-M31, -M32, -M33).</summary>
        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; }
        }

        /// <summary>Row 4: (M41, M42, M43).</summary>
        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            return From(SN.Matrix4x4.CreateFromQuaternion(q.ToNumerics()));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return From(SN.Matrix4x4.CreateLookAt(
                cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        /// <summary>Right-handed projection to a depth of 0..1, like XNA.</summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio,
            float nearPlaneDistance, float farPlaneDistance)
        {
            return From(SN.Matrix4x4.CreatePerspectiveFieldOfView(
                fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix CreateRotationX(float radians)
        {
            return From(SN.Matrix4x4.CreateRotationX(radians));
        }

        public static Matrix CreateRotationY(float radians)
        {
            return From(SN.Matrix4x4.CreateRotationY(radians));
        }

        public static Matrix CreateScale(float scale)
        {
            return From(SN.Matrix4x4.CreateScale(scale));
        }

        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            return From(SN.Matrix4x4.CreateScale(xScale, yScale, zScale));
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return From(SN.Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            return From(SN.Matrix4x4.CreateTranslation(xPosition, yPosition, zPosition));
        }

        /// <summary>The inverse; a singular matrix gives NaNs rather than an exception.</summary>
        public static Matrix Invert(Matrix matrix)
        {
            SN.Matrix4x4 result;
            // Matrix4x4.Invert returns false for a singular matrix and fills result with NaN. The
            // false result is ignored here, so callers get the NaN matrix with nothing to tell
            // them it failed.
            SN.Matrix4x4.Invert(matrix.ToNumerics(), out result);
            return From(result);
        }

        public static Matrix Transpose(Matrix matrix)
        {
            return From(SN.Matrix4x4.Transpose(matrix.ToNumerics()));
        }

        /// <summary>a then b (row vectors).</summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            return From(a.ToNumerics() * b.ToNumerics());
        }

        public static bool operator ==(Matrix a, Matrix b)
        {
            return a.ToNumerics() == b.ToNumerics();
        }

        public static bool operator !=(Matrix a, Matrix b)
        {
            return !(a == b);
        }

        public bool Equals(Matrix other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix && this == (Matrix)obj;
        }

        public override int GetHashCode()
        {
            return ToNumerics().GetHashCode();
        }

        internal SN.Matrix4x4 ToNumerics()
        {
            return new SN.Matrix4x4(
                M11, M12, M13, M14,
                M21, M22, M23, M24,
                M31, M32, M33, M34,
                M41, M42, M43, M44);
        }

        internal static Matrix From(SN.Matrix4x4 m)
        {
            Matrix r;
            r.M11 = m.M11; r.M12 = m.M12; r.M13 = m.M13; r.M14 = m.M14;
            r.M21 = m.M21; r.M22 = m.M22; r.M23 = m.M23; r.M24 = m.M24;
            r.M31 = m.M31; r.M32 = m.M32; r.M33 = m.M33; r.M34 = m.M34;
            r.M41 = m.M41; r.M42 = m.M42; r.M43 = m.M43; r.M44 = m.M44;
            return r;
        }
    }
}
