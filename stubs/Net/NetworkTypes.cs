// Stand-in for XNA Game Studio 3.1's small networking types (Microsoft.Xna.Framework.Net): the enums,
// the event arguments, NetworkSessionProperties and NetworkException. Only the values the game uses.
using System;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>Kinds of session.</summary>
    public enum NetworkSessionType
    {
        PlayerMatch,
    }

    /// <summary>Where a session is in its life.</summary>
    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended,
    }

    /// <summary>Why a session ended.</summary>
    public enum NetworkSessionEndReason
    {
        HostEndedSession,
    }

    /// <summary>How a packet is delivered; the stand-in delivers every packet in order.</summary>
    public enum SendDataOptions
    {
        None = 0,
        ReliableInOrder = 3,
    }

    /// <summary>Search and session properties; the stand-in ignores them.</summary>
    public class NetworkSessionProperties
    {
    }

    /// <summary>A session could not be created or joined.</summary>
    public class NetworkException : Exception
    {
        public NetworkException(string message)
            : base(message)
        {
        }
    }

    /// <summary>Arguments of NetworkSession.GamerJoined.</summary>
    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>Arguments of NetworkSession.GamerLeft.</summary>
    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>Arguments of NetworkSession.SessionEnded.</summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }
}
