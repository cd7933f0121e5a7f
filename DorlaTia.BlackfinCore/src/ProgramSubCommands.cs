/*
 * Numbers seven byte values in sequence, from 0 for PROGRAM_INIT through 6 for PROGRAM_ERASE.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum ProgramSubCommands : byte
    {
        PROGRAM_INIT = 0,
        PROGRAM_BLOCK_LOAD = 1,
        PROGRAM_ABORT = 2,
        PROGRAM_COMMIT = 3,
        PROGRAM_STATUS = 4,
        PROGRAM_GET = 5,
        PROGRAM_ERASE = 6
    }
}
