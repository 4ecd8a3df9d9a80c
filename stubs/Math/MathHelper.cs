// Stand-in for XNA Game Studio 3.1's MathHelper (Microsoft.Xna.Framework).
// Only the constants and functions the game uses: Pi, PiOver2, PiOver4, TwoPi, Clamp, Lerp, ToRadians.
// Leaves out E, Log*, Min/Max, Barycentric, CatmullRom, Hermite, SmoothStep, Distance, ToDegrees, WrapAngle.
namespace Microsoft.Xna.Framework
{
    /// <summary>Float maths helpers.</summary>
    public static class MathHelper
    {
        public const float Pi = (float)System.Math.PI;
        public const float TwoPi = (float)(System.Math.PI * 2.0);
        public const float PiOver2 = (float)(System.Math.PI / 2.0);
        public const float PiOver4 = (float)(System.Math.PI / 4.0);

        /// <summary>value limited to min..max.</summary>
        public static float Clamp(float value, float min, float max)
        {
            value = value > max ? max : value;
            value = value < min ? min : value;
            return value;
        }

        /// <summary>value1 + (value2 - value1) * amount.</summary>
        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static float ToRadians(float degrees)
        {
            return degrees * (Pi / 180f);
        }
    }
}
