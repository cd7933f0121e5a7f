/*
 * Sends flash table requests to the device one at a time and parses the replies into
 * BlackfinFlashTable objects on FlashTablePacketEventArgs. Every public Write* or Default* method
 * builds a packet through CreateStandardFlashTablePacket, writes the transmitter's RandomID and a
 * subcommand, adds its payload and footer, then calls EnqueuePacket. ProcessPacketQueue sends the
 * head of the queue only while the transmitter reports no pending FlashTable packet. Each args'
 * NotifyUser calls it again after the reply handler runs, which feeds the next entry.
 * ReadFlashTable drops replies whose random ID differs from the transmitter's and dispatches the
 * rest by subcommand; set and reset replies can also update the transmitter's address.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DorlaTia.BlackfinCore
{
    internal sealed class FlashTableCommands
    {
        private readonly IPacketTransmitter m_packetTransmitter;
        /// <summary>
        /// FIFO of built but unsent requests, in the order the Write* methods were called; every
        /// access is made under m_packetQueueLock.
        /// </summary>
        private Queue<PacketQueueEntry> m_packetQueue = new Queue<PacketQueueEntry>();
        private readonly object m_packetQueueLock = new object();

        internal FlashTableCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        // Need to ensure that we are not sending multiple packets with the command FlashTable at the same time. Multiple packets require
        // queuing and feeding to the module one at a time.
        private void EnqueuePacket(Packet packet, byte command, byte subcommand, int timeout, FlashTablePacketEventArgs args)
        {
            // Sets the back reference NotifyUser uses to resume the queue; args must not be null
            // here, or this line throws before anything is queued.
            args.parent = this;
            lock (m_packetQueueLock)
            {
                m_packetQueue.Enqueue(new PacketQueueEntry(packet, command, subcommand, timeout, args));
            }

            // Called after the lock is released, because ProcessPacketQueue takes the same lock
            // itself. It sends at once only if nothing is pending; otherwise the entry waits for
            // the next NotifyUser.
            ProcessPacketQueue();
        }

        private void ProcessPacketQueue()
        {
            PacketQueueEntry PktQ = null;
            lock (m_packetQueueLock)
            {
                // A nonzero count means a FlashTable request is still awaiting its reply, so
                // nothing is sent now; the waiting entry goes out when that request's args reach
                // NotifyUser.
                uint pendingCnt = m_packetTransmitter.GetPendingPacketsCount((byte)PacketCommandID.FlashTable);

                if (pendingCnt > 0)
                {
                    return;
                }

                // Checked before Peek, which throws on an empty queue.
                if (m_packetQueue.Count == 0)
                {
                    return;
                }
                // The pending check, Peek, Dequeue and send all happen under the same lock, so two
                // callers cannot both send a packet at the same time.
                PktQ = m_packetQueue.Peek();
                if (PktQ != null)
                {
                    m_packetQueue.Dequeue();
                }

                if (PktQ != null)
                {
                    m_packetTransmitter.SendPacket(PktQ.pkt, PktQ.command, PktQ.subcommand, PktQ.timeout, PktQ.args);
                }
            }
        }

        /// <summary>
        /// Get-table reply layout: an index count followed by that many indices, each added as an
        /// entry without data. A payload of 3, 0x0010, 0x0011, 0x0020 gives a table with three
        /// keys. Also used for subcommand 06 replies.
        /// </summary>
        private void ReadGetTable(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new System.ArgumentNullException("packet", System.Reflection.MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new System.ArgumentNullException("args", System.Reflection.MethodInfo.GetCurrentMethod().Name + " args can not be null");
            }
            // Args of the wrong type throw rather than dropping the reply; the same three checks
            // open every Read* method in this class.
            if (!(args is FlashTablePacketEventArgs))
            {
                throw new InvalidOperationException(System.Reflection.MethodInfo.GetCurrentMethod().Name + " args is not correct type");
            }

            BlackfinFlashTable flashTable = new BlackfinFlashTable();

            FlashTablePacketEventArgs FlashTableArgs = args as FlashTablePacketEventArgs;
            ushort numIndicies = packet.ReadShort();

            for (int i = 0; i < numIndicies; i++)
            {
                ushort index = packet.ReadShort();
                flashTable.AddEntry(index);
            }

            FlashTableArgs.FlashTable = flashTable;
        }

        /// <summary>
        /// Get-entry reply layout: repeated key, length and data bytes. Reading stops at key 0xFFFF
        /// or once 2 or fewer bytes remain before the packet size, whichever comes first, and the
        /// terminator key is not stored. For key 0x0010, length 2, bytes 0x01 0x02, then 0xFFFF,
        /// the table gets one entry 0x0010 of length 2. Also used for subcommand 07 replies.
        /// </summary>
        private void ReadGetEntry(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new System.ArgumentNullException("packet", System.Reflection.MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new System.ArgumentNullException("args", System.Reflection.MethodInfo.GetCurrentMethod().Name + " args can not be null");
            }
            if (!(args is FlashTablePacketEventArgs))
            {
                throw new InvalidOperationException(System.Reflection.MethodInfo.GetCurrentMethod().Name + " args is not correct type");
            }

            byte[] buffer = null;
            int numEntries = 0;
            BlackfinFlashTable flashTable = new BlackfinFlashTable();

            FlashTablePacketEventArgs FlashTableArgs = args as FlashTablePacketEventArgs;
            while ((packet.GetPacketSize() - packet.GetCurrentReadPosition()) > 2)
            {
                ushort key = packet.ReadShort();
                numEntries++;
                if (key == 0xFFFF)
                {
                    break;
                }
                ushort length = packet.ReadShort();
                // A new array is allocated for each entry; a length of 0 gives an empty array and
                // reads no bytes.
                buffer = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    buffer[i] = packet.ReadByte();
                }
                flashTable.UpdateEntry(key, length, buffer);
            }
            FlashTableArgs.FlashTable = flashTable;
        }

        /// <summary>
        /// Set reply layout: an address byte and a data type byte that is read and discarded. When
        /// the address differs from the transmitter's Address, UpdateIDs records it with the
        /// reply's random ID. Writing an entry with GENERAL_COMMS_ID also sets PendingAddress in
        /// WriteSetFlashTableEntriesDelayedAsync.
        /// </summary>
        private void ReadSetEntry(Packet packet, ushort randomID, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new System.ArgumentNullException("packet", System.Reflection.MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new System.ArgumentNullException("args", System.Reflection.MethodInfo.GetCurrentMethod().Name + " args can not be null");
            }
            if (!(args is FlashTablePacketEventArgs))
            {
                throw new InvalidOperationException(System.Reflection.MethodInfo.GetCurrentMethod().Name + " args is not correct type");
            }

            FlashTablePacketEventArgs FlashTableArgs = args as FlashTablePacketEventArgs;
            byte address;

            address = packet.ReadByte(); // Address
            packet.ReadByte(); // ReadDataType

            if (address != m_packetTransmitter.Address)
            {
                m_packetTransmitter.UpdateIDs(address, randomID);
            }

            BlackfinFlashTable flashTable = new BlackfinFlashTable();
            // An empty table is assigned because a set reply carries no entries; the assignment
            // still calls DataReceived for the waiting request.
            FlashTableArgs.FlashTable = flashTable;
        }

        /// <summary>
        /// Reset reply layout: only an address byte, compared and passed to UpdateIDs as in
        /// ReadSetEntry; the table assigned is empty.
        /// </summary>
        private void ReadReset(Packet packet, ushort randomID, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new System.ArgumentNullException("packet", System.Reflection.MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new System.ArgumentNullException("args", System.Reflection.MethodInfo.GetCurrentMethod().Name + " args can not be null");
            }
            if (!(args is FlashTablePacketEventArgs))
            {
                throw new InvalidOperationException(System.Reflection.MethodInfo.GetCurrentMethod().Name + " args is not correct type");
            }

            FlashTablePacketEventArgs FlashTableArgs = args as FlashTablePacketEventArgs;

            BlackfinFlashTable flashTable = new BlackfinFlashTable();

            byte address = packet.ReadByte();

            if (address != m_packetTransmitter.Address)
            {
                m_packetTransmitter.UpdateIDs(address, randomID);
            }

            FlashTableArgs.FlashTable = flashTable;
        }

        /// <summary>
        /// No fields of a write-table reply are read; an empty table is assigned so the setter
        /// calls DataReceived.
        /// </summary>
        private void ReadWriteTable(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new System.ArgumentNullException("packet", System.Reflection.MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new System.ArgumentNullException("args", System.Reflection.MethodInfo.GetCurrentMethod().Name + " args can not be null");
            }
            if (!(args is FlashTablePacketEventArgs))
            {
                throw new InvalidOperationException(System.Reflection.MethodInfo.GetCurrentMethod().Name + " args is not correct type");
            }

            FlashTablePacketEventArgs FlashTableArgs = args as FlashTablePacketEventArgs;

            BlackfinFlashTable flashTable = new BlackfinFlashTable();

            FlashTableArgs.FlashTable = flashTable;
        }

        /// <summary>
        /// No fields of a write-defaults reply are read; assigning a new empty table completes the
        /// request through DataReceived.
        /// </summary>
        private void ReadWriteDefaultTable(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new System.ArgumentNullException("packet", System.Reflection.MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new System.ArgumentNullException("args", System.Reflection.MethodInfo.GetCurrentMethod().Name + " args can not be null");
            }
            if (!(args is FlashTablePacketEventArgs))
            {
                throw new InvalidOperationException(System.Reflection.MethodInfo.GetCurrentMethod().Name + " args is not correct type");
            }

            FlashTablePacketEventArgs FlashTableArgs = args as FlashTablePacketEventArgs;

            FlashTableArgs.FlashTable = new BlackfinFlashTable();
        }

        /// <summary>
        /// Entry point for incoming FlashTable replies. A null packet throws, but a random ID
        /// mismatch or null args return silently without touching args. The random ID check runs
        /// before the args check.
        /// </summary>
        internal void ReadFlashTable(Packet packet, ushort randomID, byte subCommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new System.ArgumentNullException("packet", System.Reflection.MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }

            // Verify that the random ID of the packet matches what we are expecting
            if (m_packetTransmitter.RandomID != randomID)
            {
                return;
            }

            if (args == null)
            {
                // Null args mean no outstanding request matched this reply.
                return;
            }

            // Subcommands match those written by the requests: 00 indices, 01 entries, 02 set, 03
            // write table, 04 reset, 05 write defaults; unknown values are ignored.
            switch (subCommand)
            {
                case (byte)PacketCommandID.Subcommand00:
                    ReadGetTable(packet, args);
                    break;
                case (byte)PacketCommandID.Subcommand01:
                    ReadGetEntry(packet, args);
                    break;
                case (byte)PacketCommandID.Subcommand02:
                    ReadSetEntry(packet, randomID, args);
                    break;
                case (byte)PacketCommandID.Subcommand04:
                    ReadReset(packet, randomID, args);
                    break;
                case (byte)PacketCommandID.Subcommand03:
                    ReadWriteTable(packet, args);
                    break;
                case (byte)PacketCommandID.Subcommand05:
                    ReadWriteDefaultTable(packet, args);
                    break;
                case (byte)PacketCommandID.Subcommand08:
                    ReadSetEntry(packet, randomID, args);
                    break;
                // Subcommands 06 and 07 are the default-value forms of 00 and 01 and share their
                // reply layouts. Subcommand08, the delayed set, is read as a set reply.
                case (byte)PacketCommandID.Subcommand06:
                    ReadGetTable(packet, args);
                    break;
                case (byte)PacketCommandID.Subcommand07:
                    ReadGetEntry(packet, args);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts every FlashTable request with a NORMAL priority header; callers write RandomID
        /// before the subcommand, so the reply can be checked against it in ReadFlashTable.
        /// </summary>
        private Packet CreateStandardFlashTablePacket()
        {
            Packet packet = new Packet();

            PacketHeader header = m_packetTransmitter.CreateStandardHeader((byte)PacketCommandID.FlashTable, (byte)PacketPriorities.NORMAL);

            packet.WriteHeader(header, Packet.DEFAULT_RESPONSE_VALUE, true);

            return packet;
        }

        /// <summary>
        /// Request with no payload beyond RandomID and subcommand 00; the reply is parsed by
        /// ReadGetTable.
        /// </summary>
        internal void WriteGetFlashTableIndiciesAsync(int timeout, FlashTablePacketEventArgs args)
        {
            Packet packet = CreateStandardFlashTablePacket();

            byte subcommand = (byte)PacketCommandID.Subcommand00;
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteByte(subcommand);

            packet.WriteFooter();

            EnqueuePacket(packet, (byte)PacketCommandID.FlashTable, subcommand, timeout, args);
        }

        /// <summary>
        /// Same layout as WriteGetFlashTableIndiciesAsync with subcommand 06; the reply is also
        /// parsed by ReadGetTable.
        /// </summary>
        internal void WriteGetDefaultIndiciesAsync(int timeout, FlashTablePacketEventArgs args)
        {
            Packet packet = CreateStandardFlashTablePacket();

            byte subcommand = (byte)PacketCommandID.Subcommand06;
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteByte(subcommand);

            packet.WriteFooter();

            EnqueuePacket(packet, (byte)PacketCommandID.FlashTable, subcommand, timeout, args);
        }

        /// <summary>
        /// Wraps a single key in a list and delegates, so it shares the 0xFFFF filtering and
        /// queuing of the list overload.
        /// </summary>
        internal void WriteGetFlashTableEntryAsync(ushort key, int timeout, FlashTablePacketEventArgs args)
        {
            List<ushort> keys = new List<ushort>();
            keys.Add(key);

            WriteGetFlashTableEntriesAsync(keys, timeout, args);
        }

        /// <summary>
        /// Request layout: RandomID, subcommand 01, then each key. Keys equal to 0xFFFF are left
        /// out, the value the reply parser treats as the end of the list. An empty or fully
        /// filtered key list still sends the request with no keys.
        /// </summary>
        internal void WriteGetFlashTableEntriesAsync(IList<ushort> keys, int timeout, FlashTablePacketEventArgs args)
        {
            Packet packet = CreateStandardFlashTablePacket();

            byte subcommand = (byte)PacketCommandID.Subcommand01;
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteByte(subcommand);

            List<ushort> indicies = new List<ushort>();
            foreach (ushort key in keys)
            {
                if (key != 0xFFFF)
                {
                    indicies.Add(key);
                    packet.WriteShort(key);
                }
            }

            packet.WriteFooter();
            EnqueuePacket(packet, (byte)PacketCommandID.FlashTable, subcommand, timeout, args);
        }

        /// <summary>
        /// Reads only KeyID from each entry; data and sizes are not sent with a get request.
        /// </summary>
        internal void WriteGetFlashTableEntriesAsync(IList<BlackfinFlashEntry> flashEntries, int timeout, FlashTablePacketEventArgs args)
        {
            List<ushort> keys = new List<ushort>();
            foreach (BlackfinFlashEntry flashEntry in flashEntries)
            {
                keys.Add(flashEntry.KeyID);
            }

            WriteGetFlashTableEntriesAsync(keys, timeout, args);
        }


        /// <summary>
        /// Same layout and 0xFFFF filtering as WriteGetFlashTableEntriesAsync, with subcommand 07;
        /// the reply is parsed by ReadGetEntry.
        /// </summary>
        internal void WriteGetDefaultEntriesAsync(IList<ushort> keys, int timeout, FlashTablePacketEventArgs args)
        {
            Packet packet = CreateStandardFlashTablePacket();

            byte subcommand = (byte)PacketCommandID.Subcommand07;
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteByte(subcommand);

            List<ushort> indicies = new List<ushort>();
            foreach (ushort key in keys)
            {
                if (key != 0xFFFF)
                {
                    indicies.Add(key);
                    packet.WriteShort(key);
                }
            }

            packet.WriteFooter();

            EnqueuePacket(packet, (byte)PacketCommandID.FlashTable, subcommand, timeout, args);
        }

        /// <summary>
        /// Wraps one entry in a list and sends it with delay 0, so it goes out as subcommand 02.
        /// </summary>
        internal void WriteSetFlashTableEntryAsync(BlackfinFlashEntry flashEntry, int timeout, FlashTablePacketEventArgs args)
        {
            List<BlackfinFlashEntry> flashEntries = new List<BlackfinFlashEntry>();
            flashEntries.Add(flashEntry);

            WriteSetFlashTableEntriesAsync(flashEntries, timeout, args);
        }

        /// <summary>
        /// Resolves ids against table, skipping 0xFFFF and any id FindFlashEntry does not return;
        /// if none remain, the set request is still sent with only the terminator.
        /// </summary>
        internal void WriteSetFlashTableEntriesAsync(BlackfinFlashTable table, IList<ushort> ids, int timeout, FlashTablePacketEventArgs args)
        {
            List<BlackfinFlashEntry> flashEntries = new List<BlackfinFlashEntry>();
            foreach (ushort id in ids)
            {
                if (id != 0xFFFF)
                {
                    BlackfinFlashEntry flashEntry = table.FindFlashEntry(id);
                    if (flashEntry != null)
                    {
                        flashEntries.Add(flashEntry);
                    }
                }
            }

            WriteSetFlashTableEntriesAsync(flashEntries, timeout, args);
        }

        /// <summary>
        /// Delay 0 makes the delayed overload choose subcommand 02 and omit the delay byte.
        /// </summary>
        internal void WriteSetFlashTableEntriesAsync(IList<BlackfinFlashEntry> entries, int timeout, FlashTablePacketEventArgs args)
        {
            WriteSetFlashTableEntriesDelayedAsync(entries, 0x00, timeout, args);
        }

        /// <summary>
        /// Same id lookup as the non-delayed overload, then passes delay through unchanged.
        /// </summary>
        internal void WriteSetFlashTableEntriesDelayedAsync(BlackfinFlashTable table, IList<ushort> ids, byte delay, int timeout, FlashTablePacketEventArgs args)
        {
            List<BlackfinFlashEntry> flashEntries = new List<BlackfinFlashEntry>();
            foreach (ushort id in ids)
            {
                if (id != 0xFFFF)
                {
                    BlackfinFlashEntry flashEntry = table.FindFlashEntry(id);
                    if (flashEntry != null)
                    {
                        flashEntries.Add(flashEntry);
                    }
                }
            }

            WriteSetFlashTableEntriesDelayedAsync(flashEntries, delay, timeout, args);
        }

        /// <summary>
        /// Request layout: RandomID, subcommand, a delay byte only for subcommand 08, then for each
        /// entry its key, KeySize and KeySize data bytes, then 0xFFFF and 0x0000, then footer.
        /// Delay 0 gives 02 with no delay byte; delay 5 gives 08 followed by 0x05.
        /// </summary>
        internal void WriteSetFlashTableEntriesDelayedAsync(IList<BlackfinFlashEntry> entries, byte delay, int timeout, FlashTablePacketEventArgs args)
        {
            Packet packet = CreateStandardFlashTablePacket();

            byte subcommand = (delay > 0x00) ? (byte)PacketCommandID.Subcommand08 : (byte)PacketCommandID.Subcommand02;
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteByte(subcommand);

            if (subcommand == (byte)PacketCommandID.Subcommand08)
            {
               packet.WriteByte(delay);
            }

            foreach (BlackfinFlashEntry flashEntry in entries)
            {
                // Entries keyed 0xFFFF are skipped, since that value is written after the loop as
                // the list terminator.
                if (flashEntry.KeyID != 0xFFFF)
                {
                    packet.WriteShort(flashEntry.KeyID);
                    packet.WriteShort(flashEntry.KeySize);
                    // Data must hold at least KeySize bytes; KeySize 0 writes no data bytes, as
                    // used by DefaultFlashEntryAsync.
                    for (int i = 0; i < flashEntry.KeySize; i++)
                    {
                        packet.WriteByte(flashEntry.Data[i]);
                    }
                    // Writing the comms entry stores its value as PendingAddress; the byte cast
                    // keeps only the low 8 bits, so 0x0105 becomes 0x05.
                    if (flashEntry.KeyID == (ushort)Flash_General.GENERAL_COMMS_ID)
                    {
                        m_packetTransmitter.PendingAddress = (byte)flashEntry.DataAsShort();
                    }
                }
            }

            packet.WriteShort(0xFFFF); // Null terminator
            packet.WriteShort(0x0000); // CRC (Not used)
            packet.WriteFooter();

            EnqueuePacket(packet, (byte)PacketCommandID.FlashTable, subcommand, timeout, args);
        }

        /// <summary>
        /// Request with only RandomID and subcommand 03; its reply goes to ReadWriteTable.
        /// </summary>
        internal void WriteFlashWriteTableAsync(int timeout, FlashTablePacketEventArgs args)
        {
            Packet packet = CreateStandardFlashTablePacket();

            byte subcommand = (byte)PacketCommandID.Subcommand03;
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteByte(subcommand);

            packet.WriteFooter();

            EnqueuePacket(packet, (byte)PacketCommandID.FlashTable, subcommand, timeout, args);
        }

        /// <summary>
        /// Request layout: RandomID, subcommand 05, a 0x00 count byte, then for each entry its key,
        /// KeySize, data and one 0x00 pad byte when KeySize is odd, then 0xFFFF and 0x0000. An
        /// entry with KeySize 3 occupies 2 + 2 + 3 + 1 = 8 bytes.
        /// </summary>
        internal void WriteSetDefaultEntriesAsync(IList<BlackfinFlashEntry> entries, int timeout, FlashTablePacketEventArgs args)
        {
            Packet packet = CreateStandardFlashTablePacket();

            byte subcommand = (byte)PacketCommandID.Subcommand05;
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteByte(subcommand);
            packet.WriteByte(0x00); // NumberofKeys

            foreach (BlackfinFlashEntry flashEntry in entries)
            {
                if (flashEntry.KeyID != 0xFFFF)
                {
                    packet.WriteShort(flashEntry.KeyID);
                    packet.WriteShort(flashEntry.KeySize);
                    for (int i = 0; i < flashEntry.KeySize; i++)
                    {
                        packet.WriteByte(flashEntry.Data[i]);
                    }

                    if ((flashEntry.KeySize % 2) != 0)
                    {
                        packet.WriteByte(0x00); // Align to word
                    }
                }
            }
            packet.WriteShort(0xFFFF);
            packet.WriteShort(0x0000); // CRC (Not used)
            packet.WriteFooter();

            EnqueuePacket(packet, (byte)PacketCommandID.FlashTable, subcommand, timeout, args);
        }

        /// <summary>
        /// Sends an ordinary set for key with KeySize 0, so only the key and a zero size are
        /// written for it and Data is never read.
        /// </summary>
        internal void DefaultFlashEntryAsync(ushort key, int timeout, FlashTablePacketEventArgs args)
        {
            BlackfinFlashEntry flashEntry = new BlackfinFlashEntry();

            flashEntry.KeyID = key;
            flashEntry.KeySize = 0; // Forces the default
            WriteSetFlashTableEntryAsync(flashEntry, timeout, args);
        }

        /// <summary>
        /// Request with only RandomID and subcommand 04; ReadReset may update the transmitter's
        /// address from the reply.
        /// </summary>
        internal void WriteFlashResetAsync(int timeout, FlashTablePacketEventArgs args)
        {
            Packet packet = CreateStandardFlashTablePacket();

            byte subcommand = (byte)PacketCommandID.Subcommand04;
            packet.WriteShort(m_packetTransmitter.RandomID);
            packet.WriteByte(subcommand);
            packet.WriteFooter();

            EnqueuePacket(packet, (byte)PacketCommandID.FlashTable, subcommand, timeout, args);
        }

        /// <summary>
        /// Holds the arguments of one SendPacket call until ProcessPacketQueue can send it.
        /// </summary>
        private class PacketQueueEntry
        {
            public Packet pkt;
            public byte command;
            public byte subcommand;
            public int timeout;
            public FlashTablePacketEventArgs args;

            public PacketQueueEntry(Packet packet, byte command, byte subcommand, int timeout, FlashTablePacketEventArgs args)
            {
                pkt = packet;
                this.command = command;
                this.subcommand = subcommand;
                this.timeout = timeout;
                this.args = args;
            }
        }

        /// <summary>
        /// Args for every FlashTable request. Assigning FlashTable calls DataReceived. NotifyUser
        /// runs subscribers first and then resumes the queue through parent, which EnqueuePacket
        /// sets.
        /// </summary>
        internal class FlashTablePacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(Result result, FlashTablePacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private BlackfinFlashTable m_FlashTable;
            internal FlashTableCommands parent;

            internal BlackfinFlashTable FlashTable
            {
                get
                {
                    return m_FlashTable;
                }
                set
                {
                    m_FlashTable = value;
                    DataReceived();
                }
            }

            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }

                // Reached only after the handler has run; args never passed through EnqueuePacket
                // have no parent, so this throws and the queue is not resumed from this call.
                if (parent == null)
                {
                    throw new InvalidOperationException("Packet queue parent must not be null");
                }

                parent.ProcessPacketQueue(); // if queue isn't empty then start processing it
            }
        }
    }
}
