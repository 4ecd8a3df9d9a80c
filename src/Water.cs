namespace RadRiverRun
{
    /// <summary>
    /// State of the river's surface. The gameplay screens animate it: the height steps up and
    /// down around the level's base water height, and the two flags say which way it is going.
    /// </summary>
    public class Water
    {
        #region Properties

        private float height;
        /// <summary>
        /// Gets or sets the current height of the water surface.
        /// </summary>
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        private bool isWavingUp;
        /// <summary>
        /// Gets or sets whether the surface is rising.
        /// </summary>
        public bool IsWavingUp
        {
            get { return isWavingUp; }
            set { isWavingUp = value; }
        }

        private bool isWavingDown;
        /// <summary>
        /// Gets or sets whether the surface is sinking.
        /// </summary>
        public bool IsWavingDown
        {
            get { return isWavingDown; }
            set { isWavingDown = value; }
        }

        #endregion
    }
}
