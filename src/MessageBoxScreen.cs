#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// A popup message box that darkens the screens behind it. Select raises Accepted and closes
    /// the box; cancel only closes it. Notices pass false for the usage text and attach no
    /// handler, so either button simply closes them.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        #region Fields

        string message;
        Texture2D panelTexture;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the box is accepted, with the player who accepted it.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor that adds a line naming the accept and cancel buttons.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, true)
        {
        }

        /// <summary>
        /// Constructor that lets the caller leave out the usage text.
        /// </summary>
        public MessageBoxScreen(string message, bool includeUsageText)
        {
            const string usageText = "\nA button, Enter = ok" +
                                     "\nB button, Esc = cancel";

            if (includeUsageText)
                this.message = message + usageText;
            else
                this.message = message;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>
        /// Loads the panel texture through the game's shared content manager, so it is not
        /// unloaded with this screen.
        /// </summary>
        public override void LoadContent()
        {
            panelTexture = ScreenManager.Game.Content.Load<Texture2D>("MenuStuff\\MessageBox");
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Select accepts and closes the box, cancel closes it.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Darkens the screens behind, then draws the message centred on a panel.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Two thirds of the transition alpha, as the game over popup does.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(message);
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The panel reaches a little past the text on every side.
            const int hPad = 32;
            const int vPad = 16;

            Rectangle panelRectangle = new Rectangle((int)textPosition.X - hPad,
                                                     (int)textPosition.Y - vPad,
                                                     (int)textSize.X + hPad * 2,
                                                     (int)textSize.Y + vPad * 2);

            Color color = new Color(Color.White, TransitionAlpha);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            spriteBatch.Draw(panelTexture, panelRectangle, color);
            spriteBatch.DrawString(font, message, textPosition, color);
            spriteBatch.End();
        }

        #endregion
    }
}
