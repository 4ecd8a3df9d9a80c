// Stand-in for XNA Game Studio 3.1's NetworkSession (Microsoft.Xna.Framework.Net).
// In-process sessions: Create hosts one, Find lists the open ones of this process, Join joins one.
// Each side has its own NetworkSession object over shared state and one NetworkGamer object per gamer.
// Packets reach the other gamers' queues at once; joins, departures and the session's end reach each
// side as events raised in that side's Update. The host leaving ends the session for all. Leaves out
// the other session types, local and system-link play, host migration, join in progress, session
// properties, voice, simulated latency and packet loss, and the game started/ended events.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>One side's view of a network session.</summary>
    public sealed class NetworkSession : IDisposable
    {
        /// <summary>Guards the state every side shares.</summary>
        internal static readonly object Sync = new object();

        private static readonly List<SessionData> sessions = new List<SessionData>();

        private readonly SessionData data;
        private readonly Dictionary<GamerData, NetworkGamer> gamers = new Dictionary<GamerData, NetworkGamer>();
        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        private readonly Queue<PendingEvent> pending = new Queue<PendingEvent>();

        /// <summary>Adds a side with the given local gamers to the session.</summary>
        private NetworkSession(SessionData data, IEnumerable<SignedInGamer> signedInGamers)
        {
            this.data = data;
            AllGamers = new GamerCollection<NetworkGamer>(allGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(remoteGamers);

            foreach (SignedInGamer signedInGamer in signedInGamers)
            {
                GamerData gamer = new GamerData(data, this, signedInGamer);
                data.Gamers.Add(gamer);
                if (data.Host == null)
                {
                    data.Host = gamer;
                }
                foreach (NetworkSession side in data.Sides)
                {
                    side.pending.Enqueue(new PendingEvent(EventKind.GamerJoined, gamer));
                }
            }
            data.Sides.Add(this);
            foreach (GamerData gamer in data.Gamers)
            {
                Show(GamerFor(gamer));
                pending.Enqueue(new PendingEvent(EventKind.GamerJoined, gamer));
            }
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>Every gamer this side knows of, the host first.</summary>
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        /// <summary>This side's own gamers.</summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        /// <summary>The other sides' gamers this side knows of.</summary>
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public NetworkSessionState SessionState
        {
            get { return data.State; }
        }

        /// <summary>True on the side that created the session.</summary>
        public bool IsHost
        {
            get { return data.HostSide == this; }
        }

        public NetworkGamer Host
        {
            get
            {
                lock (Sync)
                {
                    return data.Host == null ? null : GamerFor(data.Host);
                }
            }
        }

        /// <summary>True when every gamer in the session has said they are ready.</summary>
        public bool IsEveryoneReady
        {
            get
            {
                lock (Sync)
                {
                    foreach (GamerData gamer in data.Gamers)
                    {
                        if (!gamer.IsReady)
                        {
                            return false;
                        }
                    }
                    return data.Gamers.Count > 0;
                }
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>Hosts a new session with the given local gamers, the first of them the host.</summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            lock (Sync)
            {
                SessionData session = new SessionData(sessionType, maxGamers, privateGamerSlots);
                NetworkSession side = new NetworkSession(session, localGamers);
                session.HostSide = side;
                sessions.Add(session);
                return side;
            }
        }

        /// <summary>The sessions of this process that are in the lobby and not full.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
            IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<SignedInGamer> joining = new List<SignedInGamer>(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            lock (Sync)
            {
                foreach (SessionData session in sessions)
                {
                    if (session.Type == sessionType
                        && session.State == NetworkSessionState.Lobby
                        && session.Gamers.Count < session.MaxGamers)
                    {
                        found.Add(new AvailableNetworkSession(session, joining));
                    }
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Joins a session that Find returned, with the gamers given to Find.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            lock (Sync)
            {
                SessionData session = availableSession.Data;
                if (session.State != NetworkSessionState.Lobby
                    || session.Gamers.Count + availableSession.LocalGamers.Count > session.MaxGamers)
                {
                    throw new NetworkException("The session is no longer available to join.");
                }
                return new NetworkSession(session, availableSession.LocalGamers);
            }
        }

        /// <summary>Lobby to Playing.</summary>
        public void StartGame()
        {
            lock (Sync)
            {
                if (data.State == NetworkSessionState.Lobby)
                {
                    data.State = NetworkSessionState.Playing;
                }
            }
        }

        /// <summary>Playing back to Lobby; everyone is not ready again.</summary>
        public void EndGame()
        {
            lock (Sync)
            {
                if (data.State == NetworkSessionState.Playing)
                {
                    data.State = NetworkSessionState.Lobby;
                    foreach (GamerData gamer in data.Gamers)
                    {
                        gamer.IsReady = false;
                    }
                }
            }
        }

        /// <summary>Raises this side's pending GamerJoined, GamerLeft and SessionEnded events, in order;
        /// stops when a handler disposes the session.</summary>
        public void Update()
        {
            while (true)
            {
                PendingEvent next;
                NetworkGamer gamer = null;
                lock (Sync)
                {
                    if (IsDisposed || pending.Count == 0)
                    {
                        return;
                    }
                    next = pending.Dequeue();
                    if (next.Gamer != null)
                    {
                        gamer = GamerFor(next.Gamer);
                        if (next.Kind == EventKind.GamerJoined)
                        {
                            Show(gamer);
                        }
                        else
                        {
                            Hide(gamer);
                        }
                    }
                }
                switch (next.Kind)
                {
                    case EventKind.GamerJoined:
                        if (GamerJoined != null)
                        {
                            GamerJoined(this, new GamerJoinedEventArgs(gamer));
                        }
                        break;
                    case EventKind.GamerLeft:
                        if (GamerLeft != null)
                        {
                            GamerLeft(this, new GamerLeftEventArgs(gamer));
                        }
                        break;
                    default:
                        if (SessionEnded != null)
                        {
                            SessionEnded(this, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession));
                        }
                        break;
                }
            }
        }

        /// <summary>Leaves the session; the host leaving ends it for every side.</summary>
        public void Dispose()
        {
            lock (Sync)
            {
                if (IsDisposed)
                {
                    return;
                }
                IsDisposed = true;
                pending.Clear();
                data.Sides.Remove(this);
                List<GamerData> leaving = data.Gamers.FindAll(delegate(GamerData gamer) { return gamer.Owner == this; });
                foreach (GamerData gamer in leaving)
                {
                    gamer.HasLeft = true;
                    data.Gamers.Remove(gamer);
                }
                if (data.HostSide == this)
                {
                    data.State = NetworkSessionState.Ended;
                    sessions.Remove(data);
                    foreach (NetworkSession side in data.Sides)
                    {
                        side.pending.Enqueue(new PendingEvent(EventKind.SessionEnded, null));
                    }
                }
                else
                {
                    foreach (NetworkSession side in data.Sides)
                    {
                        foreach (GamerData gamer in leaving)
                        {
                            side.pending.Enqueue(new PendingEvent(EventKind.GamerLeft, gamer));
                        }
                    }
                }
            }
        }

        /// <summary>Forgets every session of this process.</summary>
        internal static void ResetAll()
        {
            lock (Sync)
            {
                sessions.Clear();
            }
        }

        /// <summary>This side's object for the gamer, created the first time it is asked for (under Sync).</summary>
        internal NetworkGamer GamerFor(GamerData gamer)
        {
            NetworkGamer view;
            if (!gamers.TryGetValue(gamer, out view))
            {
                view = gamer.Owner == this ? new LocalNetworkGamer(this, gamer) : new NetworkGamer(this, gamer);
                gamers.Add(gamer, view);
            }
            return view;
        }

        private void Show(NetworkGamer gamer)
        {
            if (allGamers.Contains(gamer))
            {
                return;
            }
            allGamers.Add(gamer);
            LocalNetworkGamer local = gamer as LocalNetworkGamer;
            if (local != null)
            {
                localGamers.Add(local);
            }
            else
            {
                remoteGamers.Add(gamer);
            }
        }

        private void Hide(NetworkGamer gamer)
        {
            allGamers.Remove(gamer);
            remoteGamers.Remove(gamer);
            LocalNetworkGamer local = gamer as LocalNetworkGamer;
            if (local != null)
            {
                localGamers.Remove(local);
            }
        }

        /// <summary>The state of one session, shared by its sides.</summary>
        internal sealed class SessionData
        {
            public SessionData(NetworkSessionType type, int maxGamers, int privateGamerSlots)
            {
                Type = type;
                MaxGamers = maxGamers;
                PrivateGamerSlots = privateGamerSlots;
                State = NetworkSessionState.Lobby;
                Gamers = new List<GamerData>();
                Sides = new List<NetworkSession>();
            }

            public NetworkSessionType Type;
            public int MaxGamers;
            public int PrivateGamerSlots;
            public NetworkSessionState State;
            public NetworkSession HostSide;
            public GamerData Host;
            public List<GamerData> Gamers;
            public List<NetworkSession> Sides;
        }

        /// <summary>The state of one gamer, shared by every side; Inbox holds the packets sent to them.</summary>
        internal sealed class GamerData
        {
            public GamerData(SessionData session, NetworkSession owner, SignedInGamer signedInGamer)
            {
                Session = session;
                Owner = owner;
                SignedInGamer = signedInGamer;
                Gamertag = signedInGamer.Gamertag;
                Inbox = new Queue<KeyValuePair<GamerData, byte[]>>();
            }

            public SessionData Session;
            public NetworkSession Owner;
            public SignedInGamer SignedInGamer;
            public string Gamertag;
            public bool IsReady;
            public bool HasLeft;
            public Queue<KeyValuePair<GamerData, byte[]>> Inbox;
        }

        private enum EventKind
        {
            GamerJoined,
            GamerLeft,
            SessionEnded,
        }

        private struct PendingEvent
        {
            public PendingEvent(EventKind kind, GamerData gamer)
            {
                Kind = kind;
                Gamer = gamer;
            }

            public EventKind Kind;
            public GamerData Gamer;
        }
    }
}
