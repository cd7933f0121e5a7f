/*
 * Connects the packet device layer to a connection point. Outgoing packets go straight to
 * SendPacket. Each received packet is forwarded to ConnectionPoint, which must be set before any
 * packet arrives or GotPacket throws. Parsing raw bytes through ProcessData always throws.
 */
using System.Collections.Generic;
using DorbeFen;
using Pritara.BlackfinAPI.Interfaces;

namespace DorlaTia.BlackfinCore
{
    internal sealed class CommsEndpoint : DeviceMaster<Packet>, Pritara.BlackfinAPI.Interfaces.IPacketiser
    {
        public BlackfinConnectionPoint ConnectionPoint { get; set; }

        public CommsEndpoint()
        {
            ConnectionPoint = null;
        }

        public void AddOutgoingPacket(Packet pkt, IPacketEndPoint origin)
        {
            SendPacket(pkt);
        }

        public Queue<PacketHeader> ProcessData(byte[] buffer, uint size, IPacketEndPoint origin)
        {
            throw new System.InvalidOperationException("CommsEndPoint ProcessData should not be used");
        }

        protected override void GotPacket(Packet packet)
        {
            if (ConnectionPoint == null) { throw new System.InvalidOperationException("CommsEndpoint GotPacket ConnectionPoint null"); }
            ConnectionPoint.GotPacket(packet);
        }
    }
}
