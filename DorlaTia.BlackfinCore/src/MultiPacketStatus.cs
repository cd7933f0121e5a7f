/*
 * Orders four byte values, 0 for SINGLE through 3 for END_OF_MANY, so each of them fits in two
 * bits.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum MultiPacketStatus 
        : byte
    {
        SINGLE = 0,
        START_OF_MANY = 1,
        ONE_OF_MANY = 2,
        END_OF_MANY = 3,
    }
}
