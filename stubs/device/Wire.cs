// Device stand-in: the wire format (framing, escaping, header, payload scrambling, CRC-8) and payload reader/writer.
using System;
using System.Collections.Generic;
using System.Text;

namespace DeviceStandIn
{
    /// <summary>
    /// Command numbers of the header's 6-bit command field.
    /// </summary>
    internal static class Cmd
    {
        public const byte PING = 0x00;
        public const byte DISCOVERY_REQUEST = 0x01;
        public const byte REPORT_EXISTENCE = 0x02;
        public const byte LIST_DEVICES = 0x04;
        public const byte DEBUG = 0x05;
        public const byte RESET_UNIT = 0x06;
        public const byte STREAM_REQUEST = 0x07;
        public const byte DATETIME = 0x0A;
        public const byte FILESYSTEM = 0x0C;
        public const byte DIAGNOSTICS = 0x10;
        public const byte PROGRAM = 0x1A;
        public const byte FLASH_TABLE = 0x1B;
        public const byte COLDFIRE = 0x1C;
        public const byte COUNTS = 0x24;
        public const byte WORLD_INFO = 0x25;
        public const byte RETRACKER_TGT = 0x28;
        public const byte PEOPLE_COUNTER = 0x30;
        public const byte VIDEO = 0x33;
    }

    /// <summary>
    /// One decoded frame: the header fields and the unscrambled payload.
    /// </summary>
    internal sealed class Frame
    {
        public uint Header;
        public byte To { get { return (byte)(Header & 0x7F); } }
        public byte From { get { return (byte)((Header >> 7) & 0x7F); } }
        public byte Local { get { return (byte)((Header >> 14) & 1); } }
        public byte Command { get { return (byte)((Header >> 17) & 0x3F); } }
        public byte[] Payload;
    }

    internal static class Wire
    {
        public const byte ESC = 0xAA, SOF = 0xBB, EOF = 0xCC;

        private static readonly byte[] CrcTable = BuildCrcTable();
        private static readonly Random Rng = new Random();

        private static byte[] BuildCrcTable()
        {
            var table = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                byte r = (byte)i;
                for (int bit = 0; bit < 8; bit++)
                {
                    r = (r & 0x80) != 0 ? (byte)((r << 1) ^ 0x8D) : (byte)(r << 1);
                }
                table[i] = r;
            }
            return table;
        }

        /// <summary>CRC-8, polynomial 0x8D, start 0.</summary>
        public static byte Crc8(byte[] data, int offset, int count)
        {
            byte crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc = CrcTable[(data[i] ^ crc) & 0xFF];
            }
            return crc;
        }

        public static uint MakeHeader(byte to, byte from, byte command, byte multiStatus, byte local)
        {
            int randomiser;
            lock (Rng)
            {
                randomiser = Rng.Next(0, 15);
            }
            return (uint)(to & 0x7F)
                | (uint)(from & 0x7F) << 7
                | (uint)(local & 1) << 14
                | (uint)(multiStatus & 3) << 15
                | (uint)(command & 0x3F) << 17
                | (uint)randomiser << 23
                | 1u << 27; // priority 1
        }

        /// <summary>
        /// XORs data with the key stream made from the header; the same call undoes it.
        /// </summary>
        public static void Scramble(uint header, byte[] data)
        {
            uint key = header & 0x1FFE7FFF;
            var xor = new byte[8];
            if (key != 0)
            {
                uint k0 = unchecked(1664525u * key + 1013904223u);
                uint k1 = unchecked(1664525u * k0 + 1013904223u);
                Array.Copy(BitConverter.GetBytes(k0), 0, xor, 0, 4);
                Array.Copy(BitConverter.GetBytes(k1), 0, xor, 4, 4);
            }
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= xor[i % 8];
            }
        }

        /// <summary>
        /// AA BB + escaped(header + scrambled payload + CRC) + AA CC.
        /// </summary>
        public static byte[] EncodeFrame(uint header, byte[] payload)
        {
            var body = new byte[4 + payload.Length + 1];
            Array.Copy(BitConverter.GetBytes(header), 0, body, 0, 4);
            var scrambled = (byte[])payload.Clone();
            Scramble(header, scrambled);
            Array.Copy(scrambled, 0, body, 4, scrambled.Length);
            body[body.Length - 1] = Crc8(body, 0, body.Length - 1);

            var frame = new List<byte>(body.Length + 8) { ESC, SOF };
            foreach (byte b in body)
            {
                frame.Add(b);
                if (b == ESC)
                {
                    frame.Add(ESC);
                }
            }
            frame.Add(ESC);
            frame.Add(EOF);
            return frame.ToArray();
        }
    }

    /// <summary>
    /// Cuts a byte stream into frames: AA BB opens, AA CC closes, AA AA is a literal AA, AA and
    /// anything else drops the frame. Frames with a bad CRC are dropped.
    /// </summary>
    internal sealed class FrameReader
    {
        private readonly List<byte> body = new List<byte>();
        private bool inFrame;
        private bool gotEsc;

        public List<Frame> Push(byte[] buffer, int count)
        {
            var frames = new List<Frame>();
            for (int i = 0; i < count; i++)
            {
                byte b = buffer[i];
                if (!inFrame)
                {
                    if (gotEsc && b == Wire.SOF)
                    {
                        inFrame = true;
                        gotEsc = false;
                        body.Clear();
                    }
                    else
                    {
                        gotEsc = b == Wire.ESC;
                    }
                    continue;
                }
                if (gotEsc)
                {
                    gotEsc = false;
                    if (b == Wire.ESC)
                    {
                        body.Add(b);
                    }
                    else if (b == Wire.EOF)
                    {
                        inFrame = false;
                        Frame frame = Decode(body.ToArray());
                        if (frame != null)
                        {
                            frames.Add(frame);
                        }
                    }
                    else if (b == Wire.SOF)
                    {
                        body.Clear();
                    }
                    else
                    {
                        inFrame = false;
                    }
                }
                else if (b == Wire.ESC)
                {
                    gotEsc = true;
                }
                else
                {
                    body.Add(b);
                }
            }
            return frames;
        }

        private static Frame Decode(byte[] raw)
        {
            if (raw.Length < 5 || Wire.Crc8(raw, 0, raw.Length - 1) != raw[raw.Length - 1])
            {
                return null;
            }
            var frame = new Frame { Header = BitConverter.ToUInt32(raw, 0), Payload = new byte[raw.Length - 5] };
            Array.Copy(raw, 4, frame.Payload, 0, frame.Payload.Length);
            Wire.Scramble(frame.Header, frame.Payload);
            return frame;
        }
    }

    /// <summary>
    /// Builds a payload: integers little-endian unless named BE.
    /// </summary>
    internal sealed class PayloadWriter
    {
        private readonly List<byte> bytes = new List<byte>();

        public PayloadWriter U8(int v) { bytes.Add((byte)v); return this; }
        public PayloadWriter U16(int v) { bytes.Add((byte)v); bytes.Add((byte)(v >> 8)); return this; }
        public PayloadWriter U32(uint v) { bytes.AddRange(BitConverter.GetBytes(v)); return this; }
        public PayloadWriter U24BE(uint v) { bytes.Add((byte)(v >> 16)); bytes.Add((byte)(v >> 8)); bytes.Add((byte)v); return this; }
        public PayloadWriter U32BE(uint v) { bytes.Add((byte)(v >> 24)); return U24BE(v); }
        public PayloadWriter Bytes(IEnumerable<byte> data) { bytes.AddRange(data); return this; }
        public PayloadWriter Text(string s) { bytes.AddRange(Encoding.UTF8.GetBytes(s)); return this; }
        public byte[] ToArray() { return bytes.ToArray(); }
    }

    /// <summary>
    /// Reads a request payload; running past the end throws, and the request is then ignored.
    /// </summary>
    internal sealed class PayloadReader
    {
        private readonly byte[] data;
        private int pos;

        public PayloadReader(byte[] data) { this.data = data; }

        public int Remaining { get { return data.Length - pos; } }

        public byte U8()
        {
            if (pos >= data.Length)
            {
                throw new ArgumentException("request payload too short");
            }
            return data[pos++];
        }

        public ushort U16() { return (ushort)(U8() | U8() << 8); }
        public uint U32() { return U16() | (uint)U16() << 16; }

        public byte[] Bytes(int count)
        {
            var result = new byte[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = U8();
            }
            return result;
        }

        public byte[] Rest() { return Bytes(Remaining); }
    }
}
