// Stand-in for XNA Game Studio 3.1's Texture, Texture2D, ResolveTexture2D, RenderTarget2D and the
// device's TextureCollection. A Texture2D keeps its pixels as Color values (GetData/SetData copy them);
// nothing is ever drawn into a render target or resolved from the back buffer, so those textures stay
// transparent black. Leaves out mip levels, other surface formats, rectangles/offsets in Get/SetData,
// Save/FromFile and disposal.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>The base of all textures.</summary>
    public abstract class Texture
    {
    }

    /// <summary>A 2D texture holding Color pixels, row by row.</summary>
    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly int height;
        private Color[] pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            TextureUsage usage, SurfaceFormat format)
            : this(width, height, null)
        {
        }

        /// <summary>A texture of the given size; pixels null means transparent black, made on first use.</summary>
        internal Texture2D(int width, int height, Color[] pixels)
        {
            this.width = width;
            this.height = height;
            this.pixels = pixels;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        /// <summary>Copies the pixels into data (Color[]).</summary>
        public void GetData<T>(T[] data) where T : struct
        {
            Color[] source = Pixels;
            Array.Copy(source, data, Math.Min(source.Length, data.Length));
        }

        /// <summary>Copies data (Color[]) into the pixels.</summary>
        public void SetData<T>(T[] data) where T : struct
        {
            Color[] target = Pixels;
            Array.Copy(data, target, Math.Min(target.Length, data.Length));
        }

        private Color[] Pixels
        {
            get
            {
                if (pixels == null)
                {
                    pixels = new Color[width * height];
                }
                return pixels;
            }
        }
    }

    /// <summary>A texture the back buffer can be resolved into (the stand-in never fills it).</summary>
    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format)
            : base(width, height, null)
        {
        }
    }

    /// <summary>A render target; GetTexture gives a texture of its size.</summary>
    public class RenderTarget2D
    {
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format)
        {
            texture = new Texture2D(width, height, null);
        }

        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    /// <summary>The textures bound to the device's samplers, by index (stored only).</summary>
    public class TextureCollection
    {
        private readonly Texture[] textures = new Texture[16];

        internal TextureCollection()
        {
        }

        public Texture this[int index]
        {
            get { return textures[index]; }
            set { textures[index] = value; }
        }
    }
}
