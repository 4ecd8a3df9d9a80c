// Stand-in for XNA Game Studio 3.1's GamePad and its state types (Microsoft.Xna.Framework.Input).
// The pad of PlayerIndex.One is connected and mirrors the device stand-in's keys (arrows = DPad and the
// left stick at full tilt, Enter = A, Escape = B, Space = Start, Back = Back, X, Y, Q = LeftShoulder,
// E = RightShoulder); the other pads are disconnected. Leaves out the right stick, triggers, dead
// zones, vibration, capabilities and packet numbers.
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>The game pads.</summary>
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            if (playerIndex != PlayerIndex.One)
            {
                return new GamePadState();
            }
            KeyboardState keys = Keyboard.GetState();
            Buttons buttons = 0;
            Vector2 leftStick = Vector2.Zero;
            if (keys.IsKeyDown(Keys.Up))
            {
                buttons |= Buttons.DPadUp | Buttons.LeftThumbstickUp;
                leftStick.Y += 1f;
            }
            if (keys.IsKeyDown(Keys.Down))
            {
                buttons |= Buttons.DPadDown | Buttons.LeftThumbstickDown;
                leftStick.Y -= 1f;
            }
            if (keys.IsKeyDown(Keys.Left))
            {
                buttons |= Buttons.DPadLeft | Buttons.LeftThumbstickLeft;
                leftStick.X -= 1f;
            }
            if (keys.IsKeyDown(Keys.Right))
            {
                buttons |= Buttons.DPadRight | Buttons.LeftThumbstickRight;
                leftStick.X += 1f;
            }
            if (keys.IsKeyDown(Keys.Enter))
            {
                buttons |= Buttons.A;
            }
            if (keys.IsKeyDown(Keys.Escape))
            {
                buttons |= Buttons.B;
            }
            if (keys.IsKeyDown(Keys.Space))
            {
                buttons |= Buttons.Start;
            }
            if (keys.IsKeyDown(Keys.Back))
            {
                buttons |= Buttons.Back;
            }
            if (keys.IsKeyDown(Keys.X))
            {
                buttons |= Buttons.X;
            }
            if (keys.IsKeyDown(Keys.Y))
            {
                buttons |= Buttons.Y;
            }
            if (keys.IsKeyDown(Keys.Q))
            {
                buttons |= Buttons.LeftShoulder;
            }
            if (keys.IsKeyDown(Keys.E))
            {
                buttons |= Buttons.RightShoulder;
            }
            return new GamePadState(buttons, leftStick);
        }
    }

    /// <summary>A pad's buttons and left stick at one moment; the default value is a disconnected pad.</summary>
    public struct GamePadState
    {
        private readonly Buttons down;
        private readonly Vector2 leftStick;
        private readonly bool connected;

        internal GamePadState(Buttons down, Vector2 leftStick)
        {
            this.down = down;
            this.leftStick = leftStick;
            connected = true;
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        public GamePadButtons Buttons
        {
            get { return new GamePadButtons(down); }
        }

        public GamePadDPad DPad
        {
            get { return new GamePadDPad(down); }
        }

        public GamePadThumbSticks ThumbSticks
        {
            get { return new GamePadThumbSticks(leftStick); }
        }

        /// <summary>True when every button given is down.</summary>
        public bool IsButtonDown(Buttons button)
        {
            return (down & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return (down & button) != button;
        }
    }

    /// <summary>The face, menu and shoulder buttons of a pad.</summary>
    public struct GamePadButtons
    {
        private readonly Buttons down;

        internal GamePadButtons(Buttons down)
        {
            this.down = down;
        }

        public ButtonState A { get { return StateOf(Microsoft.Xna.Framework.Input.Buttons.A); } }

        public ButtonState B { get { return StateOf(Microsoft.Xna.Framework.Input.Buttons.B); } }

        public ButtonState X { get { return StateOf(Microsoft.Xna.Framework.Input.Buttons.X); } }

        public ButtonState Y { get { return StateOf(Microsoft.Xna.Framework.Input.Buttons.Y); } }

        public ButtonState Back { get { return StateOf(Microsoft.Xna.Framework.Input.Buttons.Back); } }

        public ButtonState Start { get { return StateOf(Microsoft.Xna.Framework.Input.Buttons.Start); } }

        public ButtonState LeftShoulder { get { return StateOf(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder); } }

        public ButtonState RightShoulder { get { return StateOf(Microsoft.Xna.Framework.Input.Buttons.RightShoulder); } }

        private ButtonState StateOf(Buttons button)
        {
            return (down & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    /// <summary>The directional pad of a pad.</summary>
    public struct GamePadDPad
    {
        private readonly Buttons down;

        internal GamePadDPad(Buttons down)
        {
            this.down = down;
        }

        public ButtonState Up { get { return StateOf(Buttons.DPadUp); } }

        public ButtonState Down { get { return StateOf(Buttons.DPadDown); } }

        public ButtonState Left { get { return StateOf(Buttons.DPadLeft); } }

        public ButtonState Right { get { return StateOf(Buttons.DPadRight); } }

        private ButtonState StateOf(Buttons button)
        {
            return (down & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    /// <summary>The sticks of a pad; only the left one is modelled.</summary>
    public struct GamePadThumbSticks
    {
        private readonly Vector2 left;

        internal GamePadThumbSticks(Vector2 left)
        {
            this.left = left;
        }

        /// <summary>X right, Y up, each -1..1.</summary>
        public Vector2 Left
        {
            get { return left; }
        }
    }
}
