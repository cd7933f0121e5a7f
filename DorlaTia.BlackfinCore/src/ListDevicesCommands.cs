/*
 * Sends the ListDevices request and decodes the single-device reply into a ListDevicesCommsStruct
 * on ListDevicesPacketEventArgs. WriteListDevicesAsync sends a header and footer with no payload.
 * The internal ReadListDevices overload takes the reply and returns when there are no matching
 * args. Otherwise it hands off to the private overload, whose assignment to Devices calls
 * DataReceived.
 */
using System;
using System.Reflection;

namespace DorlaTia.BlackfinCore
{
    internal sealed class ListDevicesCommands
    {
        readonly IPacketTransmitter m_packetTransmitter;

        internal ListDevicesCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        /// <summary>
        /// Reply layout: an address byte; only when it is above 0 do interface, last-seen and
        /// random ID follow, so address 0 leaves the other fields at their defaults.
        /// </summary>
        private void ReadListDevices(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args", MethodInfo.GetCurrentMethod().Name + " args can not be null");
            }
            if (!(args is ListDevicesCommands.ListDevicesPacketEventArgs))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " args is not correct type");
            }

            ListDevicesCommands.ListDevicesPacketEventArgs ListDevicesArgs = args as ListDevicesCommands.ListDevicesPacketEventArgs;
            ListDevicesCommsStruct listDevices = new ListDevicesCommsStruct();

            listDevices.address = packet.ReadByte();
            if (listDevices.address > 0)
            {
                listDevices.iface = packet.ReadByte();
                listDevices.lastseen = packet.ReadLong();
                listDevices.randomid = packet.ReadShort();
            }

            ListDevicesArgs.Devices = listDevices;
        }

        /// <summary>
        /// The subcommand is accepted but not used to choose a parser; every reply is read the same
        /// way.
        /// </summary>
        internal void ReadListDevices(Packet packet, byte subcommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodInfo.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                return; // no PacketEventArgs match packet
            }

            ReadListDevices(packet, args);
        }

        // Builds the packet to be transmitted for the list devices command.
        private Packet CreateStandardListDevicesPacket()
        {
            Packet packet = new Packet();

            PacketHeader header = m_packetTransmitter.CreateStandardHeader((byte)PacketCommandID.ListDevices, (byte)PacketPriorities.NORMAL);

            packet.WriteHeader(header, Packet.DEFAULT_RESPONSE_VALUE, true);

            return packet;
        }

        /// <summary>
        /// The request carries no payload; SendPacket is told to wait for a ListDevices reply with
        /// subcommand 00.
        /// </summary>
        internal void WriteListDevicesAsync(int timeout, ListDevicesCommands.ListDevicesPacketEventArgs args)
        {
            Packet packet = CreateStandardListDevicesPacket();

            packet.WriteFooter();

            m_packetTransmitter.SendPacket(packet, (byte)PacketCommandID.ListDevices, (byte)PacketCommandID.Subcommand00, timeout, args);
        }

        /// <summary>
        /// Args for a ListDevices request; NotifyUser passes the result and these args to
        /// ReplyHandlerEvent subscribers, if any.
        /// </summary>
        internal class ListDevicesPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(Result result, ListDevicesPacketEventArgs args);
            internal event ReplyHandler ReplyHandlerEvent;

            private ListDevicesCommsStruct m_devices;

            internal ListDevicesCommsStruct Devices
            {
                get
                {
                    return m_devices;
                }
                set
                {
                    m_devices = value;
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
    }
}
