#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// The game: a 1280x720 back buffer, the components, and the first screens. Everything else
    /// happens in the screens.
    /// </summary>
    public class RadRiverRunGame : Game
    {
        #region Fields

        GraphicsDeviceManager graphics;
        ScreenManager screenManager;

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the graphics device manager and the components. Bloom comes before the screen
        /// manager, so that its own pass works on the cleared frame; the message display comes
        /// after it, so messages are drawn on top.
        /// </summary>
        public RadRiverRunGame()
        {
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Components.Add(new BloomComponent(this));

            screenManager = new ScreenManager(this);
            Components.Add(screenManager);

            MessageDisplayComponent messageDisplay = new MessageDisplayComponent(this);
            Components.Add(messageDisplay);
            Services.AddService(typeof(IMessageDisplay), messageDisplay);

            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Initializes the components, then activates the first screens. The main menu reads the
        /// trial state, so it is created once gamer services are running.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            screenManager.AddScreen(new BackgroundScreen(), null);
            screenManager.AddScreen(new MainMenuScreen(null), null);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Clears to black, then draws the components.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }

        #endregion
    }
}
