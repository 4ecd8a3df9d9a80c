// Stand-in for XNA Game Studio 3.1's Plane (Microsoft.Xna.Framework).
// Only new Plane(Vector4) and the Normal/D fields it fills (a point p is on it when Normal.p + D = 0).
// Leaves out the other constructors, Normalize, Dot*, Intersects and serialisation.
namespace Microsoft.Xna.Framework
{
    /// <summary>A plane Normal.X*x + Normal.Y*y + Normal.Z*z + D = 0.</summary>
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector4 value)
        {
            Normal = new Vector3(value.X, value.Y, value.Z);
            D = value.W;
        }

    }
}
