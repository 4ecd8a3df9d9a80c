/*
 * Checks the high-score table end to end: each test drives the real game through GameDriver, then
 * reads the XML table straight from the save folder to see what the game wrote. Opening High
 * Scores, the main menu's fourth entry, chooses the storage device and writes the default table.
 * GameOverScreen popups then enter results on one of three boards, told apart by game type 1, 2 or
 * 3. Most tests start purchased and call ChooseDevice first, since Finish passes the device the
 * menu chose and a trial game shows a notice instead of the boards.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace RadRiverRun.Tests
{
    public class HighScoreTests
    {
        const string Data = "RadRiverRun Data";

        static string TablePath(GameDriver game)
        {
            // OpenContainer makes the container a folder under RootPath named for the title, and
            // the table file inside it carries the same name, hence Data twice.
            return Path.Combine(game.SaveRoot, Data, Data);
        }

        static GameOverScreen.HighScoreData ReadTable(GameDriver game)
        {
            using (FileStream stream = File.OpenRead(TablePath(game)))
                return (GameOverScreen.HighScoreData)new XmlSerializer(typeof(GameOverScreen.HighScoreData)).Deserialize(stream);
        }

        /// <summary>The rows of one board as "name score world".</summary>
        static string[] Board(GameDriver game, int gameType)
        {
            GameOverScreen.HighScoreData data = ReadTable(game);
            // Rows keep the file's order, so the asserted arrays check the sort as well. On board
            // 1 the score column holds seconds: Marla's 180 is what the screen shows as 3m 0s.
            return Enumerable.Range(0, data.Count).Where(i => data.GameType[i] == gameType)
                .Select(i => data.PlayerName[i] + " " + data.Score[i] + " " + data.World[i]).ToArray();
        }

        /// <summary>Opens High Scores (choosing the storage device) and closes it again.</summary>
        static void ChooseDevice(GameDriver game)
        {
            // Three Downs from the top of the main menu land on High Scores, and the selection
            // stays there after Escape, so a later single Enter reopens the boards.
            game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.IsType<ScoreScreen>(game.Top);
            game.Press(Keys.Escape);
        }

        /// <summary>Opens the game over popup the way GameplayScreen does when a river ends.</summary>
        static void Finish(GameDriver game, int score, int seconds, int world, int gameType)
        {
            // The arguments run local name, score, seconds, then a remote name and score, world
            // and game type; null and 0 mean no remote result, as the save-failure test's call
            // with Rival shows by contrast.
            game.Screens.AddScreen(new GameOverScreen(Device(), null, "Ace", score, seconds, null, 0, world, gameType), null);
            game.Step(30);
        }

        /// <summary>The storage device the main menu chose.</summary>
        static StorageDevice Device()
        {
            // Read by reflection because the field is private and static; tests call ChooseDevice
            // first so it holds the device whose folder TablePath points into.
            return (StorageDevice)typeof(MainMenuScreen)
                .GetField("sDevice", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void ChoosingAStorageDeviceWritesTheDefaultTableOnce()
        {
            using (GameDriver first = new GameDriver(true))
            {
                Assert.False(File.Exists(TablePath(first)));
                ChooseDevice(first);
                GameOverScreen.HighScoreData data = ReadTable(first);
                Assert.Equal(15, data.Count);
                Assert.Equal(new[] { 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3 }, data.GameType);
                Assert.Equal(15, data.PlayerName.Count(n => !string.IsNullOrEmpty(n)));

                // The game starts again on the same save folder; choosing the device again keeps the table.
                File.WriteAllText(TablePath(first), File.ReadAllText(TablePath(first)).Replace("Marla", "Keep"));
                // Renaming Marla marks the file, so a rewrite of the defaults would show up as
                // changed text.
                string kept = File.ReadAllText(TablePath(first));
                using (GameDriver second = new GameDriver(true))
                {
                    // The second driver's constructor pointed RootPath at its own empty folder;
                    // pointing it back makes the second game see the first game's table.
                    StorageDevice.RootPath = first.SaveRoot;
                    second.Press(Keys.Enter, Keys.Enter);
                    Assert.IsType<GameTypeScreen>(second.Top);
                    Assert.Equal(kept, File.ReadAllText(TablePath(first)));
                }
            }
        }

        [Fact]
        public void HighScoresShowsTheThreeBoardsAndSelectOrCancelClosesThem()
        {
            using (GameDriver game = new GameDriver())
            {
                // In trial mode the same keys bring up a message box with the trial notice in
                // place of the boards, and no save folder is created.
                game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
                Assert.IsType<MessageBoxScreen>(game.Top);
                Assert.True(game.Shows(Resources.HTrialNotice.Split('\n')[0].Trim()));
                game.Press(Keys.Escape);
                Assert.False(Directory.Exists(game.SaveRoot));

                // Buying needs no restart: the selection is still on High Scores, so one Enter
                // opens the boards.
                Guide.IsTrialMode = false;
                game.Press(Keys.Enter);
                Assert.IsType<ScoreScreen>(game.Top);
                Assert.True(game.Shows("Score Attack - Local"));
                // Score Attack lists times: 180 seconds shows as 3m 0s, and Pell's 290 as 4m 50s.
                Assert.Contains("Marla: 3m 0s (Nuclear)", game.Lines);
                Assert.Contains("Pell: 4m 50s (Giantlands)", game.Lines);

                game.Press(Keys.Right);
                Assert.True(game.Shows("Time Attack - Local"));
                Assert.Contains("Nadia: 7080 (Volcano)", game.Lines);
                // Left goes back to Score Attack, then wraps round to Tag.
                game.Press(Keys.Left, Keys.Left);
                Assert.True(game.Shows("Tag - Local"));
                Assert.Contains("Zeke: 2060 (Woodlands)", game.Lines);

                game.Press(Keys.Enter);
                Assert.IsType<MainMenuScreen>(game.Top);
                game.Press(Keys.Enter);
                Assert.IsType<ScoreScreen>(game.Top);
                game.Press(Keys.Escape);
                Assert.IsType<MainMenuScreen>(game.Top);
            }
        }

        [Fact]
        public void AFinishedRaceEntersItsResultInOrderOnItsBoard()
        {
            using (GameDriver game = new GameDriver(true))
            {
                ChooseDevice(game);
                Finish(game, 5000, 210, 2, 1);
                // 210 seconds falls between Dobbs's 200 and Tessa's 230; the old fifth row, Pell
                // at 290, drops off, so the board stays at five rows.
                Assert.Equal(new[] { "Marla 180 6", "Dobbs 200 1", "Ace 210 2", "Tessa 230 3", "Orin 260 2" }, Board(game, 1));
                Finish(game, 6000, 0, 4, 2);
                // Time Attack ranks the highest score first: 6000 goes under Nadia's 7080 and
                // pushes off the lowest row.
                Assert.Equal(new[] { "Nadia 7080 4", "Ace 6000 4", "Quinn 5070 3", "Ruby 3020 1", "Sable 1590 3" }, Board(game, 2));

                string before = File.ReadAllText(TablePath(game));
                // 300 seconds is slower than the fifth-place 260, and 900 points is below the
                // fifth-place 1590, so neither is entered and the file text stays the same.
                Finish(game, 5200, 300, 1, 1);
                Finish(game, 900, 0, 1, 2);
                Assert.Equal(before, File.ReadAllText(TablePath(game)));
            }
        }

        [Fact]
        public void ScoreAttackBelowTheGoalAndTiesAreNotEntered()
        {
            using (GameDriver game = new GameDriver(true))
            {
                ChooseDevice(game);
                string before = File.ReadAllText(TablePath(game));
                Finish(game, 4999, 60, 1, 1);    // the best time, but short of the 5000 goal
                Finish(game, 5000, 290, 1, 1);   // ties the slowest Score Attack time
                Finish(game, 1060, 0, 1, 2);     // ties the lowest Time Attack score
                // The unchanged text shows that an equal result never displaces a row.
                Assert.Equal(before, File.ReadAllText(TablePath(game)));
            }
        }

        [Fact]
        public void HighScoresLoadWithNoTableYetAndWithNoDeviceChosen()
        {
            using (GameDriver game = new GameDriver(true))
            {
                ChooseDevice(game);
                File.Delete(TablePath(game));
                // The board writes its own defaults when the table is missing.
                game.Press(Keys.Enter);
                // Rowan in first place tells these defaults apart from the Marla table the device
                // choice wrote.
                Assert.Contains("Rowan: 3m 0s (Nuclear)", game.Lines);
                game.Press(Keys.Escape);

                // A board opened without a device asks for one, then loads.
                game.Screens.AddScreen(new ScoreScreen(null), PlayerIndex.One);
                game.Step(30);
                // The same row as above, so the board opened with a null device ends up reading
                // the same table.
                Assert.Contains("Rowan: 3m 0s (Nuclear)", game.Lines);
            }
        }

        [Fact]
        public void ASaveThatFailsStillClearsTheMessageAndLeavesLaterSavesFree()
        {
            using (GameDriver game = new GameDriver(true))
            {
                ChooseDevice(game);
                string table = File.ReadAllText(TablePath(game));
                File.Delete(TablePath(game));
                // The local result is short of the goal; the remote one is saved, and fails with no table.
                game.Screens.AddScreen(new GameOverScreen(Device(), null, "Ace", 100, 125, "Rival", 5100, 1, 1), null);
                // 200 frames runs past the point where the message clears in the timing test, so
                // this checks that the failing save clears it too.
                game.Step(200);
                Assert.False(game.Shows("Checking High Scores"));

                // After closing the popup and restoring the table, the next result saves normally,
                // so the failure left nothing blocking later saves.
                game.Press(Keys.Escape);
                File.WriteAllText(TablePath(game), table);
                Finish(game, 5000, 210, 2, 1);
                Assert.Contains("Ace 210 2", Board(game, 1));
            }
        }

        [Fact]
        public void TheGameOverMessageClearsAfterThreeSecondsAndExitReturnsToTheMainMenu()
        {
            using (GameDriver game = new GameDriver(true))
            {
                ChooseDevice(game);
                Finish(game, 5000, 125, 1, 1);
                Assert.IsType<GameOverScreen>(game.Top);
                Assert.True(game.Shows("Checking High Scores"));
                // Finish already stepped 30 frames, so the message is still up at 170 and gone by
                // 190, bracketing three seconds of 60 frames each.
                game.Step(140);
                Assert.True(game.Shows("Checking High Scores"));
                game.Step(20);
                Assert.False(game.Shows("Checking High Scores"));

                // One Up selects Exit to Main Menu, which the console frame marks with [Yellow].
                game.Press(Keys.Up);
                Assert.Contains("Exit to Main Menu  [Yellow]", game.Lines);
                game.Press(Keys.Enter);
                Assert.IsType<MainMenuScreen>(game.Top);
                Assert.True(game.Shows("Play Single Player"));
            }
        }
    }
}
