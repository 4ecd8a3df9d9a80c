/*
 * Shows a three-page local leaderboard screen for the score, time and tag modes. It loads its
 * entries from an XML file on an XNA storage device and draws a spinning loading indicator until
 * they arrive. Update drives the load: once the Guide is hidden, it either reads the file through
 * InitializeHighScores and LoadHighs on a connected device, or opens the storage device selector,
 * whose GetSDevice callback stores the device for a later Update. InitializeHighScores writes
 * fifteen default entries when no file exists, and LoadHighs copies them by index into per-board
 * fields. HandleInput cycles gameType, Update turns it into currentBoard, and Draw formats and
 * lays out the chosen board each frame.
 */
#region Using Statements
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// Draw needs LoadContent to have run first, because the font and textures it uses are only set
    /// there.
    /// </summary>
    public class ScoreScreen : GameScreen
    {
        #region Fields and Properties

        /// <summary>
        /// Created on the first LoadContent and released in UnloadContent, so the font and every
        /// texture loaded through it share its lifetime.
        /// </summary>
        ContentManager content;
        /// <summary>
        /// Static because the static LoadHighScores opens its container through it; every
        /// ScoreScreen shares this one device, and each constructor call replaces it.
        /// </summary>
        static StorageDevice sDevice;
        /// <summary>
        /// An instance is handed to the storage device selector as its async state object.
        /// </summary>
        public class MyStorageState
        {
            public StorageDevice sDevice;
        }
        /// <summary>
        /// Each title string is reassigned on every Draw of its board, so its empty starting value
        /// is never shown.
        /// </summary>
        string scoreText = string.Empty;
        string timeText = string.Empty;
        string tagText = string.Empty;

        SpriteFont font;

        Texture2D scoresLeft;
        Texture2D scoresMiddle;
        Texture2D scoresRight;

        Texture2D ferretTexture;

        /// <summary>
        /// Labels for the two boards not on screen, drawn as side headers; each Draw case sets only
        /// the two it uses.
        /// </summary>
        string tempScoreText;
        string tempTimeText;
        string tempTagText;
        /// <summary>
        /// Board choice, kept within 1, 2 and 3 by HandleInput; these match the GameType codes in
        /// the saved data, and Update maps the value to currentBoard.
        /// </summary>
        int gameType = 1;
        /// <summary>
        /// Declared in the same order as gameType 1 to 3.
        /// </summary>
        enum LeaderBoard
        {
            Score,
            Time,
            Tag
        }
        /// <summary>
        /// Only Update assigns this and Draw reads it, so the board shown follows gameType once the
        /// next Update has run.
        /// </summary>
        LeaderBoard currentBoard = LeaderBoard.Score;

        /// <summary>
        /// Used both as the storage container name and as the file name inside that container.
        /// </summary>
        public readonly string HighScoresFilename = "RadRiverRun Data";
        /// <summary>
        /// Stored as parallel arrays, so entry i is PlayerName[i], Score[i], World[i] and
        /// GameType[i]. XmlSerializer writes the public fields by name, so renaming one changes the
        /// element names, and a file written before the rename leaves that field unset when read.
        /// </summary>
        [Serializable]
        public struct HighScoreData
        {
            public string[] PlayerName;
            public int[] Score;
            public int[] World;
            public int[] GameType; //1 = Score, 2 = Time, 3 = Tag
            /// <summary>
            /// Set by the constructor to the array length; nothing in this class reads it back.
            /// </summary>
            public int Count;

            /// <summary>
            /// Allocates all four arrays at the same length so that indices stay aligned; entries
            /// start as null names and zero numbers until they are filled.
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

        /// <summary>
        /// hsLoading is set while a load is under way and shows the spinner; hsLoaded is set once
        /// LoadHighs has copied all fifteen entries, and it enables the board drawing. While both
        /// are false, Update starts a load.
        /// </summary>
        bool hsLoading;
        bool hsLoaded;

        /// <summary>
        /// Rank fields for the Score board, filled from entries 0 to 4 in file order; Draw treats
        /// ScoreScore values as seconds and formats them as minutes and seconds.
        /// </summary>
        string ScoreNameOne;
        int ScoreScoreOne;
        int ScoreWorldOne;
        string ScoreNameTwo;
        int ScoreScoreTwo;
        int ScoreWorldTwo;
        string ScoreNameThree;
        int ScoreScoreThree;
        int ScoreWorldThree;
        string ScoreNameFour;
        int ScoreScoreFour;
        int ScoreWorldFour;
        string ScoreNameFive;
        int ScoreScoreFive;
        int ScoreWorldFive;

        /// <summary>
        /// Rank fields for the Time board, filled from entries 5 to 9; Draw prints each value as a
        /// plain number.
        /// </summary>
        string TimeNameOne;
        int TimeScoreOne;
        int TimeWorldOne;
        string TimeNameTwo;
        int TimeScoreTwo;
        int TimeWorldTwo;
        string TimeNameThree;
        int TimeScoreThree;
        int TimeWorldThree;
        string TimeNameFour;
        int TimeScoreFour;
        int TimeWorldFour;
        string TimeNameFive;
        int TimeScoreFive;
        int TimeWorldFive;

        /// <summary>
        /// Rank fields for the Tag board, filled from entries 10 to 14; Draw prints each value as a
        /// plain number.
        /// </summary>
        string TagNameOne;
        int TagScoreOne;
        int TagWorldOne;
        string TagNameTwo;
        int TagScoreTwo;
        int TagWorldTwo;
        string TagNameThree;
        int TagScoreThree;
        int TagWorldThree;
        string TagNameFour;
        int TagScoreFour;
        int TagWorldFour;
        string TagNameFive;
        int TagScoreFive;
        int TagWorldFive;

        /// <summary>
        /// World names for each board's five rows, set by Draw from the World codes 1 to 6.
        /// </summary>
        string swOneString;
        string swTwoString;
        string swThreeString;
        string swFourString;
        string swFiveString;

        string tiwOneString;
        string tiwTwoString;
        string tiwThreeString;
        string tiwFourString;
        string tiwFiveString;

        string tawOneString;
        string tawTwoString;
        string tawThreeString;
        string tawFourString;
        string tawFiveString;

        /// <summary>
        /// Formatted times for the Score board only, rebuilt on each Draw of that board.
        /// </summary>
        string tsOne;
        string tsTwo;
        string tsThree;
        string tsFour;
        string tsFive;
        #endregion

        #region Constructor

        /// <summary>
        /// Sets how long the screen takes to fade in and out. A null or disconnected device is
        /// accepted, and in that case Update opens the device selector instead of loading.
        /// </summary>
        public ScoreScreen(StorageDevice stDevice)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.3);
            TransitionOffTime = TimeSpan.FromSeconds(0.8);
            sDevice = stDevice;
        }
        #endregion

        #region LoadContent and UnloadContent
        /// <summary>
        /// The null check keeps the existing manager if LoadContent runs again, so repeated loads
        /// all go through the one manager that UnloadContent releases.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            scoresLeft = content.Load<Texture2D>("MenuStuff\\HSLeft");
            scoresMiddle = content.Load<Texture2D>("MenuStuff\\HSMid");
            scoresRight = content.Load<Texture2D>("MenuStuff\\HSRight");
            font = content.Load<SpriteFont>("Fonts\\menufont");
            ferretTexture = content.Load<Texture2D>("MenuStuff\\ferret");
        }
        /// <summary>
        /// Releases everything loaded through content, including the font Draw measures with, so
        /// Draw must not run after this.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }
        #endregion

        #region HandleInput, Draw, and Update

        /// <summary>
        /// Left and right step gameType around the cycle 1, 2, 3; select or cancel removes the
        /// screen.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuRight(ControllingPlayer))
            {
                // Right moves forward and wraps, so 3 becomes 1.
                if (gameType == 1)
                {
                    gameType = 2;
                }
                else if (gameType == 2)
                {
                    gameType = 3;
                }
                else if (gameType == 3)
                {
                    gameType = 1;
                }
            }
            // Left moves backward and wraps, so 1 becomes 3. If both directions are pressed in one
            // call, the two steps cancel out, e.g. 1 goes to 2 and back to 1.
            if (input.IsMenuLeft(ControllingPlayer))
            {
                if (gameType == 1)
                {
                    gameType = 3;
                }
                else if (gameType == 2)
                {
                    gameType = 1;
                }
                else if (gameType == 3)
                {
                    gameType = 2;
                }
            }

            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // The return keeps the cancel check below from removing the screen a second time
                // when both inputs arrive together.
                this.ScreenManager.RemoveScreen(this);
                return;
            }
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                this.ScreenManager.RemoveScreen(this);
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Rectangle viewport = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            
            // The transition alpha tints the background panels darker or lighter, while the board
            // text stays opaque white.
            byte fade = TransitionAlpha;

            // All three anchors start at the top centre of the title-safe area; each board offsets
            // them differently.
            Vector2 scoreposition = new Vector2(viewport.Center.X, viewport.Top);
            Vector2 timeposition = new Vector2(viewport.Center.X, viewport.Top);
            Vector2 tagposition = new Vector2(viewport.Center.X, viewport.Top);

            // This one Begin, and the End at the bottom of Draw, wrap both the loading indicator
            // and the board.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // The text is centred horizontally on the title-safe area at its vertical middle, and
            // the ferret is drawn rotating over the text's centre.
            if (hsLoading == true)
            {
                Color color = new Color(255, 255, 255, TransitionAlpha);
                string text = "Loading Scores";
                Vector2 textsize = font.MeasureString(text);
                // Both components take the texture width, so the rotation origin at half this size
                // lies at half the width in both directions.
                Vector2 ferretSize = new Vector2(ferretTexture.Width);
                Vector2 position = new Vector2((viewport.Center.X - textsize.X * .5f), viewport.Center.Y);
                spriteBatch.DrawString(font, text, position, color);
                // Turns at 3 radians per second of total game time; for example, 2 seconds gives 6
                // radians, just under one full turn.
                float ferretRotation = ((float)gameTime.TotalGameTime.TotalSeconds * 3f);
                // Horizontally at the text's centre, and vertically half a ferret width above the
                // text's bottom edge, measured to the texture's centre origin.
                Vector2 ferretPosition = new Vector2(position.X + (textsize.X / 2), position.Y + textsize.Y - (ferretSize.Y / 2));
                spriteBatch.Draw(ferretTexture, ferretPosition,
                                               null, color, ferretRotation, ferretSize / 2, 1f,
                                               SpriteEffects.None, 0);
            }
            // Runs only after LoadHighs succeeds; the world names and times below are rebuilt
            // every frame from the loaded fields.
            if (hsLoaded == true)
            {
                // Each case draws a different background panel and places the headers of the other
                // two boards around its own title.
                switch (currentBoard)
                {
                    case LeaderBoard.Score:
                        scoreText = "Score Attack - Local";
                        tempTimeText = "Time";
                        tempTagText = "Tag";
                        Vector2 scoresize = font.MeasureString(scoreText);
                        // World codes 1 to 6 map to names. Any other code leaves the string as it
                        // was on an earlier frame, null at first, which concatenation prints as
                        // empty.
                        if (ScoreWorldOne == 1) swOneString = "Woodlands";
                        if (ScoreWorldOne == 2) swOneString = "Swamplands";
                        if (ScoreWorldOne == 3) swOneString = "Snowlands";
                        if (ScoreWorldOne == 4) swOneString = "Volcano";
                        if (ScoreWorldOne == 5) swOneString = "Giantlands";
                        if (ScoreWorldOne == 6) swOneString = "Nuclear";

                        if (ScoreWorldTwo == 1) swTwoString = "Woodlands";
                        if (ScoreWorldTwo == 2) swTwoString = "Swamplands";
                        if (ScoreWorldTwo == 3) swTwoString = "Snowlands";
                        if (ScoreWorldTwo == 4) swTwoString = "Volcano";
                        if (ScoreWorldTwo == 5) swTwoString = "Giantlands";
                        if (ScoreWorldTwo == 6) swTwoString = "Nuclear";

                        if (ScoreWorldThree == 1) swThreeString = "Woodlands";
                        if (ScoreWorldThree == 2) swThreeString = "Swamplands";
                        if (ScoreWorldThree == 3) swThreeString = "Snowlands";
                        if (ScoreWorldThree == 4) swThreeString = "Volcano";
                        if (ScoreWorldThree == 5) swThreeString = "Giantlands";
                        if (ScoreWorldThree == 6) swThreeString = "Nuclear";

                        if (ScoreWorldFour == 1) swFourString = "Woodlands";
                        if (ScoreWorldFour == 2) swFourString = "Swamplands";
                        if (ScoreWorldFour == 3) swFourString = "Snowlands";
                        if (ScoreWorldFour == 4) swFourString = "Volcano";
                        if (ScoreWorldFour == 5) swFourString = "Giantlands";
                        if (ScoreWorldFour == 6) swFourString = "Nuclear";

                        if (ScoreWorldFive == 1) swFiveString = "Woodlands";
                        if (ScoreWorldFive == 2) swFiveString = "Swamplands";
                        if (ScoreWorldFive == 3) swFiveString = "Snowlands";
                        if (ScoreWorldFive == 4) swFiveString = "Volcano";
                        if (ScoreWorldFive == 5) swFiveString = "Giantlands";
                        if (ScoreWorldFive == 6) swFiveString = "Nuclear";
                        // Splits the stored value by integer division and remainder; for example,
                        // 180 gives 3 and 0, and 290 gives 4 and 50.
                        int minuteone = ScoreScoreOne / 60;
                        int secondone = ScoreScoreOne % 60;

                        int minutetwo = ScoreScoreTwo / 60;
                        int secondtwo = ScoreScoreTwo % 60;

                        int minutethree = ScoreScoreThree / 60;
                        int secondthree = ScoreScoreThree % 60;

                        int minutefour = ScoreScoreFour / 60;
                        int secondfour = ScoreScoreFour % 60;

                        int minutefive = ScoreScoreFive / 60;
                        int secondfive = ScoreScoreFive % 60;

                        // The minutes part is left out when it is zero, so 180 prints as "3m 0s"
                        // and 45 prints as "45s".
                        if (minuteone != 0) tsOne = minuteone + "m " + secondone + "s";
                        else if (minuteone == 0) tsOne = secondone + "s";

                        if (minutetwo != 0) tsTwo = minutetwo + "m " + secondtwo + "s";
                        else if (minutetwo == 0) tsTwo = secondtwo + "s";

                        if (minutethree != 0) tsThree = minutethree + "m " + secondthree + "s";
                        else if (minutethree == 0) tsThree = secondthree + "s";

                        if (minutefour != 0) tsFour = minutefour + "m " + secondfour + "s";
                        else if (minutefour == 0) tsFour = secondfour + "s";

                        if (minutefive != 0) tsFive = minutefive + "m " + secondfive + "s";
                        else if (minutefive == 0) tsFive = secondfive + "s";

                        // Each row reads name, colon, time and world in brackets; a value of 200
                        // from world 1 ends in ": 3m 20s (Woodlands)".
                        string scoreone = ScoreNameOne + ": " + tsOne + " (" + swOneString + ")";
                        string scoretwo = ScoreNameTwo + ": " + tsTwo + " (" + swTwoString + ")";
                        string scorethree = ScoreNameThree + ": " + tsThree + " (" + swThreeString + ")";
                        string scorefour = ScoreNameFour + ": " + tsFour + " (" + swFourString + ")";
                        string scorefive = ScoreNameFive + ": " + tsFive + " (" + swFiveString + ")";
                        // The panel is stretched over the whole title-safe area.
                        spriteBatch.Draw(scoresLeft, viewport, new Color(fade, fade, fade));
                        // The title's left edge sits 1.3 title widths left of centre, so a title
                        // 200 pixels wide starts 260 pixels left of centre.
                        spriteBatch.DrawString(font, scoreText, new Vector2(scoreposition.X - scoresize.X * 1.3f, scoreposition.Y), Color.White);
                        // Side labels for the Time and Tag boards, stepped right of centre and
                        // down from the top.
                        spriteBatch.DrawString(font, tempTimeText, new Vector2(timeposition.X + 200, timeposition.Y + 55), Color.White);
                        spriteBatch.DrawString(font, tempTagText, new Vector2(tagposition.X + 400, scoreposition.Y + 110), Color.White);
                        // Rows are 50 pixels apart, from 100 above the vertical centre to 100
                        // below, and all share the title's left edge.
                        spriteBatch.DrawString(font, scoreone, new Vector2(scoreposition.X - scoresize.X * 1.3f, viewport.Center.Y - 100), Color.White);
                        // Each row is drawn twice, first white and then black one pixel right and
                        // one down, so the black copy lands on top.
                        spriteBatch.DrawString(font, scoreone, new Vector2(scoreposition.X - (scoresize.X * 1.3f - 1), viewport.Center.Y - 99), Color.Black);
                        spriteBatch.DrawString(font, scoretwo, new Vector2(scoreposition.X - scoresize.X * 1.3f, viewport.Center.Y - 50), Color.White);
                        spriteBatch.DrawString(font, scoretwo, new Vector2(scoreposition.X - (scoresize.X * 1.3f - 1), viewport.Center.Y - 49), Color.Black);
                        spriteBatch.DrawString(font, scorethree, new Vector2(scoreposition.X - scoresize.X * 1.3f, viewport.Center.Y), Color.White);
                        spriteBatch.DrawString(font, scorethree, new Vector2(scoreposition.X - (scoresize.X * 1.3f - 1), viewport.Center.Y + 1), Color.Black);
                        spriteBatch.DrawString(font, scorefour, new Vector2(scoreposition.X - scoresize.X * 1.3f, viewport.Center.Y + 50), Color.White);
                        spriteBatch.DrawString(font, scorefour, new Vector2(scoreposition.X - (scoresize.X * 1.3f - 1), viewport.Center.Y + 51), Color.Black);
                        spriteBatch.DrawString(font, scorefive, new Vector2(scoreposition.X - scoresize.X * 1.3f, viewport.Center.Y + 100), Color.White);
                        spriteBatch.DrawString(font, scorefive, new Vector2(scoreposition.X - (scoresize.X * 1.3f - 1), viewport.Center.Y + 101), Color.Black);
                        break;

                    case LeaderBoard.Time:
                        timeText = "Time Attack - Local";
                        tempScoreText = "Score";
                        tempTagText = "Tag";
                        Vector2 timesize = font.MeasureString(timeText);

                        if (TimeWorldOne == 1) tiwOneString = "Woodlands";
                        if (TimeWorldOne == 2) tiwOneString = "Swamplands";
                        if (TimeWorldOne == 3) tiwOneString = "Snowlands";
                        if (TimeWorldOne == 4) tiwOneString = "Volcano";
                        if (TimeWorldOne == 5) tiwOneString = "Giantlands";
                        if (TimeWorldOne == 6) tiwOneString = "Nuclear";

                        if (TimeWorldTwo == 1) tiwTwoString = "Woodlands";
                        if (TimeWorldTwo == 2) tiwTwoString = "Swamplands";
                        if (TimeWorldTwo == 3) tiwTwoString = "Snowlands";
                        if (TimeWorldTwo == 4) tiwTwoString = "Volcano";
                        if (TimeWorldTwo == 5) tiwTwoString = "Giantlands";
                        if (TimeWorldTwo == 6) tiwTwoString = "Nuclear";

                        if (TimeWorldThree == 1) tiwThreeString = "Woodlands";
                        if (TimeWorldThree == 2) tiwThreeString = "Swamplands";
                        if (TimeWorldThree == 3) tiwThreeString = "Snowlands";
                        if (TimeWorldThree == 4) tiwThreeString = "Volcano";
                        if (TimeWorldThree == 5) tiwThreeString = "Giantlands";
                        if (TimeWorldThree == 6) tiwThreeString = "Nuclear";

                        if (TimeWorldFour == 1) tiwFourString = "Woodlands";
                        if (TimeWorldFour == 2) tiwFourString = "Swamplands";
                        if (TimeWorldFour == 3) tiwFourString = "Snowlands";
                        if (TimeWorldFour == 4) tiwFourString = "Volcano";
                        if (TimeWorldFour == 5) tiwFourString = "Giantlands";
                        if (TimeWorldFour == 6) tiwFourString = "Nuclear";

                        if (TimeWorldFive == 1) tiwFiveString = "Woodlands";
                        if (TimeWorldFive == 2) tiwFiveString = "Swamplands";
                        if (TimeWorldFive == 3) tiwFiveString = "Snowlands";
                        if (TimeWorldFive == 4) tiwFiveString = "Volcano";
                        if (TimeWorldFive == 5) tiwFiveString = "Giantlands";
                        if (TimeWorldFive == 6) tiwFiveString = "Nuclear";
                        // Time and Tag rows print the stored number as it is, with no minute
                        // formatting.
                        string timeone = TimeNameOne + ": " + TimeScoreOne + " (" + tiwOneString + ")";
                        string timetwo = TimeNameTwo + ": " + TimeScoreTwo + " (" + tiwTwoString + ")";
                        string timethree = TimeNameThree + ": " + TimeScoreThree + " (" + tiwThreeString + ")";
                        string timefour = TimeNameFour + ": " + TimeScoreFour + " (" + tiwFourString + ")";
                        string timefive = TimeNameFive + ": " + TimeScoreFive + " (" + tiwFiveString + ")";

                        // Only the first row's width is measured, and all five rows use the left
                        // edge it gives, so rows of different lengths still start in one column.
                        Vector2 timeonesize = font.MeasureString(timeone);
                        spriteBatch.Draw(scoresMiddle, viewport, new Color(fade, fade, fade));
                        // The title is centred on the top middle.
                        spriteBatch.DrawString(font, timeText, new Vector2(timeposition.X - timesize.X * 0.5f, timeposition.Y), Color.White);
                        // The Score label sits 60 pixels in from the left edge of the safe area
                        // and the Tag label 400 pixels right of centre, both 55 below the top.
                        spriteBatch.DrawString(font, tempScoreText, new Vector2(viewport.Left + 60, timeposition.Y + 55), Color.White);
                        spriteBatch.DrawString(font, tempTagText, new Vector2(timeposition.X + 400, timeposition.Y + 55), Color.White);
                        // The left edge is the centre minus half the first row's width minus 55,
                        // so a row 300 pixels wide starts 205 pixels left of centre.
                        spriteBatch.DrawString(font, timeone, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f), viewport.Center.Y - 100), Color.White);
                        // Same shadow as the Score board: a black copy one pixel right and one
                        // down.
                        spriteBatch.DrawString(font, timeone, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f - 1), viewport.Center.Y - 99), Color.Black);
                        spriteBatch.DrawString(font, timetwo, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f), viewport.Center.Y - 50), Color.White);
                        spriteBatch.DrawString(font, timetwo, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f - 1), viewport.Center.Y - 49), Color.Black);
                        spriteBatch.DrawString(font, timethree, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f), viewport.Center.Y), Color.White);
                        spriteBatch.DrawString(font, timethree, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f - 1), viewport.Center.Y + 1), Color.Black);
                        spriteBatch.DrawString(font, timefour, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f), viewport.Center.Y + 50), Color.White);
                        spriteBatch.DrawString(font, timefour, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f - 1), viewport.Center.Y + 51), Color.Black);
                        spriteBatch.DrawString(font, timefive, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f), viewport.Center.Y + 100), Color.White);
                        spriteBatch.DrawString(font, timefive, new Vector2(viewport.Center.X - (timeonesize.X * 0.5f + 55f - 1), viewport.Center.Y + 101), Color.Black);
                        break;
                    case LeaderBoard.Tag:
                        tagText = "Tag - Local";
                        tempScoreText = "Score";
                        tempTimeText = "Time";
                        Vector2 tagsize = font.MeasureString(tagText);

                        if (TagWorldOne == 1) tawOneString = "Woodlands";
                        if (TagWorldOne == 2) tawOneString = "Swamplands";
                        if (TagWorldOne == 3) tawOneString = "Snowlands";
                        if (TagWorldOne == 4) tawOneString = "Volcano";
                        if (TagWorldOne == 5) tawOneString = "Giantlands";
                        if (TagWorldOne == 6) tawOneString = "Nuclear";

                        if (TagWorldTwo == 1) tawTwoString = "Woodlands";
                        if (TagWorldTwo == 2) tawTwoString = "Swamplands";
                        if (TagWorldTwo == 3) tawTwoString = "Snowlands";
                        if (TagWorldTwo == 4) tawTwoString = "Volcano";
                        if (TagWorldTwo == 5) tawTwoString = "Giantlands";
                        if (TagWorldTwo == 6) tawTwoString = "Nuclear";

                        if (TagWorldThree == 1) tawThreeString = "Woodlands";
                        if (TagWorldThree == 2) tawThreeString = "Swamplands";
                        if (TagWorldThree == 3) tawThreeString = "Snowlands";
                        if (TagWorldThree == 4) tawThreeString = "Volcano";
                        if (TagWorldThree == 5) tawThreeString = "Giantlands";
                        if (TagWorldThree == 6) tawThreeString = "Nuclear";

                        if (TagWorldFour == 1) tawFourString = "Woodlands";
                        if (TagWorldFour == 2) tawFourString = "Swamplands";
                        if (TagWorldFour == 3) tawFourString = "Snowlands";
                        if (TagWorldFour == 4) tawFourString = "Volcano";
                        if (TagWorldFour == 5) tawFourString = "Giantlands";
                        if (TagWorldFour == 6) tawFourString = "Nuclear";

                        if (TagWorldFive == 1) tawFiveString = "Woodlands";
                        if (TagWorldFive == 2) tawFiveString = "Swamplands";
                        if (TagWorldFive == 3) tawFiveString = "Snowlands";
                        if (TagWorldFive == 4) tawFiveString = "Volcano";
                        if (TagWorldFive == 5) tawFiveString = "Giantlands";
                        if (TagWorldFive == 6) tawFiveString = "Nuclear";
                        string tagone = TagNameOne + ": " + TagScoreOne + " (" + tawOneString + ")";
                        string tagtwo = TagNameTwo + ": " + TagScoreTwo + " (" + tawTwoString + ")";
                        string tagthree = TagNameThree + ": " + TagScoreThree + " (" + tawThreeString + ")";
                        string tagfour = TagNameFour + ": " + TagScoreFour + " (" + tawFourString + ")";
                        string tagfive = TagNameFive + ": " + TagScoreFive + " (" + tawFiveString + ")";

                        // As on the Time board, the first row's width sets the shared left edge of
                        // all five rows.
                        Vector2 tagonesize = font.MeasureString(tagone);
                        spriteBatch.Draw(scoresRight, viewport, new Color(fade, fade, fade));
                        // The title's left edge sits one title width right of centre.
                        spriteBatch.DrawString(font, tagText, new Vector2(tagposition.X + (tagsize.X), tagposition.Y), Color.White);
                        // The Time and Score labels go 280 and 450 pixels left of centre, at two
                        // different heights.
                        spriteBatch.DrawString(font, tempTimeText, new Vector2(timeposition.X - 280, timeposition.Y + 55), Color.White);
                        spriteBatch.DrawString(font, tempScoreText, new Vector2(tagposition.X - 450, scoreposition.Y + 110), Color.White);
                        // The left edge is the title's left edge minus 0.425 of the first row's
                        // width; with a title 150 wide and a row 300 wide, rows start 150 minus
                        // 127.5, or 22.5 pixels, right of centre.
                        spriteBatch.DrawString(font, tagone, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f), viewport.Center.Y - 100), Color.White);
                        // On this board the black copy sits one pixel left and one down.
                        spriteBatch.DrawString(font, tagone, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f) - 1, viewport.Center.Y - 99), Color.Black);
                        spriteBatch.DrawString(font, tagtwo, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f), viewport.Center.Y - 50), Color.White);
                        spriteBatch.DrawString(font, tagtwo, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f) - 1, viewport.Center.Y - 49), Color.Black);
                        spriteBatch.DrawString(font, tagthree, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f), viewport.Center.Y), Color.White);
                        spriteBatch.DrawString(font, tagthree, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f) - 1, viewport.Center.Y + 1), Color.Black);
                        spriteBatch.DrawString(font, tagfour, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f), viewport.Center.Y + 50), Color.White);
                        spriteBatch.DrawString(font, tagfour, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f) - 1, viewport.Center.Y + 51), Color.Black);
                        spriteBatch.DrawString(font, tagfive, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f), viewport.Center.Y + 100), Color.White);
                        spriteBatch.DrawString(font, tagfive, new Vector2(tagposition.X + (tagsize.X) - (tagonesize.X * 0.425f) - 1, viewport.Center.Y + 101), Color.Black);
                        break;
                }
            }

            // Closes the batch opened above on every path through Draw.
            spriteBatch.End();
        }

        /// <summary>
        /// Runs the base update, maps gameType to currentBoard, then starts a load only while no
        /// Guide window is up and no load has started or finished.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // These three checks cover only 1 to 3, the values HandleInput keeps gameType within.
            if (gameType == 1)
            {
                currentBoard = LeaderBoard.Score;
            }
            if (gameType == 2)
            {
                currentBoard = LeaderBoard.Time;
            }
            if (gameType == 3)
            {
                currentBoard = LeaderBoard.Tag;
            }
            // The Guide check keeps this block from running while a Guide window, such as the
            // device selector, is showing.
            if (Guide.IsVisible == false && hsLoaded == false && hsLoading == false)
            {
                // If a device is connected, the scores are read now, after writing the defaults if
                // no file exists yet. Otherwise (no device, or a removed one) the selector is
                // opened, and its callback writes the defaults if needed. A later Update then
                // loads them once the device reports connected.
                if (sDevice != null && sDevice.IsConnected)
                    try
                    {
                        // hsLoading is set before the load, so the spinner is drawn and this block
                        // is not re-entered while the load runs; a load that throws clears it, so
                        // the next frame tries again.
                        hsLoading = true;
                        // InitializeHighScores runs first so that a file exists for LoadHighs to
                        // read on a first play.
                        InitializeHighScores();
                        LoadHighs();
                    }
                    catch { hsLoading = false; }
                else
                    try
                    {
                        MyStorageState myState = new MyStorageState();
                        // The call returns at once, and GetSDevice runs when the selector closes.
                        // An exception here is swallowed with both flags still clear, so the next
                        // Update tries again.
                        Guide.BeginShowStorageDeviceSelector(GetSDevice, myState);
                    }
                    catch { }
            }
        }
        /// <summary>
        /// Completion callback for the selector; it stores the chosen device in the shared static
        /// field and writes default scores if the file is missing. It does not load: a later Update
        /// that sees a connected device does that.
        /// </summary>
        void GetSDevice(IAsyncResult result)
        {
            sDevice = Guide.EndShowStorageDeviceSelector(result);
            try
            {
                // A null or disconnected result leaves sDevice unusable, so Update opens the
                // selector again on a later frame.
                if (sDevice != null && sDevice.IsConnected)
                {
                    InitializeHighScores();
                }
            }
            catch { }
        }

        #endregion

        #region HighScoreData and its Manipulating

        /// <summary>
        /// Called once after the HighScoreData file has been created so that default
        /// values will exist in the file for a first time play.
        /// </summary>
        public void InitializeHighScores()
        {
            // Callers first check that sDevice is non-null and connected; the finally below
            // disposes the container whether or not the write succeeds.
            StorageContainer container = sDevice.OpenContainer(HighScoresFilename);
            try
            {
                string filePath = Path.Combine(container.Path, HighScoresFilename);
                // An existing file is left untouched, so saved scores are kept and only a first
                // play gets defaults.
                if (!File.Exists(filePath))
                {
                    // Fifteen entries in three blocks of five: indices 0 to 4 for score, 5 to 9
                    // for time and 10 to 14 for tag, the order in which LoadHighs reads them.
                    HighScoreData data = new HighScoreData(15);
                    // The score-mode defaults rise from 180 to 290, so after formatting they run
                    // from "3m 0s" to "4m 50s".
                    data.PlayerName[0] = "Rowan";
                    data.Score[0] = 180;
                    data.World[0] = 6;
                    data.GameType[0] = 1;
                    data.PlayerName[1] = "Milo";
                    data.Score[1] = 200;
                    data.World[1] = 1;
                    data.GameType[1] = 1;
                    data.PlayerName[2] = "Iris";
                    data.Score[2] = 230;
                    data.World[2] = 3; 
                    data.GameType[2] = 1;
                    data.PlayerName[3] = "Otto";
                    data.Score[3] = 260;
                    data.World[3] = 2;
                    data.GameType[3] = 1;
                    data.PlayerName[4] = "Tess";
                    data.Score[4] = 290;
                    data.World[4] = 5;
                    data.GameType[4] = 1;

                    // The time-mode defaults fall from 7080 to 1060 and are shown unformatted.
                    data.PlayerName[5] = "Hugo";
                    data.Score[5] = 7080;
                    data.World[5] = 4;
                    data.GameType[5] = 2;
                    data.PlayerName[6] = "Nell";
                    data.Score[6] = 5070;
                    data.World[6] = 3;
                    data.GameType[6] = 2;
                    data.PlayerName[7] = "Felix";
                    data.Score[7] = 3020;
                    data.World[7] = 1;
                    data.GameType[7] = 2;
                    data.PlayerName[8] = "Juno";
                    data.Score[8] = 1590;
                    data.World[8] = 3;
                    data.GameType[8] = 2;
                    data.PlayerName[9] = "Ezra";
                    data.Score[9] = 1060;
                    data.World[9] = 2;
                    data.GameType[9] = 2;

                    // The tag-mode defaults fall from 4025 to 2060 and are shown unformatted.
                    data.PlayerName[10] = "Lina";
                    data.Score[10] = 4025;
                    data.World[10] = 5;
                    data.GameType[10] = 3;
                    data.PlayerName[11] = "Bram";
                    data.Score[11] = 3500;
                    data.World[11] = 3;
                    data.GameType[11] = 3;
                    data.PlayerName[12] = "Cleo";
                    data.Score[12] = 3070;
                    data.World[12] = 4;
                    data.GameType[12] = 3;
                    data.PlayerName[13] = "Nico";
                    data.Score[13] = 2509;
                    data.World[13] = 5;
                    data.GameType[13] = 3;
                    data.PlayerName[14] = "Wren";
                    data.Score[14] = 2060;
                    data.World[14] = 1;
                    data.GameType[14] = 3;
                    // Writes through the still-open container, before the finally disposes it.
                    SaveHighScores(container, data, HighScoresFilename);
                }
            }
            finally
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Loads the high scores from the XML file in the storage container.
        /// </summary>
        void LoadHighs()
        {
            // This call is outside the try below. A missing or unreadable file throws out to the
            // catch in Update, which clears hsLoading so that the next frame loads again.
            HighScoreData data = LoadHighScores(HighScoresFilename);
            try
            {
                // Rows come from fixed file positions, not from the GameType entries, so the file
                // must keep the block order that InitializeHighScores writes.
                ScoreNameOne = data.PlayerName[0];
                ScoreScoreOne = data.Score[0]; ;
                ScoreWorldOne = data.World[0];
                ScoreNameTwo = data.PlayerName[1];
                ScoreScoreTwo = data.Score[1]; ;
                ScoreWorldTwo = data.World[1];
                ScoreNameThree = data.PlayerName[2];
                ScoreScoreThree = data.Score[2]; ;
                ScoreWorldThree = data.World[2];
                ScoreNameFour = data.PlayerName[3];
                ScoreScoreFour = data.Score[3]; ;
                ScoreWorldFour = data.World[3];
                ScoreNameFive = data.PlayerName[4];
                ScoreScoreFive = data.Score[4]; ;
                ScoreWorldFive = data.World[4];

                TimeNameOne = data.PlayerName[5];
                TimeScoreOne = data.Score[5]; ;
                TimeWorldOne = data.World[5];
                TimeNameTwo = data.PlayerName[6];
                TimeScoreTwo = data.Score[6]; ;
                TimeWorldTwo = data.World[6];
                TimeNameThree = data.PlayerName[7];
                TimeScoreThree = data.Score[7]; ;
                TimeWorldThree = data.World[7];
                TimeNameFour = data.PlayerName[8];
                TimeScoreFour = data.Score[8]; ;
                TimeWorldFour = data.World[8];
                TimeNameFive = data.PlayerName[9];
                TimeScoreFive = data.Score[9]; ;
                TimeWorldFive = data.World[9];

                TagNameOne = data.PlayerName[10];
                TagScoreOne = data.Score[10]; ;
                TagWorldOne = data.World[10];
                TagNameTwo = data.PlayerName[11];
                TagScoreTwo = data.Score[11]; ;
                TagWorldTwo = data.World[11];
                TagNameThree = data.PlayerName[12];
                TagScoreThree = data.Score[12]; ;
                TagWorldThree = data.World[12];
                TagNameFour = data.PlayerName[13];
                TagScoreFour = data.Score[13]; ;
                TagWorldFour = data.World[13];
                TagNameFive = data.PlayerName[14];
                TagScoreFive = data.Score[14]; ;
                TagWorldFive = data.World[14];

                // The flags switch only after all fifteen entries are copied, so a failure partway
                // through leaves hsLoaded false.
                hsLoading = false;
                hsLoaded = true;
            }
            catch { }
        }

        /// <summary>
        /// Static, and reads the static sDevice, so it works only after a device has been stored
        /// there.
        /// </summary>
        public static HighScoreData LoadHighScores(string filename)
        {   //reads from an XML file.
            HighScoreData data;

            StorageContainer container = sDevice.OpenContainer(filename);
            try
            {
                string filePath = Path.Combine(container.Path, filename);

                // FileMode.Open needs the file to exist, so a missing file throws here; the using
                // closes the stream before the finally disposes the container.
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(HighScoreData));
                    // The cast unboxes the struct the serializer returns as an object.
                    data = (HighScoreData)serializer.Deserialize(stream);
                }
            }
            finally
            {
                // This method opens and disposes its own container, even when the read throws,
                // unlike SaveHighScores, which uses the caller's container.
                container.Dispose();
            }
            // data is definitely assigned here, because any failure above leaves through an
            // exception.
            return data;
        }
        /// <summary>
        /// The caller owns the container and must keep it open until this returns; FileMode.Create
        /// replaces any existing file with the new contents.
        /// </summary>
        public static void SaveHighScores(StorageContainer container, HighScoreData data, string filename)
        {
            string filePath = Path.Combine(container.Path, filename);

            using (var stream = File.Open(filePath, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(HighScoreData));
                // Writes every public field of the struct as XML, Count included.
                serializer.Serialize(stream, data);
            }
        }

        #endregion
    }
}
