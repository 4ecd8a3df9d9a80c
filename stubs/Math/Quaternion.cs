// Stand-in for XNA Game Studio 3.1's Quaternion (Microsoft.Xna.Framework).
// Only the members the game uses: X/Y/Z/W fields, Identity, CreateFromYawPitchRoll, Lerp and *.
// System.Numerics.Quaternion (same conventions as XNA) does the arithmetic. Leaves out the rest.
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>A rotation quaternion with public float fields.</summary>
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static Quaternion Identity
        {
            get { return From(SN.Quaternion.Identity); }
        }

        /// <summary>Yaw about Y, pitch about X, roll about Z (roll applied first), like XNA.</summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return From(SN.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        /// <summary>Linear blend along the shorter arc, normalised, like XNA.</summary>
        public static Quaternion Lerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            return From(SN.Quaternion.Lerp(quaternion1.ToNumerics(), quaternion2.ToNumerics(), amount));
        }

        /// <summary>The Hamilton product a * b.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return From(a.ToNumerics() * b.ToNumerics());
        }

        internal SN.Quaternion ToNumerics()
        {
            return new SN.Quaternion(X, Y, Z, W);
        }

        internal static Quaternion From(SN.Quaternion q)
        {
            Quaternion r;
            r.X = q.X;
            r.Y = q.Y;
            r.Z = q.Z;
            r.W = q.W;
            return r;
        }
    }
}
