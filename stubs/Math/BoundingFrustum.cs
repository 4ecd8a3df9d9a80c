// Stand-in for XNA Game Studio 3.1's BoundingFrustum and ContainmentType (Microsoft.Xna.Framework).
// Only new BoundingFrustum(Matrix), Matrix get/set and Contains(BoundingSphere). The six planes come
// from the view * projection matrix (row vectors, depth 0..1). A zero matrix (the game builds one
// before its camera is set) gives zero planes and no exception; every sphere then "intersects".
// Leaves out corners, the other Contains/Intersects overloads and the plane properties.
namespace Microsoft.Xna.Framework
{
    /// <summary>How one volume lies relative to another.</summary>
    public enum ContainmentType
    {
        Disjoint = 0,
        Contains = 1,
        Intersects = 2,
    }

    /// <summary>The view volume of a view * projection matrix.</summary>
    public class BoundingFrustum
    {
        private Matrix matrix;
        private readonly Vector4[] planes = new Vector4[6];

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get { return matrix; }
            set
            {
                matrix = value;
                Matrix m = value;
                // Clip coordinates are v * m; inside when -w <= x <= w, -w <= y <= w, 0 <= z <= w.
                // Each plane (a, b, c, d) is oriented so that a*x + b*y + c*z + d >= 0 inside.
                planes[0] = new Vector4(m.M14 + m.M11, m.M24 + m.M21, m.M34 + m.M31, m.M44 + m.M41); // left
                planes[1] = new Vector4(m.M14 - m.M11, m.M24 - m.M21, m.M34 - m.M31, m.M44 - m.M41); // right
                planes[2] = new Vector4(m.M14 + m.M12, m.M24 + m.M22, m.M34 + m.M32, m.M44 + m.M42); // bottom
                planes[3] = new Vector4(m.M14 - m.M12, m.M24 - m.M22, m.M34 - m.M32, m.M44 - m.M42); // top
                planes[4] = new Vector4(m.M13, m.M23, m.M33, m.M43);                                 // near
                planes[5] = new Vector4(m.M14 - m.M13, m.M24 - m.M23, m.M34 - m.M33, m.M44 - m.M43); // far
                for (int i = 0; i < planes.Length; i++)
                {
                    Vector4 p = planes[i];
                    float length = (float)System.Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
                    if (length > 0f)
                    {
                        planes[i] = p * (1f / length);
                    }
                }
            }
        }

        /// <summary>Whether the sphere is outside, wholly inside or partly inside the frustum.</summary>
        public ContainmentType Contains(BoundingSphere sphere)
        {
            bool inside = true;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector4 p = planes[i];
                float distance = p.X * sphere.Center.X + p.Y * sphere.Center.Y + p.Z * sphere.Center.Z + p.W;
                if (distance < -sphere.Radius)
                {
                    return ContainmentType.Disjoint;
                }
                if (distance < sphere.Radius)
                {
                    inside = false;
                }
            }
            return inside ? ContainmentType.Contains : ContainmentType.Intersects;
        }
    }
}
