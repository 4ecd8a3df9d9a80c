#region Using Statements
using System;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// The entry point.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (RadRiverRunGame game = new RadRiverRunGame())
            {
                game.Run();
            }
        }
    }
}
