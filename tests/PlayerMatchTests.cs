/*
 * Plays Player Match end to end, with the game as one console and a Rival as the other, which
 * creates, finds or joins its own NetworkSession and writes and reads packets in the game's own
 * layouts. The helpers build on each other: OpenSessionMenu signs in and opens the session screen,
 * MeetInTheLobby brings both sides into the lobby with either side hosting, and StartMatch readies
 * both and waits until the match runs. Tests look at the game's session through the game's service
 * container and at private screen state through reflection. All waiting is done by stepping
 * frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace RadRiverRun.Tests
{
    /// <summary>
    /// Player Match: the game is one console, the test plays the other through the sessions stand-in
    /// and speaks the game's own packet layouts (LobbyScreen and MultiGameplayScreen).
    /// </summary>
    public class PlayerMatchTests
    {
        /// <summary>The other console: one Live gamer, its own session object and packets.</summary>
        sealed class Rival
        {
            public const string Name = "Rival";
            /// <summary>
            /// Signed in on PlayerIndex.Two, so PlayerIndex.One stays free for the game's own
            /// gamer, which Me reads.
            /// </summary>
            readonly SignedInGamer gamer = new SignedInGamer(Name, PlayerIndex.Two, true);
            /// <summary>
            /// The same writer and reader serve every packet; this relies on SendData emptying the
            /// writer once it has sent, as the XNA overload taking a PacketWriter does.
            /// </summary>
            readonly PacketWriter writer = new PacketWriter();
            readonly PacketReader reader = new PacketReader();
            /// <summary>
            /// Null until Host or Join is called, so Me and every send or receive must come after
            /// one of them.
            /// </summary>
            public NetworkSession Session;

            public LocalNetworkGamer Me
            {
                get { return Session.LocalGamers[0]; }
            }

            public void Host()
            {
                // A Player Match with room for two gamers, no private slots and no session
                // properties.
                Session = NetworkSession.Create(NetworkSessionType.PlayerMatch, new[] { gamer }, 2, 0, null);
            }

            public void Join()
            {
                // Takes the first session found, so the game must already be hosting, or the index
                // throws.
                AvailableNetworkSessionCollection found = NetworkSession.Find(NetworkSessionType.PlayerMatch, new[] { gamer }, null);
                Session = NetworkSession.Join(found[0]);
            }

            /// <summary>As LobbyScreen.UpdateLobby: the host's world, level and game type.</summary>
            public void SendLobby(int world, int level, int gameType)
            {
                // Three ints make a 12-byte packet, the exact length Lobby uses to tell lobby
                // packets from PlayerData packets.
                writer.Write(world);
                writer.Write(level);
                writer.Write(gameType);
                // Sent reliably and in order, so the latest lobby choice is the one the game
                // applies last.
                Me.SendData(writer, SendDataOptions.ReliableInOrder);
            }

            /// <summary>As MultiGameplayScreen.UpdateLocalGamer: a red craft of type 2, in game, radius 1.</summary>
            public void SendPlayer(Vector3 position, bool tagged, int score)
            {
                // The type tag comes first; the remaining fields follow in the order PlayerPacket
                // reads them back, and the name is written last.
                writer.Write((int)MultiGameplayScreen.PacketTypes.PlayerData);
                writer.Write(position);
                writer.Write(Vector3.Forward);
                writer.Write(Quaternion.Identity);
                writer.Write(0f);
                writer.Write(Color.Red);
                writer.Write(2);
                writer.Write(tagged);
                writer.Write(true);
                writer.Write(1f);
                writer.Write(position);
                writer.Write(score);
                writer.Write(Name);
                Me.SendData(writer, SendDataOptions.None);
            }

            /// <summary>The last lobby packet (world, level, game type) waiting; the others are dropped.</summary>
            public int[] Lobby()
            {
                // Stays null when no 12-byte packet is waiting.
                int[] last = null;
                NetworkGamer sender;
                // Drains every waiting packet, so the next call only sees what was sent after this
                // one.
                while (Me.IsDataAvailable)
                {
                    // Each ReceiveData consumes a packet whether or not it is read; longer packets
                    // are dropped here unread.
                    if (Me.ReceiveData(reader, out sender) == 12)
                        last = new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() };
                }
                return last;
            }

            /// <summary>The last PlayerData packet waiting; the others are dropped.</summary>
            public PlayerPacket Player()
            {
                // Stays null when no PlayerData packet is waiting.
                PlayerPacket last = null;
                NetworkGamer sender;
                while (Me.IsDataAvailable)
                {
                    // The && makes the type tag be read only from packets longer than 12 bytes; a
                    // longer packet with another tag is skipped.
                    if (Me.ReceiveData(reader, out sender) > 12
                        && reader.ReadInt32() == (int)MultiGameplayScreen.PacketTypes.PlayerData)
                        last = new PlayerPacket(reader);
                }
                return last;
            }
        }

        /// <summary>What the tests read of the game's PlayerData packet.</summary>
        sealed class PlayerPacket
        {
            public Vector3 Position;
            public Color Color;
            public int Vehicle;
            public bool Tagged;
            public int Score;

            /// <summary>Reads the packet after its type, in MultiGameplayScreen.ReadIncomingPackets' order.</summary>
            public PlayerPacket(PacketReader r)
            {
                Position = r.ReadVector3();
                // The fields the tests do not check are still read, so the ones after them stay in
                // step with the layout; the trailing name is left unread.
                r.ReadVector3();
                r.ReadQuaternion();
                r.ReadSingle();
                Color = r.ReadColor();
                Vehicle = r.ReadInt32();
                Tagged = r.ReadBoolean();
                r.ReadBoolean();
                r.ReadSingle();
                r.ReadVector3();
                Score = r.ReadInt32();
            }
        }

        /// <summary>Where the rival's craft sits when it should touch nothing.</summary>
        static readonly Vector3 Far = new Vector3(-1000, 0, -1000);

        /// <summary>The lobby's names of worlds 1 to 6.</summary>
        static readonly string[] LobbyWorlds = { null, "Woodlands", "Swamplands", "Snowlands", "Island Volcano", "GiantLand", "Nuclear Wasteland" };

        /// <summary>The game's gamertag (signed in on PlayerIndex.One by Player Match).</summary>
        static string Me
        {
            // Null until Player Match has signed the game's gamer in, so this only works after
            // OpenSessionMenu.
            get { return Gamer.SignedInGamers[PlayerIndex.One].Gamertag; }
        }

        static NetworkSession GameSession(GameDriver game)
        {
            // Null once the game has left its session; the cleanup test asserts exactly that.
            return (NetworkSession)game.Game.Services.GetService(typeof(NetworkSession));
        }

        static object Field(object screen, string name)
        {
            // Looks up a non-public field, instance or static, by name on the screen's runtime
            // type; a wrong name makes GetField return null and the call throw.
            return screen.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(screen);
        }

        /// <summary>Steps until the screen is on top and has come on.</summary>
        static void Reach<T>(GameDriver game) where T : GameScreen
        {
            game.StepUntil(() => game.Top is T);
            // 30 more frames is half a second at the 60 frames per second the clock tests imply,
            // enough for the screen's transition.
            game.Step(30);
        }

        /// <summary>Player Match signs in to Live on the first press and opens the session menu on the next.</summary>
        static void OpenSessionMenu(GameDriver game)
        {
            // Down moves to Player Match, the first Enter signs in, and the second opens the
            // session menu.
            game.Press(Keys.Down, Keys.Enter, Keys.Enter);
            Assert.IsType<CreateOrFindSessionScreen>(game.Top);
        }

        /// <summary>The game creates a session and the rival joins it, or the rival hosts and the game finds and joins it.</summary>
        static void MeetInTheLobby(GameDriver game, Rival rival, bool gameHosts)
        {
            OpenSessionMenu(game);
            if (gameHosts)
            {
                // Enter on the first entry creates the session, and only then can the rival find
                // it.
                game.Press(Keys.Enter);
                rival.Join();
            }
            else
            {
                // The rival must host first: Down and Enter search, and the last Enter joins the
                // first session listed.
                rival.Host();
                game.Press(Keys.Down, Keys.Enter, Keys.Enter);
            }
            Reach<LobbyScreen>(game);
            // Lets the rival's session take in the game's join or hosting, so its gamer lists are
            // current.
            rival.Session.Update();
        }

        /// <summary>The game readies up (it must have a colour), then the rival; the host starts the match.
        /// The rival's first packet ends the game's wait for it.</summary>
        static MultiGameplayScreen StartMatch(GameDriver game, Rival rival)
        {
            game.Press(Keys.Enter);
            rival.Me.IsReady = true;
            Assert.True(rival.Session.IsEveryoneReady);
            // Only the host may start; when the game hosts, the game's lobby starts the match once
            // it sees both gamers ready.
            if (rival.Session.IsHost)
                rival.Session.StartGame();
            Reach<MultiGameplayScreen>(game);
            // A packet from far away ends the game's wait without touching the game's craft.
            rival.SendPlayer(Far, false, 0);
            game.Step(60);
            Assert.False(game.Shows("Waiting for Player"));
            return (MultiGameplayScreen)game.Top;
        }

        [Fact]
        public void TheGameHostsASessionThatTheOtherConsoleFindsAndJoins()
        {
            using (GameDriver game = new GameDriver(true))
            {
                OpenSessionMenu(game);
                game.Press(Keys.Enter);
                Reach<LobbyScreen>(game);
                Assert.True(game.Shows(Me + " (host) - Press A to Ready"));

                Rival rival = new Rival();
                rival.Join();
                // A few frames let the game's session and lobby pick up the new gamer.
                game.Step(5);
                Assert.False(rival.Session.IsHost);
                Assert.Equal(Me, rival.Session.Host.Gamertag);
                Assert.True(game.Shows(Rival.Name + " - Isn't ready yet!"));
            }
        }

        [Fact]
        public void PlayerMatchAsksForAStorageDeviceAgainWhenTheChosenOneWasRemoved()
        {
            using (GameDriver game = new GameDriver(true))
            {
                OpenSessionMenu(game);
                // The session menu's chosen storage device, read before leaving so it can be
                // marked removed afterwards.
                StorageDevice chosen = (StorageDevice)Field(game.Top, "sDevice");
                game.Press(Keys.Escape);
                chosen.Removed = true;
                // Already signed in, one Enter reopens the session menu, which must come with a
                // connected device again and not with the removed one.
                game.Press(Keys.Enter);
                Assert.IsType<CreateOrFindSessionScreen>(game.Top);
                Assert.True(((StorageDevice)Field(game.Top, "sDevice")).IsConnected);
            }
        }

        [Fact]
        public void TheGameFindsAndJoinsTheOtherConsolesSession()
        {
            using (GameDriver game = new GameDriver(true))
            {
                OpenSessionMenu(game);
                game.Press(Keys.Down, Keys.Enter);
                // The first search runs before the rival hosts, so it finds nothing; Enter closes
                // the notice.
                Assert.True(game.Shows("No sessions found."));
                game.Press(Keys.Enter);

                Rival rival = new Rival();
                rival.Host();
                // Searching again now lists the rival's session, selected, with one of two places
                // taken.
                game.Press(Keys.Enter);
                Assert.Contains(Rival.Name + " (1/2)  [Yellow]", game.Lines);
                game.Press(Keys.Enter);
                Reach<LobbyScreen>(game);
                Assert.True(game.Shows(Me + " - Press A to Ready"));
                Assert.True(game.Shows(Rival.Name + " (host) - Isn't ready yet!"));
                rival.Session.Update();
                Assert.Equal(Me, rival.Session.RemoteGamers.Single().Gamertag);
            }
        }

        [Fact]
        public void TheHostsLobbyChoicesReachTheOtherSideAndTheMatchStartsWithThem()
        {
            using (GameDriver game = new GameDriver(true))
            {
                Rival rival = new Rival();
                MeetInTheLobby(game, rival, true);

                // Readying without a colour is refused with a notice, and the game stays unready.
                game.Press(Keys.Enter);
                Assert.IsType<MessageBoxScreen>(game.Top);
                Assert.True(game.Shows(Resources.NotSelected.Split('\n')[0]));
                game.Press(Keys.Enter);
                Assert.False(rival.Session.Host.IsReady);

                // Drains the lobby packets sent so far, so the next read reflects only these
                // presses.
                int world = rival.Lobby()[0];
                game.Press(Keys.E, Keys.Q, Keys.X, Keys.X, Keys.X, Keys.Y, Keys.Y);
                int[] lobby = rival.Lobby();
                // The presses move the world one step forward, wrapping after six: world 3 becomes
                // 4, and world 6 becomes 6 % 6 + 1 = 1.
                Assert.Equal(world % 6 + 1, lobby[0]);
                Assert.Equal(2, lobby[2]);

                MultiGameplayScreen match = StartMatch(game, rival);
                Assert.Equal(NetworkSessionState.Playing, rival.Session.SessionState);
                PlayerPacket craft = rival.Player();
                Assert.Equal(Color.Yellow, craft.Color);
                Assert.Equal(3, craft.Vehicle);
                // The match plays the world and level last sent from the lobby.
                Assert.Equal(lobby[0], Field(match, "currentWorld"));
                Assert.Equal(lobby[1], Field(match, "currentLevel"));
                Assert.True(game.Shows("Collect Points!"));
            }
        }

        [Fact]
        public void ALobbyHostedAfterAnotherInTheSameRunSendsTheWorldItPlays()
        {
            using (GameDriver game = new GameDriver(true))
            {
                Rival rival = new Rival();
                MeetInTheLobby(game, rival, true);
                game.Press(Keys.E, Keys.Escape);
                Reach<MainMenuScreen>(game);

                // Signed in already: the second press creates the session.
                rival = new Rival();
                game.Press(Keys.Down, Keys.Enter, Keys.Enter);
                rival.Join();
                Reach<LobbyScreen>(game);
                // The world this second lobby sends, which must be the one the new match plays.
                int world = rival.Lobby()[0];
                game.Press(Keys.X);
                Assert.Equal(world, Field(StartMatch(game, rival), "currentWorld"));
            }
        }

        [Fact]
        public void TheJoinedSideShowsTheHostsWorldAndPlaysTheHostsWorldLevelAndGameType()
        {
            using (GameDriver game = new GameDriver(true))
            {
                Rival rival = new Rival();
                MeetInTheLobby(game, rival, false);
                // World 5 is GiantLand in LobbyWorlds; the joined side shows what the host sends.
                rival.SendLobby(5, 10, 3);
                game.Step(5);
                Assert.True(game.Shows("GiantLand"));
                // World presses on the joined side leave the host's world on screen.
                game.Press(Keys.E, Keys.Q);
                Assert.True(game.Shows("GiantLand"));
                rival.SendLobby(3, 10, 3);
                game.Step(5);
                Assert.True(game.Shows("Snowlands"));

                game.Press(Keys.X);
                MultiGameplayScreen match = StartMatch(game, rival);
                Assert.Equal(3, Field(match, "currentWorld"));
                Assert.Equal(10, Field(match, "currentLevel"));
                // Every value the match plays comes from the host's last lobby packet: world 3,
                // level 10, game type 3.
                Assert.Equal(3, Field(match, "gameType"));
            }
        }

        [Fact]
        public void PositionsAndScoresCrossInTheGamesPackets()
        {
            using (GameDriver game = new GameDriver(true))
            {
                Rival rival = new Rival();
                MeetInTheLobby(game, rival, true);
                game.Press(Keys.X);
                MultiGameplayScreen match = StartMatch(game, rival);
                NetworkSession session = GameSession(game);

                Vector3 there = new Vector3(100, 5, 120);
                rival.SendPlayer(there, false, 300);
                game.Step(2);
                // Two frames are enough for the rival's packet to move the WaterCraft kept in the
                // remote gamer's Tag.
                Assert.Equal(there, ((WaterCraft)session.RemoteGamers[0].Tag).Position);
                Assert.Contains(Rival.Name + ":   [WhiteSmoke]", game.Lines);
                Assert.Contains("300  [Yellow]", game.Lines);

                // Player drains the queue first, so start is the latest position the game has
                // sent.
                Vector3 start = rival.Player().Position;
                // Enter accelerates the craft; holding it for 30 frames moves it, and the next
                // packet must carry exactly the craft's new position.
                InputDevice.Hold(Keys.Enter);
                game.Step(30);
                InputDevice.Release(Keys.Enter);
                WaterCraft mine = (WaterCraft)session.LocalGamers[0].Tag;
                Vector3 moved = rival.Player().Position;
                Assert.NotEqual(start, moved);
                Assert.Equal(mine.Position, moved);

                // A yellow ball under the craft: its points reach the other side in the next packet.
                ((BouncingPowerup[])Field(match, "yellowBalls"))[0].StartPosition = mine.Position;
                game.Step(1);
                int score = ((Player)Field(match, "playerOne")).CurrentScore;
                Assert.True(score >= 20);
                // One more frame sends a packet carrying the new score.
                game.Step(1);
                Assert.Equal(score, rival.Player().Score);
            }
        }

        [Fact]
        public void InTagTheTagPassesOnContactOnceTheFiveSecondGraceIsOver()
        {
            using (GameDriver game = new GameDriver(true))
            {
                Rival rival = new Rival();
                MeetInTheLobby(game, rival, true);
                // The key sequence picks tag; since the rival's packets never claim IT, the game's
                // craft is the one tagged.
                game.Press(Keys.Q, Keys.Q, Keys.X);
                StartMatch(game, rival);
                // The rival is not IT, so the host is.
                Assert.True(rival.Player().Tagged);
                Assert.True(game.Shows("You're IT! Get the other Player!"));

                // The rival runs into the game's craft within the grace: the game stays IT.
                WaterCraft mine = (WaterCraft)GameSession(game).LocalGamers[0].Tag;
                // Contact right at the start falls inside the grace, so the game stays IT.
                rival.SendPlayer(mine.Position, false, 0);
                game.Step(2);
                Assert.True(rival.Player().Tagged);

                // After it, the game is no longer IT.
                game.Step(300);
                rival.SendPlayer(mine.Position, false, 0);
                game.Step(2);
                Assert.False(rival.Player().Tagged);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GameOverShowsBothScoresAndTheWinnerAndTheHostReturnsBothToTheLobby(bool gameHosts)
        {
            using (GameDriver game = new GameDriver(true))
            {
                Rival rival = new Rival();
                MeetInTheLobby(game, rival, gameHosts);
                if (!gameHosts)
                    rival.SendLobby(4, 10, 1);
                game.Press(Keys.X);
                MultiGameplayScreen match = StartMatch(game, rival);

                // A score of 5000 from the rival ends the match, and the rival is named as the
                // winner.
                rival.SendPlayer(Far, false, 5000);
                Reach<GameOverScreen>(game);
                // The game's own score on the game over screen must match the score in its last
                // packet.
                Assert.True(game.Shows(Me + ": " + rival.Player().Score));
                Assert.True(game.Shows(Rival.Name + ": 5000 (Winner!)"));

                // Up wraps to the last entry, which differs by role: the host returns both sides
                // to the lobby, and the joined side can only wait.
                game.Press(Keys.Up);
                if (gameHosts)
                {
                    Assert.Contains("Return to Lobby  [Yellow]", game.Lines);
                    game.Press(Keys.Enter);
                }
                else
                {
                    Assert.Contains("Waiting for Host to Return Players to Lobby  [Yellow]", game.Lines);
                    // On the joined side Enter does nothing; only the rival ending the game brings
                    // it back to the lobby.
                    game.Press(Keys.Enter);
                    Assert.IsType<GameOverScreen>(game.Top);
                    rival.Session.EndGame();
                }
                Reach<LobbyScreen>(game);
                Assert.Equal(NetworkSessionState.Lobby, rival.Session.SessionState);
                Assert.True(game.Shows(Me + (gameHosts ? " (host)" : "") + " - Press A to Ready"));
                // The new lobby shows the world just played, before the host sends anything.
                Assert.True(game.Shows(LobbyWorlds[(int)Field(match, "currentWorld")]));
            }
        }

        [Fact]
        public void CancelInTheLobbyFirstWithdrawsReadinessThenLeavesForTheMainMenu()
        {
            using (GameDriver game = new GameDriver(true))
            {
                Rival rival = new Rival();
                MeetInTheLobby(game, rival, false);
                NetworkGamer gameGamer = rival.Session.RemoteGamers.Single();
                // X supplies the colour the game needs before Enter can ready it.
                game.Press(Keys.X, Keys.Enter);
                Assert.True(gameGamer.IsReady);

                // The first Escape only withdraws readiness, and the lobby stays on top.
                game.Press(Keys.Escape);
                Assert.False(gameGamer.IsReady);
                Assert.IsType<LobbyScreen>(game.Top);

                // The second Escape leaves the session; after an update the rival sees no remote
                // gamers, and the game has unregistered its session.
                game.Press(Keys.Escape);
                Reach<MainMenuScreen>(game);
                rival.Session.Update();
                Assert.Empty(rival.Session.RemoteGamers);
                Assert.Null(GameSession(game));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheHostLeavingEndsTheOtherSidesSession(bool inMatch)
        {
            using (GameDriver game = new GameDriver(true))
            {
                Rival rival = new Rival();
                MeetInTheLobby(game, rival, false);
                if (inMatch)
                {
                    game.Press(Keys.X);
                    StartMatch(game, rival);
                }
                NetworkSession session = GameSession(game);

                // Console output is captured so the reason the match prints for ending can be
                // checked afterwards.
                TextWriter console = Console.Out;
                StringWriter printed = new StringWriter();
                Console.SetOut(printed);
                // The teardown touches no null reference, not even in a swallowed exception.
                int nullReferences = 0;
                // FirstChanceException fires even for exceptions that are caught later, so a
                // NullReferenceException swallowed during teardown is still counted.
                EventHandler<FirstChanceExceptionEventArgs> count = delegate(object sender, FirstChanceExceptionEventArgs e)
                {
                    if (e.Exception is NullReferenceException)
                        nullReferences++;
                };
                AppDomain.CurrentDomain.FirstChanceException += count;
                try
                {
                    // Disposing the rival's session is the host leaving; the game must notice this
                    // by itself and go back to the main menu.
                    rival.Session.Dispose();
                    Reach<MainMenuScreen>(game);
                }
                finally
                {
                    // Restored in finally so the handler and the console redirect never outlive
                    // this test, even when Reach fails.
                    AppDomain.CurrentDomain.FirstChanceException -= count;
                    Console.SetOut(console);
                }
                Assert.Equal(0, nullReferences);
                // The game disposes its own session once the host has gone.
                Assert.True(session.IsDisposed);
                if (inMatch)
                {
                    // The match tells why it ended.
                    Assert.Contains("Network Session Ended" + Environment.NewLine + "HostEndedSession", printed.ToString());
                }
            }
        }
    }
}
