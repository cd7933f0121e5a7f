/*
 * Gives two byte subcommand values: 0x00 for LIST and 0x01 for IND.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    public enum MappedTgtSubCommands 
        : byte
    {
        LIST = 0x00,
        IND = 0x01
    }
}
