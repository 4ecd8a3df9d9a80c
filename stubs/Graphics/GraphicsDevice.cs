// Stand-in for XNA Game Studio 3.1's GraphicsDevice, Viewport, PresentationParameters and DisplayMode.
// The device draws nothing: Clear and the Draw*Primitives calls do nothing, render states and bound
// resources are only stored. Present ends a console-screen frame (see ConsoleScreen). Leaves out device
// creation options, reset/lost events, depth/stencil buffers, multiple back buffer formats and all
// other members the game does not call.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A graphics device with a back buffer of a fixed size that draws nothing.</summary>
    public class GraphicsDevice : IDisposable
    {
        private readonly PresentationParameters presentationParameters = new PresentationParameters();
        private readonly DisplayMode displayMode = new DisplayMode();
        private readonly RenderState renderState = new RenderState();
        private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();
        private readonly ClipPlaneCollection clipPlanes = new ClipPlaneCollection();
        private readonly VertexStreamCollection vertices = new VertexStreamCollection();
        private readonly TextureCollection textures = new TextureCollection();
        private Viewport viewport;
        private bool isDisposed;

        /// <summary>Creates the device; the viewport is the whole back buffer.</summary>
        internal GraphicsDevice(int width, int height)
        {
            presentationParameters.BackBufferWidth = width;
            presentationParameters.BackBufferHeight = height;
            presentationParameters.BackBufferFormat = SurfaceFormat.Color;
            viewport.X = 0;
            viewport.Y = 0;
            viewport.Width = width;
            viewport.Height = height;
        }

        public PresentationParameters PresentationParameters
        {
            get { return presentationParameters; }
        }

        public DisplayMode DisplayMode
        {
            get { return displayMode; }
        }

        public Viewport Viewport
        {
            get { return viewport; }
            set { viewport = value; }
        }

        public RenderState RenderState
        {
            get { return renderState; }
        }

        public SamplerStateCollection SamplerStates
        {
            get { return samplerStates; }
        }

        public ClipPlaneCollection ClipPlanes
        {
            get { return clipPlanes; }
        }

        public VertexStreamCollection Vertices
        {
            get { return vertices; }
        }

        public TextureCollection Textures
        {
            get { return textures; }
        }

        public VertexDeclaration VertexDeclaration { get; set; }

        public IndexBuffer Indices { get; set; }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
            int primitiveCount) where T : struct
        {
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
        }

        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
        }

        /// <summary>Ends the frame: the console screen takes the text lines drawn since the last Present.</summary>
        public void Present()
        {
            ConsoleScreen.Present();
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }

    /// <summary>The area of the back buffer drawn to.</summary>
    public struct Viewport
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public float AspectRatio
        {
            get { return (float)Width / Height; }
        }

        /// <summary>The whole viewport: the stand-in's screen has no unsafe border.</summary>
        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }
    }

    /// <summary>The back buffer's size and format.</summary>
    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }

        public int BackBufferHeight { get; set; }

        public SurfaceFormat BackBufferFormat { get; set; }
    }

    /// <summary>The display's format.</summary>
    public class DisplayMode
    {
        public SurfaceFormat Format
        {
            get { return SurfaceFormat.Color; }
        }
    }
}
