// Stand-in for XNA Game Studio 3.1's PacketWriter and PacketReader (Microsoft.Xna.Framework.Net).
// A BinaryWriter and a BinaryReader over a MemoryStream, with the XNA types the game sends (Vector3,
// Quaternion, Color). Leaves out the other XNA types, Length and Position.
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>Builds a packet; LocalNetworkGamer.SendData takes its bytes and empties it.</summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        public void Write(Quaternion value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
            Write(value.W);
        }

        /// <summary>The packed value, as XNA 3.1 packs it (A, R, G, B from the high byte down).</summary>
        public void Write(Color value)
        {
            Write((uint)(value.A << 24 | value.R << 16 | value.G << 8 | value.B));
        }

        /// <summary>The bytes written so far; the writer is empty afterwards.</summary>
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    /// <summary>Reads a packet that LocalNetworkGamer.ReceiveData put in it.</summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            return new Vector3(x, y, z);
        }

        public Quaternion ReadQuaternion()
        {
            Quaternion value;
            value.X = ReadSingle();
            value.Y = ReadSingle();
            value.Z = ReadSingle();
            value.W = ReadSingle();
            return value;
        }

        public Color ReadColor()
        {
            uint packed = ReadUInt32();
            return new Color((byte)(packed >> 16), (byte)(packed >> 8), (byte)packed, (byte)(packed >> 24));
        }

        /// <summary>Replaces the contents with the packet and rewinds.</summary>
        internal void Fill(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
