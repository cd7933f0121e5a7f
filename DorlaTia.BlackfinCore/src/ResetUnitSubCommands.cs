/*
 * Pairs each even code n with an _ACK code at n + 1, for example CANCEL at 0x04 and CANCEL_ACK at
 * 0x05, so setting the low bit turns any request into its ACK.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum ResetUnitSubCommands : byte
    {
        PKT_RESET_UNIT_REQUEST = 0x00,
        PKT_RESET_UNIT_ACK = 0x01,
        PKT_RESET_UNIT_HW_WATCHDOG = 0x02,
        PKT_RESET_UNIT_HW_WATCHDOG_ACK = 0x03,
        PKT_RESET_UNIT_CANCEL = 0x04,
        PKT_RESET_UNIT_CANCEL_ACK = 0x05,
        PKT_RESET_UNIT_IPBOARD = 0x06,
        PKT_RESET_UNIT_IPBOARD_ACK = 0x07
    }
}
