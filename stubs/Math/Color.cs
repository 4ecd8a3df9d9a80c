// Stand-in for XNA Game Studio 3.1's Color (Microsoft.Xna.Framework.Graphics, as in 3.1).
// Four bytes laid out R, G, B, A. Only the members the game uses: the constructors, R/G/B/A, the named
// colours the game draws with, ToVector3 and equality, plus the internal NameOf helper the
// console screen uses. Leaves out PackedValue, Lerp, the other named colours and serialisation.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A 32-bit RGBA colour.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Color : IEquatable<Color>
    {
        private byte r;
        private byte g;
        private byte b;
        private byte a;

        public Color(byte r, byte g, byte b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 255;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(Color rgb, byte a)
        {
            r = rgb.r;
            g = rgb.g;
            b = rgb.b;
            this.a = a;
        }

        /// <summary>Channels from 0..1 floats (clamped, rounded to the nearest byte).</summary>
        public Color(float r, float g, float b, float a)
        {
            this.r = ToByte(r);
            this.g = ToByte(g);
            this.b = ToByte(b);
            this.a = ToByte(a);
        }

        public Color(Vector3 rgb)
            : this(rgb.X, rgb.Y, rgb.Z, 1f)
        {
        }

        public Color(Vector4 rgba)
            : this(rgba.X, rgba.Y, rgba.Z, rgba.W)
        {
        }

        public byte R
        {
            get { return r; }
            set { r = value; }
        }

        public byte G
        {
            get { return g; }
            set { g = value; }
        }

        public byte B
        {
            get { return b; }
            set { b = value; }
        }

        public byte A
        {
            get { return a; }
            set { a = value; }
        }

        #region Named colours (XNA values)

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color WhiteSmoke { get { return new Color(245, 245, 245); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Lime { get { return new Color(0, 255, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }

        #endregion

        public Vector3 ToVector3()
        {
            return new Vector3(r / 255f, g / 255f, b / 255f);
        }

        public static bool operator ==(Color x, Color y)
        {
            return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        }

        public static bool operator !=(Color x, Color y)
        {
            return !(x == y);
        }

        public bool Equals(Color other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            return r | (g << 8) | (b << 16) | (a << 24);
        }

        private static readonly string[] names =
        {
            "Black", "White", "WhiteSmoke", "Red", "Yellow", "Green", "Lime", "Blue",
        };

        private static readonly Color[] named =
        {
            Black, White, WhiteSmoke, Red, Yellow, Green, Lime, Blue,
        };

        /// <summary>The XNA name of the named colour whose RGB matches c (alpha ignored), else null.</summary>
        internal static string NameOf(Color c)
        {
            for (int i = 0; i < named.Length; i++)
            {
                if (named[i].r == c.r && named[i].g == c.g && named[i].b == c.b)
                {
                    return names[i];
                }
            }
            return null;
        }

        private static byte ToByte(float value)
        {
            if (value < 0f || float.IsNaN(value))
            {
                value = 0f;
            }
            else if (value > 1f)
            {
                value = 1f;
            }
            return (byte)(value * 255f + 0.5f);
        }
    }
}
