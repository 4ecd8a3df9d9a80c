using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;


namespace RadRiverRun
{
    /// <summary>
    /// Six-vehicle picker laid out like the world picker, as two rows of three (1-3 on top, 4-6
    /// below). Choosing a vehicle starts the single-player river. Every vehicle is open in trial
    /// mode.
    /// </summary>
    class VehicleSelectionScreen : GameScreen
    {
        #region Fields

        ContentManager content;
        StorageDevice sDevice;

        SpriteFont font;

        Texture2D overlayOne;
        Texture2D overlayTwo;
        Texture2D overlayThree;
        Texture2D overlayFour;
        Texture2D overlayFive;
        Texture2D overlaySix;

        /// <summary>
        /// Selected vehicle, always kept in 1..6: 1 inner tube, 2 wooden raft, 3 leaf, 4 flip-flop,
        /// 5 kayak, 6 rubber raft, the types WaterCraft loads.
        /// </summary>
        int currentVehicle = 1;

        /// <summary>
        /// Game type and world chosen on the previous screens, forwarded to GameplayScreen.
        /// </summary>
        int gameTypeSelected;
        int worldSelected;

        string vehicleText = string.Empty;

        #endregion



        #region Initialization

        /// <summary>
        /// stDevice, gameType and world are stored and handed to GameplayScreen when a vehicle is
        /// chosen.
        /// </summary>
        public VehicleSelectionScreen(StorageDevice stDevice, int gameType, int world)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.3);
            TransitionOffTime = TimeSpan.FromSeconds(0.8);

            sDevice = stDevice;

            gameTypeSelected = gameType;
            worldSelected = world;
        }

        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created once, so reloading this screen reuses it.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            overlayOne = content.Load<Texture2D>(@"MenuStuff\Veh1L");
            overlayTwo = content.Load<Texture2D>(@"MenuStuff\Veh2L");
            overlayThree = content.Load<Texture2D>(@"MenuStuff\Veh3L");
            overlayFour = content.Load<Texture2D>(@"MenuStuff\Veh4L");
            overlayFive = content.Load<Texture2D>(@"MenuStuff\Veh5L");
            overlaySix = content.Load<Texture2D>(@"MenuStuff\Veh6L");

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
        /// Right and Left step through the vehicles and wrap; Up and Down swap rows within the
        /// same column (1&lt;-&gt;4, 2&lt;-&gt;5, 3&lt;-&gt;6).
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuRight(ControllingPlayer))
            {
                currentVehicle++;

                if (currentVehicle > 6)
                    currentVehicle = 1;
            }

            if (input.IsMenuLeft(ControllingPlayer))
            {
                currentVehicle--;

                if (currentVehicle < 1)
                    currentVehicle = 6;
            }

            if (input.IsMenuUp(ControllingPlayer) || input.IsMenuDown(ControllingPlayer))
            {
                if (currentVehicle > 3)
                    currentVehicle -= 3;
                else
                    currentVehicle += 3;
            }

            PlayerIndex playerIndex;

            // The loading screen takes every screen off and starts the river for the controlling
            // player, whom GameplayScreen needs.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                    new GameplayScreen(null, sDevice, gameTypeSelected, worldSelected, currentVehicle));
            }

            // Cancel removes only this screen and returns to the world picker.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ScreenManager.RemoveScreen(this);
            }
        }
        #endregion



        #region Draw

        /// <summary>
        /// Draws the picture of the current vehicle and a two-pass caption naming it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Rectangle fullscreen = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

            // The tint darkens toward black during transitions.
            byte fade = TransitionAlpha;

            Texture2D overlay;

            if (currentVehicle == 1)
            {
                overlay = overlayOne;
                vehicleText = "Inner Tube";
            }
            else if (currentVehicle == 2)
            {
                overlay = overlayTwo;
                vehicleText = "Wooden Raft";
            }
            else if (currentVehicle == 3)
            {
                overlay = overlayThree;
                vehicleText = "Leaf";
            }
            else if (currentVehicle == 4)
            {
                overlay = overlayFour;
                vehicleText = "Flip-Flop";
            }
            else if (currentVehicle == 5)
            {
                overlay = overlayFive;
                vehicleText = "Kayak";
            }
            else
            {
                overlay = overlaySix;
                vehicleText = "Rubber Raft";
            }

            Vector2 textSize = font.MeasureString(vehicleText);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            spriteBatch.Draw(overlay, fullscreen, new Color(fade, fade, fade));

            // The caption is centred 60 px above the bottom of the title-safe area. The second,
            // black pass is shifted one pixel right and down.
            spriteBatch.DrawString(font, vehicleText, new Vector2(fullscreen.Center.X - textSize.X * .5f, fullscreen.Bottom - 60), Color.White);
            spriteBatch.DrawString(font, vehicleText, new Vector2((fullscreen.Center.X - textSize.X * .5f) + 1, fullscreen.Bottom - 59), Color.Black);

            spriteBatch.End();
        }
        #endregion
    }
}
