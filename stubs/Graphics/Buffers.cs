// Stand-in for XNA Game Studio 3.1's vertex and index buffers, vertex declarations and elements, the
// device's vertex streams, and the VertexPositionColor / VertexPositionTexture vertex types. Buffers
// keep a copy of the data last set and the exact byte size they were made with; nothing reads them on
// a GPU. Leaves out GetData, offsets in SetData, dynamic buffers, content-lost events, disposal and the
// other vertex types and enum members.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum BufferUsage
    {
        None,
        WriteOnly,
    }

    public enum VertexElementFormat
    {
        Vector2,
        Vector3,
        Vector4,
        Color,
    }

    public enum VertexElementMethod
    {
        Default,
    }

    public enum VertexElementUsage
    {
        Position,
        Normal,
        TextureCoordinate,
        Color,
    }

    /// <summary>A vertex buffer of a fixed byte size.</summary>
    public class VertexBuffer
    {
        private readonly int sizeInBytes;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
            this.sizeInBytes = sizeInBytes;
        }

        /// <summary>The size given to the constructor.</summary>
        public int SizeInBytes
        {
            get { return sizeInBytes; }
        }

        /// <summary>A copy of the vertices last set.</summary>
        internal Array Data { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            Data = (T[])data.Clone();
        }
    }

    /// <summary>An index buffer of elementCount indices of the given type (short or int).</summary>
    public class IndexBuffer
    {
        private readonly int sizeInBytes;

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
        {
            sizeInBytes = elementCount * Marshal.SizeOf(indexType);
        }

        /// <summary>elementCount times the index size (4 for int).</summary>
        public int SizeInBytes
        {
            get { return sizeInBytes; }
        }

        /// <summary>A copy of the indices last set.</summary>
        internal Array Data { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            Data = (T[])data.Clone();
        }
    }

    /// <summary>A vertex layout; nothing reads it.</summary>
    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    /// <summary>One field of a vertex layout.</summary>
    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }
    }

    /// <summary>A vertex with a position and a colour.</summary>
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
        };

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        /// <summary>12 bytes of position and 4 of colour.</summary>
        public static int SizeInBytes
        {
            get { return 16; }
        }
    }

    /// <summary>A vertex with a position and texture coordinates.</summary>
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }

        /// <summary>12 bytes of position and 8 of texture coordinates.</summary>
        public static int SizeInBytes
        {
            get { return 20; }
        }
    }

    /// <summary>A device vertex stream; SetSource does nothing.</summary>
    public class VertexStream
    {
        internal VertexStream()
        {
        }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
        }
    }

    /// <summary>The device's vertex streams, by index.</summary>
    public class VertexStreamCollection
    {
        private readonly VertexStream[] streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < streams.Length; i++)
            {
                streams[i] = new VertexStream();
            }
        }

        public VertexStream this[int index]
        {
            get { return streams[index]; }
        }
    }
}
