/*
 * Holds a single record made of a byte address, a byte iface, and the 32-bit unsigned lastseen and
 * randomid.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    internal struct ListDevicesCommsStruct
    {
        public byte address;
        public byte iface;
        public UInt32 lastseen;
        public UInt32 randomid;
    }
}
