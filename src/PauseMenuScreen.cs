#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// The pause menu comes up over the top of the game, giving the player options to resume or
    /// quit. During a network session the host can also return everyone to the lobby, and any
    /// player can end or leave the session.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        #region Fields

        NetworkSession networkSession;
        StorageDevice sDevice;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents. networkSession is null offline; sDevice is
        /// handed to the main menu when the player quits.
        /// </summary>
        public PauseMenuScreen(NetworkSession networkSession, StorageDevice stDevice)
            : base("Paused")
        {
            this.networkSession = networkSession;
            sDevice = stDevice;

            // The game stays drawn, darkened, under the menu.
            IsPopup = true;

            MenuEntry resumeGameMenuEntry = new MenuEntry("Resume Game");
            resumeGameMenuEntry.Selected += OnCancel;
            MenuEntries.Add(resumeGameMenuEntry);

            if (networkSession == null)
            {
                // Offline there is only the way back to the main menu.
                MenuEntry quitGameMenuEntry = new MenuEntry("Quit Game");
                quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
                MenuEntries.Add(quitGameMenuEntry);
            }
            else
            {
                // Only the host can end a match that is under way; the gameplay screen then
                // loads the lobby for everyone.
                if (networkSession.IsHost && networkSession.SessionState == NetworkSessionState.Playing)
                {
                    MenuEntry returnToLobbyMenuEntry = new MenuEntry("Return to Lobby");
                    returnToLobbyMenuEntry.Selected += ReturnToLobbyMenuEntrySelected;
                    MenuEntries.Add(returnToLobbyMenuEntry);
                }

                // The host leaving ends the session for everyone.
                MenuEntry leaveSessionMenuEntry;

                if (networkSession.IsHost)
                    leaveSessionMenuEntry = new MenuEntry("End Session");
                else
                    leaveSessionMenuEntry = new MenuEntry("Leave Session");

                leaveSessionMenuEntry.Selected += LeaveSessionMenuEntrySelected;
                MenuEntries.Add(leaveSessionMenuEntry);
            }
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen("Are you sure you want to quit this game?");

            // Cancelling the box returns to the pause menu.
            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure you want to quit"
        /// message box. The loading screen takes the game off and brings back the main menu.
        /// </summary>
        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen(sDevice));
        }


        /// <summary>
        /// Event handler for when the host selects the Return to Lobby menu entry.
        /// </summary>
        void ReturnToLobbyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            networkSession.EndGame();
        }


        /// <summary>
        /// Event handler for when the End / Leave Session menu entry is selected.
        /// </summary>
        void LeaveSessionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            NetworkSessionComponent.LeaveSession(ScreenManager, e.PlayerIndex);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Darkens the game behind the menu, then draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);
        }

        #endregion
    }
}
