using Microsoft.Xna.Framework;





namespace RadRiverRun
{
    /// <summary>
    /// Interface to be implemented by classes that want to display floating messages on top of the screen
    /// </summary>
    interface IMessageDisplay : IDrawable, IUpdateable
    {
        /// <summary>
        /// Display a message for a set amount of time
        /// </summary>
        /// <param name="message">The message itself</param>
        /// <param name="parameters">Optional parameters, ordered as follows:
        /// Vector2 position: where to draw the message on screen</param>
        void ShowMessage(string message, params object[] parameters);
    }
}
