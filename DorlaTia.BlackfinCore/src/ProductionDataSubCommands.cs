/*
 * Gives three sequential byte values: 0 for GET, 1 for SET and 2 for CLEAR.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum ProductionDataSubCommands 
        : byte
    {
        GET = 0,
        SET = 1,
        CLEAR = 2,
    }
}
