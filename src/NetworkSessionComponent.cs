#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// Registers the current network session as a game service, so that the loading screen can
    /// keep it updated while a slow load runs, and leaves it again. The lobby and gameplay
    /// screens update the session and handle its events themselves.
    /// </summary>
    static class NetworkSessionComponent
    {
        #region Methods

        /// <summary>
        /// Registers the session as the NetworkSession service, in place of any earlier one:
        /// sessions that ended were disposed without being unregistered.
        /// </summary>
        public static void Create(ScreenManager screenManager, NetworkSession networkSession)
        {
            screenManager.Game.Services.RemoveService(typeof(NetworkSession));
            screenManager.Game.Services.AddService(typeof(NetworkSession), networkSession);
        }


        /// <summary>
        /// Leaves the whole network session: disposes it, unregisters it and goes back to the
        /// main menu. The host leaving ends the session for everyone.
        /// </summary>
        public static void LeaveSession(ScreenManager screenManager, PlayerIndex playerIndex)
        {
            NetworkSession networkSession = (NetworkSession)screenManager.Game.Services.GetService(typeof(NetworkSession));

            networkSession.Dispose();
            screenManager.Game.Services.RemoveService(typeof(NetworkSession));

            LoadingScreen.Load(screenManager, false, null, new BackgroundScreen(), new MainMenuScreen(null));
        }

        #endregion
    }
}
