using System;
using System.Linq;
using System.Reflection;

using Log = DorlaTia.BlackfinCore.CountLogCommands;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// This class handles the packets destined for and originating from the Blackfin's DateTime command class.
    /// </summary>
    internal sealed class DateTimeCommands
    {
        private readonly IPacketTransmitter m_packetTransmitter;

        /// <summary>
        /// DateTimeCommands constructor.
        /// </summary>
        internal DateTimeCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        /// <summary>
        ///  This function is responsible for reading the response packet
        ///  from the Blackfin related to gettting the date time.
        /// </summary>
        /// <param name="packet"> The packet sent back from the Blackfin to be processed.</param>
        /// <param name="args"> Arguments related to the processed packet.</param>
        private void ReadDateTimeGet(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is DateTimePacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            //args type is correct so cast the packet event to the correct type
            DateTimePacketEventArgs TempArgs = args as DateTimePacketEventArgs;

            // The device time is kept as the raw uint from the reply and is never converted here.
            uint pritaraTime = packet.ReadLong();
            TempArgs.Time = pritaraTime;
        }

        /// <summary>
        /// Read the response to a set DateTime command
        /// </summary>
        /// <param name="packet">The packet sent back from the Blackfin to be processed.</param>
        /// <param name="args">Arguments related to the processed packet.</param>
        private void ReadDateTimeSet(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }
            if (!(args is DateTimePacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            //args type is correct so cast the packet event to the correct type
            DateTimePacketEventArgs TempArgs = args as DateTimePacketEventArgs;

            // A set reply carries no time. Assigning 0 exists only to call DataReceived and
            // complete the request.
            TempArgs.Time = 0;
        }

        /// <summary>
        /// This method determines what kind of DateTime packet we received and calls the appropriate read function.
        /// </summary>
        /// <param name="packet">Packet to process</param>
        /// <param name="args">Parameters that are returned from the packet processing</param>
        internal void ReadDateTime(Packet packet, byte subCommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                return; //this packet was asynchrous and has already been processed and the user notified of completion
            }

            //determine sub command and process
            switch (subCommand)
            {
                case (byte)DateTimeSubCommands.GET:
                    ReadDateTimeGet(packet, args);
                    break;
                case (byte)DateTimeSubCommands.SET:
                    ReadDateTimeSet(packet, args);
                    break;
            }
        }

        // Write Methods
        /// <summary>
        /// This method creates the standard header for a DateTime packet to be sent.
        /// </summary>
        /// <returns>A Packet with its standard header properly set.</returns>
        private Packet CreateStandardDateTimePacket()
        {
            Packet pkt = new Packet();
            PacketHeader header = m_packetTransmitter.CreateStandardHeader((byte)BlackfinCommand.DATE_TIME_COMMAND, (byte)PacketPriorities.NORMAL);
            pkt.WriteHeader(header, Packet.DEFAULT_RESPONSE_VALUE, true);
            return pkt;
        }

        /// <summary>
        /// This method gets the present value of the DateTime.
        /// </summary>
        internal void WriteGetDateTimeAsync(int timeout, DateTimePacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardDateTimePacket();

            //write command packet
            byte subCommand = (byte)DateTimeSubCommands.GET;
            pkt.WriteByte(subCommand);
            // The get request carries a zero time field, so it has the same length as a set
            // request.
            pkt.WriteLong((uint)0);

            //write footer
            pkt.WriteFooter();

            //send packet
            m_packetTransmitter.SendPacket(pkt, (byte)BlackfinCommand.DATE_TIME_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// This method sets the Blackfin to a processor clock time value specified by the user.
        /// </summary>
        /// <param name="pritaraTime">The time value to set the clock to.</param>
        internal void WriteSetDateTimeAsync( uint pritaraTime, int timeout, DateTimePacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardDateTimePacket();

            //write command packet
            byte subCommand = (byte)DateTimeSubCommands.SET;
            pkt.WriteByte(subCommand);
            pkt.WriteLong(pritaraTime);
            //write footer
            pkt.WriteFooter();

            //send packet
            m_packetTransmitter.SendPacket(pkt, (byte)BlackfinCommand.DATE_TIME_COMMAND, subCommand, timeout, args);
        }

        // INTERNAL HELPER CLASSES
        // DateTime Packet Event Args ---------------------------------------------------------------------------------
        internal class DateTimePacketEventArgs : PacketEventArgs
        { 
            internal delegate void ReplyHandler(Result result, DateTimePacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private uint m_time;

            /// <summary>
            /// Get or set the DateTime value.
            /// </summary>
            internal uint Time
            {
                get
                {
                    return m_time;
                }
                set
                {
                    m_time = value;
                    // Completion is signalled whenever Time is set, so it must be assigned exactly
                    // once per reply.
                    DataReceived();
                }
            }

            /// <summary>
            /// This command signals that a reply event handler needs called.
            /// </summary>
            /// <param name="result"> The reason the packet is being sent back to the user.</param>
            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }
    }
}
