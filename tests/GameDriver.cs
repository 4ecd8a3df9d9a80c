using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using RadRiverRun;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RadRiverRun.Tests
{
    /// <summary>
    /// Builds the real game, steps it frame by frame and presses keys through the stand-in's device.
    /// Every driver starts unpaid, signed out, with no sessions and an empty save folder.
    /// </summary>
    sealed class GameDriver : IDisposable
    {
        public readonly RadRiverRunGame Game;
        public readonly ScreenManager Screens;
        public readonly string SaveRoot;

        public GameDriver() : this(false) { }

        public GameDriver(bool purchased)
        {
            Guide.Reset();
            NetworkSession.ResetAll();
            InputDevice.ReleaseAll();
            SaveRoot = Path.Combine(Path.GetTempPath(), "rrr-tests-" + Guid.NewGuid().ToString("N"));
            StorageDevice.RootPath = SaveRoot;
            if (purchased)
                Guide.IsTrialMode = false;
            Game = new RadRiverRunGame();
            Step(1);
            Screens = Game.Components.OfType<ScreenManager>().First();
            Step(40);
        }

        public void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
                Game.Tick();
        }

        /// <summary>Presses a key for one frame, then lets the screens settle.</summary>
        public void Press(Keys key, int settle = 30)
        {
            InputDevice.Press(key);
            Step(settle);
        }

        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
                Press(key);
        }

        public T Screen<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        public GameScreen Top
        {
            get { return Screens.GetScreens().Last(); }
        }

        /// <summary>Steps until the condition holds; fails after the given number of frames.</summary>
        public void StepUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Game.Tick();
            Assert.True(condition(), "condition not reached in " + maxFrames + " frames");
        }

        public string[] Lines
        {
            get { return ConsoleScreen.LastFrame; }
        }

        public bool Shows(string text)
        {
            return Lines.Any(l => l.Contains(text));
        }

        public void Dispose()
        {
            InputDevice.ReleaseAll();
            Game.Dispose();
            NetworkSession.ResetAll();
            if (Directory.Exists(SaveRoot))
                Directory.Delete(SaveRoot, true);
        }
    }
}
