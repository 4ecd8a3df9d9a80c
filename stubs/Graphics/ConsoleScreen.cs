// Part of the XNA Game Studio 3.1 stand-in; not an XNA type. The console is the screen: the text lines
// drawn with SpriteBatch.DrawString between two GraphicsDevice.Present calls make a frame, and a frame
// that stays the same for three presents and differs from the block printed last is printed to the
// console under a separator line. Thread-safe, since the loading screen's worker thread draws and
// presents while the main thread loads. Leaves out positions, fonts, sprites and everything else drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>The text-only screen that DrawString and Present feed.</summary>
    internal static class ConsoleScreen
    {
        /// <summary>How many presents in a row a frame must stay the same before it is printed.</summary>
        private const int StableFrames = 3;

        private static readonly object sync = new object();
        private static readonly List<string> frame = new List<string>();
        private static string[] lastFrame = new string[0];
        private static string[] lastPrinted = new string[0];
        private static int sameFrames;

        /// <summary>The text lines of the last presented frame.</summary>
        internal static string[] LastFrame
        {
            get
            {
                lock (sync)
                {
                    return lastFrame;
                }
            }
        }

        /// <summary>The block last printed to the console.</summary>
        internal static string[] LastPrinted
        {
            get
            {
                lock (sync)
                {
                    return lastPrinted;
                }
            }
        }

        /// <summary>
        /// Adds the text's lines (split at '\n') to the current frame, each followed by "  [Name]" when the
        /// tint's RGB is not white. Text drawn with alpha 0 is skipped.
        /// </summary>
        internal static void DrawText(string text, Color tint)
        {
            if (tint.A == 0)
            {
                return;
            }
            string tag = string.Empty;
            if (tint.R != 255 || tint.G != 255 || tint.B != 255)
            {
                string name = Color.NameOf(tint);
                if (name == null)
                {
                    name = string.Format("#{0:X2}{1:X2}{2:X2}", tint.R, tint.G, tint.B);
                }
                tag = "  [" + name + "]";
            }
            string[] lines = text.Split('\n');
            lock (sync)
            {
                foreach (string line in lines)
                {
                    frame.Add(line + tag);
                }
            }
        }

        /// <summary>Ends the frame and prints it once it has stayed the same long enough and is new.</summary>
        internal static void Present()
        {
            lock (sync)
            {
                string[] lines = frame.ToArray();
                frame.Clear();
                if (Same(lines, lastFrame))
                {
                    sameFrames++;
                }
                else
                {
                    sameFrames = 1;
                }
                lastFrame = lines;
                if (sameFrames >= StableFrames && !Same(lines, lastPrinted))
                {
                    lastPrinted = lines;
                    TextWriter output = Console.Out;
                    output.WriteLine(new string('-', 40));
                    foreach (string line in lines)
                    {
                        output.WriteLine(line);
                    }
                    output.Flush();
                }
            }
        }

        private static bool Same(string[] a, string[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
