#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// Shows floating messages on top of the screens for a few seconds each. The loading screen's
    /// worker thread calls Update and Draw too, so the list is locked.
    /// </summary>
    class MessageDisplayComponent : DrawableGameComponent, IMessageDisplay
    {
        #region Fields

        /// <summary>
        /// How long each message stays on screen.
        /// </summary>
        static readonly TimeSpan showTime = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Where a message goes when ShowMessage is given no position.
        /// </summary>
        static readonly Vector2 defaultPosition = new Vector2(100, 620);

        SpriteBatch spriteBatch;
        SpriteFont font;

        List<Message> messages = new List<Message>();

        /// <summary>
        /// One message, its position and how long it has been shown.
        /// </summary>
        class Message
        {
            public string Text;
            public Vector2 Position;
            public TimeSpan Age;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MessageDisplayComponent(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Loads the font and creates the sprite batch.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("Fonts\\menufont");
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Ages the messages and drops those shown long enough.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            lock (messages)
            {
                for (int i = messages.Count - 1; i >= 0; i--)
                {
                    messages[i].Age += gameTime.ElapsedGameTime;

                    if (messages[i].Age >= showTime)
                        messages.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws the current messages.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            lock (messages)
            {
                if (messages.Count == 0)
                    return;

                spriteBatch.Begin();

                foreach (Message message in messages)
                {
                    spriteBatch.DrawString(font, message.Text, message.Position, Color.White);
                }

                spriteBatch.End();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows a message for a set amount of time. A leading Vector2 parameter is the position;
        /// without one the message goes to a fixed place near the bottom left.
        /// </summary>
        public void ShowMessage(string message, params object[] parameters)
        {
            Message newMessage = new Message();
            newMessage.Text = message;
            newMessage.Position = defaultPosition;

            if (parameters.Length > 0 && parameters[0] is Vector2)
                newMessage.Position = (Vector2)parameters[0];

            lock (messages)
            {
                messages.Add(newMessage);
            }
        }

        #endregion
    }
}
