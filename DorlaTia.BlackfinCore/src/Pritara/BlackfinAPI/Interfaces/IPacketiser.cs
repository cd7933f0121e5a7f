using System.Collections;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;
namespace Pritara.BlackfinAPI.Interfaces
{
    // Sets the spec for packetisers, these pieces of code turn non-standard iris protocol packets into iris protocol packets
	interface IPacketiser
    {
        /// <summary>
        /// Pushes an outgoing packet via the packetiser, taking into account the origin of the packet, presumably to select
        /// the correct packetiser mode to apply to the packet
        /// </summary>
        void AddOutgoingPacket(Packet pkt, IPacketEndPoint origin);
        /// <summary>
        /// Takes an incoming packet and processes it, pitching back a queue of packet Headers, these can be used to 
        /// link with the source packet on a byte based level
        /// </summary>
        /// <param name="origin">The IPacketEndPoint of the source of the packet</param>
        Queue<PacketHeader> ProcessData(byte[] buffer, uint size, IPacketEndPoint origin);
    }
}
