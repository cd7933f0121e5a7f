/*
 * Builds reset requests for the whole unit or for its IP board. When the matching acknowledgement
 * comes back, it completes the pending ResetUnitPacketEventArgs. Both write methods share one
 * header and write a request byte plus a delay byte. Each registers its reply under the
 * acknowledgement sub-command from ResetUnit, which is the value ReadResetUnit later checks. The
 * args carry no reply data; GotResponsePacket only signals arrival.
 */
namespace DorlaTia.BlackfinCore
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Sending and receiving Reset commands.
    /// </summary>
    internal sealed class ResetUnitCommands
    {
        private readonly IPacketTransmitter m_packetTransmitter;

        /// <summary>
        /// The acknowledgements under which reset replies are matched.
        /// </summary>
        private static class ResetUnit
        {
            internal const byte SUBC_RESET_UNIT = (byte)ResetUnitSubCommands.PKT_RESET_UNIT_ACK;
            internal const byte SUBC_RESET_IPBOARD = (byte)ResetUnitSubCommands.PKT_RESET_UNIT_IPBOARD_ACK;
        }

        internal ResetUnitCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        /// <summary>
        /// A reply with no waiting args is ignored, and so is any sub-command other than the two
        /// acknowledgements. A matching acknowledgement requires ResetUnitPacketEventArgs, or the
        /// method throws.
        /// </summary>
        internal void ReadResetUnit(Packet packet, byte subCommand, PacketEventArgs args)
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

            if ((subCommand == ResetUnit.SUBC_RESET_UNIT) ||
                (subCommand == ResetUnit.SUBC_RESET_IPBOARD))
            {
                if (!(args is ResetUnitPacketEventArgs))
                {
                    throw new InvalidOperationException(
                        MethodBase.GetCurrentMethod().Name + " args is not correct type");
                }

                (args as ResetUnitPacketEventArgs).GotResponsePacket();
            }
        }

        /// <summary>
        /// Shared by both reset requests; callers add the request byte and delay, then the footer.
        /// </summary>
        private Packet CreateResetUnitPacket()
        {
            var packet = new Packet();

            PacketHeader header = m_packetTransmitter.CreateStandardHeader(
                    Blackfin.BLACKFIN_CMD_RESETUNIT, Blackfin.BLACKFIN_CMDALL_SET);

            packet.WriteHeader(
                header, Blackfin.BLACKFIN_DEVICE_STANDARD, Blackfin.BLACKFIN_LCISDK_REQUEST_RESPONSE);

            return packet;
        }

        #region Write ResetUnit commands

        internal void WriteResetUnitAsync(
            byte delay, int timeout, ResetUnitPacketEventArgs args)
        {
            Packet packet = CreateResetUnitPacket();

            // The byte written here is the request, while SendPacket is given
            // ResetUnit.SUBC_RESET_UNIT for reply matching.
            const byte SUBC = (byte)ResetUnitSubCommands.PKT_RESET_UNIT_REQUEST;
            packet.WriteByte(SUBC);
            packet.WriteByte(delay);

            packet.WriteFooter();

            // A delay of 0 forces the timeout to 0. For delay 0 and timeout 5000 the call passes
            // 0, while a nonzero delay such as 3 passes 5000 unchanged.
            m_packetTransmitter.SendPacket(
                packet,
                Blackfin.BLACKFIN_CMD_RESETUNIT,
                ResetUnit.SUBC_RESET_UNIT,
                (delay == 0) ? 0 : timeout,
                args);
        }

        /// <summary>
        /// Write Reset IPboard
        /// </summary>
        /// <param name="delay">The number of seconds to wait until the reset command is executed.</param>
        /// <param name="timeout">Timeout in milliseconds. If 0 there is a default timeout applied</param>
        /// <param name="args">To notify of incoming packet</param>
        internal void WriteResetIPBoardAsync(
            byte delay, int timeout, ResetUnitPacketEventArgs args)
        {
            Packet packet = CreateResetUnitPacket();

            // The byte written here is the request, while SendPacket is given
            // ResetUnit.SUBC_RESET_IPBOARD for reply matching.
            const byte SUBC = (byte)ResetUnitSubCommands.PKT_RESET_UNIT_IPBOARD;
            packet.WriteByte(SUBC);
            packet.WriteByte(delay);

            packet.WriteFooter();

            // Same rule as the unit reset: the caller's timeout is used only when delay is
            // nonzero.
            m_packetTransmitter.SendPacket(
                packet,
                Blackfin.BLACKFIN_CMD_RESETUNIT,
                ResetUnit.SUBC_RESET_IPBOARD,
                (delay == 0) ? 0 : timeout,
                args);
        }

        #endregion

        internal class ResetUnitPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(
                Result result, ResetUnitPacketEventArgs args);

            internal event ReplyHandler ReplyHandlerEvent;

            /// <summary>
            /// Called by ReadResetUnit for either acknowledgement. It only signals DataReceived,
            /// since a reset reply has no payload to keep.
            /// </summary>
            internal void GotResponsePacket()
            {
                DataReceived();
            }

            /// <summary>
            /// Forwards the result to ReplyHandlerEvent subscribers, or does nothing when none are
            /// attached.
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
