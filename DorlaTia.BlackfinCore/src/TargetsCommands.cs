/*
 * Decodes target position lists into SimpleTargetCommsStruct objects. ReadTargets passes only the
 * position-list sub-command to ReadPosList, which reads a count and then one record per target.
 * ReadPosList then raises TargetPacketReceivedEvent. If a request is pending, it also hands the
 * list to the TargetPacketEventArgs, whose setter completes the request.
 */
namespace DorlaTia.BlackfinCore
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Sending and receiving Simple Target commands.
    /// </summary>
    internal sealed class TargetsCommands
    {
        private readonly IPacketTransmitter m_packetTransmitter;

        /// <summary>
        /// Retracker target sub-commands.
        /// </summary>
        private static class Target
        {
            internal const byte SUBC_POSLIST = (byte)RetrackerTgtSubCommands.POSLIST;
        }

        public event BlackfinEventHandler<SimpleTargetCommsStruct>
            TargetPacketReceivedEvent;

        internal TargetsCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        #region Read Target commands

        private void ReadPosList(Packet packet, PacketEventArgs args)
        {

            if (packet == null)
            {
                throw new ArgumentNullException(
                    "packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            // Null args is allowed, so position lists that no request waits for can still reach
            // event subscribers.
            if ((args != null) && !(args is TargetPacketEventArgs))
            {
                throw new InvalidOperationException(
                    MethodBase.GetCurrentMethod().Name + " args is not correct type");                
            }

            // With nothing to deliver to, the payload is left unread.
            if ((args == null) && (TargetPacketReceivedEvent == null))
            {
                return;
            }

            var targetPacketEventArgs = args as TargetPacketEventArgs;

            var simpleTargetList = new SimpleTargetCommsStruct();

            // The count is read as a short; zero or a negative value gives an empty list.
            simpleTargetList.m_TargetCount = packet.ReadShort();
            simpleTargetList.m_SimpleTargetList.Clear();

            for (var i = 0; i < simpleTargetList.m_TargetCount; i++)
            {
                // Each record is a status byte, a short id and short X and Y values, seven bytes
                // in all. A count of 2 therefore reads 14 bytes after the count.
                var targetStatus = packet.ReadByte();
                var targetId = packet.ReadShort();

                var simpleTargetData = new SimpleTargetData();

                simpleTargetData.TargetId = targetId;
                simpleTargetData.TargetStatus = targetStatus;

                var x = (short)packet.ReadShort();
                var y = (short)packet.ReadShort();

                simpleTargetData.TargetX = x;
                simpleTargetData.TargetY = y;
                simpleTargetData.TargetUpdated = true;

                var target = new SimpleTarget();
                target.Data = simpleTargetData;

                simpleTargetList.m_SimpleTargetList.Add(target);
            }

            // Subscribers are notified first, with the transmitter as sender, and the pending
            // request is completed only afterwards.
            if (TargetPacketReceivedEvent != null)
            {
                TargetPacketReceivedEvent(
                    m_packetTransmitter, new BlackfinEventArgs<SimpleTargetCommsStruct>(simpleTargetList));
            }

            if (targetPacketEventArgs != null)
            {
                targetPacketEventArgs.Targets = simpleTargetList;
            }
        }

        internal void ReadTargets(Packet packet, byte subCommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(
                    "packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            // Other sub-commands are ignored.
            if (subCommand == Target.SUBC_POSLIST)
            {
                ReadPosList(packet, args);
            }
        }

        internal class TargetPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(
                Result result, TargetPacketEventArgs args);

            internal event ReplyHandler ReplyHandlerEvent;

            private SimpleTargetCommsStruct m_targets;
            internal SimpleTargetCommsStruct Targets
            {
                get
                {
                    return m_targets;
                }

                set
                {
                    // The setter calls DataReceived, so assigning Targets is what completes the
                    // request.
                    m_targets = value;
                    DataReceived();
                }
            }

            /// <summary>
            /// Forwards the result to ReplyHandlerEvent subscribers if any are attached.
            /// </summary>
            protected override void NotifyUser(Result result)
            {
                if (ReplyHandlerEvent != null)
                {
                    ReplyHandlerEvent(result, this);
                }
            }
        }

        #endregion
    }
}
