#region Using Directives
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// Network lobby allows players to chat and set their ready status before starting the match. Those aspects
    /// (chat and ready status) are enabled because we are adding LobbyScreen to the ScreenManager in
    /// the MatchmakingScreen, which is the screen that creates network sessions.
    /// </summary>
    class LobbyScreen : GameScreen
    {
        #region Fields

        NetworkSession networkSession;
        GraphicsDevice grDevice;
        ContentManager content;

        //Textures/Stings/Fonts
        Texture2D isReadyTexture;
        Texture2D hasVoiceTexture;
        Texture2D isTalkingTexture;
        Texture2D voiceMutedTexture;

        //PacketWriter/Reader
        PacketWriter lobbyDataWriter = new PacketWriter();
        PacketReader lobbyDataReader = new PacketReader();

        //World Selection & Game Type
        static int currentLevel;
        static int currentWorld = 1;
        int levelNum;
        SpriteFont font2;
        string colorSelection;
        int localVehicle = 1;
        Texture2D scoreTexture;
        Texture2D tagTexture;
        Texture2D timeTexture;
        Texture2D worldOne;
        Texture2D worldTwo;
        Texture2D worldThree;
        Texture2D worldFour;
        Texture2D worldFive;
        Texture2D worldSix;
        Texture2D vehOne;
        Texture2D vehTwo;
        Texture2D vehThree;
        Texture2D vehFour;
        Texture2D vehFive;
        Texture2D vehSix;
        /// <summary>
        /// Static and assigned only in DrawGamer while a local gamer is drawn; Update hands it to
        /// the gameplay screen, so the last drawn selection is the one used.
        /// </summary>
        static Color localColor;
        int localColorNum = 0;
        int worldNum = currentWorld;
        int gameType = 1;
        int currentGameType = 1;
        string worldSelection;
        int bloomSettingsIndex;

        //Storage
        StorageDevice sDevice;
        string errorMessage;

        //Bloom
        BloomComponent bloom;

        //Audio
        private AudioEngine audioEngine;
        private SoundBank soundBank;
        private WaveBank waveBank;

        #endregion

        #region Initialization
        /// <summary>
        /// The network lobby requires a reference to the network session, so that
        /// it can poll that session for the local and remote gamers.
        /// </summary>
        public LobbyScreen(ContentManager content, NetworkSession networkSession, StorageDevice stDevice)
        {
            this.networkSession = networkSession;
            sDevice = stDevice;

            TransitionOnTime = TimeSpan.FromSeconds(.3);
            TransitionOffTime = TimeSpan.FromSeconds(.3);

            // The lobby audio is owned by this screen and disposed when the match starts.
            audioEngine = new AudioEngine(@"Content\Audio\R3GameSounds.xgs");
            waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");
            soundBank.PlayCue("LobbyBackground");

            // The level is 1 to 10.
            levelNum = RandomNumber(1, 10);
            currentLevel = levelNum;

            HookSessionEvents();
        }


        /// <summary>
        /// Hook Session Events
        /// </summary>
        void HookSessionEvents()
        {
            // Subscribed once, in the constructor; both handlers tear down the session and return
            // to the main menu.
            networkSession.SessionEnded += SessionEndedEventHandler;
            networkSession.GamerLeft += GamerLeftEventHandler;
        }


        /// <summary>
        /// Event handler notifies us when the network session has ended.
        /// </summary>
        void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            try
            {
                errorMessage = e.EndReason.ToString();
                LoadingScreen.Load(ScreenManager, false, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen(sDevice)});
            }
            catch
            {
                
            }
            finally
            {
     	        // Runs whether or not the try block threw, so the session is always disposed and
     	        // nulled; UpdateLobby, HandleInput and Draw check for null before touching it.
     	        networkSession.Dispose();
                networkSession = null;

                LoadingScreen.Load(ScreenManager, false, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen(sDevice) });
            }
        }


        /// <summary>
        /// Event handler notifies us if somebody has left the session
        /// </summary>
        void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            // Only the host leaving ends the lobby for this player; other departures just drop out
            // of the drawn list.
            if (e.Gamer.IsHost == true)
            {
                try
                {
                    LoadingScreen.Load(ScreenManager, false, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen(sDevice) });
                }
                catch
                {
                    
                }
                finally
                {
                    // Same teardown as on session end, run even if loading the menu threw.
                    networkSession.Dispose();
                    networkSession = null;

                    LoadingScreen.Load(ScreenManager, false, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen(sDevice) });
                }
            }
        }

        #endregion

        #region Load Graphics Content


        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            
            // The content manager is created once and reused if content is loaded again.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // Load textures/stings
            isReadyTexture = content.Load<Texture2D>(@"MenuStuff\chat_ready");
            hasVoiceTexture = content.Load<Texture2D>(@"MenuStuff\chat_able");
            isTalkingTexture = content.Load<Texture2D>(@"MenuStuff\chat_talking");
            voiceMutedTexture = content.Load<Texture2D>(@"MenuStuff\chat_mute");

            //Load World Selection, Game Type, and more
            font2 = content.Load<SpriteFont>(@"Fonts\tinymenufont");

            scoreTexture = content.Load<Texture2D>(@"MenuStuff\ScoreL");
            tagTexture = content.Load<Texture2D>(@"MenuStuff\TagL");
            timeTexture = content.Load<Texture2D>(@"MenuStuff\TimeL");

            worldOne = content.Load<Texture2D>(@"MenuStuff\World1L");
            worldTwo = content.Load<Texture2D>(@"MenuStuff\World2L");
            worldThree = content.Load<Texture2D>(@"MenuStuff\World3L");
            worldFour = content.Load<Texture2D>(@"MenuStuff\World4L");
            worldFive = content.Load<Texture2D>(@"MenuStuff\World5L");
            worldSix = content.Load<Texture2D>(@"MenuStuff\World6L");

            vehOne = content.Load<Texture2D>(@"MenuStuff\Veh1L");
            vehTwo = content.Load<Texture2D>(@"MenuStuff\Veh2L");
            vehThree = content.Load<Texture2D>(@"MenuStuff\Veh3L");
            vehFour = content.Load<Texture2D>(@"MenuStuff\Veh4L");
            vehFive = content.Load<Texture2D>(@"MenuStuff\Veh5L");
            vehSix = content.Load<Texture2D>(@"MenuStuff\Veh6L");

            //Load Bloom Content (for the background)
            bloom = FindComponent<BloomComponent>();
            bloomSettingsIndex = 6;
            bloom.Settings = BloomSettings.PresetSettings[bloomSettingsIndex];
            // Bloom is configured but hidden while the lobby is shown.
            bloom.Visible = false;
            
        }

        /// <summary>
        /// Unhooks the session events once the screen is removed, so a session that lives on into
        /// the match does not call this lobby when it ends.
        /// </summary>
        public override void UnloadContent()
        {
            if (networkSession != null)
            {
                networkSession.SessionEnded -= SessionEndedEventHandler;
                networkSession.GamerLeft -= GamerLeftEventHandler;
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Update the lobby, handling incoming data and beginning the game when everyone has
        /// come ready.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!IsExiting)
            {
                try
                {
                    networkSession.Update();
                }
                catch
                {
                }

                // The session's end and the host's departure are raised in Update, and their
                // handlers dispose the session and set it to null.
                if (networkSession == null)
                    return;

                // Host and clients take the same path: release the lobby audio and load the
                // gameplay screen with the shared world, level and game type plus this player's
                // colour and vehicle.
                if (networkSession.SessionState == NetworkSessionState.Playing)
                {
                    if (networkSession.IsHost == true)
                    {
                        // The lobby's audio objects are disposed here because this screen is
                        // replaced by the gameplay screen.
                        audioEngine.Dispose();
                        waveBank.Dispose();
                        soundBank.Dispose();

                        LoadingScreen.Load(ScreenManager, true, null, new MultiGameplayScreen(networkSession, sDevice, currentWorld, currentLevel, localColor, localVehicle, currentGameType));
                    }
                    else if (networkSession.IsHost == false)
                    {
                        audioEngine.Dispose();
                        waveBank.Dispose();
                        soundBank.Dispose();

                        LoadingScreen.Load(ScreenManager, true, null, new MultiGameplayScreen(networkSession, sDevice, currentWorld, currentLevel, localColor, localVehicle, currentGameType));
                    }
                }
                else
                {
                    // When the host sees that everyone is ready, start the game.
                    if (networkSession.IsHost && networkSession.IsEveryoneReady)
                    {
                        // Starting moves the session to Playing, which the branch above turns into
                        // a switch to the gameplay screen on a later update for every player.
                        networkSession.StartGame();
                    }
                }
            }

            //Update Lobby
            try
            {
                UpdateLobby();
            }
            catch
            {
                
            }
        }



        /// <summary>
        /// Handle reading and writing data to send & receive
        /// </summary>
        void UpdateLobby()
        {
            //receive network data
            if (networkSession != null)
            {
                foreach (LocalNetworkGamer thisGamer in networkSession.LocalGamers)
                {
                    if (thisGamer.IsHost)
                    {
                        // Zero marks an unset value, so nothing is sent until world, level and
                        // game type all hold a selection.
                        if ((networkSession != null)
                            && worldNum != 0
                            && levelNum != 0
                            && currentGameType != 0)
                        {
                            // The write order world, level, game type must match the read order in
                            // ReadIncomingLobbyData; each packet carries exactly these three Int32
                            // values.
                            lobbyDataWriter.Write(worldNum);
                            lobbyDataWriter.Write(levelNum);
                            lobbyDataWriter.Write(currentGameType);


                            if (networkSession != null)
                            {
                                if (!thisGamer.HasLeftSession)
                                {
                                    // The host resends the settings on every update, so a client
                                    // that joins later still receives them, and ReliableInOrder
                                    // keeps the packets in sequence.
                                    thisGamer.SendData(lobbyDataWriter, SendDataOptions.ReliableInOrder);
                                }
                            }
                        }
                    }
                }
            }
            if (networkSession == null)
            {
                return;
            }
            else
            {
                if (networkSession != null)
                {
                    foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
                    {
                        // Only non-host gamers read, so the host's own selections are never
                        // overwritten by incoming data.
                        if (!localGamer.IsHost)
                        {
                            ReadIncomingLobbyData(localGamer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle reading incoming data
        /// </summary>
        void ReadIncomingLobbyData(LocalNetworkGamer gamer)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                gamer.ReceiveData(lobbyDataReader, out sender);

                // Discard packets sent by the local gamer. We already know their state!
                if (sender.IsLocal)
                {
                    continue;
                }

                // Reads mirror the host's write order; a packet with any other layout would fill
                // these fields with the wrong values.
                currentWorld = worldNum = lobbyDataReader.ReadInt32();
                currentLevel = lobbyDataReader.ReadInt32();
                currentGameType = lobbyDataReader.ReadInt32();

                
            }
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Handles input for the lobby, including updating the ready state of the local networkgamer,
        /// allowing the host to start when all are ready, and updating the game vehicle, colors, level, and type.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (networkSession != null)
            {
                // Look up what local player (if any) pressed each button.
                PlayerIndex playerIndexMenuSelect;

                // Each local gamer's input is checked against that gamer's own controller.
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    PlayerIndex playerIndex = gamer.SignedInGamer.PlayerIndex;

                    if (input.IsMenuSelect(playerIndex, out playerIndexMenuSelect))
                    {
                        HandleMenuSelect(gamer);
                    }
                    else if (input.IsMenuCancel(playerIndex, out playerIndexMenuSelect))
                    {
                        HandleMenuCancel(gamer);
                    }

                    //Handle vehicle selection
                    if (input.IsNewButtonPress(Buttons.Y, playerIndex, out playerIndex))
                    {
                        // Cycles the vehicle 1 to 6: at 6 it steps to 7, which wraps back to 1.
                        if (localVehicle <= 6)
                        {
                            localVehicle++;
                        }
                        if (localVehicle == 7)
                        {
                            localVehicle = 1;
                        }
                    }

                    //Handle Color Selection
                    if (input.IsNewButtonPress(Buttons.X, playerIndex, out playerIndex))
                    {
                        // Cycles 0 to 4, where 0 means no colour chosen. Example: 4 becomes 5,
                        // which wraps to 0.
                        if (localColorNum <= 4)
                        {
                            localColorNum++;
                        }
                        if (localColorNum == 5)
                        {
                            localColorNum = 0;
                        }
                    }

                    //Handle World Selection
                    if (input.IsNewButtonPress(Buttons.RightShoulder, playerIndex, out playerIndex))
                    {
                        if (gamer.IsHost)
                        {
                            // Only the host changes the world; it cycles 1 to 6 and is mirrored
                            // into currentWorld, the value passed to the gameplay screen.
                            if (worldNum <= 6)
                            {
                                worldNum++;
                            }
                            if (worldNum > 6)
                            {
                                worldNum = 1;
                            }
                            currentWorld = worldNum;
                        }
                    }

                    //Handle Game Type Selection
                    if (input.IsNewButtonPress(Buttons.LeftShoulder, playerIndex, out playerIndex))
                    {
                        if (gamer.IsHost)
                        {
                            // Game type cycles 1 to 3; currentGameType is the value sent to
                            // clients and drawn.
                            gameType++;
                            if (gameType > 3)
                            {
                                gameType = 1;
                            }
                            currentGameType = gameType;
                        }
                    }
                }
            }
        }
        
        #region Ready Mechanism

        /// <summary>
        /// Handler for when the user has pressed the menu select button.
        /// </summary>
        void HandleMenuSelect(LocalNetworkGamer gamer)
        {
            // Mark the player as ready.
            if (gamer.IsReady == false)
            {
                // Colour 0 is the unselected state, so readying is refused with a message until a
                // colour is picked.
                if (localColorNum == 0)
                {
                    MessageBoxScreen messageBoxScreen = new MessageBoxScreen(Resources.NotSelected, false);
                    ScreenManager.AddScreen(messageBoxScreen, gamer.SignedInGamer.PlayerIndex);
                }                
                else if (localColorNum != 0)
                {
                    if (gamer.IsHost == false)
                    {
                        gamer.IsReady = true;
                    }
                    if (gamer.IsHost)
                    {
                        // The host additionally needs a nonzero world before it may ready up.
                        if (currentWorld == 0)
                        {
                            MessageBoxScreen messageBoxScreen = new MessageBoxScreen(Resources.NotSelected, false);
                            
                            ScreenManager.AddScreen(messageBoxScreen, gamer.SignedInGamer.PlayerIndex);
                        }
                        else if (currentWorld != 0)
                        {
                            gamer.IsReady = true;
                        }
                    }
                }
            }
            else
            {
                // If the game is already in the process of starting, then
                // forcing the game to start is probably not desirable.
                if (gamer.IsHost)
                {
                    // Only the host gets the force-start prompt, and only once it is already
                    // ready; accepting starts the match even if others are not ready.
                    MessageBoxScreen messageBoxScreen = new MessageBoxScreen(Resources.ConfirmForceStartGame);

                    messageBoxScreen.Accepted += ConfirmStartGameMessageBoxAccepted;

                    ScreenManager.AddScreen(messageBoxScreen, gamer.SignedInGamer.PlayerIndex);
                }
            }
        }

            /// <summary>
            /// Start the game
            /// </summary>
            void ConfirmStartGameMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
            {
                // StartGame is valid only from the Lobby state, and the match may have started on
                // its own while the box was open.
                if (networkSession.SessionState == NetworkSessionState.Lobby)
                {
                    networkSession.StartGame();
                }
            }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        void HandleMenuCancel(LocalNetworkGamer gamer)
        {
            // If we are ready, cancel the ready state.
            if (gamer.IsReady)
            {
                // Cancel works in two stages: the first press only withdraws readiness, a second
                // press leaves the session.
                gamer.IsReady = false;
            }
            else
            {
                // Pressing cancel in lobby isn't ideal because it ends the network
                // session all together. Players should be encouraged to "ready up" instead.
                PlayerIndex playerIndex = gamer.SignedInGamer.PlayerIndex;
                // Leaves the whole network session, not just the lobby screen.
                NetworkSessionComponent.LeaveSession(ScreenManager, playerIndex);
            }
        }
        #endregion
        
        #endregion

        #region Draw


        /// <summary>
        /// Draws the lobby screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            grDevice = ScreenManager.GraphicsDevice;

            Rectangle viewportRectangle = grDevice.Viewport.TitleSafeArea;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont spriteFont = ScreenManager.Font;

            Vector2 position = new Vector2(100, 150);
            // Squaring eases the slide: at TransitionPosition 0.5 the offset is 0.25, so on entry
            // the list sits 64 px left of its resting x of 100.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            if (ScreenState == ScreenState.TransitionOn)
            {
                position.X -= transitionOffset * 256;
            }
            else
            {
                // Leaving slides to the right and twice as far, up to 512 px.
                position.X += transitionOffset * 512;
            }

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            if (networkSession != null)
            {
                // Draw each signed in gamer in two columns.
                foreach (NetworkGamer gamer in networkSession.AllGamers)
                {
                    DrawGamer(gamer, position);

                    // Each gamer takes two lines so the colour prompt, which starts with a
                    // newline, fits under the gamertag.
                    position.Y += ScreenManager.Font.LineSpacing * 2;
                }
            }

            //Draw Stuff
            string lobbyText = Resources.Lobby;
            Vector2 titlePosition = new Vector2(533, 80);
            Vector2 origin = spriteFont.MeasureString(lobbyText) / 2;
            Color textColor = new Color(192, 192, 192, TransitionAlpha);
            float textScale = 1.25f;

            //Move text up when paused
            titlePosition.Y -= transitionOffset * 100;

            spriteBatch.DrawString(spriteFont, lobbyText, titlePosition, textColor,
                                    0, origin, textScale, SpriteEffects.None, 0);


            // World Selection

            //Worlds
            if (worldNum == 1)
            {
                // Overlays fill the whole title-safe area and are drawn in the order world,
                // vehicle, game type, so later layers sit on top.
                worldSelection = "Woodlands";
                spriteBatch.Draw(worldOne, viewportRectangle, Color.White);
            }
            if (worldNum == 2)
            {
                worldSelection = "Swamplands";
                spriteBatch.Draw(worldTwo, viewportRectangle, Color.White);
            }
            if (worldNum == 3)
            {
                worldSelection = "Snowlands";
                spriteBatch.Draw(worldThree, viewportRectangle, Color.White);
            }
            if (worldNum == 4)
            {
                worldSelection = "Island Volcano";
                spriteBatch.Draw(worldFour, viewportRectangle, Color.White);
            }
            if (worldNum == 5)
            {
                worldSelection = "GiantLand";
                spriteBatch.Draw(worldFive, viewportRectangle, Color.White);
            }
            if (worldNum == 6)
            {
                worldSelection = "Nuclear Wasteland";
                spriteBatch.Draw(worldSix, viewportRectangle, Color.White);
            }

            //Vehicles
            if (localVehicle == 1)
            {
                spriteBatch.Draw(vehOne, viewportRectangle, Color.White);

            }
            if (localVehicle == 2)
            {
                spriteBatch.Draw(vehTwo, viewportRectangle, Color.White);
            }
            if (localVehicle == 3)
            {
                spriteBatch.Draw(vehThree, viewportRectangle, Color.White);
            }
            if (localVehicle == 4)
            {
                spriteBatch.Draw(vehFour, viewportRectangle, Color.White);
            }
            if (localVehicle == 5)
            {
                spriteBatch.Draw(vehFive, viewportRectangle, Color.White);
            }
            if (localVehicle == 6)
            {
                spriteBatch.Draw(vehSix, viewportRectangle, Color.White);
            }
            
            //Game Types
            if (currentGameType == 1)
            {
                spriteBatch.Draw(scoreTexture, viewportRectangle, Color.White);
            }
            if (currentGameType == 2)
            {
                spriteBatch.Draw(timeTexture, viewportRectangle, Color.White);
            }
            if (currentGameType == 3)
            {
                spriteBatch.Draw(tagTexture, viewportRectangle, Color.White);
            }

            //render the text as the vehicle,level,color is selected
            Vector2 worldTextSize = spriteFont.MeasureString(worldSelection);
            // Right-aligns the world name against the title-safe area's right edge.
            Vector2 worldTextPosition = new Vector2(viewportRectangle.Right - worldTextSize.X,
                                                  viewportRectangle.Bottom);
            spriteBatch.DrawString(spriteFont, worldSelection, worldTextPosition, FadeAlphaDuringTransition(Color.White));

            spriteBatch.End();
        }


        /// <summary>
        /// Draws the state of a single signed in gamer (a ready indicator,
        /// voice chat icon, and gamertag). The position specifies the top left
        /// corner of where to draw.
        /// </summary>
        void DrawGamer(NetworkGamer gamer, Vector2 position)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont spriteFont = ScreenManager.Font;

            // Ready icon, voice icon, then gamertag, each 34 px apart, so the gamertag starts 68
            // px in; icons sit 8 px lower than the text.
            Vector2 iconSpacing = new Vector2(34, 0);
            Vector2 iconOffset = new Vector2(0, 8);

            Vector2 iconPosition = position + iconOffset;

            // Draw the ready indicator.

            if (gamer.IsReady)
            {
                spriteBatch.Draw(isReadyTexture, iconPosition,
                                 FadeAlphaDuringTransition(Color.Lime));
            }

            iconPosition += iconSpacing;

            // Draw the voice chat indicator.
            if (gamer.IsMutedByLocalUser)
            {
                // Muted takes precedence over talking, and talking over merely having voice; with
                // none of these no icon is drawn.
                spriteBatch.Draw(voiceMutedTexture, iconPosition,
                                 FadeAlphaDuringTransition(Color.Red));
            }
            else if (gamer.IsTalking)
            {
                spriteBatch.Draw(isTalkingTexture, iconPosition,
                                 FadeAlphaDuringTransition(Color.Yellow));
            }
            else if (gamer.HasVoice)
            {
                spriteBatch.Draw(hasVoiceTexture, iconPosition,
                                 FadeAlphaDuringTransition(Color.White));
            }

            string gamertag = gamer.Gamertag;

            //Suffix for the gamertag
            if (gamer.IsHost == true)
            {
                gamertag += Resources.HostSuffix;
            }
            if ((gamer.IsReady == false) && gamer.IsLocal)
            {
                gamertag += " - Press A to Ready";
            }
            if ((gamer.IsReady == false) && !gamer.IsLocal)
            {
                gamertag += " - Isn't ready yet!";
            }

            // Draw the gamer's name, tinted to show if they are the local player.
            Color nameColor = gamer.IsLocal ? Color.Yellow : Color.White;

            // Draw the colors

            if (gamer.IsLocal)
            {
                if (localColorNum == 0)
                {
                    // The leading newline and spaces put the colour line below the gamertag and
                    // past the icons.
                    colorSelection = "\n          Press X to Select Color";
                }
                if (localColorNum == 1)
                {
                    colorSelection = "\n          X: Blue";
                    // The colour is set during drawing; this is where localColorNum becomes the
                    // colour passed to the gameplay screen.
                    localColor = Color.Blue;
                }
                if (localColorNum == 2)
                {
                    colorSelection = "\n          X: Green";
                    localColor = Color.Green;
                }
                if (localColorNum == 3)
                {
                    colorSelection = "\n          X: Yellow";
                    localColor = Color.Yellow;
                }
                if (localColorNum == 4)
                {
                    colorSelection = "\n          X: Red";
                    localColor = Color.Red;
                }
                
                spriteBatch.DrawString(font2, colorSelection, position,
                                    FadeAlphaDuringTransition(nameColor));
            }
            spriteBatch.DrawString(spriteFont, gamertag, position + iconSpacing * 2,
                                   FadeAlphaDuringTransition(nameColor));
        }


        /// <summary>
        /// Helper for tinting text colors in time with the screen transition.
        /// </summary>
        Color FadeAlphaDuringTransition(Color color)


        {
            // Keeps the colour but replaces its alpha with the screen's transition alpha.
            return new Color(color.R, color.G, color.B, TransitionAlpha);
        }
        #endregion

        #region FindComponent
        /// <summary>
        /// This method finds a component using Linq.
        /// </summary>

        T FindComponent<T>()
        {
            // First throws if no component of type T is registered, so LoadContent requires a
            // BloomComponent among the game's components.
            return ScreenManager.Game.Components.OfType<T>().First();
        }
        #endregion

        #region Random Number Generator
        /// <summary>
        /// RandomNumber
        /// </summary>
        public static int RandomNumber(int min, int max)
        {
            Random random = new Random();
            // Returns a value from min up to and including max.
            return random.Next(min, max + 1);
        }
        #endregion

    }
}
