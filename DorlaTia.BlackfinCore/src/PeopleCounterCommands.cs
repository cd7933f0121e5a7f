/*
 * Builds people-counter request packets and decodes the replies passed to ReadPeopleCounter, which
 * picks a reader by sub-command. Result data is decoded into a CountDataCommsStruct. The decoded
 * data is stored on any pending PeopleCounterPacketEventArgs and also raised through
 * CurrentCountDataEvent, so count packets that no request waits for still reach subscribers.
 * Assigning ResultData is what tells the args that their reply has arrived.
 */
namespace DorlaTia.BlackfinCore
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Sending and receiving People Counter commands.
    /// </summary>
    internal sealed class PeopleCounterCommands
    {
        /// <summary>
        /// Used to build and send packets, and passed as the sender of CurrentCountDataEvent.
        /// </summary>
        private readonly IPacketTransmitter m_packetTransmitter;

        /// <summary>
        /// People counter sub-commands.
        /// </summary>
        private static class PeopleCounter
        {
            internal const byte SUBC_RESULT_DATA = (byte)PeopleCounterSubCommands.COUNTS;
            internal const byte SUBC_RESET_COUNTS = (byte)PeopleCounterSubCommands.RESET_COUNTS;
        }

        /// <summary>
        /// Raised for every decoded result-data packet, whether or not a request is waiting for it.
        /// </summary>
        internal event BlackfinEventHandler<CountDataCommsStruct> CurrentCountDataEvent;

        internal PeopleCounterCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        #region Read PeopleCounter commands

        private void ReadResultData(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(
                    "packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            // Null args is allowed here, since count data may arrive with no pending request.
            // Single-shot stream args pass this check but are not given the data below, so only
            // the event carries it to them.
            if ((args != null) && !(args is PeopleCounterPacketEventArgs) && !(args is StreamCommands.SingleShotStreamPacketEventArgs))
            {
                throw new InvalidOperationException(
                    MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            // With neither a waiting request nor a subscriber, the payload is left unread.
            if ((args == null) && (CurrentCountDataEvent == null))
            {
                return;
            }

            var data = new CountDataCommsStruct();

            // Each count takes four bytes of what remains after the read position. For example, 12
            // bytes left gives a capacity of 3 and three reads, while a trailing 1 to 3 bytes
            // stays unread.
            data.Counts.Capacity = (int)((packet.GetPacketSize() - packet.GetCurrentReadPosition()) / 4);
            while (packet.GetPacketSize() - packet.GetCurrentReadPosition() >= 4)
            {
                data.Counts.Add(packet.ReadLong());
            }

            var peopleCounterPacketEventArgs = args as PeopleCounterPacketEventArgs;
            if (peopleCounterPacketEventArgs != null)
            {
                // The ResultData setter calls DataReceived, so this stores the counts and
                // completes the request before the event is raised.
                peopleCounterPacketEventArgs.ResultData = data;
            }

            if (CurrentCountDataEvent != null)
            {
                CurrentCountDataEvent(
                    m_packetTransmitter, new BlackfinEventArgs<CountDataCommsStruct>(data));
            }
        }

        /// <summary>
        /// Unlike result data, this reply needs pending PeopleCounterPacketEventArgs. It completes
        /// them by assigning a null ResultData, which still triggers DataReceived.
        /// </summary>
        private void ReadResetCounts(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(
                    "packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException(
                    "args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is PeopleCounterPacketEventArgs))
            {
                throw new InvalidOperationException(
                    MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            (args as PeopleCounterPacketEventArgs).ResultData = null;
        }

        internal void ReadPeopleCounter(
            Packet packet,
            byte subcommand,
            PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(
                    "packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            // Only result data may be handled without args. Any other reply with no waiting
            // request is dropped here, before ReadResetCounts would throw on null. Sub-commands
            // missing from the switch are ignored.
            if ((args == null) && (subcommand != PeopleCounter.SUBC_RESULT_DATA))
            {
                return;
            }

            switch (subcommand)
            {
                case PeopleCounter.SUBC_RESULT_DATA:
                    ReadResultData(packet, args);
                    break;
                case PeopleCounter.SUBC_RESET_COUNTS:
                    ReadResetCounts(packet, args);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Starts a request with the people-counter command header; callers append the sub-command
        /// byte and must write the footer last.
        /// </summary>
        private Packet CreateStandardPeopleCounterPacket()
        {
            var packet = new Packet();

            PacketHeader header = m_packetTransmitter.CreateStandardHeader(
                Blackfin.BLACKFIN_CMD_PEOPLECOUNTERCMD, Blackfin.BLACKFIN_CMDALL_SET);

            packet.WriteHeader(
                header, Blackfin.BLACKFIN_DEVICE_STANDARD, Blackfin.BLACKFIN_LCISDK_REQUEST_RESPONSE);

            return packet;
        }

        #region Write PeopleCounter commands

        internal void WriteResetStreamCountsAsync(
            int timeout, PeopleCounterPacketEventArgs args)
        {
            Packet packet = CreateStandardPeopleCounterPacket();

            // The same value is written into the payload and given to SendPacket, so the reply
            // comes back to ReadResetCounts with these args.
            const byte SUBCOMMAND = PeopleCounter.SUBC_RESET_COUNTS;

            packet.WriteByte(SUBCOMMAND);

            packet.WriteFooter();

            m_packetTransmitter.SendPacket(
                packet, Blackfin.BLACKFIN_CMD_PEOPLECOUNTERCMD, SUBCOMMAND, timeout, args);
        }

        #endregion

        internal class PeopleCounterPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(
                Result result, PeopleCounterPacketEventArgs args);

            internal event ReplyHandler ReplyHandlerEvent;

            private CountDataCommsStruct m_resultData;
            internal CountDataCommsStruct ResultData
            {
                get
                {
                    return m_resultData;
                }

                set
                {
                    m_resultData = value;
                    DataReceived();
                }
            }

            /// <summary>
            /// Forwards the result to ReplyHandlerEvent subscribers, and does nothing when there
            /// are none.
            /// </summary>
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
