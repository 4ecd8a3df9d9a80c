#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using System.IO;
using System.Xml.Serialization;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    public class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// The same name is used both for the storage container and for the file inside it.
        /// </summary>
        public readonly string HighScoresFilename = "RadRiverRun Data";

        public class MyStorageState
        {
            public StorageDevice sDevice;
        }

        /// <summary>
        /// Static, so a device chosen once is shared by every menu instance; the Guide callback and
        /// the constructor both overwrite it.
        /// </summary>
        static StorageDevice sDevice = null;

        ContentManager content;
        GraphicsDevice grDevice;
        Texture2D logoTexture;

        AudioEngine audioEngine;
        SoundBank soundBank;
        WaveBank waveBank;

        BloomComponent bloom;
        int bloomSettingsIndex;

        MenuEntry singlePlayerMenuEntry;
        MenuEntry liveMenuEntry;
        MenuEntry howToPlayEntry;
        MenuEntry highScoreEntry;
        MenuEntry purchaseMenuEntry;
        MenuEntry exitMenuEntry;

        string purchaseState;

        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen(StorageDevice stDevice)
            : base(Resources.MainMenu)
        {
            // This overwrites the shared device on every construction; passing null forgets an
            // earlier choice, so the next menu selection opens the selector again.
            sDevice = stDevice;

            singlePlayerMenuEntry = new MenuEntry(Resources.PlaySingle);
            liveMenuEntry = new MenuEntry(Resources.PlayerMatchM);
            howToPlayEntry = new MenuEntry(Resources.HowTo);
            highScoreEntry = new MenuEntry(Resources.High);
            // The text depends on trial state and is filled in by SetMenuEntryText.
            purchaseMenuEntry = new MenuEntry(string.Empty);
            exitMenuEntry = new MenuEntry(Resources.Exit);

            SetMenuEntryText();


            singlePlayerMenuEntry.Selected += SinglePlayerMenuEntrySelected;
            liveMenuEntry.Selected += LiveMenuEntrySelected;
            howToPlayEntry.Selected += HowToPlayEntrySelected;
            highScoreEntry.Selected += HighScoreEntrySelected;
            purchaseMenuEntry.Selected += PurchaseMenuEntrySelected;
            exitMenuEntry.Selected += OnCancel;

            MenuEntries.Add(singlePlayerMenuEntry);
            MenuEntries.Add(liveMenuEntry);
            MenuEntries.Add(howToPlayEntry);
            MenuEntries.Add(highScoreEntry);
            MenuEntries.Add(purchaseMenuEntry);
            MenuEntries.Add(exitMenuEntry);

        }


        /// <summary>
        /// Fills in the latest text for the purchase / credits menu entry.
        /// </summary>
        void SetMenuEntryText()
        {
            // Trial state can change while the menu is open, which is why Update calls this every
            // frame.
            if (Guide.IsTrialMode || Guide.SimulateTrialMode)
            {
                purchaseState = Resources.Purchase;
            }
            else
            {
                purchaseState = "Credits";
            }
            purchaseMenuEntry.Text = purchaseState;
        }


        /// <summary>
        /// Loads the bloom settings, the logo and the menu audio.
        /// </summary>
        public override void LoadContent()
        {
            // First throws InvalidOperationException when no BloomComponent is registered in the
            // game components.
            bloom = FindComponent<BloomComponent>();
            // Index 6 must stay within BloomSettings.PresetSettings; bloom is kept invisible on
            // the menu.
            bloomSettingsIndex = 6;
            bloom.Settings = BloomSettings.PresetSettings[bloomSettingsIndex];
            bloom.Visible = false;

            // The content manager is created once and reused if content is loaded again.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            grDevice = ScreenManager.GraphicsDevice;
            logoTexture = content.Load<Texture2D>("MenuStuff\\InGameLogo4");

            // LiveMenuEntrySelected disposes these three objects before a Player Match starts, and
            // only LoadContent creates them again.
            audioEngine = new AudioEngine("Content\\Audio\\R3GameSounds.xgs");
            waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");

            soundBank.PlayCue("MenuBackground");
        }


        #endregion

        #region Update and Draw

        /// <summary>
        /// Draws the menu and the logo at the top of the title safe area.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Rectangle titleSafeArea = grDevice.Viewport.TitleSafeArea;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            byte fade = TransitionAlpha;

            // The logo is drawn at a third of its size and centred: a 600 pixel wide texture
            // becomes 200 wide, starting 100 left of the safe area centre, and 60 pixels above the
            // safe area top.
            Rectangle logoRectangle = new Rectangle(titleSafeArea.Center.X - logoTexture.Width / 6,
                                                    titleSafeArea.Top - 60,
                                                    logoTexture.Width / 3,
                                                    logoTexture.Height / 3);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // The fade is applied as a grey tint with full alpha, so the logo darkens towards
            // black during transitions rather than turning transparent.
            spriteBatch.Draw(logoTexture, logoRectangle, new Color(fade, fade, fade));
            spriteBatch.End();
        }


        /// <summary>
        /// Updates the menu, refreshing the purchase / credits entry text.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            SetMenuEntryText();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// This is the starting method of the game. It checks to see if
        /// there is a SaveDevice and then procedes to wire up additional
        /// calls if there is no SaveDevice detected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SinglePlayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The entry is null when nobody is signed in on the controller that made the choice.
            SignedInGamer gamer = Gamer.SignedInGamers[e.PlayerIndex];
            if (gamer == null)
            {
                // If they aren't signed in, then ask them to sign in first.
                Guide.ShowSignIn(1, false);
                return;
            }

            // if the guide is not visible, lets try again to select a storage device
            if (!Guide.IsVisible && (sDevice == null || !sDevice.IsConnected))
            {
                try
                {
                    MyStorageState state = new MyStorageState();
                    // Try and find a save device since we can not create a session without it
                    Guide.BeginShowStorageDeviceSelector(new AsyncCallback(GetSDevice), state);
                }
                catch
                {
                    // Do nothing
                }
            }

            // if a save device was found add the screen.
            if (!Guide.IsVisible && sDevice != null)
            {
                // Only reached when no Guide is showing, which also keeps this from opening behind
                // a selector raised just above.
                ScreenManager.AddScreen(new GameTypeScreen(sDevice), e.PlayerIndex);
            }
        }


        /// <summary>
        /// Event handler for when the Player Match menu entry is selected.
        /// </summary>
        void LiveMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[e.PlayerIndex];

            // Player Match needs a Live sign-in, not just a local profile.
            if (gamer == null || !gamer.IsSignedInToLive)
            {
                // If they aren't signed in to live, then ask them to sign in first.
                Guide.ShowSignIn(1, true);
                return;
            }

            // Trial players only get a notice and never reach online play.
            if (Guide.IsTrialMode || Guide.SimulateTrialMode)
            {
                MessageBoxScreen messageBox = new MessageBoxScreen(Resources.MTrialNotice, false);

                ScreenManager.AddScreen(messageBox, e.PlayerIndex);
            }
            else
            {
                // since this is not the trial mode, we have to verify the storage device
                // if the guide is not visible, lets try again to select a storage device
                if (!Guide.IsVisible && (sDevice == null || !sDevice.IsConnected))
                {
                    try
                    {
                        MyStorageState state = new MyStorageState();
                        // Try and find a save device since we can not create a session without it
                        Guide.BeginShowStorageDeviceSelector(new AsyncCallback(GetSDevice), state);
                    }
                    catch
                    {
                        // Do nothing
                    }
                }

                // if a save device was found add the screen.
                if (!Guide.IsVisible && sDevice != null)
                {
                    // Dispose the audio engine because we will lose control. We begin
                    // the network session and we will no longer have control of the audio
                    // engine at that point.
                    audioEngine.Dispose();
                    // From here the menu's audio fields refer to disposed objects until
                    // LoadContent runs again.
                    waveBank.Dispose();
                    soundBank.Dispose();

                    // The session screen is only shown after the profile sign-in screen reports
                    // success.
                    CreateOrFindSession(NetworkSessionType.PlayerMatch, e.PlayerIndex, sDevice);
                }
            }
   
        }
       

        void PurchaseMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            try
            {
                // Both buying and viewing credits require a Live sign-in first.
                SignedInGamer gamer = Gamer.SignedInGamers[e.PlayerIndex];
                if (gamer == null || !gamer.IsSignedInToLive)
                {
                    // If they aren't signed in to live, then ask them to sign in first.
                    Guide.ShowSignIn(1, true);
                }
                else
                {
                    // Guide calls made while the Guide is already open throw, so the marketplace
                    // opens only when nothing else is showing.
                    if (!Guide.IsVisible)
                    {
                        if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                        {
                            //open marketplace
                            Guide.ShowMarketplace(e.PlayerIndex);
                        }

                    }
                }

                // if not trial open credits screen
                if (!Guide.IsVisible && !Guide.IsTrialMode && !Guide.SimulateTrialMode)
                {
                    ScreenManager.AddScreen(new CreditScreen(), e.PlayerIndex);
                }
            }
            catch
            {
                // Do nothing
            }


        }

        void HowToPlayEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.AddScreen(new HowToPlayScreen(), e.PlayerIndex);
        }

        
        /// <summary>
        /// Event handler for when the High Score menu entry
        /// </summary>
        void HighScoreEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // High scores are closed to trial players.
            if (Guide.IsTrialMode || Guide.SimulateTrialMode)
            {
                MessageBoxScreen messageBox = new MessageBoxScreen(Resources.HTrialNotice, false);
                ScreenManager.AddScreen(messageBox, e.PlayerIndex);
            }
            else
            {
                // if the guide is not visible, lets try again to select a storage device
                if (!Guide.IsVisible && (sDevice == null || !sDevice.IsConnected))
                {
                    try
                    {
                        MyStorageState state = new MyStorageState();
                        // Try and find a save device since we can not create a session without it
                        Guide.BeginShowStorageDeviceSelector(new AsyncCallback(GetSDevice), state);
                    }
                    catch
                    {
                        // Do nothing
                    }
                }

                // if a save device was found add the screen.
                if (!Guide.IsVisible && sDevice != null)
                {
                    // Add screen because the save device is detected
                    ScreenManager.AddScreen(new ScoreScreen(sDevice), e.PlayerIndex);
                }
            }
        }


        /// <summary>
        /// saves the handle for the save device
        /// </summary>
        /// <param name="result"></param>
        void GetSDevice(IAsyncResult result)
        {
            // The result replaces the shared device even when no device comes back.
            sDevice = Guide.EndShowStorageDeviceSelector(result);
            try
            {
                // Defaults are written only to a connected device; any failure while creating them
                // is swallowed, and because InitializeHighScores checks File.Exists, the next
                // successful selection tries again.
                if (sDevice != null && sDevice.IsConnected)
                {
                    // check for high score data. Since we have a save device
                    // we generate if does not exist
                    InitializeHighScores();
                }
            }
            catch
            {
                // Do nothing
            }
        }


        /// <summary>
        /// Starts a networked game of the given session type
        /// </summary>
        void CreateOrFindSession(NetworkSessionType sessionType, PlayerIndex playerIndex, StorageDevice sDevice)
        {
            try
            {
                // If we don't have a profile yet, we must choose one before we can play!
                ProfileSignInScreen ps = new ProfileSignInScreen(sessionType);
                // The delegate captures sessionType, sDevice and playerIndex, so the session
                // screen uses the values from the moment the entry was chosen.
                ps.ProfileSignedIn += delegate(object sender, EventArgs e)
                {
                    // After the profile signin screen finishes, proceed to the session screen.
                    GameScreen screen = new CreateOrFindSessionScreen(sessionType, sDevice);

                    ScreenManager.AddScreen(screen, playerIndex);
                };

                ScreenManager.AddScreen(ps, playerIndex);
            }
            catch
            {
                // Do nothing
            }
        }




        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the game.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(Resources.ConfirmExitGame);

            // The game exits only when the box is accepted; cancelling it returns to the menu.
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }


        #endregion

        #region Content Loading Methods

        /// <summary>
        /// Helper method used during LoadContent() to search for an instance of the
        /// specified type of game component in the game's Components collection.
        /// </summary>
        T FindComponent<T>()
        {
            // Throws when the collection holds no component of type T.
            return ScreenManager.Game.Components.OfType<T>().First();
        }

        #endregion


        #region highscore data
        // import back in the high score data
        // **Warning** This can only be done when the storage device is available
        // If the HighScore Data does not exist on the save device, a container with
        // default data is created and saved.
        public void InitializeHighScores()
        {
            // Open a storage container.
            StorageContainer container = sDevice.OpenContainer(HighScoresFilename);

            try
            {
                // Get the path
                string filePath = Path.Combine(container.Path, HighScoresFilename);

                //if the file doesn't exist fill some default data in.
                // Create default data for the high score container
                if (!File.Exists(filePath))
                {
                    // Requires sDevice to be set and connected, which GetSDevice checks before
                    // calling. The fifteen defaults are five per game type: indexes 0 to 4 are type 1
                    // with scores rising from 180 to 290, 5 to 9 are type 2 and 10 to 14 are type 3,
                    // both with falling scores.
                    HighScoreData data = new HighScoreData(15);
                    // default values for 15 players/rivers/vehicles for each game type
                    data.PlayerName[0] = "Marla";
                    data.Score[0] = 180;
                    data.World[0] = 6;
                    data.GameType[0] = 1;

                    data.PlayerName[1] = "Dobbs";
                    data.Score[1] = 200;
                    data.World[1] = 1;
                    data.GameType[1] = 1;

                    data.PlayerName[2] = "Tessa";
                    data.Score[2] = 230;
                    data.World[2] = 3;
                    data.GameType[2] = 1;

                    data.PlayerName[3] = "Orin";
                    data.Score[3] = 260;
                    data.World[3] = 2;
                    data.GameType[3] = 1;

                    data.PlayerName[4] = "Pell";
                    data.Score[4] = 290;
                    data.World[4] = 5;
                    data.GameType[4] = 1;

                    data.PlayerName[5] = "Nadia";
                    data.Score[5] = 7080;
                    data.World[5] = 4;
                    data.GameType[5] = 2;

                    data.PlayerName[6] = "Quinn";
                    data.Score[6] = 5070;
                    data.World[6] = 3;
                    data.GameType[6] = 2;

                    data.PlayerName[7] = "Ruby";
                    data.Score[7] = 3020;
                    data.World[7] = 1;
                    data.GameType[7] = 2;

                    data.PlayerName[8] = "Sable";
                    data.Score[8] = 1590;
                    data.World[8] = 3;
                    data.GameType[8] = 2;

                    data.PlayerName[9] = "Tomas";
                    data.Score[9] = 1060;
                    data.World[9] = 2;
                    data.GameType[9] = 2;

                    data.PlayerName[10] = "Uma";
                    data.Score[10] = 4025;
                    data.World[10] = 5;
                    data.GameType[10] = 3;

                    data.PlayerName[11] = "Vance";
                    data.Score[11] = 3500;
                    data.World[11] = 3;
                    data.GameType[11] = 3;

                    data.PlayerName[12] = "Wren";
                    data.Score[12] = 3070;
                    data.World[12] = 4;
                    data.GameType[12] = 3;

                    data.PlayerName[13] = "Yara";
                    data.Score[13] = 2509;
                    data.World[13] = 5;
                    data.GameType[13] = 3;

                    data.PlayerName[14] = "Zeke";
                    data.Score[14] = 2060;
                    data.World[14] = 1;
                    data.GameType[14] = 3;

                    // Save the file
                    SaveHighScores(container, data, HighScoresFilename);
                }
            }
            finally
            {
                // close the container.  This will save the container
                // and store the data.
                container.Dispose();
            }

        }

        /// <summary>
        /// Create the high score data and save to the high score container
        /// </summary>
        /// <param name="container"></param>
        /// <param name="data"></param>
        /// <param name="filename"></param>
        public static void SaveHighScores(StorageContainer container, HighScoreData data, string filename)
        {
            // Convert the filepath to a string
            string filePath = Path.Combine(container.Path, filename);

            // open or create the file and do the save
            using (FileStream stream = File.Open(filePath, FileMode.OpenOrCreate))
            {
                // XmlSerializer writes the public fields by name, so renaming PlayerName, Score,
                // World, GameType or Count stops older saved files from mapping onto them.
                XmlSerializer serializer = new XmlSerializer(typeof(HighScoreData));

                serializer.Serialize(stream, data);
            }
        }


        /// <summary>
        /// Data to serialize for the high score
        /// </summary>
        [Serializable]
        public struct HighScoreData
        {
            /// <summary>
            /// Parallel arrays: index i in all four describes one entry, and all must keep the
            /// length given by Count.
            /// </summary>
            public string[] PlayerName;
            public int[] Score;
            public int[] World;
            public int[] GameType;


            public int Count;

            /// <summary>
            /// Every array is sized from count; a default struct has null arrays and a zero Count.
            /// </summary>
            public HighScoreData(int count)
            {
                PlayerName = new string[count];
                Score = new int[count];
                World = new int[count];
                GameType = new int[count];

                Count = count;
            }
        }

        #endregion
    }
}
