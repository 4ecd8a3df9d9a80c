#region Using Statements
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself. Normally one screen will transition off at the same time as
    /// the next screen is transitioning on, but for larger transitions that can
    /// take a longer time to load their data, we want the menu system to be entirely
    /// gone before we start loading the game. This is done as follows:
    /// 
    /// - Tell all the existing screens to transition off.
    /// - Activate a loading screen, which will transition on at the same time.
    /// - The loading screen watches the state of the previous screens.
    /// - When it sees they have finished transitioning off, it activates the real
    ///   next screen, which may take a long time to load its data. The loading
    ///   screen will be the only thing displayed while this load is taking place.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        /// <summary>
        /// Decides both whether a background thread draws during the load and whether Draw shows
        /// any text.
        /// </summary>
        bool loadingIsSlow;
        bool otherScreensAreGone;

        GameScreen[] screensToLoad;

        Thread backgroundThread;
        EventWaitHandle backgroundThreadExit;

        GraphicsDevice graphicsDevice;
        NetworkSession networkSession;
        IMessageDisplay messageDisplay;
        GameTime loadStartTime;

        TimeSpan loadAnimationTimer;

        int tipNum;



        /// <summary>
        /// Constructor.
        /// </summary>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow,
                                    GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;
            // Random.Next excludes its upper bound, so tipNum is 1 to 10, one value for each tip
            // chosen in Draw.
            tipNum = RandomNumber(1, 11);

            TransitionOnTime = TimeSpan.FromSeconds(0.5);

            if (loadingIsSlow)
            {
                // If the loading is going to be slow, use a background
                // thread so we can display an animation without it
                // freezing up.
                backgroundThread = new Thread(BackgroundWorkerThread);
                // A manual reset event stays signalled once set, so the worker loop ends at its
                // next wait.
                backgroundThreadExit = new ManualResetEvent(false);

                graphicsDevice = screenManager.GraphicsDevice;
                IServiceProvider services = screenManager.Game.Services;

                // GetService returns null for unregistered services; both fields are null-checked
                // before use on the worker thread.
                networkSession = (NetworkSession)services.GetService(typeof(NetworkSession));
                messageDisplay = (IMessageDisplay)services.GetService(typeof(IMessageDisplay));
            }
        }


        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer,
                                params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(screenManager,
                                                            loadingIsSlow,
                                                            screensToLoad);

            // Added after ExitScreen was called on the others, so it transitions on while they
            // transition off.
            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }


        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (otherScreensAreGone)
            {
                if (backgroundThread != null)
                {
                    // Set before Start because the worker thread reads loadStartTime in
                    // GetGameTime.
                    loadStartTime = gameTime;

                    backgroundThread.Start();
                }

                // The screen leaves the manager before the real screens are added, so it is never
                // shown alongside them.
                ScreenManager.RemoveScreen(this);

                // The slow loading happens in these AddScreen calls, between the worker thread's
                // start and its join.
                foreach (GameScreen screen in screensToLoad)
                {
                    if (screen != null)
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                }

                // If we had a background thread, we exit it.
                if (backgroundThread != null)
                {
                    // Signal first, then Join, so the worker has stopped drawing and updating the
                    // session before the main thread uses them again.
                    backgroundThreadExit.Set();
                    backgroundThread.Join();
                }

                // Cover up the loading which occurred during the screen transition.    
                ScreenManager.Game.ResetElapsedTime();
            }
        }


        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.
            if ((ScreenState == ScreenState.Active) &&
                (ScreenManager.GetScreens().Length == 1))
            {
                // Set here and acted on by the next Update, so at least one frame without the
                // other screens has been drawn first.
                otherScreensAreGone = true;
            }

            // The gameplay screen takes a while to load, so we display a loading
            // message while that is going on, but the menus load very quickly, and
            // it would look silly if we flashed this up for just a fraction of a
            // second while returning from the game to the menus. This parameter
            // tells us how long the loading is going to take, so we know whether
            // to bother drawing the message.
            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;

                string message = Resources.Loading;
                string tip = string.Empty;


                // Any tipNum outside 1 to 10 leaves the tip empty.
                if(tipNum == 1)
                {
                    tip = Resources.TipOne;
                }

                if (tipNum == 2)
                {
                    tip = Resources.TipTwo;
                }
                if (tipNum == 3)
                {
                    tip = Resources.TipThree;
                }
                if (tipNum == 4)
                {
                    tip = Resources.TipFour;
                }
                if (tipNum == 5)
                {
                    tip = Resources.TipFive;
                }
                if (tipNum == 6)
                {
                    tip = Resources.TipSix;
                }
                if (tipNum == 7)
                {
                    tip = Resources.TipSeven;
                }
                if (tipNum == 8)
                {
                    tip = Resources.TipEight;
                }
                if (tipNum == 9)
                {
                    tip = Resources.TipNine;
                }
                if (tipNum == 10)
                {
                    tip = Resources.TipTen;
                }

                // Center the text in the viewport.
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                // Holds the full viewport size; halving the difference from the text size centres
                // the text, e.g. a 1280 by 720 viewport and 200 by 30 text give (540, 345).
                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

                Vector2 loadingSize = font.MeasureString(message);
                Vector2 tipSize = font.MeasureString(tip);

                Vector2 originalLoading = (viewportSize - loadingSize) * .5f;
                Vector2 originalTip = (viewportSize - tipSize) * .5f;

                //lets move the Loading... down 150 pixels
                Vector2 textPositionLoading = new Vector2(originalLoading.X, originalLoading.Y + 150);

                // Lets move the Tips up 50 Pixels
                Vector2 textPositionTip = new Vector2(originalTip.X, originalTip.Y - 50);


                // Alpha follows the transition, so the text fades in with the screen.
                Color color = new Color(255, 255, 255, TransitionAlpha);

                // Pulse the text between dots.
                loadAnimationTimer += gameTime.ElapsedGameTime;

                // Adds five dots per second and wraps after nine: 1.3 seconds gives 6 dots, 2.0
                // seconds gives none.
                int i = (int)(loadAnimationTimer.TotalSeconds * 5) % 10;
                message += new string('.', i);
                

                // Draw the text.
                spriteBatch.Begin();
                // Draw the tip
                spriteBatch.DrawString(font, tip, textPositionTip, color);
                //Draw the loading
                spriteBatch.DrawString(font, message, textPositionLoading, color);                
                spriteBatch.End();
            }

           
        }


        /// <summary>
        /// Generates a random number between a minimum and a maximum
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int RandomNumber(int min, int max)
        {
            // A new Random is seeded from the clock on every call, so calls made within the same
            // clock tick return the same value.
            Random random = new Random();
            return random.Next(min, max);
        }

        #region Background thread


        /// <summary>
        /// Separate thread function uptates and draws an animation while the game loads
        /// </summary>
        void BackgroundWorkerThread()
        {
            long startTime = Stopwatch.GetTimestamp();

            // Waits about 33 milliseconds per frame, near 30 frames a second, and stops as soon as
            // the exit event is set.
            while (!backgroundThreadExit.WaitOne(1000 / 30, false))
            {
                GameTime gameTime = GetGameTime(ref startTime);

                DrawLoadAnimation(gameTime);

                UpdateNetworkSession();
            }
        }


        /// <summary>
        /// The background thread has its own GameTime clock that we update each frame.
        /// </summary>
        GameTime GetGameTime(ref long lastTime)
        {
            long currentTime = Stopwatch.GetTimestamp();

            long deltaTicks = currentTime - lastTime;

            lastTime = currentTime;

            // Converts Stopwatch ticks to TimeSpan ticks: 100,000 ticks at a frequency of
            // 3,000,000 give about 33 milliseconds.
            TimeSpan deltaTime = TimeSpan.FromTicks(deltaTicks * TimeSpan.TicksPerSecond /
                                                          Stopwatch.Frequency);

            return new GameTime(loadStartTime.TotalRealTime + deltaTime,
                                deltaTime,
                                loadStartTime.TotalGameTime + deltaTime,
                                deltaTime);
        }


        /// <summary>
        /// This is a copy of the normal game Draw method, but passed an explicit GameTime
        /// value instead of using the one cached in the Game class. It only draws if
        /// graphicsDevice != null, which will be the case when running on a background
        /// thread, but will be null when called normally by the regular Draw method.
        /// </summary>
        void DrawLoadAnimation(GameTime gameTime)
        {
            // Don't try to draw using a graphics device that has been abandoned.
            if ((graphicsDevice != null) && !graphicsDevice.IsDisposed)
            {
                // Draw the animation.
                try
                {
                    // graphicsDevice is set only for slow loads, so the worker only draws when
                    // loadingIsSlow is true.
                    graphicsDevice.Clear(Color.Black);

                    Draw(gameTime);

                    if (messageDisplay != null)
                    {
                        messageDisplay.Update(gameTime);

                        messageDisplay.Draw(gameTime);
                    }

                    // Present is called here because the game's own draw loop does not run while
                    // the load blocks the main thread.
                    graphicsDevice.Present();
                }
                catch
                {
                    // If anything went wrong (for instance the graphics device was lost
                    // or reset) we don't have any way to handle it properly from a
                    // background thread, so can only abandon further drawing attempts.
                    graphicsDevice = null;
                }
            }
        }


        /// <summary>
        /// Updates the networking library and listens for incoming packets.
        /// </summary>
        void UpdateNetworkSession()
        {
            // Once an update fails the session is dropped, and every later call returns here.
            if ((networkSession == null) || (networkSession.SessionState == NetworkSessionState.Ended))
                return;

            try
            {
                networkSession.Update();
            }
            catch
            {
                // If anything went wrong (for instance a host migration failed
                // due to running out of local players) we don't have any way to
                // handle it properly from a background thread, so can only
                // abandon further update attempts.
                networkSession = null;
            }
        }


        #endregion
    }
}
