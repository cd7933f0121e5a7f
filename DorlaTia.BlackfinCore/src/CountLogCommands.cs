using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Log = DorlaTia.BlackfinCore.CountLogCommands;
using System.Threading;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// This class handles the packets destined for and originating from the Blackfin's background CountLog.
    /// </summary>
    internal sealed class CountLogCommands
    {
        /// <summary>
        /// The value is sent as one byte in address queries and is read back from their replies.
        /// </summary>
        internal enum GeneralLogType : byte { BluetoothRAM = 0x00, BluetoothSDCard = 0X01 };

        /// <summary>
        /// This byte goes on the wire as the subcommand of the request. The reply is routed by
        /// CountLogSubCommands.LOG2_ADDRESS_QUERY.
        /// </summary>
        private const byte LOG2_ADDRESS_QUERY_REQUEST = (byte)CountsSubCommand.LOG2_ADDRESS_QUERY;
        /// <summary>
        /// The wire byte for a request by time range. It is paired with the
        /// LOG2_ADDRESS_QUERY_BY_TIME_RANGE routing value in the same way.
        /// </summary>
        private const byte LOG2_ADDRESS_QUERY_BY_TIME_RANGE_REQUEST = (byte)CountsSubCommand.LOG2_TIME_RANGE_QUERY;

        private readonly IPacketTransmitter packetTransmitter;

        /// <summary>
        /// CountLogCommands constructor.
        /// </summary>
        internal CountLogCommands(IPacketTransmitter packetTransmitter)
        {
            this.packetTransmitter = packetTransmitter;
        }

        /// <summary>
        /// Handles taking in response packets from the CountLog command class and notifying the user.
        /// </summary>
        /// <param name="packet">The packet received from the Blackfin which is being returned to the user.</param>
        /// <param name="subCommand">The subcommand of the packet.</param>
        /// <param name="args">The packet that will hold the returned parameters from the Blackfin.</param>
        internal void ReadCountLog(Packet packet, byte subCommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                // A null args means the caller is no longer waiting, so the reply is dropped.
                return;   //this packet was asynchrous and has already been processed and the user notified of completion
            }
            switch (subCommand)
            {
                case (byte)CountLogSubCommands.GET_BY_INDEX:
                    ReadGetByIndex(packet, args);
                    break;
                case (byte)CountLogSubCommands.GET_INDEX_RANGE:
                    ReadGetIndexRange(packet, args);
                    break;
                case (byte)CountLogSubCommands.GET_BY_TIME:
                    ReadGetByTime(packet, args);
                    break;
                case (byte)CountLogSubCommands.RESET:
                    ReadResetCountLog(packet, args);
                    break;
                case (byte)CountLogSubCommands.LOG2_ADDRESS_QUERY:
                    ReadLog2AddressQuery(packet, args);
                    break;
                case (byte)CountLogSubCommands.LOG2_ADDRESS_QUERY_BY_TIME_RANGE:
                    ReadLog2AddressQueryByTimeRange(packet, args);
                    break;
                // Unknown subcommands are ignored, and the caller's args stay unset.
                default:
                    break;
            }
        }

        /// <summary>
        /// This method interprets the packet sent back from the Blackfin as to the contents of the count log.
        /// </summary>
        /// <param name="packet">The message returned from the Blackfin containing the contents of the 
        /// count log.</param>
        /// <param name="args">The packet that will hold the returned parameters from the Blackfin.</param>
        private void ReadGetByIndex(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is CountLogPacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }
            CountLogPacketEventArgs countLogArgs = args as CountLogPacketEventArgs;

            // The reply starts with the index of its first entry. Each following entry takes the
            // next index.
            uint entry = packet.ReadLong();
            LogData result = new LogData();

            // The last two bytes of the packet are taken to be the footer, so the loop stops when
            // two or fewer bytes remain.
            while (packet.GetPacketSize() - packet.GetCurrentReadPosition() > 2)
            {
                // The length byte counts itself, the type byte and the four-byte time stamp. For
                // example, 10 gives 4 bytes of data. A length below 6 wraps around the byte range
                // and gives a large count.
                byte length = (byte)(packet.ReadByte() - 6); // 6 for length, entry type and time stamp
                byte type = packet.ReadByte();
                uint time = packet.ReadLong();
                LogEntry newEntry = new LogEntry();
                newEntry.TimeStamp = time;
                newEntry.Type = type;
                newEntry.Size = length;
                newEntry.Data = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    newEntry.Data[i] = packet.ReadByte();
                }

                //replace the entry if it is already in the list, otherwise add it
                if (result.Entries.ContainsKey(entry))
                {
                    result.Entries.Remove(entry);
                }
                result.Entries.Add(entry, newEntry);

                entry++;
            }
            // Assigning the result signals completion, so it must happen after the whole packet
            // has been read.
            countLogArgs.CountLog = result;
        }

        /// <summary>
        /// This method interprets the packet sent back from the Blackfin as to the range of valid entries
        /// in the count log.
        /// </summary>
        /// <param name="packet">The packet received from the Blackfin.</param>
        /// <param name="args">The packet that will hold the returned parameters from the Blackfin.</param>
        private void ReadGetIndexRange(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is CountLogPacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }
            CountLogPacketEventArgs countLogArgs = args as CountLogPacketEventArgs;

            LogData data = new LogData();
            // The three indexes are read in the order oldest, first, next, which is the layout the
            // reply is read with here.
            data.OldestEntry = packet.ReadLong();
            data.FirstEntry = packet.ReadLong();
            data.NextEntry = packet.ReadLong();
            countLogArgs.CountLog = data;
        }

        /// <summary>
        /// This method takes a log packet returned from the Blackfin and interprets the contents of the packet,
        /// and informs the user.
        /// </summary>
        /// <param name="packet">The contents of the log returned by the Blackfin.</param>
        /// <param name="args">The packet that will hold the returned parameters from the Blackfin.</param>
        private void ReadGetByTime(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is CountLogPacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }
            CountLogPacketEventArgs countLogArgs = args as CountLogPacketEventArgs;

            // The reply to a time query is read with the same layout as the index range reply. It
            // returns the bounds and no entries.
            LogData data = new LogData();
            data.OldestEntry = packet.ReadLong();
            data.FirstEntry = packet.ReadLong();
            data.NextEntry = packet.ReadLong();
            countLogArgs.CountLog = data;
        }

        /// <summary>
        /// This method informs the user if the log was cleared on the Blackfin.
        /// </summary>
        /// <param name="packet">The return packet from the Blackfin informing us if the count log 
        /// was cleared.</param>
        /// <param name="args">The packet that will hold the returned parameters from the Blackfin.</param>
        private void ReadResetCountLog(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is CountLogPacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }
            CountLogPacketEventArgs countLogArgs = args as CountLogPacketEventArgs;

            //notify user that the count log was reset
            countLogArgs.CountLog = null;
        }

        /// <summary>
        /// This method processes a packet containing the address information about
        /// requested address range.
        /// </summary>
        /// <param name="packet">The packet containing the log item information.</param>
        /// <param name="args">The packet that will hold the returned parameters from the Blackfin.</param>
        private void ReadLog2AddressQuery(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is GeneralLogAddressPacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            GeneralLogAddressInfo addressInfo = new GeneralLogAddressInfo();

            // One byte for the log type comes first. Then come the 12-byte records (index,
            // address, size) until the packet is used up.
            addressInfo.LogType = (GeneralLogType)packet.ReadByte();
            // A reply with no records gives an empty Entries list, not null.
            while (packet.GetBytesRemaining() > 0)
            {
                AddressEntry addressEntry = new AddressEntry();
                addressEntry.EntryIndex = packet.ReadLong();
                addressEntry.EntryAddress = packet.ReadLong();
                addressEntry.EntrySize = packet.ReadLong();
                addressInfo.Entries.Add(addressEntry);
            }
            
            GeneralLogAddressPacketEventArgs PEventArgs = args as GeneralLogAddressPacketEventArgs;
            PEventArgs.AddressInfo = addressInfo;
        }

        /// <summary>
        /// This method processes a packet containing the address information about
        /// requested address range.
        /// </summary>
        /// <param name="packet">The packet containing the log item information.</param>
        /// <param name="args">The packet that will hold the returned parameters from the Blackfin.</param>
        private void ReadLog2AddressQueryByTimeRange(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is GeneralLogAddressByTimeRangePacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }
            GeneralLogAddressInfoTimeRange addressInfo = new GeneralLogAddressInfoTimeRange();
            // This reader is created but not used in this method.
            GenericLogSizeReader readSize = new GenericLogSizeReader();

            // Fixed layout: the type byte, two time stamps, then two 12-byte records, one for the
            // oldest entry and one for the newest.
            addressInfo.LogType = (GeneralLogType)packet.ReadByte();
            addressInfo.TimestampLowerLimit = packet.ReadLong();
            addressInfo.TimestampUpperLimit = packet.ReadLong();

            addressInfo.OldestEntry = new AddressEntry();
            addressInfo.OldestEntry.EntryIndex = packet.ReadLong();
            addressInfo.OldestEntry.EntryAddress = packet.ReadLong();
            addressInfo.OldestEntry.EntrySize = packet.ReadLong();

            addressInfo.NewestEntry = new AddressEntry();
            addressInfo.NewestEntry.EntryIndex = packet.ReadLong();
            addressInfo.NewestEntry.EntryAddress = packet.ReadLong();
            addressInfo.NewestEntry.EntrySize = packet.ReadLong();

            GeneralLogAddressByTimeRangePacketEventArgs PEventArgs = args as GeneralLogAddressByTimeRangePacketEventArgs;
            PEventArgs.AddressInfo = addressInfo;
        }


        /// <summary>
        /// This method writes the packet to get the contents of the count log. 
        /// </summary>
        /// <param name="firstEntry">The first entry to be included in the log.</param>
        /// <param name="lastEntry">The last entry to be included in the log.</param>
        /// <param name="timeout">A Timeout value of -1 means the function will not return until
        /// a response is returned from the Blackfin.</param>
        /// <param name="args">The packet containing the log item information.</param>
        internal void WriteGetCountLogAsync(uint firstEntry, uint lastEntry, int timeout, CountLogPacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardCountLogPacket();

            //write command packet
            byte subCommand = (byte)CountLogSubCommands.GET_BY_INDEX;
            pkt.WriteByte(subCommand);
            pkt.WriteLong(firstEntry);
            pkt.WriteLong(lastEntry);

            //write footer
            pkt.WriteFooter();
            
            // This must happen before the send, because ValidatePacket checks the reply against
            // this range.
            args.SetExpectedRange(firstEntry, lastEntry);

            //send packet
            packetTransmitter.SendPacket(pkt, (byte)BlackfinCommand.COUNT_LOG_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// This method writes the packet to get the contents of the count log. 
        /// </summary>
        /// <param name="startTime">The first entry to be included in the log.</param>
        /// <param name="endTime">The last entry to be included in the log.</param>
        /// <param name="timeout">A Timeout value of -1 means the function will not return until a 
        /// response is returned from the Blackfin.</param>
        /// <param name="args">The packet containing the log item information.</param>
        internal void WriteGetCountLogByTimeAsync(uint startTime, uint endTime, int timeout, CountLogPacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardCountLogPacket();

            //write command packet
            byte subCommand = (byte)CountLogSubCommands.GET_BY_TIME;
            pkt.WriteByte(subCommand);
            pkt.WriteLong(startTime);
            pkt.WriteLong(endTime);

            //write footer
            pkt.WriteFooter();

            //send packet
            packetTransmitter.SendPacket(pkt, (byte)BlackfinCommand.COUNT_LOG_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// This method gets information about the count log (i.e. the lowest and highest entries).
        /// </summary>
        /// <param name="timeout">A Timeout value of -1 means the function will not return until a response is 
        /// returned from the Blackfin.</param>
        /// <param name="args">The packet containing the log item information.</param>
        internal void WriteGetCountLogInfoAsync(int timeout, CountLogPacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardCountLogPacket();

            //write command packet
            byte subCommand = (byte)CountLogSubCommands.GET_INDEX_RANGE;
            pkt.WriteByte(subCommand);

            //write footer
            pkt.WriteFooter();

            //send packet
            packetTransmitter.SendPacket(pkt, (byte)BlackfinCommand.COUNT_LOG_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// This method forces the log to clear all log entries.
        /// </summary>
        /// <param name="timeout">A Timeout value of -1 means the function will not return until a response is
        /// returned from the Blackfin.</param>
        /// <param name="args">The packet containing the log item information.</param>
        internal void WriteClearCountLogAsync(int timeout, CountLogPacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardCountLogPacket();

            //write command packet
            byte subCommand = (byte)CountLogSubCommands.RESET;
            pkt.WriteByte(subCommand);

            //write footer
            pkt.WriteFooter();

            //send packet
            packetTransmitter.SendPacket(pkt, (byte)BlackfinCommand.COUNT_LOG_COMMAND, subCommand, timeout, args);
        }

        internal void WriteAppLog2AddressQuery(GeneralLogType logType, uint startIndex, uint endIndex, int timeout, GeneralLogAddressPacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardCountLogPacket();

            //write command packet
            byte subCommand = (byte)CountLogSubCommands.LOG2_ADDRESS_QUERY;
            // The wire byte differs from the routing subcommand passed to SendPacket below. Both
            // are needed, so neither can replace the other.
            pkt.WriteByte(LOG2_ADDRESS_QUERY_REQUEST);
            pkt.WriteByte((byte)logType);
            pkt.WriteLong(startIndex);
            pkt.WriteLong(endIndex);

            //write footer
            pkt.WriteFooter();

            //send packet
            packetTransmitter.SendPacket(pkt, (byte)BlackfinCommand.COUNT_LOG_COMMAND, subCommand, timeout, args);
        }

        internal void WriteAppLog2AddressQueryByTime(GeneralLogType logType, uint startTime, uint endTime, int timeout, GeneralLogAddressByTimeRangePacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardCountLogPacket();

            //write command packet
            byte subCommand = (byte)CountLogSubCommands.LOG2_ADDRESS_QUERY_BY_TIME_RANGE;
            // As in the index query, the wire byte and the routing subcommand are separate values.
            pkt.WriteByte(LOG2_ADDRESS_QUERY_BY_TIME_RANGE_REQUEST);
            pkt.WriteByte((byte)logType);
            pkt.WriteLong(startTime);
            pkt.WriteLong(endTime);

            //write footer
            pkt.WriteFooter();

            //send packet
            packetTransmitter.SendPacket(pkt, (byte)BlackfinCommand.COUNT_LOG_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// This method creates the standard header for a count log packet to be sent.
        /// </summary>
        /// <returns>A packet with a properly set header.</returns>
        private Packet CreateStandardCountLogPacket()
        {
            Packet pkt = new Packet();
            PacketHeader header = packetTransmitter.CreateStandardHeader((byte)BlackfinCommand.COUNT_LOG_COMMAND, (byte)PacketPriorities.NORMAL);
            pkt.WriteHeader(header, Packet.DEFAULT_RESPONSE_VALUE, true);
            return pkt;
        }

        // INTERNAL HELPER CLASSES
        // Count Log Packet Event Args ---------------------------------------------------------------------------------
        internal class CountLogPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(Result result, CountLogPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private LogData countlog;

            /// <summary>
            /// Both start at zero, so a range is "set" even if SetExpectedRange is never called.
            /// The check below only catches last &lt; first.
            /// </summary>
            private uint firstExpectedIndex = 0;
            private uint lastExpectedIndex = 0;

            /// <summary>
            /// Get or set the count log.
            /// </summary>
            internal LogData CountLog
            {
                get
                {
                    return countlog;
                }
                set
                {
                    countlog = value;
                    DataReceived();
                }
            }
            
            internal void SetExpectedRange(uint first, uint last)
            {
                firstExpectedIndex = first;
                lastExpectedIndex = last;
            }

            /// <summary>
            /// Checks that a get-by-index reply covers exactly the requested range. Other
            /// subcommands always pass.
            /// </summary>
            internal override bool ValidatePacket(Packet pkt, byte command, byte subCommand)
            {
                //Only some sub commands need to be validated
                if (subCommand != (byte)CountLogSubCommands.GET_BY_INDEX)
                {
                    return true;
                }
                
                if (lastExpectedIndex < firstExpectedIndex)
                {
                    throw new NullReferenceException("Expected index range must be set when performing a count log get");
                }

                //Store our read position
                long oldPos = pkt.GetCurrentReadPosition();

                uint firstGotIndex = pkt.ReadLong();
                // Starts one below, so the first entry counted in the loop brings the index back
                // to firstGotIndex. For example, first 5 with 3 entries ends at 7.
                uint index = firstGotIndex - 1;
                if (firstGotIndex != firstExpectedIndex)
                {
                    return false;
                }

                while (pkt.GetPacketSize() - pkt.GetCurrentReadPosition() > 2)
                {
                    index++;
                    // Here the length byte is treated as counting itself, so this skips the rest
                    // of the entry. It must agree with the subtraction in ReadGetByIndex.
                    byte itemLength = (byte)(pkt.ReadByte() - 1); // the rest of the entry after its length byte
                    for (byte i = 0; i < itemLength; i++)
                    {
                        pkt.ReadByte();
                    }
                }

                // There is no seek, so the read position is restored by rewinding and reading
                // oldPos bytes again.
                pkt.ResetReadPtr();
                for (long i = 0; i < oldPos; i++)
                {
                    pkt.ReadByte();
                }

                // Passes only if the last entry in the reply has the last index that was asked
                // for. A reply cut short fails.
                return (lastExpectedIndex == index);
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



        

        internal class AddressEntry
        {
            public uint EntryIndex { get; set; }
            public uint EntryAddress { get; set; }
            public uint EntrySize { get; set; }
        }
        internal class GeneralLogAddressInfo
        {
            public GeneralLogAddressInfo()
            {
                Entries = new List<AddressEntry>();
            }
            public GeneralLogType LogType { get; set; }
            public List<AddressEntry> Entries { get; set; }
        }
        internal class GeneralLogAddressPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(Result result, GeneralLogAddressPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private GeneralLogAddressInfo addressInfo;

            /// <summary>
            /// Get or set the address information.
            /// </summary>
            internal GeneralLogAddressInfo AddressInfo
            {
                get
                {
                    return addressInfo;
                }
                set
                {
                    addressInfo = value;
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

        internal class GeneralLogAddressInfoTimeRange
        {
            public GeneralLogType LogType { get; set; }
            public uint TimestampLowerLimit { get; set; }
            public uint TimestampUpperLimit { get; set; }
            public AddressEntry OldestEntry { get; set; }
            public AddressEntry NewestEntry { get; set; }
        }

        internal class GeneralLogAddressByTimeRangePacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(Result result, GeneralLogAddressByTimeRangePacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private GeneralLogAddressInfoTimeRange addressInfo;

            /// <summary>
            /// Get or set the address information.
            /// </summary>
            internal GeneralLogAddressInfoTimeRange AddressInfo
            {
                get
                {
                    return addressInfo;
                }
                set
                {
                    addressInfo = value;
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
