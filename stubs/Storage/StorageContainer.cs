// Stand-in for XNA Game Studio 3.1's StorageContainer (Microsoft.Xna.Framework.Storage).
// A folder path; Dispose does nothing. Leaves out the device and title-name properties and the
// disposing event.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>An open save folder.</summary>
    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        /// <summary>The folder the game's own files are installed in.</summary>
        public static string TitleLocation
        {
            get { return AppContext.BaseDirectory; }
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
