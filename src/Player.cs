using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace RadRiverRun
{
    /// <summary>
    /// Behaviour and state for a single player.
    /// </summary>
    public class Player
    {
        #region props
        /// <summary>
        /// A new Player keeps every field at its type default until Reset runs, so Color starts as
        /// all-zero rather than white.
        /// </summary>
        private Color color;
        /// <summary>
        /// Gets or sets the color of the player.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        private string playerName;
        /// <summary>
        /// Gets or sets the name of the player.
        /// </summary>
        public string PlayerName
        {
            get { return playerName; }
            set { playerName = value; }
        }

        /// <summary>
        /// Reset never touches VehicleType or Position, so both survive a reset.
        /// </summary>
        private int vehicleType;
        /// <summary>
        /// Gets or sets the type of the current player's vehicle.
        /// </summary>
        public int VehicleType
        {
            get { return vehicleType; }
            set { vehicleType = value; }
        }

        private Vector3 position;
        /// <summary>
        /// Gets or sets the position of this player's vehicle.
        /// </summary>
        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        private int currentScore;
        /// <summary>
        /// Gets or sets current score for this player.
        /// </summary>
        public int CurrentScore
        {
            get { return currentScore; }
            set { currentScore = value; }
        }

        private GamerProfile profile;
        public GamerProfile Profile
        {
            get { return profile; }
            set { profile = value; }
        }

        private Texture2D gamerPicture;
        public Texture2D GamerPicture
        {
            get { return gamerPicture; }
            set { gamerPicture = value; }
        }
        #endregion

        /// <summary>
        /// The constructor does not call Reset; callers that need the white color or cleared score
        /// must call Reset themselves.
        /// </summary>
        public Player()
        {
        }

        /// <summary>
        /// Resets this player to its initial state.
        /// </summary>
        public void Reset()
        {
            // A reset player keeps its vehicle choice and last position and loses only name,
            // score, color, profile and picture.
            Color = Color.White;
            PlayerName = null;
            CurrentScore = 0;
            Profile = null;
            GamerPicture = null;
        }

    }
}
