/*
 * Declares the internal contract for a packet sender. It sends a packet with command and
 * subcommand bytes and a timeout, builds a standard header, and exposes and updates its address
 * and random ID.
 */
namespace DorlaTia.BlackfinCore
{
    internal interface IPacketTransmitter
    {
        void SendPacket(Packet pkt, byte command, byte subcommand, int timeout, PacketEventArgs args);
        /// <summary>
        /// Both parameters have defaults, so a call with no arguments gets command 0 at
        /// PacketPriorities.NORMAL.
        /// </summary>
        PacketHeader CreateStandardHeader(byte command = 0, byte priority = (byte)PacketPriorities.NORMAL);
        
        ushort RandomID
        {
            get;
        }

        byte Address
        {
            get;
        }

        byte? PendingAddress { get; set; }
        void UpdateIDs(byte commsID, ushort rnd_id);
        void PacketTimedOut(PacketEventArgs args);

        uint GetPendingPacketsCount(byte command, byte? subCommand = null);
    }
}
