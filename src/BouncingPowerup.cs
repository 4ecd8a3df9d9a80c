using Microsoft.Xna.Framework;

namespace RadRiverRun
{
    /// <summary>
    /// A ball or obstacle floating on the river. It keeps its spot and bobs with the water;
    /// the gameplay screens hide it when it is collected and time its respawn.
    /// </summary>
    public class BouncingPowerup
    {
        #region Properties

        private Vector3 position;
        /// <summary>
        /// Gets the current position: the start spot, at the height of the water.
        /// </summary>
        public Vector3 Position
        {
            get { return position; }
        }

        private Vector3 startPosition;
        /// <summary>
        /// Gets or sets the spot where the powerup was placed.
        /// </summary>
        public Vector3 StartPosition
        {
            get { return startPosition; }
            set { startPosition = value; }
        }

        private float rotation;
        /// <summary>
        /// Gets or sets the angle around the Y axis it is drawn with.
        /// </summary>
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        private bool visible;
        /// <summary>
        /// Gets or sets whether it is shown and can be hit.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        private float respawnTime;
        /// <summary>
        /// Gets or sets the seconds it stays hidden. The screens set it but time the respawn
        /// with their own constants.
        /// </summary>
        public float RespawnTime
        {
            get { return respawnTime; }
            set { respawnTime = value; }
        }

        private float respawningTime;
        /// <summary>
        /// Gets or sets the seconds it has been hidden so far.
        /// </summary>
        public float RespawningTime
        {
            get { return respawningTime; }
            set { respawningTime = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Puts it back on its start spot and shows it.
        /// </summary>
        public void Reset()
        {
            position = startPosition;
            visible = true;
        }

        /// <summary>
        /// Keeps it on its start spot and lets it float at the given water height.
        /// </summary>
        public void Update(float waterHeight)
        {
            position = new Vector3(startPosition.X, waterHeight, startPosition.Z);
        }

        #endregion
    }
}
