/*
 * Drives the main menu through GameDriver key presses and checks which screen sits on top and
 * which text lines were drawn. The selected entry is the line ending in "  [Yellow]", so each test
 * can read the cursor position from text alone. Each test builds its own GameDriver in a using
 * block, so no menu state carries over between tests.
 */
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RadRiverRun.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartShowsTheMainMenuWithTheFirstEntrySelected()
        {
            using (GameDriver game = new GameDriver())
            {
                Assert.IsType<MainMenuScreen>(game.Top);
                Assert.True(game.Shows("Main Menu"));
                // Only the first entry carries the selection suffix; the other five are matched as
                // plain lines.
                Assert.Contains("Play Single Player  [Yellow]", game.Lines);
                foreach (string entry in new[] { "Player Match", "How to Play", "High Scores", "Purchase", "Exit" })
                    Assert.Contains(entry, game.Lines);
            }
        }

        [Fact]
        public void UpAndDownWrapAndTheExitBoxAsksFirst()
        {
            using (GameDriver game = new GameDriver())
            {
                // Up from the first entry wraps to the last one, Exit, and Down from Exit wraps
                // back to the first.
                game.Press(Keys.Up);
                Assert.Contains("Exit  [Yellow]", game.Lines);
                game.Press(Keys.Down);
                Assert.Contains("Play Single Player  [Yellow]", game.Lines);

                // Escape on the main menu only opens a confirmation box; the second Escape closes
                // it without requesting an exit.
                game.Press(Keys.Escape);
                Assert.IsType<MessageBoxScreen>(game.Top);
                Assert.True(game.Shows(Resources.ConfirmExitGame));
                game.Press(Keys.Escape);
                Assert.IsType<MainMenuScreen>(game.Top);
                Assert.False(game.Game.ExitRequested);

                // Choosing Exit opens the same confirmation box, and only confirming it with Enter
                // sets ExitRequested.
                game.Press(Keys.Up, Keys.Enter);
                Assert.IsType<MessageBoxScreen>(game.Top);
                game.Press(Keys.Enter);
                Assert.True(game.Game.ExitRequested);
            }
        }

        [Fact]
        public void HowToPlayOpensAndEscapeReturns()
        {
            using (GameDriver game = new GameDriver())
            {
                // Two Downs from the first entry reach the third one, How to Play.
                game.Press(Keys.Down, Keys.Down, Keys.Enter);
                Assert.IsType<HowToPlayScreen>(game.Top);
                Assert.True(game.Shows("5000"));
                game.Press(Keys.Escape);
                Assert.IsType<MainMenuScreen>(game.Top);
            }
        }

        [Fact]
        public void PurchaseSignsInThenOpensTheMarketplaceAndStaysUnpaid()
        {
            using (GameDriver game = new GameDriver())
            {
                // Four Downs reach the fifth entry; the first Enter on it signs in a gamer on
                // PlayerIndex.One instead of opening the marketplace.
                game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
                Assert.NotNull(Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One]);
                // The second Enter opens the marketplace; nothing is bought, so trial mode stays
                // on and the menu comes back with Purchase still selected.
                game.Press(Keys.Enter);
                Assert.True(Guide.IsTrialMode);
                Assert.Contains("Purchase  [Yellow]", game.Lines);
                Assert.IsType<MainMenuScreen>(game.Top);
            }
        }

        [Fact]
        public void PurchasedTheEntryReadsCreditsAndOpensTheCredits()
        {
            // With true passed in, the fifth entry reads Credits in place of Purchase and leads to
            // the credits screen.
            using (GameDriver game = new GameDriver(true))
            {
                game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down);
                Assert.Contains("Credits  [Yellow]", game.Lines);
                game.Press(Keys.Enter);
                Assert.IsType<CreditScreen>(game.Top);
                game.Press(Keys.Escape);
                Assert.IsType<MainMenuScreen>(game.Top);
            }
        }
    }
}
