// Stand-in for XNA Game Studio 3.1's SpriteFont. There are no glyphs: every character advances by
// Size*0.6 + Spacing pixels and a line is ceil(Size*4/3) pixels high, taken from the .spritefont
// description's Size and Spacing (see ContentManager). Leaves out kerning, per-glyph widths, Characters,
// DefaultCharacter, MeasureString(StringBuilder) and the rest of the font description.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A fixed-advance font measured from its size and spacing.</summary>
    public class SpriteFont
    {
        private readonly float advance;

        internal SpriteFont(float size, float spacing)
        {
            advance = size * 0.6f + spacing;
            LineSpacing = (int)Math.Ceiling(size * 4f / 3f);
        }

        public int LineSpacing { get; set; }

        /// <summary>Width: the advance times the longest line's length; height: LineSpacing per line.</summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(advance * longest, LineSpacing * lines.Length);
        }
    }
}
