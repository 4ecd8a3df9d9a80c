// Stand-in for XNA Game Studio 3.1's BoundingSphere (Microsoft.Xna.Framework).
// Only the Center/Radius fields and Intersects(BoundingSphere). Leaves out the other constructors,
// Contains, CreateFromPoints, Transform and serialisation.
namespace Microsoft.Xna.Framework
{
    /// <summary>A sphere used for visibility and collision tests.</summary>
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        /// <summary>True when the spheres touch or overlap.</summary>
        public bool Intersects(BoundingSphere sphere)
        {
            Vector3 d = sphere.Center - Center;
            float reach = Radius + sphere.Radius;
            return Vector3.Dot(d, d) <= reach * reach;
        }

    }
}
