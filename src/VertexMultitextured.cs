/*
 * Declares a 56-byte vertex made of a position, a normal and two Vector4 texture channels,
 * together with the XNA element list that describes that layout.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RadRiverRun
{
    public struct VertexMultitextured
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector4 TextureCoordinate;
        public Vector4 TexWeights;

        /// <summary>
        /// 14 floats at 4 bytes each gives the 56-byte stride between vertices.
        /// </summary>
        public static int SizeInBytes = (3 + 3 + 4 + 4) * sizeof(float);
        /// <summary>
        /// Offsets 0, 12, 24 and 40 bytes must follow the field order. Both Vector4 fields use
        /// TextureCoordinate and are told apart by usage index 0 and 1.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0,  VertexElementFormat.Vector3,VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3,
                VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Normal, 0),
            new VertexElement(0, sizeof(float) * (3 + 3),
                VertexElementFormat.Vector4, VertexElementMethod.Default,VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, sizeof(float) * (3 + 3 + 4),
                VertexElementFormat.Vector4,VertexElementMethod.Default,VertexElementUsage.TextureCoordinate, 1),
        };
    }
}
