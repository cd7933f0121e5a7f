/*
 * Defines single-bit byte values that can be combined, with 0x02 and 0x04 left unnamed. For
 * example, RETAIN_COMMS_ID | NO_REPLY = 0x81.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum PongSubCommands 
        : byte
    {
        RETAIN_COMMS_ID = 0x01,
        RETAIN_CAN0 = 0x08,
        RETAIN_CAN1 = 0x10,
        RETAIN_UART0 = 0x20,
        RETAIN_UART1 = 0x40,
        NO_REPLY = 0x80,
    }
}
