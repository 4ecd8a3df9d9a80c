// Stand-in for XNA Game Studio 3.1's Keyboard and KeyboardState (Microsoft.Xna.Framework.Input).
// Reads the device stand-in (InputDevice); leaves out GetPressedKeys and the state operators.
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>The keyboard.</summary>
    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            return new KeyboardState(InputDevice.Snapshot());
        }

        /// <summary>Every player index reads the same keyboard.</summary>
        public static KeyboardState GetState(PlayerIndex playerIndex)
        {
            return GetState();
        }
    }

    /// <summary>The keys down at the time GetState was called.</summary>
    public struct KeyboardState
    {
        private readonly Keys[] down;

        internal KeyboardState(Keys[] down)
        {
            this.down = down;
        }

        public bool IsKeyDown(Keys key)
        {
            return down != null && Array.IndexOf(down, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }
    }
}
