#region Using Statements
using System;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// The credits page, opened from the main menu in the full game. It shows one picture and
    /// closes on cancel, like the How to Play page.
    /// </summary>
    class CreditScreen : HowToPlayScreen
    {
        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditScreen()
            : base("MenuStuff\\Credits", new string[] { "Credits", "", "B button, Esc = back" })
        {
        }

        #endregion
    }
}
