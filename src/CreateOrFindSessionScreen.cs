#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// This menu screen lets the player create a new network session, or search for existing
    /// sessions to join. The same class lists the sessions found, one entry each. Sessions are
    /// for two players with one local gamer, the controlling player. Once a session is created
    /// or joined, the loading screen brings up the lobby.
    /// </summary>
    class CreateOrFindSessionScreen : MenuScreen
    {
        #region Fields

        NetworkSessionType sessionType;
        StorageDevice sDevice;

        /// <summary>
        /// The sessions listed; null on the create / find menu.
        /// </summary>
        AvailableNetworkSessionCollection availableSessions;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor fills in the create / find menu. sDevice is handed on to the lobby.
        /// </summary>
        public CreateOrFindSessionScreen(NetworkSessionType sessionType, StorageDevice stDevice)
            : base(Resources.PlayerMatchM)
        {
            this.sessionType = sessionType;
            sDevice = stDevice;

            MenuEntry createSessionMenuEntry = new MenuEntry("Create Session");
            MenuEntry findSessionsMenuEntry = new MenuEntry("Find Sessions");
            MenuEntry backMenuEntry = new MenuEntry("Back");

            createSessionMenuEntry.Selected += CreateSessionMenuEntrySelected;
            findSessionsMenuEntry.Selected += FindSessionsMenuEntrySelected;
            backMenuEntry.Selected += OnCancel;

            MenuEntries.Add(createSessionMenuEntry);
            MenuEntries.Add(findSessionsMenuEntry);
            MenuEntries.Add(backMenuEntry);
        }


        /// <summary>
        /// Constructor fills in the list of sessions found: selecting one joins it.
        /// </summary>
        CreateOrFindSessionScreen(NetworkSessionType sessionType, StorageDevice stDevice,
                                  AvailableNetworkSessionCollection availableSessions)
            : base("Available Sessions")
        {
            this.sessionType = sessionType;
            sDevice = stDevice;
            this.availableSessions = availableSessions;

            foreach (AvailableNetworkSession availableSession in availableSessions)
            {
                // A copy per entry, so that each handler joins its own session.
                AvailableNetworkSession session = availableSession;

                MenuEntry sessionMenuEntry = new MenuEntry(session.HostGamertag + " (" +
                    session.CurrentGamerCount + "/" +
                    (session.CurrentGamerCount + session.OpenPublicGamerSlots) + ")");

                sessionMenuEntry.Selected += delegate(object sender, PlayerIndexEventArgs e)
                {
                    JoinSession(session);
                };

                MenuEntries.Add(sessionMenuEntry);
            }

            MenuEntry backMenuEntry = new MenuEntry("Back");
            backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(backMenuEntry);
        }


        /// <summary>
        /// Releases the list of sessions found, once the screen is gone.
        /// </summary>
        public override void UnloadContent()
        {
            if (availableSessions != null)
                availableSessions.Dispose();

            base.UnloadContent();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Create Session menu entry is selected: hosts a session
        /// for two players.
        /// </summary>
        void CreateSessionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            try
            {
                SignedInGamer gamer = Gamer.SignedInGamers[ControllingPlayer.Value];

                NetworkSession networkSession = NetworkSession.Create(sessionType,
                    new SignedInGamer[] { gamer }, 2, 0, null);

                SessionReady(networkSession);
            }
            catch (Exception exception)
            {
                ScreenManager.AddScreen(new MessageBoxScreen(exception.Message, false), ControllingPlayer);
            }
        }


        /// <summary>
        /// Event handler for when the Find Sessions menu entry is selected: lists the sessions
        /// found, or says that there are none.
        /// </summary>
        void FindSessionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            try
            {
                SignedInGamer gamer = Gamer.SignedInGamers[ControllingPlayer.Value];

                AvailableNetworkSessionCollection sessions = NetworkSession.Find(sessionType,
                    new SignedInGamer[] { gamer }, null);

                if (sessions.Count == 0)
                {
                    sessions.Dispose();

                    ScreenManager.AddScreen(new MessageBoxScreen("No sessions found.", false), ControllingPlayer);
                }
                else
                {
                    ScreenManager.AddScreen(new CreateOrFindSessionScreen(sessionType, sDevice, sessions), ControllingPlayer);
                }
            }
            catch (Exception exception)
            {
                ScreenManager.AddScreen(new MessageBoxScreen(exception.Message, false), ControllingPlayer);
            }
        }


        /// <summary>
        /// Joins the session picked from the list, with the gamer that searched for it.
        /// </summary>
        void JoinSession(AvailableNetworkSession availableSession)
        {
            try
            {
                NetworkSession networkSession = NetworkSession.Join(availableSession);

                SessionReady(networkSession);
            }
            catch (Exception exception)
            {
                ScreenManager.AddScreen(new MessageBoxScreen(exception.Message, false), ControllingPlayer);
            }
        }


        /// <summary>
        /// Registers the created or joined session and brings up the lobby.
        /// </summary>
        void SessionReady(NetworkSession networkSession)
        {
            NetworkSessionComponent.Create(ScreenManager, networkSession);

            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(),
                               new LobbyScreen(null, networkSession, sDevice));
        }

        #endregion
    }
}
