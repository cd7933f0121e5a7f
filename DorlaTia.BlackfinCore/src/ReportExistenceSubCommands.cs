/*
 * Lists five sequential byte values, from 0x00 for FROM_REQUEST to 0x04 for FROM_TOOL.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum ReportExistenceSubCommands 
        : byte
    {
        FROM_REQUEST = 0x00,
        FROM_POWERUP = 0x01,
        FROM_FLASH = 0x02,
        FROM_LOCAL = 0x03,
        FROM_TOOL = 0x04,
    }
}
