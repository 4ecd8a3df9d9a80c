using System;
using Microsoft.Xna.Framework;

namespace RadRiverRun
{
    /// <summary>
    /// Event arguments carrying the index of the player who triggered the event.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and exposed read-only, so a handler cannot change which
        /// player raised the event.
        /// </summary>
        PlayerIndex playerIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Gets the index of the player who triggered this event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
