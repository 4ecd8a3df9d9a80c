// Stand-in for XNA Game Studio 3.1's SpriteBatch and its enums. Sprites are not drawn; DrawString hands
// the text and its tint to the console screen (see ConsoleScreen). Begin and End only bracket the calls.
// Leaves out sorting, blending, transforms, the other Draw/DrawString overloads and disposal.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
    }

    public enum SpriteSortMode
    {
        Deferred,
        Immediate,
    }

    public enum SaveStateMode
    {
        None,
        SaveState,
    }

    public enum SpriteEffects
    {
        None,
    }

    /// <summary>Draws nothing; its text goes to the console screen.</summary>
    public class SpriteBatch
    {
        private readonly GraphicsDevice graphicsDevice;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode)
        {
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
        }

        /// <summary>Puts the text's lines, with the tint, on the console screen's current frame.</summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            ConsoleScreen.DrawText(text, color);
        }

        /// <summary>Puts the text's lines, with the tint, on the console screen's current frame.</summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            ConsoleScreen.DrawText(text, color);
        }
    }
}
