/*
 * Builds, frames and scrambles Blackfin packets on top of StandardPacket's byte buffer and read
 * pointer. Outgoing packets start with ESC SOF and a four-byte header from WriteHeader.
 * WriteFooter then XOR-scrambles the body, calls GenerateCRC and StuffEscapeBytes, and closes with
 * ESC EOF. Incoming packets carry the header at offset zero. The header readers move the shared
 * read pointer, so reads after them continue from where they stop. EncryptDecryptPacket is its own
 * inverse and keys its XOR on the header value.
 */
using System;
using System.Linq;
using System.Text;
using DorbeFen;
using CRC;

namespace DorlaTia.BlackfinCore
{
    internal class Packet : StandardPacket
    {
        /// <summary>
        /// The product byte that requests pass to WriteHeader.
        /// </summary>
        public const byte DEFAULT_RESPONSE_VALUE = 0x15;

        /// <summary>
        /// Last header value read; EncryptDecryptPacket builds its key from it and reads it in only
        /// while it is still zero.
        /// </summary>
        UInt32 m_Header;
        /// <summary>
        /// True once WriteHeader has run; GenerateTransmittablePacket then returns the packet
        /// unchanged.
        /// </summary>
        Boolean m_headerWritten;
        /// <summary>
        /// Scratch buffer reused to turn the two key words into one 64-bit value.
        /// </summary>
        byte[] converter = new byte[8];

        public Packet()
        {
            m_headerWritten = false;
        }

        public Packet(Packet pkt)
            : base(pkt)
        {
            m_headerWritten = pkt.m_headerWritten;
        }

        public Packet(PacketHeader header)
        {
            m_headerWritten = false;
            WriteHeader(header);
        }
        public Packet GenerateTransmittablePacket()
        {
            // Without a written header, the raw bytes are copied into a new packet between ESC SOF
            // and ESC EOF, with each ESC in the body doubled. Example: body bytes ESC, 0x01 become
            // ESC, ESC, 0x01.
            if (m_headerWritten == false)
            {
                Packet temppkt = new Packet();

                ResetReadPtr();
                byte[] packtocopy = GetPacket();
                temppkt.WriteRawByte(ESC);
                temppkt.WriteRawByte(SOF);
                foreach (byte b in packtocopy)
                {
                    temppkt.WriteRawByte(b);
                    if (b == ESC) { temppkt.WriteRawByte(ESC); }; //need to insert another to indicate a 0xAA is not a frame marker in the data
                }
                temppkt.WriteRawByte(ESC);
                temppkt.WriteRawByte(EOF);
                return temppkt;
            }
            return this;
        }
        /// <summary>
        /// With writeSOF false, the header starts at offset zero, which is the layout
        /// GetHeaderIncoming expects.
        /// </summary>
        public void WriteHeader(PacketHeader header, byte prodId = DEFAULT_RESPONSE_VALUE, bool writeSOF = true)
        {
            if (writeSOF)
            {
                WriteRawByte(ESC);
                WriteRawByte(SOF);
            }
            WriteLong(header.GetHeader());
            m_headerWritten = true;
        }
        public void WriteFooter()
        {
            // Order matters here. The body is scrambled before the checksum step, and ESC EOF is
            // appended after StuffEscapeBytes, so the marker itself is left unstuffed.
            EncryptDecryptPacket(true);
            GenerateCRC();
            StuffEscapeBytes();

            WriteRawByte(ESC);
            WriteRawByte(EOF);
        }

        public PacketHeader GetHeaderIncoming()
        {
            // Assumes no frame marker: the header is the first four bytes, and the read pointer is
            // left just after it.
            ResetReadPtr();
            m_Header = ReadLong();
            return new PacketHeader(m_Header);
        }
        public PacketHeader GetAdjustedHeader()
        {
            ResetReadPtr();
            // Accepts both layouts: it skips a leading ESC SOF pair if present, and otherwise
            // rereads the header from offset zero.
            var firstByte = ReadByte();
            var secondByte = ReadByte();
            if ((firstByte == ESC) && (secondByte == SOF))
            { m_Header = ReadLong(); }
            else {
                ResetReadPtr();
                m_Header = ReadLong();
            }
            return new PacketHeader(m_Header);
        }

        public PacketHeader GetHeaderOutgoing()
        {
            // Saves the read position, reads the header past the ESC SOF pair, then reads forward
            // to the saved position. The loop starts at 6 because 2 marker bytes and 4 header
            // bytes are already consumed. Example: a saved position of 10 reads 4 more bytes.
            long size = GetCurrentReadPosition();
            ResetReadPtr();
            ReadByte();
            ReadByte();
            m_Header = ReadLong();
            PacketHeader header = new PacketHeader(m_Header);
            
            for (int i = 6; i < size; i++)
            {
                ReadByte();
            }
            return header;
        }

        public void EncryptDecryptPacket(Boolean encrypt)
        {
            UInt32 oldHeader = 0;
            UInt32[] tempData = new UInt32[2];
            UInt64 tempInt;
            byte[] oldPacket = GetPacket();
            int position = 0;
            int dataSize = 0;
            UInt64 buildInt64;
            byte[] randBytes, tempBytes;
            byte[] xorBytes = new byte[8];

            // Encryption skips ESC SOF and the header, running from offset 6 to the end.
            // Decryption works on unframed data, skipping the 4-byte header and leaving the last
            // byte alone.
            if (encrypt == true)
            {
                position = 6;
                dataSize = oldPacket.Length - 6;
                if (dataSize == 0)
                {
                    PacketHeader header = GetHeaderIncoming();
                    if(header.Command != 0)
                    {
                        WriteByte(header.Command);

                        header.Command = 8;
                    }
                }

                // Make sure the header gets read in, since that's what we're
                // going to use as our key.
                if (m_Header == 0)
                {
                    // The framed layout is assumed here, so two marker bytes are skipped before
                    // the header.
                    ResetReadPtr();
                    ReadByte();
                    ReadByte();
                    m_Header = ReadLong();
                    ResetReadPtr();
                }
            }
            else // decrypt;
            {
                position = 4;
                dataSize = oldPacket.Length - 5;

                if(m_Header == 0) {
                    GetHeaderIncoming();
                }
            }

            UInt32 h = m_Header;
            // Per the binary mask, bits 15-16 (multi-status in PacketHeader) and bits 29-31 are
            // cleared, so the key does not change when only those bits differ.
            h &= 536772607;//0b00011111111111100111111111111111;
            if (h != oldHeader)
            {
                // make a quick pseudo-random key from the header
                UInt32 seed = h, next;
                // Two linear congruential steps from the masked header give two 32-bit words that
                // together form the 64-bit key.
                for (int i = 0; i < 2; ++i)
                {
                    next = 1664525 * seed + 1013904223;
                    tempData[i] = next;
                    seed = next;
                }
                oldHeader = h;
            }


            // BlockCopy and BitConverter both use machine byte order. So XORing buildInt64 onto
            // each 8-byte block gives the same result as XORing the bytes with xorBytes, which the
            // tail uses.
            Buffer.BlockCopy(tempData, 0, converter, 0, 8);
            buildInt64 = BitConverter.ToUInt64(converter, 0);
            // xor the entire array with a long
            uint tempLoop;
            // Example: 13 data bytes give one 8-byte block here, then 5 tail bytes XORed with
            // xorBytes[0..4]. Applying the same key twice restores the data, so one routine serves
            // both directions.
            while (dataSize >= 8)
            {
                tempInt = BitConverter.ToUInt64(oldPacket, position);
                tempBytes = BitConverter.GetBytes((tempInt ^ buildInt64));
                for (tempLoop = 0; tempLoop < 8; ++tempLoop)
                {
                    oldPacket[tempLoop + position] = tempBytes[tempLoop];
                }
                dataSize -= 8;
                position += 8;
            }
            // convert our two key values to bytes
            randBytes = BitConverter.GetBytes(tempData[0]);
            tempBytes = BitConverter.GetBytes(tempData[1]);
            // store our 64 bit number as bytes in an array, appending tempbytes
            // to the end of randbytes
            for (tempLoop = 0; tempLoop < 4; ++tempLoop)
            {
                xorBytes[tempLoop] = randBytes[tempLoop];
            }
            for (tempLoop = 0; tempLoop < 4; ++tempLoop)
            {
                xorBytes[4 + tempLoop] = tempBytes[tempLoop];
            }

           
            // xor the remaining bytes at the end if there are any
            long loop;
            for (loop = 0; loop < dataSize; ++loop)
            {
                oldPacket[position + loop] ^= xorBytes[loop];
            }
            // set our newly encrypted packet, and do some cleanup
            SetPacket(oldPacket);
            oldPacket = null;
        }
    }
}
