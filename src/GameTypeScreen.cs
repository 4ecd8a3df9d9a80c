/*
 * A menu screen where the player picks one of two game types and then opens world selection for
 * it. HandleInput and Draw share the gameType field: any direction press toggles it, and each
 * frame Draw paints the background, the overlay and the caption for the current value. Select adds
 * a WorldSelectionScreen with the chosen type, but type 2 in trial mode shows a notice instead.
 * Cancel removes the screen. LoadContent must run before Draw, because Draw uses the textures and
 * the font it loads.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace RadRiverRun
{
    class GameTypeScreen : GameScreen
    {
        #region Fields
        ContentManager content;
        StorageDevice sDevice;

        SpriteFont font;
        Texture2D gameTypes;
        Texture2D gameTypesTrial;
        Texture2D overlayOne;
        Texture2D overlayTwo;

        /// <summary>
        /// Always 1 or 2, starting at 1. It is passed to WorldSelectionScreen unchanged.
        /// </summary>
        int gameType = 1;
        /// <summary>
        /// Overwritten on every Draw, so its starting value is never shown.
        /// </summary>
        string gameText = string.Empty;
        #endregion

        /// <summary>
        /// The storage device is kept only so it can be handed on to the world selection screen.
        /// </summary>
        public GameTypeScreen(StorageDevice stDevice)
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(0.3);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.8);
            sDevice = stDevice;
        }

        public override void LoadContent()
        {
            // Created only once, so calling LoadContent again reuses the same manager.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            gameTypes = content.Load<Texture2D>("MenuStuff\\GameTypeScreen");
            gameTypesTrial = content.Load<Texture2D>("MenuStuff\\GameTypeTrial");
            overlayOne = content.Load<Texture2D>("MenuStuff\\GameTypeLeft");
            overlayTwo = content.Load<Texture2D>("MenuStuff\\GameTypeRight");

            font = content.Load<SpriteFont>("Fonts\\menufont");
        }

        public override void UnloadContent()
        {
            // Frees every texture and the font loaded through this manager.
            content.Unload();
        }

        public override void HandleInput(InputState input)
        {
            #region Handle gamepad input.
            // With only two options, every direction flips the value: 1 becomes 2, and 2 wraps
            // back to 1.
            if (input.IsMenuUp(ControllingPlayer)
                || input.IsMenuDown(ControllingPlayer)
                || input.IsMenuLeft(ControllingPlayer)
                || input.IsMenuRight(ControllingPlayer))
            {
                    gameType++;
                    if (gameType > 2)
                        gameType = 1; 
            }

            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (gameType == 1) //Classic mode
                {
                    ScreenManager.AddScreen(new WorldSelectionScreen(sDevice, gameType)
                        , ControllingPlayer);
                }
                else if (gameType == 2)
                {
                    // Checking the simulate flag as well lets the trial path run outside a real
                    // trial. Draw uses the same test to show the locked caption.
                    if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                    {
                        MessageBoxScreen messageBox = new MessageBoxScreen(Resources.TypeTrialNotice, false);
                        ScreenManager.AddScreen(messageBox, ControllingPlayer);
                    }
                    else
                    {
                        ScreenManager.AddScreen(new WorldSelectionScreen(sDevice, gameType)
                            , ControllingPlayer);
                    }
                }
            }

            // Cancel pops only this screen and leaves any screens it added in place.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ScreenManager.RemoveScreen(this);
            }
            #endregion
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullArea = viewport.TitleSafeArea;
            // The transition alpha sets all three colour channels, so the images fade in from
            // black. Both captions keep their full white and black colours.
            byte fadeAlpha = TransitionAlpha;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // The trial background differs, so both versions are loaded in LoadContent.
            if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                spriteBatch.Draw(gameTypesTrial, fullArea, new Color(fadeAlpha, fadeAlpha, fadeAlpha));
            else
                spriteBatch.Draw(gameTypes, fullArea, new Color(fadeAlpha, fadeAlpha, fadeAlpha));

            if (gameType == 1) //Classic Mode
            {
                gameText = "Score Attack - Reach the Score Goal as Quickly as Possible!";

                Vector2 textSize = font.MeasureString(gameText);
                spriteBatch.Draw(overlayOne, fullArea, new Color(fadeAlpha, fadeAlpha, fadeAlpha));
                // Centred by subtracting half the measured width from the centre. For example,
                // with a centre at 640 and a width of 400, x is 440. The baseline is 60 pixels
                // above the title-safe bottom.
                spriteBatch.DrawString(font, gameText,
                    new Vector2(fullArea.Center.X - textSize.X * 0.5f, fullArea.Bottom - 60), Color.White);
                // The black copy is drawn last, one pixel right and down, so it covers most of the
                // white copy and leaves a white edge on the top-left.
                spriteBatch.DrawString(font, gameText,
                    new Vector2(fullArea.Center.X - textSize.X * 0.5f + 1, fullArea.Bottom - 59), Color.Black);
            }
            else if (gameType == 2) //Timed Mode
            {
                // Trial players see the second overlay with a locked notice, which matches the
                // message box that HandleInput opens.
                if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                {
                    gameText = "This mode disabled in Trial. Please purchase game to unlock!";

                    Vector2 textSize = font.MeasureString(gameText);
                    spriteBatch.Draw(overlayTwo, fullArea, new Color(fadeAlpha, fadeAlpha, fadeAlpha));
                    spriteBatch.DrawString(font, gameText,
                        new Vector2(fullArea.Center.X - textSize.X * 0.5f, fullArea.Bottom - 60), Color.White);
                    spriteBatch.DrawString(font, gameText,
                        new Vector2(fullArea.Center.X - textSize.X * 0.5f + 1, fullArea.Bottom - 59), Color.Black);
                }
                else
                {
                    gameText = "Time Attack - Collect Points Before Time Runs Out!";

                    Vector2 textSize = font.MeasureString(gameText);
                    spriteBatch.Draw(overlayTwo, fullArea, new Color(fadeAlpha, fadeAlpha, fadeAlpha));
                    spriteBatch.DrawString(font, gameText,
                        new Vector2(fullArea.Center.X - textSize.X * 0.5f, fullArea.Bottom - 60), Color.White);
                    spriteBatch.DrawString(font, gameText,
                        new Vector2(fullArea.Center.X - textSize.X * 0.5f + 1, fullArea.Bottom - 59), Color.Black);
                }
            }

            // Submits the batched sprites; Begin and End must stay paired each frame.
            spriteBatch.End();
        }
    }
}
