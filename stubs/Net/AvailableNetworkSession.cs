// Stand-in for XNA Game Studio 3.1's AvailableNetworkSession and AvailableNetworkSessionCollection
// (Microsoft.Xna.Framework.Net). A session found by NetworkSession.Find, with the counts as they were
// then. Leaves out the session properties, quality of service and private slots.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>A session that can be joined.</summary>
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(NetworkSession.SessionData data, List<SignedInGamer> localGamers)
        {
            Data = data;
            LocalGamers = localGamers;
            HostGamertag = data.Host == null ? string.Empty : data.Host.Gamertag;
            CurrentGamerCount = data.Gamers.Count;
            OpenPublicGamerSlots = Math.Max(0, data.MaxGamers - data.PrivateGamerSlots - data.Gamers.Count);
        }

        /// <summary>The session's shared state.</summary>
        internal NetworkSession.SessionData Data { get; private set; }

        /// <summary>The gamers given to Find, who join with NetworkSession.Join.</summary>
        internal List<SignedInGamer> LocalGamers { get; private set; }

        public string HostGamertag { get; private set; }

        public int CurrentGamerCount { get; private set; }

        public int OpenPublicGamerSlots { get; private set; }
    }

    /// <summary>The sessions NetworkSession.Find returned.</summary>
    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }
}
