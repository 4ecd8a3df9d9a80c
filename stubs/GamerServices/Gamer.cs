// Stand-in for XNA Game Studio 3.1's Gamer, SignedInGamer, GamerPresence and GamerProfile
// (Microsoft.Xna.Framework.GamerServices). Nobody is signed in until Guide.ShowSignIn. Leaves out
// profiles' contents, privileges, friends, achievements, leaderboards and the sign-in events.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>A gamer: a gamertag and a slot for the game's own data.</summary>
    public abstract class Gamer
    {
        /// <summary>The gamers signed in on this machine.</summary>
        internal static readonly List<SignedInGamer> SignedIn = new List<SignedInGamer>();

        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(SignedIn);

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; private set; }

        /// <summary>Whatever the game stores on the gamer.</summary>
        public object Tag { get; set; }
    }

    /// <summary>A gamer signed in on one of this machine's controllers.</summary>
    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex, bool isSignedInToLive)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            IsSignedInToLive = isSignedInToLive;
            Presence = new GamerPresence();
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive { get; internal set; }

        public GamerPresence Presence { get; private set; }
    }

    /// <summary>What a signed-in gamer is shown to be doing.</summary>
    public sealed class GamerPresence
    {
        internal GamerPresence()
        {
        }

        public GamerPresenceMode PresenceMode { get; set; }
    }

    /// <summary>Presence modes.</summary>
    public enum GamerPresenceMode
    {
        SinglePlayer,
    }

    /// <summary>A gamer's profile; the game only names the type.</summary>
    public sealed class GamerProfile
    {
        internal GamerProfile()
        {
        }
    }
}
