using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Collections;
using Log = DorlaTia.BlackfinCore.CountLogCommands;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// This class handles the packets destined for and originating from the Blackfin's Coldfire base layer.
    /// </summary>
    internal sealed class ColdfireCommands
    {
        /// <summary>
        /// Sends go through the transmitter as soon as the queue rules below allow, so this class
        /// keeps no reply state of its own.
        /// </summary>
        private readonly IPacketTransmitter m_packetTransmitter;
        /// <summary>
        /// Holds requests that could not be sent yet. Entries leave in FIFO order, and
        /// ProcessPacketQueue is the only method that removes them.
        /// </summary>
        private Queue<PacketQueueEntry> m_packetQueue = new Queue<PacketQueueEntry>();

        /// <summary>
        ///  ColdfireCommands constructor.
        /// </summary>
        internal ColdfireCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }


        /// <summary>
        /// Handles placing packets in a queue.
        /// </summary>
        /// <param name="packet">The packet to place in the queue</param>
        /// <param name="command">The command identifier</param>
        /// <param name="subcommand">The subcommand identifier</param>
        /// <param name="timeout">The packet's timeout value</param>
        /// <param name="args">The packet's event information</param>
        private void EnqueuePacket(Packet packet, byte command, byte subcommand, int timeout, ColdfirePacketEventArgs args)
        {
            // Parent this queue with the packetevent's args so that the next queued packet can be sent when the
            //  call back can indicate to this object that it should process the next packet in line.
            args.parent = this;
            // The entry keeps everything SendPacket needs, so a later pass of ProcessPacketQueue
            // can send it without the caller.
            PacketQueueEntry PQE = new PacketQueueEntry(packet, command, subcommand, timeout, args);
            m_packetQueue.Enqueue(PQE);
            // Try to send at once. If a set request is still pending, the entry waits until
            // NotifyUser of the reply calls ProcessPacketQueue again.
            ProcessPacketQueue();
        }

        /// <summary>
        /// Handles taking packets out of the queue and sending them.
        /// </summary>
        private void ProcessPacketQueue()
        {
            // If the queue is empty don't bother processing the queue.
            if (m_packetQueue.Count == 0)
            {
                // Nothing is queued, so there is no work. This is also where every completed reply
                // ends when the queue has drained.
                return;
            }

            // If a set packet is already pending at the transmitter don't process the queue,
            //  its reply will take care of it.
            if ((uint)0 < m_packetTransmitter.GetPendingPacketsCount(
                    (byte)(BlackfinCommand.COLDFIRE_COMMAND), (byte)ColdfireSubCommands.SET_NET_CONFIG))
            {
                // Subcommand 5 is treated as a barrier. While one is pending, nothing else goes
                // out, so a get can never overtake an unfinished set.
                return;
            }

            // Any Coldfire packet already pending counts as "sent" here. Because of that, a set
            // request at the head must wait for those replies instead of going out alongside them.
            bool packetSent = m_packetTransmitter.GetPendingPacketsCount(
                    (byte)(BlackfinCommand.COLDFIRE_COMMAND), null) != 0;
            
            // Grab the top entry in the queue.
            PacketQueueEntry PQE = m_packetQueue.Peek();
            // Process all the commands until we come across set set packet.
            // If the set packet was first in line, then only process it.
            while (PQE != null && !(packetSent && PQE.subcommand == (byte)ColdfireSubCommands.SET_NET_CONFIG))
            {
                // Dequeue only happens right before the send, so an entry that is blocked by the
                // loop condition stays at the head.
                m_packetQueue.Dequeue(); // Remove the entry from the top of the queue.
                // Send the packet to the transmitter.
                m_packetTransmitter.SendPacket(PQE.pkt, PQE.command,
                            PQE.subcommand, PQE.timeout, PQE.args);
                // Once something has gone out in this pass, a set request reached later in the
                // queue must wait for its reply.
                packetSent = true;
                // If the set packet was added to the queue stop processes other commands.
                if (PQE.subcommand == (byte)ColdfireSubCommands.SET_NET_CONFIG)
                {
                    // A set request is sent alone. Entries behind it wait until its reply comes
                    // back and the queue is processed again.
                    break;
                }

                // An empty queue gives null, which ends the loop without calling Peek on an empty
                // queue (Peek would throw).
                PQE = m_packetQueue.Count > 0 ? m_packetQueue.Peek() : null;
            }
        }

        /// <summary>
        ///  Handles reading general coldfire responses from the Blackfin.
        /// </summary>
        /// <param name="packet">Packet to process</param>
        /// <param name="args">Parameters that are returned from the packet processing</param>
        private void ReadColdfireGetNetConfig(Packet packet, PacketEventArgs args)
        {
            // Every reply handler begins with this null and type check. A wrong args type means
            // the reply was matched to a request from another command.
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }

            if (!(args is ColdfirePacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            //args type is correct so cast the packet event to the correct type
            ColdfirePacketEventArgs TempArgs = args as ColdfirePacketEventArgs;

            // The reply body is stored as raw bytes, and ColdfireData is left to interpret them.
            ColdfireData coldfireData = new ColdfireData();

            List<byte> TempSetting = new List<byte>();
            // Copies every byte up to, but not including, the final byte of the packet. That last
            // byte is taken to be the footer.
            while (packet.GetCurrentReadPosition() < packet.GetPacketSize() - 1)
            {
                TempSetting.Add(packet.ReadByte());
            }
            coldfireData.SetData(TempSetting.ToArray());
            // Only a get reply sets GetPassed. A set reply reports its outcome through SetPassed
            // instead.
            coldfireData.GetPassed = true;

            // The setter calls DataReceived, so this assignment must be the last step, after the
            // data is complete.
            TempArgs.ColdfireData = coldfireData;
        }

        /// <summary>
        /// Reads the reply to a set request. The first short is the status word, and any value
        /// other than zero counts as success.
        /// </summary>
        private void ReadColdfireSetNetConfig(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodBase.GetCurrentMethod().Name + " args can not be null");
            }
            if (!(args is ColdfirePacketEventArgs))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            //args type is correct so cast the packet event to the correct type
            ColdfirePacketEventArgs TempArgs = args as ColdfirePacketEventArgs;

            ColdfireData coldfireData = new ColdfireData();
            // Only zero versus non-zero matters. The exact value of the status word is not kept.
            if (packet.ReadShort() != 0)
            {
                coldfireData.SetPassed = true;
            }
            else
            {
                coldfireData.SetPassed = false;
            }
            TempArgs.ColdfireData = coldfireData;
        }

        /// <summary>
        ///  Handles reading general coldfire responses from the Blackfin.
        /// </summary>
        /// <param name="packet">Packet to process</param>
        /// <param name="subcommand">The subcommand of the packet</param>
        /// <param name="args">Parameters that are returned from the packet processing</param>
        internal void ReadColdfire(Packet packet, byte subcommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                // A null args means nobody waits for this reply any more, so it is dropped without
                // being read.
                return; //this packet was asynchrous and has already been processed and the user notified of completion
            }

            //determine sub command and process
            switch (subcommand)
            {
                // Subcommands not listed here are ignored, and their args are never filled in.
                case (byte)ColdfireSubCommands.GET_NET_CONFIG:
                    ReadColdfireGetNetConfig(packet, args);
                    break;
                case (byte)ColdfireSubCommands.SET_NET_CONFIG:
                    ReadColdfireSetNetConfig(packet, args);
                    break;
            }
        }

        // Write Methods
        /// <summary>
        /// This method creates the standard header for a Coldfire packet to be sent.
        /// </summary>
        /// <returns>A Packet with its standard header properly set.</returns>
        private Packet CreateStandardColdfirePacket()
        {
            Packet pkt = new Packet();
            // The priority is passed the same way by all three command classes when they build a
            // header.
            PacketHeader header = m_packetTransmitter.CreateStandardHeader((byte)BlackfinCommand.COLDFIRE_COMMAND, (byte)PacketPriorities.NORMAL);
            pkt.WriteHeader(header, Packet.DEFAULT_RESPONSE_VALUE, true);
            return pkt;
        }

        /// <summary>
        /// Queues a request for the network settings. The reply is read by
        /// ReadColdfireGetNetConfig.
        /// </summary>
        internal void WriteGetColdfireNetConfigAsync(int timeout, ColdfirePacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardColdfirePacket();

            byte subCommand = (byte)ColdfireSubCommands.GET_NET_CONFIG;

            //write command packet
            pkt.WriteByte(subCommand);

            //write footer
            pkt.WriteFooter();

            //send packet
            EnqueuePacket(pkt, (byte)BlackfinCommand.COLDFIRE_COMMAND, subCommand, timeout, args);
        }

        /// <summary>
        /// Queues a write of the network settings. The data bytes follow the subcommand unchanged,
        /// and the reply carries a status short.
        /// </summary>
        internal void WriteSetColdfireNetConfigAsync(ColdfireData coldfireData, int timeout, ColdfirePacketEventArgs args)
        {
            //create standard packet header
            Packet pkt = CreateStandardColdfirePacket();

            byte subCommand = (byte)ColdfireSubCommands.SET_NET_CONFIG;

            //write command packet
            pkt.WriteByte(subCommand);

            // The payload length is the length of the array GetData returns. An empty array sends
            // only the subcommand.
            byte[] data = coldfireData.GetData();
            for (int i = 0; i < data.Length; i++)
            {
                pkt.WriteByte(data[i]);
            }

            //write footer
            pkt.WriteFooter();

            //send packet
            EnqueuePacket(pkt, (byte)BlackfinCommand.COLDFIRE_COMMAND, subCommand, timeout, args);
        }

        // INTERNAL HELPER CLASSES
        // ColdfirePacketEventArgs ---------------------------------------------------------------------------------
        internal class ColdfirePacketEventArgs : PacketEventArgs
        {
            /// <summary>
            /// Each args type declares its own handler so that callers get a strongly typed args in
            /// the callback.
            /// </summary>
            internal delegate void ReplyHandler(Result result, ColdfirePacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private ColdfireData m_coldfireData;

            /// <summary>
            /// Set by EnqueuePacket. NotifyUser needs it to keep the queue moving after each reply.
            /// </summary>
            internal ColdfireCommands parent;

            /// <summary>
            /// Get or set the coldfire data.
            /// </summary>
            internal ColdfireData ColdfireData
            {
                get
                {
                    return m_coldfireData;
                }
                set
                {
                    m_coldfireData = value;
                    // Storing the value also signals completion, so a reply handler must assign
                    // this property only once, at the end.
                    DataReceived();
                }
            }

            /// <summary>
            /// ColdfirePacketEventArgs constructor
            /// </summary>
            public ColdfirePacketEventArgs()
            {
            }

            /// <summary>
            /// This command signals that a reply event handler needs called.
            /// </summary>
            /// <param name="result"> The reason the packet is being sent back to the user.</param>
            protected override void NotifyUser(Result result)
            {
                // The user callback runs before the queue advances, so the next queued packet goes
                // out after the caller has been notified.
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }

                // If this packet was added to the queue insure the parent processes the rest of the queue
                if (parent == null)
                {
                    // Args that never went through EnqueuePacket have no parent. They get to this
                    // point only after the user callback has already run.
                    throw new InvalidOperationException("Packet queue parent must not be null");
                }
                // Every finished request, whatever its result, triggers the next send. Without
                // this call, queued entries would wait until another packet is enqueued.
                parent.ProcessPacketQueue();
            }
        }

        /// <summary>
        /// Class to store packets that are added to the Packet Queue.
        /// </summary>
        private class PacketQueueEntry
        {
            /// <summary>
            /// A snapshot of the SendPacket arguments, held until the queue lets the packet go out.
            /// </summary>
            public Packet pkt;
            public byte command;
            public byte subcommand;
            public int timeout;
            public ColdfirePacketEventArgs args;

            /// <summary>
            /// Constructor takes parameters and stores them into this entry instance.
            /// </summary>
            /// <param name="packet">Packet to be sent</param>
            /// <param name="command">The command identifier</param>
            /// <param name="subcommand">The subcommand identifier</param>
            /// <param name="timeout">Timeout indication.</param>
            /// <param name="args">Packet event</param>
            public PacketQueueEntry(Packet packet, byte command, byte subcommand, int timeout, ColdfirePacketEventArgs args)
            {
                pkt = packet;
                this.command = command;
                this.subcommand = subcommand;
                this.timeout = timeout;
                this.args = args;
            }
        }
    }
}
