/*
 * Pairs a byte id with a ushort randomID, the same two types that IPacketTransmitter.UpdateIDs
 * takes.
 */
using System;

namespace DorlaTia.BlackfinCore
{

    internal struct ReportExistanceCommsStruct
    {
        public byte id;
        public UInt16 randomID;
    }
}
