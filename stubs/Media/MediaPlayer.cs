// Stand-in for XNA Game Studio 3.1's Microsoft.Xna.Framework.Media namespace. The game only imports the
// namespace, so it holds just this empty MediaPlayer; songs, playback, volume and the media library are
// left out.
namespace Microsoft.Xna.Framework.Media
{
    /// <summary>Empty: the game plays no media.</summary>
    public static class MediaPlayer
    {
    }
}
