// Stand-in for the input hardware behind XNA Game Studio 3.1's Keyboard and GamePad
// (Microsoft.Xna.Framework.Input). One device: tests press and hold keys through it, and when standard
// input is a terminal each key typed counts as a press. Not part of XNA; visible to the tests only.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>The keys down this frame, shared by Keyboard and the pad of PlayerIndex.One.</summary>
    internal static class InputDevice
    {
        private static readonly object sync = new object();
        private static readonly HashSet<Keys> held = new HashSet<Keys>();
        private static readonly HashSet<Keys> pressed = new HashSet<Keys>();
        private static HashSet<Keys> pressedThisFrame = new HashSet<Keys>();

        /// <summary>The key is down during the next Tick only.</summary>
        internal static void Press(Keys key)
        {
            lock (sync)
            {
                pressed.Add(key);
            }
        }

        /// <summary>The key is down until released.</summary>
        internal static void Hold(Keys key)
        {
            lock (sync)
            {
                held.Add(key);
            }
        }

        internal static void Release(Keys key)
        {
            lock (sync)
            {
                held.Remove(key);
                pressed.Remove(key);
            }
        }

        internal static void ReleaseAll()
        {
            lock (sync)
            {
                held.Clear();
                pressed.Clear();
                pressedThisFrame.Clear();
            }
        }

        /// <summary>Called by Game.Tick: reads the terminal's keys and makes the pending presses this frame's.</summary>
        internal static void BeginFrame()
        {
            ReadTerminal();
            lock (sync)
            {
                pressedThisFrame = new HashSet<Keys>(pressed);
                pressed.Clear();
            }
        }

        /// <summary>The keys down this frame.</summary>
        internal static Keys[] Snapshot()
        {
            lock (sync)
            {
                HashSet<Keys> down = new HashSet<Keys>(held);
                down.UnionWith(pressedThisFrame);
                Keys[] keys = new Keys[down.Count];
                down.CopyTo(keys);
                return keys;
            }
        }

        private static void ReadTerminal()
        {
            if (Console.IsInputRedirected)
            {
                return;
            }
            try
            {
                while (Console.KeyAvailable)
                {
                    Keys key;
                    if (Map(Console.ReadKey(true).Key, out key))
                    {
                        Press(key);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // No console to read from.
            }
        }

        private static bool Map(ConsoleKey consoleKey, out Keys key)
        {
            switch (consoleKey)
            {
                case ConsoleKey.UpArrow: key = Keys.Up; return true;
                case ConsoleKey.DownArrow: key = Keys.Down; return true;
                case ConsoleKey.LeftArrow: key = Keys.Left; return true;
                case ConsoleKey.RightArrow: key = Keys.Right; return true;
                case ConsoleKey.Enter: key = Keys.Enter; return true;
                case ConsoleKey.Escape: key = Keys.Escape; return true;
                case ConsoleKey.Spacebar: key = Keys.Space; return true;
                case ConsoleKey.Backspace: key = Keys.Back; return true;
                case ConsoleKey.X: key = Keys.X; return true;
                case ConsoleKey.Y: key = Keys.Y; return true;
                case ConsoleKey.Q: key = Keys.Q; return true;
                case ConsoleKey.E: key = Keys.E; return true;
                default: key = Keys.Back; return false;
            }
        }
    }
}
