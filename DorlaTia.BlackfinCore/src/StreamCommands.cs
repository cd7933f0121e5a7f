/*
 * Sends stream requests, which ask the device to report another command's data repeatedly or once,
 * and completes their pending args when replies arrive. Both write methods lay out the same
 * payload after the stream header. That payload is period and timeout as shorts, the streamed
 * sub-command and trigger, a byte packing command code and priority, and a final mode byte
 * choosing stream or single shot. A streamed request is matched under the stream command itself. A
 * single shot is matched under the streamed command and sub-command, so that command's own reader
 * handles its data reply.
 */
namespace DorlaTia.BlackfinCore
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Sending and receiving Stream commands.
    /// </summary>
    internal sealed class StreamCommands
    {
        private readonly IPacketTransmitter m_packetTransmitter;

        /// <summary>
        /// Fields of a stream request: the command byte holds the command code above the
        /// transport priority, and the last byte picks a stream or a single shot.
        /// </summary>
        private static class Stream
        {
            internal const byte COMMAND_MASK = 0x3F;
            internal const byte TRANSPORT_MASK = 0x03;
            internal const byte BLACKFIN_STREAM_STREAM = (byte)StreamSubCommands.POLL;
            internal const byte BLACKFIN_STREAM_SINGLESHOT = (byte)StreamSubCommands.SINGLESHOT;
        }

        /// <summary>
        /// Heartbeat sub-commands that can be streamed.
        /// </summary>
        private static class Heartbeat
        {
            internal const byte SUBC_RESULT_DATA_INDIVIDUAL_COUNTERS = 0x01;
        }

        internal StreamCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        #region Read Stream commands

        /// <summary>
        /// The subcommand is not examined. Any stream reply with StreamPacketEventArgs waiting sets
        /// StreamResponse, whose setter calls DataReceived, and replies with no args are dropped.
        /// </summary>
        internal void ReadStream(Packet packet, byte subcommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(
                    "packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                return;
            }

            if (!(args is StreamPacketEventArgs))
            {
                throw new InvalidOperationException(
                    MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            (args as StreamPacketEventArgs).StreamResponse = true;
        }

        internal class StreamPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(
                Result result, StreamPacketEventArgs args);

            internal event ReplyHandler ReplyHandlerEvent;

            private bool m_streamResponse;
            internal bool StreamResponse
            {
                get
                {
                    return m_streamResponse;
                }

                set
                {
                    m_streamResponse = value;
                    DataReceived();
                }
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }

        internal class SingleShotStreamPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(
                Result result, SingleShotStreamPacketEventArgs args);

            internal event ReplyHandler ReplyHandlerEvent;

            /// <summary>
            /// Marks a single-shot request as answered by calling DataReceived; these args hold no
            /// reply data of their own.
            /// </summary>
            public void GotData()
            {
                DataReceived();
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }
        #endregion

        /// <summary>
        /// Header for every stream request; the caller writes the payload and ends with
        /// WriteFooter.
        /// </summary>
        private Packet CreateStandardStreamPacket()
        {
            var packet = new Packet();

            PacketHeader header = m_packetTransmitter.CreateStandardHeader(
                Blackfin.BLACKFIN_CMD_STREAMCMD, Blackfin.BLACKFIN_CMDALL_SET);

            packet.WriteHeader(
                header, Blackfin.BLACKFIN_DEVICE_STANDARD, Blackfin.BLACKFIN_LCISDK_REQUEST_RESPONSE);

            return packet;
        }

        #region Write Stream commands

        internal void WriteStreamRequestAsync(
            StreamData data, int timeout, StreamPacketEventArgs args)
        {
            byte ubCode = 0;

            Packet packet = CreateStandardStreamPacket();
            // The period is narrowed to 16 bits before it is written.
            packet.WriteShort((short)data.period);
            packet.WriteShort(data.timeout);
            packet.WriteByte(data.subcommand);
            packet.WriteByte(data.trigger);

            // The low six bits of the command code go in bits 2 to 7 and the low two bits of the
            // priority in bits 0 and 1. For command code 0x12 and priority 1, 0x12 << 2 = 0x48,
            // then 0x48 | 0x01 = 0x49. A code above 0x3F loses its upper bits, so 0x45 is sent as
            // 0x05.
            ubCode = (byte)(data.commandcode & Stream.COMMAND_MASK);
            ubCode <<= 2;
            ubCode |= (byte)(data.priority & Stream.TRANSPORT_MASK);
            packet.WriteByte(ubCode);
            packet.WriteByte(Stream.BLACKFIN_STREAM_STREAM);
            packet.WriteFooter();

            data.lastreq = DateTime.Now.Ticks;

            // Registered under the stream command with sub-command 0, not under the streamed
            // command.
            m_packetTransmitter.SendPacket(
                packet, Blackfin.BLACKFIN_CMD_STREAMCMD, 0, timeout, args);
        }

        internal void WriteSingleStreamRequestAsync(
            StreamData data, int timeout, SingleShotStreamPacketEventArgs args)
        {

            Packet packet = CreateStandardStreamPacket();
            packet.WriteShort((short)data.period);
            packet.WriteShort(data.timeout);
            packet.WriteByte(data.subcommand);
            packet.WriteByte(data.trigger);


            // Same packing as in WriteStreamRequestAsync, done in one expression.
            byte command = (byte)((data.commandcode & Stream.COMMAND_MASK) << 2);
            command |= (byte)(data.priority & Stream.TRANSPORT_MASK);
            
            packet.WriteByte(command);
            packet.WriteByte(Stream.BLACKFIN_STREAM_SINGLESHOT);
            packet.WriteFooter();

            byte internalSubcommand = data.subcommand;
            // stream heartbeat individual counter has event. So SUBC_RESULT_DATA has to be 1 (event)
            // added 4 to subcommand
            if (data.commandcode == Blackfin.BLACKFIN_CMD_HEARTBEATCMD &&
                data.subcommand == Heartbeat.SUBC_RESULT_DATA_INDIVIDUAL_COUNTERS)            
            {
                // For example, sub-command 0x01 on the heartbeat command becomes 0x05 here, while
                // the payload above still carries 0x01. Only the value used to match the reply
                // changes.
                internalSubcommand |= 4;
            }

            m_packetTransmitter.SendPacket(
                packet, data.commandcode, internalSubcommand, timeout, args);
        }
        #endregion
    }
}
