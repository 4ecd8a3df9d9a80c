// Stand-in for XNA Game Studio 3.1's GamerServicesComponent (Microsoft.Xna.Framework.GamerServices).
// Does nothing: Game.Tick pumps the Guide stand-in itself.

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>The component a game adds to use gamer services.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
