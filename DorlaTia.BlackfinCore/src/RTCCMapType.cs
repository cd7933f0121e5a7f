/*
 * BOTH = PATH | INITN = 0x01 | 0x02 = 0x03, and Full and Init are aliases of PATH and INITN.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum RTCCMapType 
        : byte
    {
        PATH = 0x01,
        INITN = 0x02,
        BOTH = 0x03,
        Full = PATH,
        Init = INITN,
    }
}
