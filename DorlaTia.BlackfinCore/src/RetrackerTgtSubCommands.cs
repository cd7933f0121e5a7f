/*
 * Gives two byte subcommand values: 0x00 for LIST and 0x01 for POSLIST.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum RetrackerTgtSubCommands 
        : byte
    {
        LIST = 0x00,
        POSLIST = 0x01
    }
}
