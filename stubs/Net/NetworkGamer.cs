// Stand-in for XNA Game Studio 3.1's NetworkGamer and LocalNetworkGamer (Microsoft.Xna.Framework.Net).
// Each side of an in-process session has one object per gamer, created once, so Tag stays put. Voice
// members answer false. Leaves out the machine, the round-trip time, the gamer profile, voice, the
// per-gamer send options beyond the two SendData overloads, and host migration.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>A gamer in a session, as one side of the session sees it.</summary>
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, NetworkSession.GamerData data)
            : base(data.Gamertag)
        {
            Session = session;
            Data = data;
        }

        /// <summary>The side this object belongs to.</summary>
        internal NetworkSession Session { get; private set; }

        /// <summary>The gamer's state, shared by every side.</summary>
        internal NetworkSession.GamerData Data { get; private set; }

        public bool IsHost
        {
            get { return Data == Data.Session.Host; }
        }

        /// <summary>True when the gamer plays on this object's side.</summary>
        public bool IsLocal
        {
            get { return Data.Owner == Session; }
        }

        public bool IsReady
        {
            get { return Data.IsReady; }
            set { Data.IsReady = value; }
        }

        public bool HasLeftSession
        {
            get { return Data.HasLeft; }
        }

        public bool HasVoice
        {
            get { return false; }
        }

        public bool IsTalking
        {
            get { return false; }
        }

        public bool IsMutedByLocalUser
        {
            get { return false; }
        }
    }

    /// <summary>A gamer who plays on this side: sends and receives the packets.</summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(NetworkSession session, NetworkSession.GamerData data)
            : base(session, data)
        {
        }

        public SignedInGamer SignedInGamer
        {
            get { return Data.SignedInGamer; }
        }

        public bool IsDataAvailable
        {
            get
            {
                lock (NetworkSession.Sync)
                {
                    return Data.Inbox.Count > 0;
                }
            }
        }

        /// <summary>Delivers a copy of the packet to every other gamer in the session and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] bytes = data.TakeData();
            lock (NetworkSession.Sync)
            {
                foreach (NetworkSession.GamerData gamer in Data.Session.Gamers)
                {
                    if (gamer != Data)
                    {
                        gamer.Inbox.Enqueue(new KeyValuePair<NetworkSession.GamerData, byte[]>(Data, bytes));
                    }
                }
            }
        }

        /// <summary>Delivers a copy of the packet to one gamer and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.TakeData();
            lock (NetworkSession.Sync)
            {
                recipient.Data.Inbox.Enqueue(new KeyValuePair<NetworkSession.GamerData, byte[]>(Data, bytes));
            }
        }

        /// <summary>Puts the oldest packet in the reader, rewound, and names its sender; returns its size.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkSession.GamerData, byte[]> packet;
            lock (NetworkSession.Sync)
            {
                packet = Data.Inbox.Dequeue();
                sender = Session.GamerFor(packet.Key);
            }
            data.Fill(packet.Value);
            return packet.Value.Length;
        }
    }
}
