// Stand-in for XNA Game Studio 3.1's StorageDevice (Microsoft.Xna.Framework.Storage).
// Connected until a test removes it; a container is a folder under RootPath (~/SavedGames/<program name>
// unless a test sets it). Leaves out free space, device events and the player-specific containers.
using System;
using System.IO;
using System.Reflection;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>A save device: a folder on disk.</summary>
    public sealed class StorageDevice
    {
        /// <summary>The folder that holds the containers.</summary>
        internal static string RootPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "SavedGames",
            Assembly.GetEntryAssembly() == null ? "XnaGame" : Assembly.GetEntryAssembly().GetName().Name);

        internal StorageDevice()
        {
        }

        /// <summary>Set by a test to pull the device out.</summary>
        internal bool Removed;

        public bool IsConnected
        {
            get { return !Removed; }
        }

        /// <summary>The folder RootPath/titleName, created if missing.</summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string path = Path.Combine(RootPath, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }
}
