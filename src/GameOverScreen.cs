/*
 * Shows the end-of-match results as a popup menu and records qualifying results in a high-score
 * file on the storage device. The constructor copies the results into fields, builds the menu
 * entries and fills their text. Each Update first runs the save step until both players are
 * handled, then times the "Checking High Scores" message, then watches the network session for a
 * return to the lobby. A save reads the whole score table, inserts one entry and writes the table
 * back. The static device and the static saving flag are shared by every instance and by the
 * static load and save methods.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;

using System.IO;
using System.Xml.Serialization;

namespace RadRiverRun
{
    /// <summary>
    /// A popup menu screen whose entries are fixed at construction, apart from the exit entry,
    /// which is the only one with a handler.
    /// </summary>
    public class GameOverScreen : MenuScreen
    {
        #region Static Fields

        /// <summary>
        /// Static so that the static LoadHighScores can open containers; each constructor
        /// overwrites it, so LoadHighScores needs a GameOverScreen to have been constructed first.
        /// </summary>
        static StorageDevice sDevice;
        /// <summary>
        /// Static and set around each save attempt; while it is true, Update starts no new save and
        /// Draw shows the checking message.
        /// </summary>
        static bool scoresSaving = false;

        NetworkSession netSession;

        #endregion

        #region Fields

        ContentManager content;

        SpriteFont font;

        Texture2D ferretTexture;
        Texture2D gameOverTexture;

        string localName;
        string remoteName;

        int localScore;
        int remoteScore;
        int worldPlayed;
        int typePlayed;

        int timePlayed;
        string time;

        /// <summary>
        /// Minimum score for a type 1 result to be saved; other game types skip this check.
        /// </summary>
        int targetScore = 5000;

        MenuEntry playerNameScoreEntry;
        MenuEntry remoteNameScoreEntry;

        MenuEntry timerEntry;

        MenuEntry worldEntry;
        MenuEntry gameTypeEntry;

        MenuEntry exitEntry;

        /// <summary>
        /// The saving/saved pairs let the local and remote saves each run at most once; Update only
        /// moves on once the relevant saved flags are true.
        /// </summary>
        bool playerIsSaving = false;
        bool playerIsSaved = false;

        bool remoteIsSaving = false;
        bool remoteIsSaved = false;

        /// <summary>
        /// Once true, Update skips the save step entirely and UpdateShow may hide the message.
        /// </summary>
        bool scoresSaved = false;

        /// <summary>
        /// Used as both the container name and the file name inside it.
        /// </summary>
        public readonly string HighScoresFilename = "RadRiverRun Data";
        /// <summary>
        /// Upper slot bound for the entry shift in SaveHighScore, chosen from the game type.
        /// </summary>
        int scoreSet;

        bool showMessage = true;
        /// <summary>
        /// Milliseconds the message has been shown; UpdateShow compares it against 3000.
        /// </summary>
        float messageTime = 0.0f;

        #endregion

        #region Struct

        /// <summary>
        /// The score table as parallel arrays: index i of each array describes one entry, and Count
        /// is the number of entries the search in SaveHighScore walks.
        /// </summary>
        [Serializable]
        public struct HighScoreData
        {
            public string[] PlayerName;
            public int[] Score;
            public int[] World;
            public int[] GameType;

            public int Count;

            /// <summary>
            /// Allocates all four arrays with the same length so an index is valid in each of them.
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

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameOverScreen(StorageDevice stDevice, NetworkSession networkSession, string localPlayer, int playerScore, int timerTime, string remotePlayer, int remotePlayerScore, int world, int gameType)
            : base(Resources.GameOverScreen)
        {
            // Stored in the static field, so this screen's device also becomes the one
            // LoadHighScores uses.
            sDevice = stDevice;
            netSession = networkSession;

            IsPopup = true;

            localName = localPlayer;
            localScore = playerScore;
            timePlayed = timerTime;

            remoteName = remotePlayer;
            remoteScore = remotePlayerScore;

            worldPlayed = world;
            typePlayed = gameType;

            // Score the time!
            int timeInMinutes = timePlayed / 60;
            // Splits total seconds, e.g. 125 gives 2 and 5, so the text is "Time: 2m5s"; 45 gives
            // "Time: 45s".
            int timeInSeconds = timePlayed % 60;

            if (timeInMinutes == 0)
                time = "Time: " + timeInSeconds + "s";
            else if (timeInMinutes != 0)
                time = "Time: " + timeInMinutes + "m" + timeInSeconds + "s";

            // Create our menu entries.
            playerNameScoreEntry = new MenuEntry(localName + ": " + localScore);

            // Only create this if there is a remote player
            if (remoteName != null)
                remoteNameScoreEntry = new MenuEntry(string.Empty);

            // Only create this if a time was played
            if (timePlayed != 0)
                timerEntry = new MenuEntry(time);

            // These three start empty and get their text in SetMenuEntryText; an unmatched world
            // or game type number leaves the text empty.
            worldEntry = new MenuEntry(string.Empty);
            gameTypeEntry = new MenuEntry(string.Empty);

            exitEntry = new MenuEntry(string.Empty);

            // Must run after all entries exist, since it writes into the remote, world, game type
            // and exit entries.
            SetMenuEntryText();

            // Hook up menu event handlers.
            exitEntry.Selected += ExitSelected;

            // Add entries to the menu.
            MenuEntries.Add(playerNameScoreEntry);
            // These conditions match the ones that created the entries, so only non-null entries
            // are added.
            if (remoteName != null) MenuEntries.Add(remoteNameScoreEntry);
            if (timePlayed != 0) MenuEntries.Add(timerEntry);
            MenuEntries.Add(worldEntry);
            MenuEntries.Add(gameTypeEntry);
            MenuEntries.Add(exitEntry);
        }


        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            // The manager is created once per screen and loads from the "Content" root.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            font = content.Load<SpriteFont>(@"Fonts\menufont");
            ferretTexture = content.Load<Texture2D>(@"MenuStuff\ferret");
            gameOverTexture = content.Load<Texture2D>(@"MenuStuff\GameOver");
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Exit menu entry is selected.
        /// </summary>
        void ExitSelected(object sender, PlayerIndexEventArgs e)
        {
            // Only when playing offline
            if (netSession == null)
            {
                // Offline, the background and main menu screens are added on top; any exception
                // from adding them is caught and ignored.
                try
                {
                    ScreenManager.AddScreen(new BackgroundScreen(), null);
                    ScreenManager.AddScreen(new MainMenuScreen(sDevice), null);
                }
                catch { }
            }
            else if (netSession != null && netSession.IsHost)
            {
                try
                {
                    // Only the host ends the game; Update then sees the session back in the Lobby
                    // state and loads the lobby screen. A non-host selection does nothing.
                    netSession.EndGame();
                    netSession.Update();
                }
                catch { }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Fills the entry texts from the stored results; the winner is marked only when a remote
        /// player exists.
        /// </summary>
        void SetMenuEntryText()
        {
            if (remoteName != null)
            {
                remoteNameScoreEntry.Text = remoteName + ": " + remoteScore;
            }

            if (worldPlayed == 1)
            {                
                worldEntry.Text = "Woodlands";
            }

            if (worldPlayed == 2)
            {
                worldEntry.Text = "Swamplands";
            }

            if (worldPlayed == 3)
            {                
                worldEntry.Text = "Snowlands";
            }

            if (worldPlayed == 4)
            {
                worldEntry.Text = "Island Volcano";
            }

            if (worldPlayed == 5)
            {
                worldEntry.Text = "GiantLand";
            }

            if (worldPlayed == 6)
            {
                worldEntry.Text = "Nuclear Wasteland";
            }

            if (typePlayed == 1)
            {
                gameTypeEntry.Text = "Score Attack";

                if (remoteName != null)
                {
                    // Ties go to the local player, since the test is >=; e.g. 3000 against 3000
                    // marks the local entry as the winner.
                    if (localScore >= remoteScore)
                    {
                        playerNameScoreEntry.Text = playerNameScoreEntry.Text + " (Winner!)";
                    }
                    else
                    {
                        remoteNameScoreEntry.Text = remoteNameScoreEntry.Text + " (Winner!)";
                    }
                }
            }

            if (typePlayed == 2)
            {
                gameTypeEntry.Text = "Time Attack";

                if (remoteName != null)
                {
                    if (localScore >= remoteScore)
                    {
                        playerNameScoreEntry.Text = playerNameScoreEntry.Text + " (Winner!)";
                    }
                    else
                    {
                        remoteNameScoreEntry.Text = remoteNameScoreEntry.Text + " (Winner!)";
                    }
                }
            }
            

            if (typePlayed == 3)
            {
                gameTypeEntry.Text = "Tag";

                if (remoteName != null)
                {
                    if (localScore >= remoteScore)
                    {
                        playerNameScoreEntry.Text = playerNameScoreEntry.Text + " (Winner!)";
                    }
                    else
                    {
                        remoteNameScoreEntry.Text = remoteNameScoreEntry.Text + " (Winner!)";
                    }
                }
            }

            // Offline the exit leads to the main menu; online the text depends on whether the
            // local gamer hosts.
            if (netSession == null)
            {
                exitEntry.Text = "Exit to Main Menu";
            }
            else if (netSession != null)
            {
                // Each local gamer overwrites the text in turn, so with several local gamers the
                // last one in the collection decides it.
                foreach (LocalNetworkGamer gamer in netSession.LocalGamers)
                {
                    if (gamer.IsHost)
                    {
                        exitEntry.Text = "Return to Lobby";
                    }
                    else
                    {
                        exitEntry.Text = "Waiting for Host to Return Players to Lobby";
                    }
                }
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the game over screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darkens whatever is drawn beneath this popup to two thirds of the transition alpha.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Rectangle fullscreen = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

            // We draw the Game Over over top of everything...
            byte fade = TransitionAlpha;

            // The logo is drawn at one third of its size; subtracting Width/6, half of that scaled
            // width, centres it, and its top sits 60 px above the title-safe top.
            Rectangle gameOverRectangle = new Rectangle(fullscreen.Center.X - (gameOverTexture.Width / 6), fullscreen.Top - 60, gameOverTexture.Width / 3, gameOverTexture.Height / 3);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            spriteBatch.Draw(gameOverTexture, gameOverRectangle, new Color(fade, fade, fade));

            // The message shows while a save is running, and for at least the minimum time that
            // UpdateShow enforces.
            if (scoresSaving || showMessage)
            {
                Color color = new Color(255, 255, 255, TransitionAlpha);
                string message = "Checking High Scores";
                Vector2 textSize = font.MeasureString(message);
                // Both components take the texture width, so the origin at ferretSize/2 is the
                // centre only for a square texture.
                Vector2 ferretSize = new Vector2(ferretTexture.Width);
                Vector2 textPosition = new Vector2(fullscreen.Center.X - (textSize.X / 2), fullscreen.Center.Y - 100);
                spriteBatch.DrawString(font, message, textPosition, color);

                // Rotation grows by 3 radians per second of total game time, spinning the sprite
                // about its centre.
                float ferretRotation = (float)gameTime.TotalGameTime.TotalSeconds * 3f;
                // Places the ferret centred above the text, lifted by the text height plus the
                // ferret size.
                Vector2 ferretPosition = new Vector2(textPosition.X + (textSize.X / 2), textPosition.Y - (textSize.Y + ferretSize.Y));
                spriteBatch.Draw(ferretTexture, ferretPosition, null, color, ferretRotation, ferretSize / 2, 1.0f, SpriteEffects.None, 0);
            }
            spriteBatch.End();
            
            // Drawn last so the menu entries appear on top of the logo and message.
            base.Draw(gameTime);
        }
        #endregion

        #region Update

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        
            // The save step waits while the Guide is visible; with no device or a disconnected one
            // it is skipped by marking the scores saved.
            if (!scoresSaved)
            {
                if (!Guide.IsVisible && sDevice != null && sDevice.IsConnected)
                {
                    // Every player that exists should attempt to save!
                    if (!playerIsSaved && !playerIsSaving && !scoresSaving)
                    {
                        // Flags are set before the save and cleared after it. On an exception,
                        // playerIsSaving stays true, so the save is not retried, but it counts as
                        // done and the shared flag is freed, so the screen goes on.
                        try
                        {
                            playerIsSaving = true;
                            scoresSaving = true;

                            // Type 1 results are saved only at or above targetScore; types 2 and 3
                            // are always offered to the table; other types save nothing but still
                            // count as saved.
                            if (typePlayed == 1)
                            {
                                // Check if they are on the Scoreboard
                                if (localScore >= targetScore)
                                {
                                    SaveHighScore(localName, localScore, timePlayed, worldPlayed, typePlayed);
                                }
                            }
                            else if (typePlayed == 2)
                            {
                                SaveHighScore(localName, localScore, timePlayed, worldPlayed, typePlayed);
                            }
                            else if (typePlayed == 3)
                            {
                                SaveHighScore(localName, localScore, timePlayed, worldPlayed, typePlayed);
                            }
                            
                            playerIsSaving = false;
                            scoresSaving = false;
                            playerIsSaved = true;
                        }
                        catch { scoresSaving = false; playerIsSaved = true; }
                    }

                    // The remote save can run in the same frame as the local one, because the
                    // local block clears scoresSaving when it finishes.
                    if (remoteName != null)
                    {
                        if (!remoteIsSaved && !remoteIsSaving && !scoresSaving)
                        {
                            try
                            {
                                remoteIsSaving = true;
                                scoresSaving = true;
                                if (typePlayed == 1)
                                {
                                    // Check if they are on the Scoreboard
                                    if (remoteScore >= targetScore)
                                    {
                                        SaveHighScore(remoteName, remoteScore, timePlayed, worldPlayed, typePlayed);
                                    }
                                }
                                else if (typePlayed == 2)
                                {
                                    SaveHighScore(remoteName, remoteScore, timePlayed, worldPlayed, typePlayed);
                                }
                                else if (typePlayed == 3)
                                {
                                    SaveHighScore(remoteName, remoteScore, timePlayed, worldPlayed, typePlayed);
                                }

                                remoteIsSaving = false;
                                scoresSaving = false;
                                remoteIsSaved = true;
                            }
                            catch { scoresSaving = false; remoteIsSaved = true; }
                        }
                    }                

                    // With a remote player, completion needs both saved flags; otherwise the local
                    // one is enough.
                    if (playerIsSaved)
                    {
                        if (remoteName != null)
                        {
                            if (playerIsSaved && remoteIsSaved)
                                scoresSaved = true;
                            else
                                return;
                        }
                        else if (remoteName == null)
                        {
                            scoresSaved = true;
                        }
                    }
                }
                else if (sDevice == null || !sDevice.IsConnected)
                {
                    scoresSaved = true;
                }
            }

            // Runs every frame, even before the scores are saved, so the message timer counts from
            // the moment the screen updates.
            UpdateShow(gameTime);
            
            // Online version includes the NetworkSession stuff
            if (netSession != null && !IsExiting)
            {
                // Go back to the lobby when the session is in the lobby:
                if (netSession.SessionState == NetworkSessionState.Lobby)
                {
                    try
                    {
                        // When the host has ended the game the session returns to the lobby, and
                        // every peer loads the lobby screen here; any exception is caught and
                        // ignored.
                        LoadingScreen.Load(ScreenManager, false, null,
                                           new BackgroundScreen(),
                                           new LobbyScreen(null, netSession, sDevice));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Keeps the message visible until it has been shown for 3000 ms and the save step has
        /// finished, then resets the timer.
        /// </summary>
        void UpdateShow(GameTime gameTime)
        {
            if (showMessage)
                messageTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (messageTime >= 3000 && scoresSaved)
            {
                showMessage = false;
                messageTime = 0.0f;
            }
        }

        #endregion

        #region LoadSave

        /// <summary>
        /// Loads the table, finds the first entry of the same game type that the new result beats,
        /// shifts later entries down one slot and writes the table back; nothing is written when no
        /// entry is beaten.
        /// </summary>
        void SaveHighScore(string player, int score, int time, int world, int gameType)
        {
            // LoadHighScores opens the file with FileMode.Open, which throws if it is missing; the
            // exception reaches the catch in Update, which marks that player saved.
            HighScoreData data = LoadHighScores(HighScoresFilename);

            // The device
            StorageContainer container = sDevice.OpenContainer(HighScoresFilename);

            try
            {
                // Search to see if this score is a high score.
                int scoreIndex = -1;

                // The search matches entries by the typePlayed field, which Update also passes in
                // as gameType.
                for (int i = 0; i < data.Count; i++)
                {
                    if (typePlayed == data.GameType[i])
                    {
                        // For type 1 the stored Score holds a time and lower beats higher; e.g.
                        // time 90 skips an entry of 80 and takes one of 100.
                        if (typePlayed == 1)
                        {
                            if (time >= data.Score[i])
                                continue;
                        }

                        if (typePlayed != 1)
                        {
                            // For other types a strictly higher score is needed, so a tie with a
                            // stored entry does not take its place.
                            if (score <= data.Score[i])
                                continue;
                        }

                        scoreIndex = i;
                        break;
                    }
                }

                if (scoreIndex > -1)
                {
                    if (typePlayed == 1)
                        scoreSet = 5;
                    if (typePlayed == 2)
                        scoreSet = 10;
                    if (typePlayed == 3)
                        scoreSet = 15;

                    // Shifts from the bound down; e.g. type 2 (bound 10) with scoreIndex 7 copies
                    // slot 8 into 9 and 7 into 8, dropping the old slot 9 entry, then slot 7 is
                    // written.
                    for (int i = scoreSet - 1; i > scoreIndex; i--)
                    {
                        data.PlayerName[i] = data.PlayerName[i - 1];
                        data.Score[i] = data.Score[i - 1];
                        data.World[i] = data.World[i - 1];
                        data.GameType[i] = data.GameType[i - 1];
                    }

                    data.PlayerName[scoreIndex] = player;

                    // Type 1 stores the time played in the Score array, which is why the search
                    // compares times for that type.
                    if (typePlayed == 1)
                        data.Score[scoreIndex] = time;
                    else if (typePlayed == 2 || typePlayed == 3)
                        data.Score[scoreIndex] = score;

                    data.World[scoreIndex] = world;
                    data.GameType[scoreIndex] = gameType;

                    // Writes through the container opened above, which the finally block then
                    // disposes.
                    SaveHighScores(container, data, HighScoresFilename);
                }
            }
            finally
            {
                // Dispose the container, to commit changes.
                container.Dispose();
            }
        }

        /// <summary>
        /// Deserialises the whole table from the named file in the static device's container; the
        /// file and container are closed even when reading throws.
        /// </summary>
        public static GameOverScreen.HighScoreData LoadHighScores(string filename)
        {
            GameOverScreen.HighScoreData data;

            // Open a storage container.
            StorageContainer container = sDevice.OpenContainer(filename);

            try
            {
                // Get the path of the save game.
                string filePath = Path.Combine(container.Path, filename);

                // Open the file.
                FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read);

                try
                {
                    // Read the data from the file.
                    XmlSerializer serializer = new XmlSerializer(typeof(GameOverScreen.HighScoreData));

                    data = (GameOverScreen.HighScoreData)serializer.Deserialize(stream);
                }
                finally
                {
                    // Close the file.
                    stream.Close();
                }
            }
            finally
            {
                // Dispose the container, to commit changes.
                container.Dispose();
            }

            // Clears the shared saving flag, which SaveHighScore's caller set before calling in
            // here.
            scoresSaving = false;

            return data;
        }

        /// <summary>
        /// Saves hiscores to a given storage container
        /// </summary>
        /// <param name="container">Storage container to store to</param>
        /// <param name="data">Hiscore data</param>
        /// <param name="filename">Filename to save to</param>
        public static void SaveHighScores(StorageContainer container, GameOverScreen.HighScoreData data, string filename)
        {
            // Get the path of the save game.
            string filePath = Path.Combine(container.Path, filename);

            // Open the file, creating it if necessary.
            FileStream stream = File.Open(filePath, FileMode.Create);

            try
            {
                // Convert the object to XML data and put it in the stream.
                XmlSerializer serializer = new XmlSerializer(typeof(GameOverScreen.HighScoreData));

                serializer.Serialize(stream, data);
            }
            finally
            {
                // Close the file.
                stream.Close();
            }
        }

        #endregion
    }
}
