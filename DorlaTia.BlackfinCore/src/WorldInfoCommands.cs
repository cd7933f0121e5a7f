/*
 * Sends world info requests and turns their replies into results on a WorldInfoPacketEventArgs.
 * Each write method builds a header, writes the sub-command and any payload, closes the packet
 * with the footer and sends it. The transmitter is told to wait for a reply under that same
 * sub-command. Replies come back through ReadWorldInfo, which picks a reader by sub-command. Each
 * reader parses the payload into WorldData or PathMapData and hands it to the args, whose setters
 * call DataReceived to signal that the reply has arrived.
 */
using System;
using Pritara.BlackfinAPI.Interfaces;
using System.Reflection;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Instances keep no per-request state; every parsed result is written into the args object
    /// passed with each call.
    /// </summary>
    internal sealed class WorldInfoCommands
    {
        /// <summary>
        /// Set once in the constructor and used both to build headers and to send packets.
        /// </summary>
        private readonly IPacketTransmitter packetTransmitter;

        /// <summary>
        /// The command code of this class.
        /// </summary>
        private static class Command
        {
            internal const byte WORLDINFO = (byte)Commands.WORLD_INFO;
        }

        /// <summary>
        /// Completes on whichever of WorldInfo, PathMap or the reset acknowledgement is set; each
        /// setter signals that data was received.
        /// </summary>
        internal class WorldInfoPacketEventArgs : PacketEventArgs
        {
            private WorldData worldInfo;
            private PathMapData pathMap;

            internal delegate void ReplyHandler(Result result, WorldInfoPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            internal WorldData WorldInfo
            {
                get
                {
                    return worldInfo;
                }
                set
                {
                    worldInfo = value;
                    DataReceived();
                }
            }

            internal PathMapData PathMap
            {
                get
                {
                    return pathMap;
                }
                set
                {
                    pathMap = value;
                    DataReceived();
                }
            }
            
            /// <summary>
            /// The reset reply carries no data, so completion is signalled without setting a
            /// property; WorldInfo and PathMap keep whatever values they already had.
            /// </summary>
            internal void ResetResponseReceived()
            {
                DataReceived();
            }
            
            /// <summary>
            /// With no subscriber on ReplyHandlerEvent the result is not passed on to anyone.
            /// </summary>
            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }

        #region Read methods

        internal WorldInfoCommands(IPacketTransmitter packetTransmitter)
        {
            this.packetTransmitter = packetTransmitter;
        }

        /// <summary>
        /// Reads one flag byte, then four 16-bit values for X, Y, maximum coverage and typical
        /// coverage, then slave ids until two bytes remain.
        /// </summary>
        private void ReadWorldInfoAll(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (args is WorldInfoPacketEventArgs == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            WorldInfoPacketEventArgs realArgs = args as WorldInfoPacketEventArgs;
            WorldData worldData = new WorldData();
            // Only bit 0 decides Master, so a flag byte of 0x03 still gives true and the other
            // bits are dropped.
            worldData.Master = (packet.ReadByte() & (byte)0x01) == 0x01;
            // The cast reads the 16-bit value as signed, so 65535 becomes -1; the same holds for
            // the next three fields.
            worldData.X = (short)packet.ReadShort();
            worldData.Y = (short)packet.ReadShort();
            worldData.MaxCoverage = (short)packet.ReadShort();
            worldData.TypicalCoverage = (short)packet.ReadShort();
            // Every byte before the last two is read as a slave id; the last two bytes are left
            // unread.
            while ((packet.GetPacketSize() - packet.GetCurrentReadPosition()) > 2)
            {
                // Example: with a packet size of 14 and the read position at 11 after the fixed
                // fields, one slave id is read, and then 14 - 12 = 2 ends the loop.
                worldData.Slaves.Add(packet.ReadByte());
            }

            // Assigned only after every field is filled, because the setter signals completion and
            // the caller may read the data straight away.
            realArgs.WorldInfo = worldData;
        }

        /// <summary>
        /// Same layout as ReadWorldInfoAll, except that a 16-bit firmware value comes first.
        /// </summary>
        private void ReadWorldInfoExtended(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (args is WorldInfoPacketEventArgs == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            WorldInfoPacketEventArgs realArgs = args as WorldInfoPacketEventArgs;
            WorldData worldData = new WorldData();
            // Any read failure is swallowed, so a short packet still completes with whatever
            // fields were filled in so far. The firmware value is read only to skip past it.
            try {
                uint firmware = packet.ReadShort();
                worldData.Master = (packet.ReadByte() & (byte)0x01) == 0x01;
                worldData.X = (short)packet.ReadShort();
                worldData.Y = (short)packet.ReadShort();
                worldData.MaxCoverage = (short)packet.ReadShort();
                worldData.TypicalCoverage = (short)packet.ReadShort();
                
                while ((packet.GetPacketSize() - packet.GetCurrentReadPosition()) > 2) {
                    worldData.Slaves.Add(packet.ReadByte());
                }
            } catch (Exception) { }
            // Kept outside the try so that the request still completes when reading stopped early.
            realArgs.WorldInfo = worldData;
        }

        /// <summary>
        /// Layout: map type byte, map id byte, signed 16-bit X and Y, a width byte, a second size
        /// byte, then width times width map bytes.
        /// </summary>
        private void ReadWorldInfoMapRequest(Packet packet, PacketEventArgs args)
        {
            if (packet == null) {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null) {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (args is WorldInfoPacketEventArgs == false) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            WorldInfoPacketEventArgs realArgs = args as WorldInfoPacketEventArgs;
            byte type = packet.ReadByte();
            byte id = packet.ReadByte();

            Int16 x = (short)packet.ReadShort();
            Int16 y = (short)packet.ReadShort();
            byte width = packet.ReadByte();
            byte high = packet.ReadByte();

            // The map is read as a square of width by width bytes. The second size byte is stored
            // as the maximum value, not as the height; for example, a width of 4 reads 16 bytes.
            byte[] map = new byte[width * width];
            // Row-major order: the byte for row i and column j goes to index i * width + j, so
            // with width 3, row 1 column 2 lands at index 5.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    map[(i * width) + j] = packet.ReadByte();
                }
            }

            // The id comes from the reply, not from the request that asked for the map.
            PathMapData pathMap = new PathMapData(id);
            pathMap.X = x;
            pathMap.Y = y;
            pathMap.Width = width;
            pathMap.Height = width;
            

            // Type 1 fills the path map and type 2 fills the init map; any other type returns a
            // map with neither filled in.
            if (type == (byte)RTCCMapType.PATH)
            {
                pathMap.PathMap = map;
                pathMap.PathFmax = high;
            }
            else if (type == (byte)RTCCMapType.INITN)
            {
                pathMap.InitNMap = map;
                pathMap.InitNFmax = high;
            }

            // Setting PathMap signals completion, so this must stay the last step after the map
            // fields are filled.
            realArgs.PathMap = pathMap;
        }

        /// <summary>
        /// Reads no payload bytes; the arrival of a reply under the reset sub-command is the whole
        /// answer.
        /// </summary>
        private void ReadWorldInfoMapReset(Packet packet, PacketEventArgs args) {
            if (packet == null) {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null) {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            WorldInfoCommands.WorldInfoPacketEventArgs realArgs = args as WorldInfoPacketEventArgs;
            if (realArgs == null) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            realArgs.ResetResponseReceived();
        }

        /// <summary>
        /// Entry point for every world info reply; the sub-command chooses the reader, and each
        /// reader checks that args has the expected type before filling it.
        /// </summary>
        internal void ReadWorldInfo(Packet packet, byte subcommand, PacketEventArgs args)
        {
            if (packet == null) {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            // Replies that arrive without a pending request are dropped. Unknown sub-commands are
            // ignored.
            if (args == null)
            {
                return; 
            }
            
            switch (subcommand)
            {
                case WorldInfoSubCommands.WORLDINFO_GETALL:
                    ReadWorldInfoAll(packet, args);
                    break;

                case WorldInfoSubCommands.WORLDINFO_GETALLEXTENDED:
                    ReadWorldInfoExtended(packet, args);
                    break;
                case WorldInfoSubCommands.WORLDINFO_GET_MAP:
                    ReadWorldInfoMapRequest(packet,args);
                    break;

                case WorldInfoSubCommands.WORLDINFO_RESETNETWORK:
                    ReadWorldInfoMapReset(packet, args);
                    break;

                default:
                    break;
            }
        }
        #endregion

        #region Write methods

        /// <summary>
        /// Writes only the header, at normal priority unless one is given; callers add the
        /// sub-command and payload, and the footer must come last.
        /// </summary>
        private Packet CreateStandardWorldInfoPacket(byte priority = (byte)PacketPriorities.NORMAL)
        {
            Packet packet = new Packet();
            PacketHeader header = packetTransmitter.CreateStandardHeader(Command.WORLDINFO, priority);

            packet.WriteHeader(header, Packet.DEFAULT_RESPONSE_VALUE, true);
            return packet;
        }

        /// <summary>
        /// The reply is expected under the same sub-command as the request and is parsed by
        /// ReadWorldInfoAll.
        /// </summary>
        internal void WriteWorldInfoAsync(int timeout, WorldInfoPacketEventArgs args)
        {
            Packet packet = CreateStandardWorldInfoPacket();
            byte subCommand = WorldInfoSubCommands.WORLDINFO_GETALL;
            packet.WriteByte(subCommand);
            packet.WriteFooter();
            packetTransmitter.SendPacket(packet, Command.WORLDINFO, subCommand, timeout, args);
        }

        /// <summary>
        /// The reply is parsed by ReadWorldInfoExtended, which expects the firmware value ahead of
        /// the usual fields.
        /// </summary>
        internal void WriteWorldInfoExtendedAsync(int timeout, WorldInfoPacketEventArgs args)
        {
            Packet packet = CreateStandardWorldInfoPacket();
            byte subCommand = WorldInfoSubCommands.WORLDINFO_GETALLEXTENDED;
            packet.WriteByte(subCommand);
            packet.WriteFooter();
            packetTransmitter.SendPacket(packet, Command.WORLDINFO, subCommand, timeout, args);
        }

        /// <summary>
        /// The reset is sent at maximum priority, and the priority value is also repeated in the
        /// payload after the sub-command.
        /// </summary>
        internal void WriteWorldInfoResetAsync(int timeout, WorldInfoPacketEventArgs args)
        {
            Packet packet = CreateStandardWorldInfoPacket(WorldInfoSubCommands.WORLDINFO_MAXPRIORITY);
            byte subCommand = WorldInfoSubCommands.WORLDINFO_RESETNETWORK;
            packet.WriteByte(subCommand);
            packet.WriteByte(WorldInfoSubCommands.WORLDINFO_MAXPRIORITY);
            packet.WriteFooter();
            packetTransmitter.SendPacket(packet, Command.WORLDINFO, subCommand, timeout, args);
        }

        /// <summary>
        /// Sent at maximum priority with the map type and id after the sub-command;
        /// ReadWorldInfoMapRequest then reads the type and id back from the reply to choose which
        /// map to fill.
        /// </summary>
        internal void WriteWorldInfoPathMapAsync(RTCCMapType type, byte id, int timeout, WorldInfoPacketEventArgs args)
        {
            Packet packet = CreateStandardWorldInfoPacket(WorldInfoSubCommands.WORLDINFO_MAXPRIORITY);
            byte subCommand = WorldInfoSubCommands.WORLDINFO_GET_MAP;
            packet.WriteByte(subCommand);
            packet.WriteByte((byte)type);
            packet.WriteByte(id);
            packet.WriteFooter();
            packetTransmitter.SendPacket(packet, Command.WORLDINFO, subCommand, timeout, args);
        }
         #endregion
    }
}
