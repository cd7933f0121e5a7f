using System;
using System.Reflection;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// This class handles the packets destined for and originating from the Blackfin's production data command class.
    /// </summary>
    internal sealed class ProductionDataCommands
    {
        private readonly IPacketTransmitter m_packetTransmitter;

        /// <summary>
        /// ProductionDataCommands constructor.
        /// </summary>
        internal ProductionDataCommands(IPacketTransmitter packetTransmitter)
        {
            m_packetTransmitter = packetTransmitter;
        }

        /// <summary>
        /// This method receives a production data packet. No request of this class waits for one,
        /// so a reply only passes through.
        /// </summary>
        /// <param name="packet">Packet to process</param>
        /// <param name="subCommand">The ProductionDataSubCommands value of the reply</param>
        /// <param name="args">Parameters that are returned from the packet processing</param>
        internal void ReadProductionData(Packet packet, byte subCommand, PacketEventArgs args)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet", MethodBase.GetCurrentMethod().Name + " packet can not be null");
            }
            if (args == null)
            {
                return; //this packet was asynchrous and has already been processed and the user notified of completion
            }
        }
    }
}
