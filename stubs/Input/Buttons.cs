// Stand-in for XNA Game Studio 3.1's Buttons and ButtonState enums (Microsoft.Xna.Framework.Input).
// Only the buttons the game and the device stand-in use, as flags with XNA's values; leaves out the
// triggers, the right stick and BigButton.
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>Game pad buttons.</summary>
    [Flags]
    public enum Buttons
    {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        LeftShoulder = 256,
        RightShoulder = 512,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = 32768,
        LeftThumbstickLeft = 2097152,
        LeftThumbstickUp = 268435456,
        LeftThumbstickDown = 536870912,
        LeftThumbstickRight = 1073741824,
    }

    /// <summary>Whether a button is down.</summary>
    public enum ButtonState
    {
        Released = 0,
        Pressed = 1,
    }
}
