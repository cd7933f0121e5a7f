/*
 * Reads fixed-size integers one byte at a time from a stream and throws EndOfStreamException when
 * the stream runs out. The wider readers are built from ReadByte and ReadUInt16.
 */
using System.IO;

namespace DorlaTia.Base
{
    /// <summary>
    /// Reads the unit's values from a stream: little-endian, except 24-bit values which are
    /// big-endian as the packets carry them.
    /// </summary>
    internal static class StreamIO
    {
        public static byte ReadByte(Stream stream)
        {
            int value = stream.ReadByte();
            // Stream.ReadByte returns -1 at the end of the stream; checking here stops a partial
            // value being built from it.
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return (byte)value;
        }

        public static ushort ReadUInt16(Stream stream)
        {
            // C# evaluates operands left to right, so the first byte read becomes the low byte.
            return (ushort)(ReadByte(stream) | (ReadByte(stream) << 8));
        }

        public static short ReadInt16(Stream stream)
        {
            return (short)ReadUInt16(stream);
        }

        public static uint ReadUInt24(Stream stream)
        {
            uint value = (uint)ReadByte(stream) << 16;
            value |= (uint)ReadByte(stream) << 8;
            return value | ReadByte(stream);
        }

        public static uint ReadUInt32(Stream stream)
        {
            // The low word comes first: bytes 78 56 34 12 give 0x5678 | 0x1234 << 16 = 0x12345678.
            return ReadUInt16(stream) | ((uint)ReadUInt16(stream) << 16);
        }

        public static byte[] ReadBytes(Stream stream, uint count)
        {
            byte[] buffer = new byte[count];
            for (uint i = 0; i < count; i++)
            {
                buffer[i] = ReadByte(stream);
            }
            return buffer;
        }
    }
}
