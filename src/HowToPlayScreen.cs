#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// A page of controls and rules, opened from the main menu. Cancel closes it.
    /// </summary>
    class HowToPlayScreen : GameScreen
    {
        #region Fields

        ContentManager content;
        string pictureName;
        Texture2D pictureTexture;
        string[] pageLines;

        /// <summary>
        /// The page, one string per line. The keys in brackets are the keyboard's stand-ins for
        /// the pad.
        /// </summary>
        static readonly string[] howToPlayLines =
        {
            "How to Play",
            "",
            "Left stick (arrows): steer     A (Enter): accelerate",
            "Back (Backspace): reset the craft     Start (Space): pause",
            "",
            "Balls: green 100, blue 60, red 35, yellow 20 points",
            "Hitting the shore costs 45 points, an obstacle 20",
            "",
            "Score Attack: reach 5000 points as quickly as you can",
            "Time Attack: collect as many points as you can in 4:01",
            "Tag (Player Match): a hit passes the tag; the tagged player",
            "cannot collect balls, and the untagged player is slower",
            "",
            "B button, Esc = back",
        };

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public HowToPlayScreen()
            : this("MenuStuff\\HowToPlay", howToPlayLines)
        {
        }

        /// <summary>
        /// Constructs a page of the given picture and lines; the credits page is one too.
        /// </summary>
        protected HowToPlayScreen(string pictureName, string[] pageLines)
        {
            this.pictureName = pictureName;
            this.pageLines = pageLines;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Loads the page's picture.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            pictureTexture = content.Load<Texture2D>(pictureName);
        }

        /// <summary>
        /// Unloads the page's picture.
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
        /// Draws the picture over the title-safe area and the text over it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Rectangle titleSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            byte fade = TransitionAlpha;

            Vector2 position = new Vector2(titleSafeArea.Left + 100, titleSafeArea.Top + 80);
            Color textColor = new Color(Color.White, fade);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            spriteBatch.Draw(pictureTexture, titleSafeArea, new Color(fade, fade, fade));

            foreach (string line in pageLines)
            {
                if (line.Length > 0)
                    spriteBatch.DrawString(font, line, position, textColor);

                position.Y += font.LineSpacing;
            }

            spriteBatch.End();
        }

        #endregion
    }
}
