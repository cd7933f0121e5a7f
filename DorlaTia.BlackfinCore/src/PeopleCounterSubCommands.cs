/*
 * Gives two byte subcommand values: 0x00 for COUNTS and 0x01 for RESET_COUNTS.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum PeopleCounterSubCommands : byte
    {
        COUNTS = 0x00,
        RESET_COUNTS = 0x01,
    }
}
