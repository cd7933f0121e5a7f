using System;
using System.Linq;
using System.Text;
using System.IO;

namespace DorbeFen
{
    /// <summary>
    /// A standard packet holds information about the packet, all the code to do stuffing on send and lock down on receive
    /// The coding should be left to handle escape bytes and such like for each individual packet type, dont worry about the backgroup
    /// protocol stuff in here
    /// Any HEADER information is stripped before the packet is put into this data structure
    /// </summary>
    class StandardPacket
    {
        /// <summary>
        /// Framing bytes: ESC SOF opens a frame, ESC EOF closes it, and ESC ESC carries a literal
        /// ESC.
        /// </summary>
        public const byte ESC = 0xAA;
        public const byte SOF = 0xBB;
        public const byte EOF = 0xCC;

        private MemoryStream m_PacketData = null;
        private BinaryReader m_PacketReader = null;
        private BinaryWriter m_PacketWriter = null;
        /// <summary>
        /// Each packet has its own CRC accumulator. Whether Done resets it between calls is not
        /// visible here.
        /// </summary>
        private CRC.CRC8 crc = new CRC.CRC8();

        public StandardPacket()
        {
            // The initial capacity of 100 is only a starting size, since the stream grows as
            // needed.
            m_PacketData = new MemoryStream(100);
            m_PacketReader = new BinaryReader(m_PacketData);
            m_PacketWriter = new BinaryWriter(m_PacketData);
        }

        /// <summary>
        /// The copy is taken from the start of pkt and leaves pkt's read position at 0.
        /// </summary>
        public StandardPacket(StandardPacket pkt)
        {
            m_PacketData = new MemoryStream();
            pkt.ResetReadPtr();
            pkt.m_PacketData.WriteTo(m_PacketData);
            m_PacketReader = new BinaryReader(m_PacketData);
            m_PacketWriter = new BinaryWriter(m_PacketData);
        }

        /// <summary>
        /// Generates the CRC for the packet and adds it onto the memory stream as the last byte for use on send
        /// </summary>
        public void GenerateCRC()
        {
            // The first two bytes are left out of the checksum. The CRC byte is appended
            // unescaped, so escaping must come after this call.
            byte[] buffer = m_PacketData.ToArray();
            for (int i = 2; i < buffer.Length; i++)
            {
                crc.PutByte(buffer[i]);
            }
            byte calculatedCRC = crc.Done();
            WriteByte(calculatedCRC);
        }

        /// <summary>
        /// Writes a single byte
        /// </summary>
        /// <param name="b">The byte to write</param>
        public void WriteRawByte(byte b)
        {
            m_PacketWriter.Write(b);
        }

        /// <summary>
        /// Writes a single byte
        /// </summary>
        /// <param name="b">The byte to write</param>
        public void WriteByte(byte b)
        {
            WriteRawByte(b);
        }

        /// <summary>
        /// Writes out a two byte value
        /// </summary>
        /// <param name="s">The short to write</param>
        public void WriteShort(ushort s)
        {
            byte[] buffer = BitConverter.GetBytes(s);
            foreach (byte b in buffer)
            {
                WriteByte(b);
            }
        }

        public void WriteShort(short s)
        {
            byte[] buffer = BitConverter.GetBytes(s);
            foreach (byte b in buffer)
            {
                WriteByte(b);
            }
        }

        /// <summary>
        /// Writes the low three bytes most significant first, which is the opposite order to the
        /// little-endian short and long writers. For example, 0x123456 becomes 12 34 56.
        /// </summary>
        public void WriteInt24(uint val)
        {
            byte[] buffer = BitConverter.GetBytes(val);
            for (int i = 2; i >= 0; i--)
            {
                WriteByte(buffer[i]);
            }
        }

        /// <summary>
        /// Writes out a four byte long
        /// </summary>
        /// <param name="l">The long to write</param>
        public void WriteLong(uint l)
        {
            byte[] buffer = BitConverter.GetBytes(l);
            foreach (byte b in buffer)
            {
                WriteByte(b);
            }
        }

        /// <summary>
        /// Reads a single byte from the message stream
        /// </summary>
        /// <returns>The byte read</returns>
        public byte ReadByte()
        {
            return m_PacketReader.ReadByte();
        }

        /// <summary>
        /// Reads two bytes from the message stream
        /// </summary>
        public UInt16 ReadShort()
        {
            return m_PacketReader.ReadUInt16();
        }

        /// <summary>
        /// Reads a four byte long from the packet
        /// </summary>
        public UInt32 ReadLong()
        {
            return m_PacketReader.ReadUInt32();
        }

        public UInt64 ReadLongLong()
        {
            return m_PacketReader.ReadUInt64();
        }

        /// <summary>
        /// Reads a 3 byte, 24 bit value
        /// </summary>
        public UInt32 ReadUint24()
        {
            byte[] buffer = m_PacketReader.ReadBytes(3);
            // Big-endian, matching WriteInt24. For example, bytes 12 34 56 give 0x123456.
            return ((uint)buffer[0] << 8 | (uint)(buffer[1])) << 8 | (uint)(buffer[2]);
        }

        public float ReadSingleFloat()
        {
            byte[] floatBytes = new byte[4];
            for (int i = 0; i < 4; i++)
                floatBytes[i] = ReadByte();
            return BitConverter.ToSingle(floatBytes, 0);
        }

        /// <summary>
        /// This overwrites from position 0 without truncating, so stale tail bytes from a longer
        /// earlier content would remain. The position is left at the end.
        /// </summary>
        public void SetPacket(byte[] packetData)
        {
            m_PacketData.Position = 0;
            m_PacketData.Write(packetData, 0, packetData.Length);
        }

        /// <summary>
        /// Takes the packet, assumes byte 0 is the header, i.e. dont pass the full packet as the parameter
        /// it then stuffs all the escapes in the packet before returning it as a data buffer
        /// </summary>
        public void StuffEscapeBytes()
        {
            // Byte 0 is copied without stuffing. Each later ESC is doubled; for example, 01 AA 02
            // becomes 01 AA AA 02. The output only grows, so the overwrite in place loses nothing.
            byte[] buffer = GetPacket();
            m_PacketData.Position = 0;
            m_PacketData.WriteByte(buffer[0]);
            for (int i = 1; i < buffer.Length; i++)
            {
                byte data = buffer[i];
                m_PacketData.WriteByte(data);
                if ((int)StandardPacket.ESC == data)
                {
                    m_PacketData.WriteByte(data);
                }
            }
        }

        /// <summary>
        /// Gets the complete packet back again
        /// </summary>
        public byte[] GetPacket()
        {
            return m_PacketData.ToArray();
        }

        public long GetPacketSize()
        {
            return m_PacketData.Length;
        }

        /// <summary>
        /// Gets the number of bytes available to read from the packet
        /// </summary>
        public long GetBytesRemaining()
        {
            // The trailing byte, the CRC, is excluded. For example, with a size of 10 and a
            // position of 3, 6 bytes remain.
            return GetPacketSize() - 1 /*EOM*/ - GetCurrentReadPosition();
        }

        public long GetCurrentReadPosition()
        {
            return m_PacketData.Position;
        }

        /// <summary>
        /// Performs a crc check on the packet
        /// </summary>
        public bool CheckCRC()
        {
            // Unlike GenerateCRC, every byte except the last is included here. An empty packet
            // throws at buffer.Length - 1.
            byte[] buffer = m_PacketData.ToArray();
            byte receivedCRC = 0;

            for (int i = 0; i < buffer.Length - 1; i++)
            {
                crc.PutByte(buffer[i]);
            }
            receivedCRC = buffer[buffer.Length - 1];
            byte calculatedCRC = crc.Done();
            //Make sure we reset the reader ptr
            ResetReadPtr();
            bool isCRCgood = (calculatedCRC == receivedCRC);
            buffer = null;
            return isCRCgood;
        }

        public void ResetReadPtr()
        {
            m_PacketReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
        }

        /// <summary>
        /// After this the packet is unusable until ResetPacket, and a second call throws on the
        /// null reader.
        /// </summary>
        public void CleanupPacket()
        {
            m_PacketReader.Close();
            m_PacketWriter.Close();
            m_PacketData.Close();
            m_PacketData.Dispose();
            m_PacketReader = null;
            m_PacketWriter = null;
            m_PacketData = null;
        }

        /// <summary>
        /// A completely new stream replaces the old one, so earlier GetPacket copies are not
        /// affected.
        /// </summary>
        public void ResetPacket()
        {
            CleanupPacket();
            m_PacketData = new MemoryStream();
            m_PacketReader = new BinaryReader(m_PacketData);
            m_PacketWriter = new BinaryWriter(m_PacketData);
        }
    }
}
