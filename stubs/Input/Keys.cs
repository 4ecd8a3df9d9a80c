// Stand-in for XNA Game Studio 3.1's Keys enum (Microsoft.Xna.Framework.Input).
// Only the keys the game and the device stand-in use, with XNA's values; leaves out the others.

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>Keyboard keys.</summary>
    public enum Keys
    {
        Back = 8,
        Enter = 13,
        Escape = 27,
        Space = 32,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        E = 69,
        Q = 81,
        X = 88,
        Y = 89,
    }
}
