// Stand-in for XNA Game Studio 3.1's PlayerIndex enum (Microsoft.Xna.Framework).
// Only the four values; the cast (int)PlayerIndex indexes arrays of four, so One..Four are 0..3.
namespace Microsoft.Xna.Framework
{
    /// <summary>The four controller slots.</summary>
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
    }
}
