using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RadRiverRun
{
    /// <summary>
    /// A SpriteBatch that can also draw text aligned to its position, for example
    /// right-aligned so that the text ends at the position.
    /// </summary>
    public class AlignedSpriteBatch : SpriteBatch
    {
        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public AlignedSpriteBatch(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the text with the alignment flags applied to the position: Right ends the text
        /// there, HorizontalCenter centres it, Bottom and VerticalCenter do the same upwards.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, Alignment alignment)
        {
            Vector2 size = spriteFont.MeasureString(text);

            if ((alignment & Alignment.Right) != 0)
                position.X -= size.X;
            else if ((alignment & Alignment.HorizontalCenter) != 0)
                position.X -= size.X / 2;

            if ((alignment & Alignment.Bottom) != 0)
                position.Y -= size.Y;
            else if ((alignment & Alignment.VerticalCenter) != 0)
                position.Y -= size.Y / 2;

            DrawString(spriteFont, text, position, color);
        }

        #endregion
    }
}
