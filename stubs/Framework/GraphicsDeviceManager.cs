// Stand-in for XNA Game Studio 3.1's GraphicsDeviceManager (Microsoft.Xna.Framework).
// Creates the stand-in device at the preferred back-buffer size (1280x720 unless set) when the game
// starts. Leaves out full screen, multisampling, device reset and the device events.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>Owns the game's GraphicsDevice.</summary>
    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 1280;
            PreferredBackBufferHeight = 720;
            game.GraphicsDeviceManager = this;
        }

        public int PreferredBackBufferWidth { get; set; }

        public int PreferredBackBufferHeight { get; set; }

        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>Called by the game before Initialize.</summary>
        internal void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
