/*
 * Gives three sequential byte values: 0x00 for ACK, 0x01 for POLL and 0x02 for SINGLESHOT.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum StreamSubCommands 
        : byte
    {
        ACK = 0x00,
        POLL = 0x01,
        SINGLESHOT = 0x02
    }
}
