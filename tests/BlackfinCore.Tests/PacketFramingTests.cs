/*
 * Checks Packet framing against BlackfinConnectionPoint's receive path over a real loopback TCP
 * pair. The constructor connects two sockets and gives the PC end to the connection point's
 * packetiser. Each test writes a frame into the unit end. A well-formed PING reply must appear as
 * a VirtualBlackfin carrying the frame's sender and random id. The same frame with one check byte
 * altered must raise a CRC warning and add no unit.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DorbeFen;
using DorlaTia.BlackfinCore;
using Xunit;

namespace BlackfinCore.Tests
{
    /// <summary>
    /// A frame built by Packet goes over a socket on 127.0.0.1 into the connection point's own
    /// endpoint (DeviceMaster.ProcessData), which checks, descrambles and dispatches it.
    /// </summary>
    public sealed class PacketFramingTests : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Socket unitSide;
        private readonly Socket pcSide;
        private readonly BlackfinConnectionPoint connectionPoint = new BlackfinConnectionPoint();

        public PacketFramingTests()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint for the
            // connect below.
            this.listener = new TcpListener(IPAddress.Loopback, 0);
            this.listener.Start();
            this.pcSide = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            this.pcSide.Connect(IPAddress.Loopback, ((IPEndPoint)this.listener.LocalEndpoint).Port);
            // Connect has already queued the connection, so AcceptSocket returns at once with the
            // other end of the pair; what this socket sends is what the connection point reads.
            this.unitSide = this.listener.AcceptSocket();
            ((CommsEndpoint)this.connectionPoint.Packetiser).CommsSocket = this.pcSide;
        }

        public void Dispose()
        {
            this.connectionPoint.ShutdownDevice();
            this.unitSide.Close();
            this.pcSide.Close();
            this.listener.Stop();
        }

        /// <summary>
        /// A unit's PING reply: From 5, To 0x2A (so the first header byte is 0xAA and must be
        /// escaped), payload random id 0xAA31 and reboot count 7.
        /// </summary>
        private static byte[] BuildPingReply()
        {
            var packet = new Packet(new PacketHeader
            {
                To = 0x2A,
                From = 5,
                Command = (byte)Commands.PING,
                Priority = 1,
                Randomiser = 3,
            });
            packet.WriteShort((ushort)0xAA31);
            packet.WriteByte(7);
            packet.WriteFooter();
            return packet.GetPacket();
        }

        [Fact]
        public void FrameIsReadBackToTheSameHeaderAndPayload()
        {
            byte[] frame = BuildPingReply();
            // The frame opens with 0xAA 0xBB, then the 0xAA header byte appears doubled as its
            // escape; it closes with 0xAA 0xCC.
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xAA, 0xAA }, frame.Take(4));
            Assert.Equal(new byte[] { 0xAA, 0xCC }, frame.Skip(frame.Length - 2));

            this.unitSide.Send(frame);

            VirtualBlackfin unit = null;
            // Frames are handled off the test thread, so the unit list is polled up to 100 times
            // at 50 ms, about 5 seconds in all, before giving up.
            for (int i = 0; i < 100 && unit == null; i++)
            {
                Thread.Sleep(50);
                unit = this.connectionPoint.VirtualBlackfins.FirstOrDefault();
            }

            Assert.NotNull(unit);
            // CanID comes from the frame's From field (5) and RandomID from the short written
            // first in the payload.
            Assert.Equal(5, unit.CanID);
            Assert.Equal(0xAA31, unit.RandomID);
        }

        [Fact]
        public void FrameWithCorruptedCrcIsDropped()
        {
            byte[] frame = BuildPingReply();
            // This is the byte just before the two closing bytes. If it were 0xAA it would be half
            // of an escaped pair, and altering it would break the framing rather than the check.
            // The assertion keeps the test on a CRC failure.
            int crcIndex = frame.Length - 3;
            Assert.NotEqual(0xAA, frame[crcIndex]);
            frame[crcIndex] ^= 0x01;

            var warned = new ManualResetEventSlim();
            string warning = null;
            // Message and type are joined into one string so that a single comparison checks both.
            this.connectionPoint.ConnectionErrorEvent += (message, exception, type) =>
            {
                warning = message + "/" + type;
                warned.Set();
            };

            this.unitSide.Send(frame);

            Assert.True(warned.Wait(5000));
            Assert.Equal("CRC Failure/" + DeviceMaster<Packet>.ConnectionErrorType.WARNING, warning);
            // A frame that fails the check must not create a VirtualBlackfin.
            Assert.Empty(this.connectionPoint.VirtualBlackfins);
        }
    }
}
