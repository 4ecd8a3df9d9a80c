#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// Makes sure the controlling player has a profile signed in to Live before a networked
    /// game. It raises ProfileSignedIn once that is so, and closes itself. It draws nothing: the
    /// menu stays shown under it while the Guide asks for a profile.
    /// </summary>
    class ProfileSignInScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Set once the Guide has been asked to sign a profile in, so it is asked only once.
        /// </summary>
        bool haveShownGuide;

        #endregion

        #region Events

        /// <summary>
        /// Raised once the controlling player is signed in to Live.
        /// </summary>
        public event EventHandler<EventArgs> ProfileSignedIn;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor. Player Match is the only session type, and it always needs Live, so the
        /// type is not kept.
        /// </summary>
        public ProfileSignInScreen(NetworkSessionType sessionType)
        {
            IsPopup = true;
        }

        #endregion

        #region Update

        /// <summary>
        /// Checks the controlling player's profile: signed in to Live raises the event and
        /// closes the screen; otherwise the Guide is shown once, and the screen closes when the
        /// Guide is gone without a profile.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!IsExiting)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[ControllingPlayer.Value];

                if (gamer != null && gamer.IsSignedInToLive)
                {
                    ExitScreen();

                    if (ProfileSignedIn != null)
                        ProfileSignedIn(this, EventArgs.Empty);
                }
                else if (!haveShownGuide)
                {
                    Guide.ShowSignIn(1, true);
                    haveShownGuide = true;
                }
                else if (!Guide.IsVisible)
                {
                    // The Guide closed without a Live profile.
                    ExitScreen();
                }
            }
        }

        #endregion
    }
}
