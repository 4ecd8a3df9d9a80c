#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// One line of a MenuScreen. Its text is read on every draw, so it may change while the menu
    /// is open; the Selected event is raised when the player picks it.
    /// </summary>
    public class MenuEntry
    {
        #region Fields

        string text;

        #endregion

        #region Properties

        /// <summary>
        /// The text shown for this entry.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the entry is selected, with the player who selected it.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Raises the Selected event.
        /// </summary>
        internal void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the entry; the selected one is tinted yellow, the others white. The alpha
        /// follows the screen's transition.
        /// </summary>
        internal void Draw(MenuScreen screen, Vector2 position, bool isSelected)
        {
            Color color = isSelected ? Color.Yellow : Color.White;
            color = new Color(color, screen.TransitionAlpha);

            ScreenManager screenManager = screen.ScreenManager;
            screenManager.SpriteBatch.DrawString(screenManager.Font, text, position, color);
        }

        /// <summary>
        /// The height the entry takes up in the menu.
        /// </summary>
        internal int GetHeight(MenuScreen screen)
        {
            return screen.ScreenManager.Font.LineSpacing;
        }

        #endregion
    }
}
