/*
 * Plays single-player runs through GameDriver: menu presses choose the game type, world and
 * vehicle, and helpers reach into GameplayScreen's private fields by reflection to hide, place and
 * drop balls and obstacles, move the craft or set the clock. Results are read back from the HUD's
 * text lines: the score from the first line ending in the yellow suffix and the clock from the
 * last plain m:ss line, so both readers depend on the order in which the HUD draws. The river
 * tests start from StartRiver, then usually ClearRiver, so only what a test drops can be hit.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RadRiverRun.Tests
{
    public class SinglePlayerTests
    {
        /// <summary>
        /// The loading screen shows one of these tips, and the first test checks that one appears.
        /// </summary>
        static readonly string[] Tips =
        {
            Resources.TipOne, Resources.TipTwo, Resources.TipThree, Resources.TipFour, Resources.TipFive,
            Resources.TipSix, Resources.TipSeven, Resources.TipEight, Resources.TipNine, Resources.TipTen
        };

        [Fact]
        public void ScoreAttackInWoodlandsOnTheRaftShowsATipThenTheRiverWithItsHudAndARunningClock()
        {
            using (GameDriver game = new GameDriver())
            {
                // The first Enter signs in and the second opens the game type screen.
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                Assert.IsType<GameTypeScreen>(game.Top);
                game.Press(Keys.Enter);
                Assert.IsType<WorldSelectionScreen>(game.Top);
                game.Press(Keys.Enter);
                Assert.IsType<VehicleSelectionScreen>(game.Top);
                // Right moves from the inner tube to the Wooden Raft, vehicle type 2.
                game.Press(Keys.Right);
                Assert.True(game.Shows("Wooden Raft"));

                game.Press(Keys.Enter, 5);
                Assert.NotNull(game.Screen<LoadingScreen>());
                Assert.Contains(game.Lines, l => Tips.Contains(l));

                game.StepUntil(() => game.Top is GameplayScreen && game.Shows("Goal: 5000"));
                // One more frame, so the lines checked are those the gameplay HUD drew.
                game.Step(1);
                Assert.Equal(2, Field<WaterCraft>(game.Top, "localWaterCraft").VehicleType);
                foreach (string line in new[] { "Wooodlands  [Yellow]", "Goal: 5000  [Yellow]", "0  [Yellow]", "0:00" })
                    Assert.Contains(line, game.Lines);
                // 120 frames make two seconds on the clock, which gives 60 frames per second.
                game.Step(120);
                Assert.Contains("0:02", game.Lines);
            }
        }

        [Fact]
        public void EnterAcceleratesTheArrowsSteerAndBackResetsTheCraft()
        {
            using (GameDriver game = new GameDriver())
            {
                GameplayScreen river = StartRiver(game);
                ClearRiver(river);
                // An obstacle placed at random may have turned the craft already: start it afresh.
                game.Press(Keys.Back, 40);
                WaterCraft craft = Field<WaterCraft>(river, "localWaterCraft");
                Vector3 start = craft.Position;

                Drive(game, Keys.Enter);
                // Forward means a smaller Z, and driving straight leaves X the same to three
                // decimal places.
                Assert.True(craft.Position.Z < start.Z - 1, "Enter moves the craft forward");
                Assert.Equal(start.X, craft.Position.X, 3);

                game.Press(Keys.Back, 1);
                // Back puts the craft exactly back where it started.
                Assert.Equal(start, craft.Position);

                Drive(game, Keys.Enter, Keys.Left);
                Assert.True(craft.Position.X < start.X - 0.1f, "Left turns left");
                game.Press(Keys.Back, 1);
                Drive(game, Keys.Enter, Keys.Right);
                Assert.True(craft.Position.X > start.X + 0.1f, "Right turns right");
            }
        }

        [Fact]
        public void BallsAddTheirValueWhileTheShoreAndObstaclesCostPointsButNeverBelowZero()
        {
            using (GameDriver game = new GameDriver())
            {
                GameplayScreen river = StartRiver(game);
                ClearRiver(river);
                WaterCraft craft = Field<WaterCraft>(river, "localWaterCraft");

                Drop(game, river, "obstacles");
                // An obstacle hit at a score of 0 leaves 0, since the score never goes below zero.
                Assert.Equal(0, Score(game));
                // The dropped obstacle is hidden again and the craft reset before the shore test,
                // so it is not hit a second time.
                ClearRiver(river);
                game.Press(Keys.Back, 40);
                HitShore(game, craft);
                Assert.Equal(0, Score(game));

                game.Press(Keys.Back, 40);
                // Worked sum: 100 + 60 + 35 + 20 = 215, then an obstacle costs 20 (195) and the
                // shore 45 (150).
                int[] values = { 100, 60, 35, 20 };
                string[] balls = { "greenBalls", "blueBalls", "redBalls", "yellowBalls" };
                int expected = 0;
                for (int i = 0; i < balls.Length; i++)
                {
                    Drop(game, river, balls[i]);
                    expected += values[i];
                    Assert.Equal(expected, Score(game));
                }

                Drop(game, river, "obstacles");
                Assert.Equal(expected - 20, Score(game));
                ClearRiver(river);
                game.Press(Keys.Back, 40);
                HitShore(game, craft);
                Assert.Equal(expected - 20 - 45, Score(game));
            }
        }

        [Fact]
        public void SpacePausesTheClockResumeContinuesAndQuitConfirmedReturnsToTheMainMenu()
        {
            using (GameDriver game = new GameDriver())
            {
                StartRiver(game);
                game.Press(Keys.Space);
                Assert.IsType<PauseMenuScreen>(game.Top);
                // While paused, 180 frames (three seconds) must leave the clock unchanged.
                string clock = Clock(game);
                game.Step(180);
                Assert.Equal(clock, Clock(game));

                // Enter resumes from the first pause entry; two seconds later the clock has moved.
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is GameplayScreen);
                game.Step(120);
                Assert.NotEqual(clock, Clock(game));

                // Quit is the second pause entry, and it asks for confirmation before going to the
                // main menu.
                game.Press(Keys.Space, Keys.Down, Keys.Enter);
                Assert.IsType<MessageBoxScreen>(game.Top);
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is MainMenuScreen);
                game.Step(30);
                Assert.Null(game.Screen<GameplayScreen>());
                Assert.True(game.Shows("Main Menu"));
            }
        }

        [Fact]
        public void ScoreAttackEndsAt5000WithTheGameOverPopupAndExitsToTheMainMenu()
        {
            using (GameDriver game = new GameDriver())
            {
                GameplayScreen river = StartRiver(game);
                ClearRiver(river);
                // 4950 plus the green ball's 100 passes the 5000 goal, so the game ends on this
                // ball.
                Field<Player>(river, "player").CurrentScore = 4950;
                Drop(game, river, "greenBalls");
                // Balls touched once the goal is reached neither count nor play a cue on the released sounds.
                Drop(game, river, "blueBalls");
                Drop(game, river, "redBalls");
                game.StepUntil(() => game.Top is GameOverScreen);
                game.Step(60);

                string name = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
                // The time reads 2s because StartRiver waits until the clock shows 0:02 and the
                // balls end the game at once.
                foreach (string line in new[] { name + ": 5000", "Time: 2s", "Woodlands", "Score Attack", "Exit to Main Menu" })
                    Assert.Contains(game.Lines, l => l.StartsWith(line));
                game.Press(Keys.Up, Keys.Enter);
                Assert.IsType<MainMenuScreen>(game.Top);
            }
        }

        [Fact]
        public void TheTrialAnswersTimeAttackAndWorldsTwoToSixWithTheirNotices()
        {
            using (GameDriver game = new GameDriver())
            {
                // Sign in, open the game type screen, move right to Time Attack and choose it; in
                // the trial this only brings up a notice.
                game.Press(Keys.Enter, Keys.Enter, Keys.Right, Keys.Enter);
                Assert.IsType<MessageBoxScreen>(game.Top);
                Assert.True(ShowsAll(game, Resources.TypeTrialNotice));
                game.Press(Keys.Enter);
                Assert.Null(game.Screen<WorldSelectionScreen>());

                game.Press(Keys.Right, Keys.Enter);
                Assert.IsType<WorldSelectionScreen>(game.Top);
                // Each Right moves to the next world, 2 to 6; the trial refuses each one with the
                // same notice and leaves world selection on top.
                for (int world = 2; world <= 6; world++)
                {
                    game.Press(Keys.Right, Keys.Enter);
                    Assert.IsType<MessageBoxScreen>(game.Top);
                    Assert.True(ShowsAll(game, Resources.WorldTrialNotice), "world " + world);
                    game.Press(Keys.Enter);
                    Assert.IsType<WorldSelectionScreen>(game.Top);
                }
            }
        }

        [Fact]
        public void PurchasedTimeAttackCountsDownFrom401AndEndsTheGameAtZero()
        {
            using (GameDriver game = new GameDriver(true))
            {
                game.Press(Keys.Enter, Keys.Enter, Keys.Right, Keys.Enter, Keys.Enter, Keys.Enter);
                game.StepUntil(() => game.Top is GameplayScreen && game.Shows("Collect Points!"));
                game.Step(1);
                GameplayScreen river = game.Screen<GameplayScreen>();
                // 4:01 is 241 seconds.
                Assert.Contains("4:01", game.Lines);
                game.Step(60);
                Assert.Contains("4:00", game.Lines);

                // Worked number: 239 elapsed plus the 60 frames of one second gives 240, leaving
                // 241 - 240 = 1, drawn red as 0:01.
                SetField(river, "timeElapsed", 239f);
                game.Step(60);
                Assert.Contains("0:01  [Red]", game.Lines);
                game.StepUntil(() => game.Top is GameOverScreen, 120);
                game.Step(60);
                Assert.Contains("Time Attack", game.Lines);
            }
        }

        [Fact]
        public void TagAloneShowsTheTagNoticeAndEndsTheGame()
        {
            using (GameDriver game = new GameDriver())
            {
                game.Press(Keys.Enter);
                // Loads a GameplayScreen directly, past the menus.
                LoadingScreen.Load(game.Screens, true, PlayerIndex.One, new GameplayScreen(null, null, 3, 1, 1));
                game.StepUntil(() => game.Top is MessageBoxScreen);
                game.Step(30);
                Assert.True(game.Shows(Resources.TagSingle));

                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is GameOverScreen);
                game.Step(60);
                Assert.Contains("Tag", game.Lines);
            }
        }

        #region Helpers

        /// <summary>Signs in and picks Score Attack, Woodlands and the inner tube; waits until balls can be picked up.</summary>
        static GameplayScreen StartRiver(GameDriver game)
        {
            // The five Enters sign in and then choose Single Player, Score Attack, Woodlands and
            // the inner tube, all first entries.
            game.Press(Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter);
            game.StepUntil(() => game.Top is GameplayScreen && game.Shows("0:02"));
            return game.Screen<GameplayScreen>();
        }

        static T Field<T>(object target, string name)
        {
            // Only instance fields are found, unlike the helper in the Player Match tests; a wrong
            // name makes GetField return null and the call throw.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        /// <summary>Hides every ball and obstacle, so only what a test drops can be hit.</summary>
        static void ClearRiver(GameplayScreen river)
        {
            // Drop sets a StartPosition and calls Reset, so an item hidden here can still be put
            // back under the craft.
            foreach (string name in new[] { "greenBalls", "blueBalls", "redBalls", "yellowBalls", "obstacles" })
                foreach (BouncingPowerup item in Field<BouncingPowerup[]>(river, name))
                    item.Visible = false;
        }

        /// <summary>Puts the first item of the named array under the craft and steps one frame.</summary>
        static void Drop(GameDriver game, GameplayScreen river, string name)
        {
            // The first item of the array is used each time, so dropping the same array twice
            // reuses the same item.
            BouncingPowerup item = Field<BouncingPowerup[]>(river, name)[0];
            item.StartPosition = Field<WaterCraft>(river, "localWaterCraft").Position;
            item.Reset();
            game.Step(1);
        }

        /// <summary>Puts the craft on the western shore for one frame.</summary>
        static void HitShore(GameDriver game, WaterCraft craft)
        {
            // Only X changes; the craft keeps its height and its distance along the river.
            craft.Position = new Vector3(1, craft.Position.Y, craft.Position.Z);
            game.Step(1);
        }

        /// <summary>Holds the keys for half a second.</summary>
        static void Drive(GameDriver game, params Keys[] keys)
        {
            foreach (Keys key in keys)
                InputDevice.Hold(key);
            game.Step(30);
            // Releases every held key, not just the ones passed in.
            InputDevice.ReleaseAll();
        }

        /// <summary>The score the HUD shows: its first yellow line.</summary>
        static int Score(GameDriver game)
        {
            // Splits at the first space, so "215  [Yellow]" gives 215; a yellow line drawn before
            // the score would not parse.
            return int.Parse(game.Lines.First(l => l.EndsWith("  [Yellow]")).Split(' ')[0]);
        }

        /// <summary>The HUD's clock, the white m:ss line.</summary>
        static string Clock(GameDriver game)
        {
            // The anchored pattern skips a clock with a colour suffix, such as "0:01  [Red]", so
            // Clock only reads a white clock.
            return game.Lines.Last(l => Regex.IsMatch(l, @"^\d+:\d\d$"));
        }

        static bool ShowsAll(GameDriver game, string text)
        {
            // Each line of the text split at \n must appear as a whole drawn line.
            return text.Split('\n').All(line => game.Lines.Contains(line));
        }

        #endregion
    }
}
