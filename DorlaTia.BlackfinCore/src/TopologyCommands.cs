/*
 * Discovers the network topology. WriteGetTopology sends a discovery request and gives its args a
 * fresh TopologyData. Each reply passed to ReadTopologyData adds the sender's address to the list
 * for the interface the reply came in on. Replies keep accumulating in that same TopologyData.
 */
namespace DorlaTia.BlackfinCore
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Sending and receiving Topology commands.
    /// </summary>
    internal sealed class TopologyCommands
    {
        private readonly IPacketTransmitter m_packetTransmitter;

        internal TopologyCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        #region Read Topology commands

        internal void ReadTopologyData(Packet packet, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(
                    "packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }

            // With no args there is no TopologyData to fill, so the reply is dropped.
            if (args == null)
            {
                return;
            }

            if (!(args is TopologyPacketEventArgs))
            {
                throw new InvalidOperationException(
                    MethodBase.GetCurrentMethod().Name + " args is not correct type");
            }

            var topologyPacketEventArgs = args as TopologyPacketEventArgs;

            // These fields are read only to advance to the flags byte.
            packet.ReadShort(); //ayBlackList   
            packet.ReadByte();  //repeat
            packet.ReadByte();  //hops
            
            byte ubFlags = packet.ReadByte();    

            byte ubFromInterface;
            // Only the single-bit values 8, 4, 2 and 1 name an interface. Any other value,
            // including 0 or a combination such as 3, becomes 255 and is tested against
            // INTERFACE_MAX below.
            switch (ubFlags)
            {
                case 8: ubFromInterface = TopologyData.INTERFACE_CAN1; break;
                case 4: ubFromInterface = TopologyData.INTERFACE_CAN0; break;
                case 2: ubFromInterface = TopologyData.INTERFACE_UART1; break;
                case 1: ubFromInterface = TopologyData.INTERFACE_UART0; break;
                default: ubFromInterface = 255; break;
            }

            if (ubFromInterface <= TopologyData.INTERFACE_MAX)
            {
                // The sender address comes from this packet's adjusted header and is appended, so
                // a node that replies twice appears twice.
                topologyPacketEventArgs.Topology.m_data[ubFromInterface].Add(packet.GetAdjustedHeader().From);
            }
        }

        internal class TopologyPacketEventArgs : PacketEventArgs
        {
            internal delegate void ReplyHandler(
                Result result, TopologyPacketEventArgs args);

            internal event ReplyHandler ReplyHandlerEvent;

            public TopologyData Topology
            {
                get; set;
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
        #region Write Topology commands

        internal void WriteGetTopology(int timeout, TopologyPacketEventArgs args)
        {
            // this command not goes into transport layer
            PacketHeader header = m_packetTransmitter.CreateStandardHeader(
                (byte)Commands.DISCOVERY_REQUEST, Blackfin.BLACKFIN_CMDALL_SET);

            var packet = new Packet();
            packet.WriteHeader(
                header, Blackfin.BLACKFIN_DEVICE_STANDARD, Blackfin.BLACKFIN_LCISDK_REQUEST_RESPONSE);
            
            packet.WriteFooter();

            // Pending responses are set to -1 and a new TopologyData is created before sending, so
            // each discovery starts with empty lists.
            args.m_nPendingResponses = -1;
            args.Topology = new TopologyData();

            m_packetTransmitter.SendPacket(
                packet, 
                FlowControl.FLOW_RE, 
                Blackfin.BLACKFIN_SUBC_TOPOLOGY,
                timeout, 
                args);
        }
        #endregion
    }
}
