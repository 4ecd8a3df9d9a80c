// Stand-in for XNA Game Studio 3.1's GameTime (Microsoft.Xna.Framework).
// Only the four-TimeSpan constructor and the times the game reads; leaves out ElapsedRealTime's getter
// and IsRunningSlowly.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>The game and real clocks handed to Update and Draw.</summary>
    public class GameTime
    {
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; private set; }

        public TimeSpan TotalGameTime { get; private set; }

        public TimeSpan ElapsedGameTime { get; private set; }
    }
}
