#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// The credits page, opened from the main menu in the full game. It shows one picture and
    /// closes on cancel.
    /// </summary>
    class CreditScreen : GameScreen
    {
        #region Fields

        ContentManager content;
        Texture2D creditsTexture;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Loads the credits picture.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            creditsTexture = content.Load<Texture2D>("MenuStuff\\Credits");
        }

        /// <summary>
        /// Unloads the credits picture.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Cancel closes the page.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ScreenManager.RemoveScreen(this);
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the picture over the title-safe area, with a heading and the way back.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Rectangle titleSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            byte fade = TransitionAlpha;
            Color textColor = new Color(Color.White, fade);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            spriteBatch.Draw(creditsTexture, titleSafeArea, new Color(fade, fade, fade));

            spriteBatch.DrawString(font, "Credits",
                new Vector2(titleSafeArea.Left + 100, titleSafeArea.Top + 80), textColor);
            spriteBatch.DrawString(font, "B button, Esc = back",
                new Vector2(titleSafeArea.Left + 100, titleSafeArea.Bottom - 80), textColor);

            spriteBatch.End();
        }

        #endregion
    }
}
