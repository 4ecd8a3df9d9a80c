// Stand-in for XNA Game Studio 3.1's GamerCollection<T> and SignedInGamerCollection
// (Microsoft.Xna.Framework.GamerServices). Read-only views over lists the stand-in keeps; leaves out
// the lookups by gamertag.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>A read-only list of gamers.</summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    /// <summary>The gamers signed in on this machine.</summary>
    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }

        /// <summary>The gamer signed in on the controller, or null.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }
}
