using DorlaTia.BlackfinCore;
namespace Pritara.BlackfinAPI.Interfaces
{
	/// <summary>
	/// An endpoint is one client of the packet routing. Its packetiser converts traffic, and
	/// MarkForRemoval asks the packetiser code to stop using it.
	/// </summary>
	interface IPacketEndPoint
    {
        /// <summary>
        /// The packetiser to use when talking to this endpoint
        /// </summary>
        IPacketiser CommsPacketiser { get; set; }
        /// <summary>
        /// Tells the packetiser code that this client should not longer be used
        /// </summary>
        bool MarkForRemoval { get; set; }
        /// <summary>
        /// Allows the packetiser to push packets back onto the endpoint without having to provide a message, to do when asyncronous
        /// packets need to be provided onto the client
        /// </summary>
        void ProcessPacket(Packet pkt);
        /// <summary>
        /// Links the endpoint to the ids in the packet, this allows admin packets to be bound to the endpoint based on their IDs
        /// </summary>
        bool EndPointLinkToID(byte id);
    }
}
