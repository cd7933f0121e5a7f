/*
 * Builds diagnostics requests for a Blackfin unit and decodes the replies: log entries by index,
 * the log's index range, message strings by id, the error level, streamed diagnostic table pages
 * and bare acknowledgements. Each request is built with CreateStandardDiagnosticsPacket, a
 * subcommand byte, the payload and WriteFooter, then sent with SendPacket and the caller's
 * DiagnosticsLogPacketEventArgs. ReadDiagnosticsLog switches on the reply's subcommand to a Read
 * method, which builds a fresh result and assigns it to one property of the args; each of those
 * setters calls DataReceived. Table stream packets also go to DiagnosticTableStreamHandler, so
 * they are decoded even when no args object is waiting.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;


namespace DorlaTia.BlackfinCore
{
#region Commands
    internal sealed class DiagnosticsCommands
    {
#region Internal Definitions
        /// <summary>
        /// One args type serves every diagnostics request; each reply sets only the property that
        /// matches its subcommand, and the other properties keep whatever they held before.
        /// </summary>
        internal class DiagnosticsLogPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(PacketEventArgs.Result result, DiagnosticsLogPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            LogData m_deviceLog;
            /// <summary>
            /// Filled by both the entries reply and the index range reply; the setter calls
            /// DataReceived, so the assignment marks the request complete.
            /// </summary>
            internal LogData DeviceLog
            {
                get { return m_deviceLog; }
                set
                {
                    m_deviceLog = value;
                    this.DataReceived();
                }
            }

            DiagnosticTable m_diagnosticsTable;
            /// <summary>
            /// Set from a table stream packet when this args object arrives with it; the setter
            /// calls DataReceived like the others.
            /// </summary>
            internal DiagnosticTable DiagTable
            {
                get { return m_diagnosticsTable; }
                set
                {
                    m_diagnosticsTable = value;
                    this.DataReceived();
                }
            }

            Dictionary<uint, string> m_diagnosticsStrings;
            internal Dictionary<uint, string> DiagnosticsStrings
            {
                get { return m_diagnosticsStrings; }
                set
                {
                    m_diagnosticsStrings = value;
                    this.DataReceived();
                }
            }

            /// <summary>
            /// Error level read from the reply as a single long; assignment calls DataReceived.
            /// </summary>
            ulong m_errorLevel;
            internal ulong ErrorLevel
            {
                get { return m_errorLevel; }
                set
                {
                    m_errorLevel = value;
                    this.DataReceived();
                }
            }

            /// <summary>
            /// Signals completion for replies that carry no data, namely the clear log and set
            /// active entries acknowledgements dispatched in ReadDiagnosticsLog.
            /// </summary>
            internal void GotResponsePacket()
            {
                this.DataReceived();
            }

            protected override void NotifyUser(PacketEventArgs.Result result)
            {
                if (this.ReplyHandlerEvent != null)
                {
                    this.ReplyHandlerEvent(result, this);
                }
            }
        }
#endregion
#region Constructors

        readonly IPacketTransmitter m_packetTransmitter;
        internal DiagnosticsCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }
#endregion
#region Event Handlers

        /// <summary>
        /// Raised for every decoded table stream packet, with this object as sender and the table
        /// parsed from that packet, whether or not a request args object came with it.
        /// </summary>
        internal event BlackfinEventHandler<DiagnosticTable> DiagnosticTableStreamHandler;
#endregion
#region Command Packet Receiving Commands

        void ReadGetErrorLevel(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DiagnosticsLogPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            DiagnosticsLogPacketEventArgs DiagInfo = args as DiagnosticsLogPacketEventArgs;

            //  Read the response from the unit
            DiagInfo.ErrorLevel = packet.ReadLong();
        }

        /// <summary>
        /// Decodes a run of log entries. The packet starts with the index of the first entry. Each
        /// entry has an 8-byte header: a first byte giving the entry's total length including the
        /// header, a 24-bit big-endian type and a 32-bit big-endian timestamp, followed by length
        /// minus 8 data bytes. Entries are keyed by consecutive indices counting up from the first;
        /// for example a header 0C 00 00 05 00 00 01 00 gives type 5, timestamp 256 and four data
        /// bytes.
        /// </summary>
        void ReadGetByIndex(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DiagnosticsLogPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            //  Pull the log ID from the packet. This will be the start of the first log entry.
            uint id = packet.ReadLong();
            DiagnosticsLogPacketEventArgs DiagInfo = args as DiagnosticsLogPacketEventArgs;
            LogData localData = new LogData();

            //  Loop while there is more than two bytes of data left. This ensures there's a valid message there.
            try
            {
                while (packet.GetPacketSize() - packet.GetCurrentReadPosition() > 2)
                {
                    byte[] lengthTypeData = new byte[8];

                    //  Read the first 8 bytes. These will tell us all we need to know about the message.
                    for (int i = 0; i < 8; i++)
                    {
                        lengthTypeData[i] = packet.ReadByte();
                    }

                    //  Parse out the first 8 bytes.
                    uint tempTimeStamp = (uint)(lengthTypeData[4] << 24) | (uint)(lengthTypeData[5] << 16) | (uint)(lengthTypeData[6] << 8) | (uint)lengthTypeData[7];
                    uint tempType = (uint)(lengthTypeData[1] << 16) | (uint)(lengthTypeData[2] << 8) | (uint)lengthTypeData[3];
                    ushort tempLength = (ushort)(lengthTypeData[0] - 8);

                    //  Initialize a log entry and the buffer for the log entry data
                    LogEntry newEntry = new LogEntry();

                    //  Fill in the parased data
                    newEntry.TimeStamp = tempTimeStamp;
                    newEntry.Type = tempType;
                    newEntry.Data = new byte[tempLength];

                    //  Read as much of the data as is supposed to be there according to the length byte
                    for (ushort i = 0; i < tempLength; i++)
                    {
                        newEntry.Data[i] = packet.ReadByte();
                    }

                    //  Dispose of the local data/ and or update it with the new packet
                    lock (localData)
                    {
                        // A repeated index replaces the earlier entry instead of throwing as
                        // Dictionary.Add would.
                        if (localData.Entries.ContainsKey(id))
                        {
                            localData.Entries[id] = newEntry;
                        }
                        else
                        {
                            localData.Entries.Add(id, newEntry);
                        }
                    }

                    //  Increase the index.
                    id++;
                }
            }
            catch (System.IO.EndOfStreamException)
            {
                //  end of the stream, exit.
            }

            // An EndOfStreamException from a truncated entry stops parsing; an entry is stored
            // only after all its data bytes are read, so every complete entry is kept, and the log
            // is delivered even when it holds none.
            DiagInfo.DeviceLog = localData;
        }

        void ReadGetMsgCounts(Packet packet, PacketEventArgs args)
        {
        }

        /// <summary>
        /// Decodes the index range reply into a LogData with no entries: three longs in wire order
        /// giving the oldest entry, first entry and next entry indices.
        /// </summary>
        void ReadGetIndexRange(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DiagnosticsLogPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            DiagnosticsLogPacketEventArgs DiagInfo = args as DiagnosticsLogPacketEventArgs;
            LogData data = new LogData();

            data.Entries.Clear();
            data.OldestEntry = packet.ReadLong();
            data.FirstEntry = packet.ReadLong();
            data.NextEntry = packet.ReadLong();

            DiagInfo.DeviceLog = data;
        }

        /// <summary>
        /// Decodes one diagnostic table stream packet. It opens with a count byte; each record then
        /// has an id short and a short giving the entry's total data length. Records with id 65535
        /// or length 0 end there; the others add a page byte and up to 256 data bytes, so a large
        /// entry arrives over several packets, each page at offset page times 256. When neither
        /// args nor a stream handler is present the packet is left unread.
        /// </summary>
        void ReadTableStream(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null && DiagnosticTableStreamHandler == null)
            {
                return;
            }

            //  Pull the log ID from the packet. This will be the start of the first log entry.
            byte numberInPacket = packet.ReadByte();

            DiagnosticTable updatedEntries = new DiagnosticTable();

            for (byte i = 0; i < numberInPacket; i++)
            {
                //get our id
                ushort id = packet.ReadShort();
                ushort length = packet.ReadShort();

                //check to see if we even care about this entry
                //continue bails back to the start of the for loop
                if (id == 65535 || length == 0)
                {
                    continue;
                }

                //get our page/offset
                byte page = packet.ReadByte();

                //calculate our data to pull
                int localLength = 0x100;
                // Bytes of this entry from this page onward; the page holds the lesser of that and
                // 256. For example a 600-byte entry on page 1 leaves 344, so 256 bytes are read
                // and the entry is not ready, while page 2 leaves 88, so 88 bytes are read and the
                // entry is marked ready.
                int remaining = length - (page * 0x100);
                bool done = false;
                if (remaining < localLength)
                {
                    localLength = remaining;
                }

                //if we are going to default to one entry then we are ready to pass
                if (remaining <= 0x100)
                {
                    done = true;
                }

                // updatedEntries is new for each packet, so this lookup only merges records
                // repeated within the same packet; pages from earlier packets are not in it.
                DiagnosticTableEntry updatedEntry = updatedEntries.GetEntry(id);
                if (updatedEntry == null)
                {
                    updatedEntry = new DiagnosticTableEntry();
                    updatedEntries.AddDiagnosticTableEntry(updatedEntry);
                }

                //take whatever we got and copy it into our local object
                updatedEntry.m_id = id;
                // The buffer grows to the full entry length so every page can be written at its
                // offset; a buffer already at least that long is kept as it is.
                if (length > updatedEntry.m_data.Length)
                {
                    updatedEntry.m_data = new byte[length];

                    //  Initialize all of the data to 0
                    for (ushort j = 0; j < length; j++)
                    {
                        updatedEntry.m_data[j] = 0;
                    }
                }

                //get our data
                for (int j = 0; j < localLength; j++)
                {
                    updatedEntry.m_data[(page * 0x100) + j] = packet.ReadByte();
                }

                // Only the page that reaches the end of the entry marks it ready, so a consumer
                // can tell a complete entry from a partial one.
                if (done)
                {
                    updatedEntry.m_ready = true;
                }
                else
                {
                    updatedEntry.m_ready = false;
                }
            }

            //if we got an object to respond to, respond
            if (args != null)
            {
                // Args of another type are skipped here without an exception, unlike the other
                // parsers, so the stream handler below still receives the table.
                DiagnosticsLogPacketEventArgs DiagInfo = args as DiagnosticsLogPacketEventArgs;
                if (DiagInfo != null)
                {
                    DiagInfo.DiagTable = updatedEntries;
                }
            }

            //if someone is listening respond.
            if (DiagnosticTableStreamHandler != null)
            {
                this.DiagnosticTableStreamHandler(this, new BlackfinEventArgs<DiagnosticTable>(updatedEntries));
            }
        }

        /// <summary>
        /// Decodes message strings: a count short, then for each string an id long, a length byte
        /// of 0 to 255 and that many bytes decoded as UTF-8.
        /// </summary>
        void ReadGetMsgString(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if ((args is DiagnosticsLogPacketEventArgs) == false)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            DiagnosticsLogPacketEventArgs DiagInfo = args as DiagnosticsLogPacketEventArgs;

            ushort numberOfStrings = packet.ReadShort();
            Dictionary<uint, string> localData = new Dictionary<uint, string>();

            for (ushort i = 0; i < numberOfStrings; i++)
            {
                uint id = packet.ReadLong();
                byte length = packet.ReadByte();
                System.IO.MemoryStream chunkstream = new System.IO.MemoryStream();
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(chunkstream);

                for (byte j = 0; j < length; j++)
                {
                    writer.Write(packet.ReadByte());
                }

                byte[] chunkbytes = chunkstream.ToArray();
                string chunkstring = System.Text.Encoding.UTF8.GetString(chunkbytes, 0, chunkbytes.Length);
    
                //  Update the Dictionary, replacing any existing entries with the same ID.
                localData[id] = chunkstring;
            }

            DiagInfo.DiagnosticsStrings = localData;
        }

#endregion
#region Command Packet Reading Command

        /// <summary>
        /// Entry point for diagnostics replies. Null args ends processing for every subcommand
        /// except the table stream, whose packets can also be meant for
        /// DiagnosticTableStreamHandler. Unknown subcommands are ignored without reading the
        /// packet.
        /// </summary>
        internal void ReadDiagnosticsLog(Packet packet, byte subcommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            //if we do not care about the response, exit
            if (null == args && subcommand != LowLevelDefinitions.DIAGNOSTICS_TABLE_STREAM_COMMAND)
            {
                return;
            }

            switch (subcommand)
            {
            case LowLevelDefinitions.DIAGNOSTICS_GET_ENTRIES_COMMAND:
                this.ReadGetByIndex(packet, args);
                break;
            case LowLevelDefinitions.DIAGNOSTICS_GET_MSG_COUNTS:
                this.ReadGetMsgCounts(packet, args);
                break;
            case LowLevelDefinitions.DIAGNOSTICS_GET_INDEX_RANGE_COMMAND:
                this.ReadGetIndexRange(packet, args);
                break;
            case LowLevelDefinitions.DIAGNOSTICS_TABLE_STREAM_COMMAND:
                this.ReadTableStream(packet, args);
                break;
            case LowLevelDefinitions.DIAGNOSTICS_GET_MSG_STRINGS_COMMAND:
                this.ReadGetMsgString(packet, args);
                break;
            case LowLevelDefinitions.DIAGNOSTICS_CLEAR_LOG:
            case LowLevelDefinitions.DIAGNOSTICS_SET_ACTIVE_LOG_ENTRIES:
                // These two replies carry no data to parse; args cannot be null here because of
                // the early return above, so the type check is all that guards the
                // GotResponsePacket call.
                if (false == (args is DiagnosticsLogPacketEventArgs))
                {
                    throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
                }

                DiagnosticsLogPacketEventArgs DiagInfo = args as DiagnosticsLogPacketEventArgs;
                DiagInfo.GotResponsePacket();
                break;
            case LowLevelDefinitions.DIAGNOSTICS_GET_DEBUG_IMAGE_ERROR_LEVEL:
                this.ReadGetErrorLevel(packet, args);
                break;
            default:
                break;
            }
        }
#endregion
#region Command Packet Sending Commands

        /// <summary>
        /// Diagnostics requests use the DIAGNOSTICS_COMMAND code at normal priority but the same
        /// DEBUG special ID as debug requests; callers append the subcommand and payload and must
        /// end with WriteFooter.
        /// </summary>
        Packet CreateStandardDiagnosticsPacket()
        {
            Packet packet = new Packet();
            PacketHeader header = m_packetTransmitter.CreateStandardHeader(LowLevelDefinitions.DIAGNOSTICS_COMMAND, (byte)PacketPriorities.NORMAL);

            packet.WriteHeader(header, (byte)VirtualBlackfin.SPECIAL_IDS.DEBUG, true);
            return packet;
        }

        /// <summary>
        /// Asks for log entries from firstEntry to lastEntry, written as two longs;
        /// ReadDiagnosticsLog hands the reply to ReadGetByIndex, which numbers the entries from the
        /// index the reply starts with.
        /// </summary>
        internal void WriteGetDiagnosticsLogAsync(UInt32 firstEntry, UInt32 lastEntry, Int32 timeout, DiagnosticsLogPacketEventArgs args)
        {
            Packet packet = CreateStandardDiagnosticsPacket();
            byte subcommand = LowLevelDefinitions.DIAGNOSTICS_GET_ENTRIES_COMMAND;

            packet.WriteByte(subcommand);
            packet.WriteLong(firstEntry);
            packet.WriteLong(lastEntry);
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DIAGNOSTICS_COMMAND, subcommand, timeout ,args);
        }

        internal void WriteGetDiagnosticsLogMessageCountsAsync(Int32 timeout, DiagnosticsLogPacketEventArgs args)
        {
            Packet packet = CreateStandardDiagnosticsPacket();
            byte subcommand = LowLevelDefinitions.DIAGNOSTICS_GET_MSG_COUNTS;

            packet.WriteByte(subcommand);
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DIAGNOSTICS_COMMAND, subcommand, timeout, args);
        }

        /// <summary>
        /// The payload is the id count as a short followed by each id as a long, in list order;
        /// ReadGetMsgString stores the returned strings keyed by id.
        /// </summary>
        internal void WriteGetDiagnosticsLogMessageStringsAsync(List<UInt32> ids, Int32 timeout, DiagnosticsLogPacketEventArgs args)
        {
            Packet packet = CreateStandardDiagnosticsPacket();
            byte subcommand = LowLevelDefinitions.DIAGNOSTICS_GET_MSG_STRINGS_COMMAND;

            packet.WriteByte(subcommand);
            packet.WriteShort((short)ids.Count);
            foreach (uint id in ids)
            {
                packet.WriteLong(id);
            }

            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DIAGNOSTICS_COMMAND, subcommand, timeout, args);
        }

        /// <summary>
        /// Asks for the error level; the reply is a single long read by ReadGetErrorLevel.
        /// </summary>
        internal void WriteGetErrorLevelAsync(Int32 timeout, DiagnosticsLogPacketEventArgs args)
        {
            Packet packet = CreateStandardDiagnosticsPacket();
            byte subcommand = LowLevelDefinitions.DIAGNOSTICS_GET_DEBUG_IMAGE_ERROR_LEVEL;

            packet.WriteByte(subcommand);
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DIAGNOSTICS_COMMAND, subcommand, timeout, args);
        }

        /// <summary>
        /// Asks for the log's index range, which ReadGetIndexRange stores as the oldest, first and
        /// next entry indices.
        /// </summary>
        internal void WriteGetDiagnosticsLogInfoAsync(Int32 timeout, DiagnosticsLogPacketEventArgs args)
        {
            Packet packet = CreateStandardDiagnosticsPacket();
            byte subcommand = LowLevelDefinitions.DIAGNOSTICS_GET_INDEX_RANGE_COMMAND;

            packet.WriteByte(subcommand);
            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DIAGNOSTICS_COMMAND, subcommand, timeout, args);
        }

        /// <summary>
        /// Asks the unit to clear its log; the reply only completes args through GotResponsePacket.
        /// </summary>
        internal void WriteGetDiagnosticsLogClearAsync(Int32 timeout, DiagnosticsLogPacketEventArgs args)
        {
            Packet packet = CreateStandardDiagnosticsPacket();
            byte subcommand = LowLevelDefinitions.DIAGNOSTICS_CLEAR_LOG;
    
            packet.WriteByte(subcommand);
            packet.WriteFooter();
    
            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DIAGNOSTICS_COMMAND, subcommand, timeout, args);
        }

        /// <summary>
        /// The payload is the entry count as one byte, then three bytes per entry: the id as a
        /// short followed by a zero byte. The acknowledgement completes args through
        /// GotResponsePacket.
        /// </summary>
        public void WriteDiagnosticsTableSetActiveEntriesAsync(List<ushort> entryIds, Int32 timeout, DiagnosticsLogPacketEventArgs args)
        {
            Packet packet = CreateStandardDiagnosticsPacket();
            byte subcommand = LowLevelDefinitions.DIAGNOSTICS_SET_ACTIVE_LOG_ENTRIES;

            //add our subcommand
            packet.WriteByte(subcommand);

            //set the number we are adding
            packet.WriteByte((byte)entryIds.Count);

            //add each entry
            foreach (UInt16 i in entryIds)
            {
                packet.WriteShort(i);
                packet.WriteByte(0); //all ids are 0
            }

            //add our checksum
            packet.WriteFooter();
    
            m_packetTransmitter.SendPacket(packet, LowLevelDefinitions.DIAGNOSTICS_COMMAND, subcommand, timeout, args);
        }
#endregion
    }
#endregion
}
