// Stand-in for XNA Game Studio 3.1's render state types: RenderState, SamplerState, ClipPlane, their
// collections, and the graphics enums they and the device use. States are only stored, nothing reads
// them. The enums hold only the members the game names; the other states and enum members are left out.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend
    {
        SourceAlpha,
        InverseSourceAlpha,
    }

    public enum CompareFunction
    {
        Less,
        GreaterEqual,
    }

    public enum CullMode
    {
        None,
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
    }

    public enum PrimitiveType
    {
        LineStrip,
        TriangleList,
        TriangleStrip,
    }

    public enum SurfaceFormat
    {
        Color,
    }

    public enum TextureAddressMode
    {
        Wrap,
    }

    public enum TextureUsage
    {
        None,
    }

    /// <summary>The device's fixed-function states (stored only).</summary>
    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }

        public bool AlphaTestEnable { get; set; }

        public CompareFunction AlphaFunction { get; set; }

        public int ReferenceAlpha { get; set; }

        public Blend SourceBlend { get; set; }

        public Blend DestinationBlend { get; set; }

        public CullMode CullMode { get; set; }

        public bool DepthBufferEnable { get; set; }

        public bool DepthBufferWriteEnable { get; set; }
    }

    /// <summary>A texture sampler's addressing (stored only).</summary>
    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }

        public TextureAddressMode AddressV { get; set; }
    }

    /// <summary>The device's samplers, by index.</summary>
    public class SamplerStateCollection
    {
        private readonly SamplerState[] states = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = new SamplerState();
            }
        }

        public SamplerState this[int index]
        {
            get { return states[index]; }
        }
    }

    /// <summary>A user clip plane (stored only).</summary>
    public class ClipPlane
    {
        public Plane Plane { get; set; }

        public bool IsEnabled { get; set; }
    }

    /// <summary>The device's user clip planes, by index.</summary>
    public class ClipPlaneCollection
    {
        private readonly ClipPlane[] planes = new ClipPlane[6];

        internal ClipPlaneCollection()
        {
            for (int i = 0; i < planes.Length; i++)
            {
                planes[i] = new ClipPlane();
            }
        }

        public ClipPlane this[int index]
        {
            get { return planes[index]; }
        }
    }
}
