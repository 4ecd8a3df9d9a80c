// Stand-in for XNA Game Studio 3.1's Game (Microsoft.Xna.Framework).
// A fixed-step loop: Run calls Tick 60 times a second until Exit; each Tick pumps the Guide, reads
// input, runs one Update and one Draw with ElapsedGameTime = 1/60 s and presents. Leaves out the
// window, variable time steps, IsFixedTimeStep/TargetElapsedTime, Activated/Exiting events and
// BeginDraw/EndDraw.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>The game: services, components, content and the frame loop.</summary>
    public class Game : IDisposable
    {
        private static readonly TimeSpan FrameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private readonly Stopwatch realClock = new Stopwatch();
        private TimeSpan lastRealTime;
        private TimeSpan totalGameTime;
        private bool initialized;
        private bool resetElapsed;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Content = new ContentManager(Services, string.Empty);
        }

        public GameServiceContainer Services { get; private set; }

        public GameComponentCollection Components { get; private set; }

        public ContentManager Content { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return GraphicsDeviceManager == null ? null : GraphicsDeviceManager.GraphicsDevice; }
        }

        /// <summary>The stand-in has no window to lose focus.</summary>
        public bool IsActive
        {
            get { return true; }
        }

        /// <summary>Set by the GraphicsDeviceManager created for this game.</summary>
        internal GraphicsDeviceManager GraphicsDeviceManager { get; set; }

        /// <summary>True once Exit has been called.</summary>
        internal bool ExitRequested { get; private set; }

        /// <summary>Initialises the game, then ticks at 60 frames a second until Exit; then unloads.</summary>
        public void Run()
        {
            EnsureInitialized();
            Stopwatch schedule = Stopwatch.StartNew();
            long frames = 0;
            while (!ExitRequested)
            {
                Tick();
                frames++;
                if (resetElapsed)
                {
                    // After a long load the loop starts a new schedule instead of catching up.
                    resetElapsed = false;
                    schedule.Restart();
                    frames = 0;
                }
                TimeSpan wait = TimeSpan.FromTicks(FrameTime.Ticks * frames) - schedule.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
            }
            UnloadContent();
            foreach (IGameComponent component in new List<IGameComponent>(Components))
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null)
                {
                    drawable.Unload();
                }
            }
        }

        /// <summary>Runs one frame; the first call initialises the game when Run has not.</summary>
        public void Tick()
        {
            EnsureInitialized();
            Guide.Pump();
            InputDevice.BeginFrame();

            TimeSpan realTime = realClock.Elapsed;
            TimeSpan elapsedRealTime = realTime - lastRealTime;
            lastRealTime = realTime;
            totalGameTime += FrameTime;
            GameTime gameTime = new GameTime(realTime, elapsedRealTime, totalGameTime, FrameTime);

            Update(gameTime);
            Draw(gameTime);
            if (GraphicsDevice != null)
            {
                GraphicsDevice.Present();
            }
        }

        public void Exit()
        {
            ExitRequested = true;
        }

        /// <summary>Tells the loop not to catch up on the time a long load took.</summary>
        public void ResetElapsedTime()
        {
            resetElapsed = true;
            lastRealTime = realClock.Elapsed;
        }

        public void Dispose()
        {
            if (GraphicsDevice != null)
            {
                GraphicsDevice.Dispose();
            }
        }

        /// <summary>Initialises the components in order (also those added meanwhile), then loads content.</summary>
        protected virtual void Initialize()
        {
            for (int i = 0; i < Components.Count; i++)
            {
                Components[i].Initialize();
            }
            Components.InitializeOnAdd = true;
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>Updates the enabled components in order.</summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (IGameComponent component in new List<IGameComponent>(Components))
            {
                GameComponent updateable = component as GameComponent;
                if (updateable != null && updateable.Enabled)
                {
                    updateable.Update(gameTime);
                }
            }
        }

        /// <summary>Draws the visible drawable components in order.</summary>
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (IGameComponent component in new List<IGameComponent>(Components))
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null && drawable.Visible)
                {
                    drawable.Draw(gameTime);
                }
            }
        }

        private void EnsureInitialized()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            realClock.Start();
            if (GraphicsDeviceManager != null)
            {
                GraphicsDeviceManager.CreateDevice();
            }
            Initialize();
        }
    }
}
