/*
 * Lists ushort codes in a block based at 0x1800, with the other members at offsets 0 to 9 from
 * RETRACKER.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    public enum Flash_ReTracker 
        : ushort
    {
        RETRACKER = 0x1800,
        RETRACKER_HEIGHT = RETRACKER + 0,
        RETRACKER_X = RETRACKER + 1,
        RETRACKER_Y = RETRACKER + 2,
        RETRACKER_LENS = RETRACKER + 3,
        RETRACKER_SPREAD = RETRACKER + 4,
        RETRACKER_NODELIST = RETRACKER + 5,
        RETRACKER_DETECTFLAG = RETRACKER + 6,
        RETRACKER_COUPLEDETECT = RETRACKER + 7,
        RETRACKER_COUPLESIZE = RETRACKER + 8,
        /// <summary>
        /// Offset 9 gives 0x1809, the highest value here; RETRACKER_HEIGHT shares 0x1800 with the
        /// base.
        /// </summary>
        RETRACKER_DISCPRESET = RETRACKER + 9
    };
}
