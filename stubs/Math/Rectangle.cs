// Stand-in for XNA Game Studio 3.1's Rectangle and Point (Microsoft.Xna.Framework).
// Only the members the game uses: X/Y/Width/Height fields, Left/Right/Top/Bottom/Center; Point's X/Y.
// Leaves out Contains/Intersects/Offset/Inflate, Empty, equality and serialisation.
namespace Microsoft.Xna.Framework
{
    /// <summary>An integer rectangle: X, Y is the top left corner.</summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Left
        {
            get { return X; }
        }

        public int Right
        {
            get { return X + Width; }
        }

        public int Top
        {
            get { return Y; }
        }

        public int Bottom
        {
            get { return Y + Height; }
        }

        /// <summary>The middle point, rounded down like XNA (X + Width / 2, Y + Height / 2).</summary>
        public Point Center
        {
            get { return new Point(X + Width / 2, Y + Height / 2); }
        }

    }

    /// <summary>An integer point.</summary>
    public struct Point
    {
        public int X;
        public int Y;

        internal Point(int x, int y)
        {
            X = x;
            Y = y;
        }

    }
}
