/*
 * Shows a selection screen for six worlds arranged as two rows of three and opens the vehicle
 * selection screen for the chosen world. HandleInput moves currentWorld through 1 to 6 with
 * wrapping and acts on select or cancel; Draw shows the matching overlay and caption for the same
 * value. Trial mode is checked in both: world 1 is always playable, and the others show a notice
 * instead of starting. The constructor takes the storage device and game type, which pass through
 * unchanged to the next screen.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace RadRiverRun
{
    /// <summary>
    /// A full screen, not a popup; it sets its own transition times and draws its whole background
    /// itself.
    /// </summary>
    class WorldSelectionScreen : GameScreen
    {
        #region Fields

        ContentManager content;
        StorageDevice sDevice;

        SpriteFont font;

        Texture2D worlds;
        Texture2D worldsTrial;
        Texture2D overlayOne;
        Texture2D overlayTwo;
        Texture2D overlayThree;
        Texture2D overlayFour;
        Texture2D overlayFive;
        Texture2D overlaySix;

        /// <summary>
        /// Always kept in 1..6 by HandleInput; Draw and the select logic both switch on this value.
        /// </summary>
        int currentWorld = 1;

        /// <summary>
        /// Only passed on to VehicleSelectionScreen; this screen does not use it otherwise.
        /// </summary>
        int gameTypeSelected;

        /// <summary>
        /// Rebuilt on every Draw call from currentWorld and the trial state.
        /// </summary>
        string worldText = string.Empty;

        #endregion



        #region Initialization

        public WorldSelectionScreen(StorageDevice stDevice, int gameType)
        {
            // Fades in over 0.3 s and out over 0.8 s; Draw applies the fade through
            // TransitionAlpha.
            TransitionOnTime = TimeSpan.FromSeconds(0.3);
            TransitionOffTime = TimeSpan.FromSeconds(0.8);

            sDevice = stDevice;

            gameTypeSelected = gameType;
        }

        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
            {
                // The manager is created once and released in UnloadContent, which unloads every
                // texture and font loaded below.
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // Both backgrounds are loaded up front so Draw can choose between them each frame from
            // the trial state.
            worlds = content.Load<Texture2D>(@"MenuStuff\WorldSelection");
            worldsTrial = content.Load<Texture2D>(@"MenuStuff\WorldSelectionTrial");

            overlayOne = content.Load<Texture2D>(@"MenuStuff\World1");
            overlayTwo = content.Load<Texture2D>(@"MenuStuff\World2");
            overlayThree = content.Load<Texture2D>(@"MenuStuff\World3");
            overlayFour = content.Load<Texture2D>(@"MenuStuff\World4");
            overlayFive = content.Load<Texture2D>(@"MenuStuff\World5");
            overlaySix = content.Load<Texture2D>(@"MenuStuff\World6");

            font = content.Load<SpriteFont>(@"Fonts\menufont");
        }


        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        #endregion



        #region Handle Input

        /// <summary>
        /// The direction checks run in sequence, so several presses in one frame apply one after
        /// another to currentWorld.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Handle Right button
            if (input.IsMenuRight(ControllingPlayer))
            {
                // Moves along the row and wraps, e.g. 6 goes to 1 and 3 goes to 4.
                currentWorld++;

                if (currentWorld > 6)
                    currentWorld = 1;
            }

            // Down and up both swap rows in the same column (1↔4, 2↔5, 3↔6), since a grid of two
            // rows wraps to itself either way.
            if (input.IsMenuDown(ControllingPlayer))
            {
                if (currentWorld == 1)
                    currentWorld = 4;
                else if (currentWorld == 2)
                    currentWorld = 5;
                else if (currentWorld == 3)
                    currentWorld = 6;
                else if (currentWorld == 4)
                    currentWorld = 1;
                else if (currentWorld == 5)
                    currentWorld = 2;
                else if (currentWorld == 6)
                    currentWorld = 3;
            }

            // Handle Left button
            if (input.IsMenuLeft(ControllingPlayer))
            {
                // Wraps the other way, e.g. 1 goes to 6.
                currentWorld--;

                if (currentWorld < 1)
                    currentWorld = 6;
            }

            if (input.IsMenuUp(ControllingPlayer))
            {
                if (currentWorld == 1)
                    currentWorld = 4;
                else if (currentWorld == 2)
                    currentWorld = 5;
                else if (currentWorld == 3)
                    currentWorld = 6;
                else if (currentWorld == 4)
                    currentWorld = 1;
                else if (currentWorld == 5)
                    currentWorld = 2;
                else if (currentWorld == 6)
                    currentWorld = 3;
            }

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                MessageBoxScreen messageBoxScreen;

                if (currentWorld == 1)
                {
                    // ControllingPlayer.Value needs the screen to have a controlling player; this
                    // screen stays underneath so cancelling the next screen returns here.
                    ScreenManager.AddScreen(new VehicleSelectionScreen(sDevice, gameTypeSelected, currentWorld), ControllingPlayer.Value);
                }
                else if (currentWorld >= 2)
                {
                    // Check to see if the world is available... this only checks Trial Mode.
                    if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                    {
                        messageBoxScreen = new MessageBoxScreen(Resources.WorldTrialNotice, false);
                        ScreenManager.AddScreen(messageBoxScreen, ControllingPlayer);
                    }
                    else
                    {
                        ScreenManager.AddScreen(new VehicleSelectionScreen(sDevice, gameTypeSelected, currentWorld), ControllingPlayer.Value);
                    }
                }
            }

            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Cancel removes only this screen, revealing whatever screen added it.
                ScreenManager.RemoveScreen(this);
            }
        }
        #endregion



        #region Draw

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draws the background, one overlay for the current world and a caption below it, all
            // tinted by the transition fade.
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Make sure entire screen is filled...
            Rectangle fullscreen = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

            // Set the opaque value of the background
            byte fade = TransitionAlpha;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // The trial background is chosen with the same test HandleInput uses to block worlds 2
            // to 6.
            if (Guide.IsTrialMode || Guide.SimulateTrialMode)
            {
                spriteBatch.Draw(worldsTrial, fullscreen, new Color(fade, fade, fade));
            }
            else
            {
                spriteBatch.Draw(worlds, fullscreen, new Color(fade, fade, fade));
            }

            // Each branch sets textSize before using it; a currentWorld outside 1..6 draws no
            // overlay or caption.
            Vector2 textSize;
            if (currentWorld == 1)
            {
                worldText = "Woodlands - Rubber Duck obstacles in a woodland environment!";
                textSize = font.MeasureString(worldText);

                spriteBatch.Draw(overlayOne, fullscreen, new Color(fade, fade, fade)); 
                // The caption is centred 60 px above the bottom of the title-safe area. The
                // black shadow, drawn first, is shifted one pixel right and down.
                spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
            }
            else if (currentWorld == 2)
            {
                // In trial mode worlds 2 to 6 keep their overlay but the description is replaced
                // by the unlock notice, in the same shadowed position.
                if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                {
                    worldText = "This world disabled in Trial. Please purchase game to unlock!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlayTwo, fullscreen, new Color(fade, fade, fade)); 
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
                else
                {
                    worldText = "Swamplands - Alligator-head obstacles in a swamp-like environment!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlayTwo, fullscreen, new Color(fade, fade, fade));
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
            }
            else if (currentWorld == 3)
            {
                if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                {
                    worldText = "This world disabled in Trial. Please purchase game to unlock!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlayThree, fullscreen, new Color(fade, fade, fade)); 
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
                else
                {
                    worldText = "Snowlands - Iceberg obstacles in a snowy winterland environment!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlayThree, fullscreen, new Color(fade, fade, fade)); 
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
            }
            else if (currentWorld == 4)
            {
                if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                {
                    worldText = "This world disabled in Trial. Please purchase game to unlock!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlayFour, fullscreen, new Color(fade, fade, fade)); 
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
                else
                {
                    worldText = "Island Volcano - TNT barrel obstacles in a volcanic environment!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlayFour, fullscreen, new Color(fade, fade, fade));
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
            }
            else if (currentWorld == 5)
            {
                if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                {
                    worldText = "This world disabled in Trial. Please purchase game to unlock!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlayFive, fullscreen, new Color(fade, fade, fade)); 
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
                else
                {
                    worldText = "Giantlands - Large can obstacles in a giant-tree filled environment!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlayFive, fullscreen, new Color(fade, fade, fade));                     
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
            }
            else if (currentWorld == 6)
            {
                if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                {
                    worldText = "This world disabled in Trial. Please purchase game to unlock!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlaySix, fullscreen, new Color(fade, fade, fade)); 
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
                else
                {
                    worldText = "Nuclear Wasteland - Toxic Waste obstacles in a nuked environment!";
                    textSize = font.MeasureString(worldText);

                    spriteBatch.Draw(overlaySix, fullscreen, new Color(fade, fade, fade));
                    spriteBatch.DrawString(font, worldText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);
                    spriteBatch.DrawString(font, worldText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
                }
            }

            // Closes the batch opened above; no base Draw call follows, so only this screen's own
            // images and text appear.
            spriteBatch.End();
        }
        #endregion
    }
}
