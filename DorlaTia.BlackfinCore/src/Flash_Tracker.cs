/*
 * Lists three ushort codes, 0x1400 plus offsets 0 to 2; the first one equals the base.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    public enum Flash_Tracker 
        : ushort
    {
        TRACKER = 0x1400,
        TRACKER_PEAKONLY = TRACKER + 0,
        TRACKER_POSONLY = TRACKER + 1,
        TRACKER_MOTIONVAL = TRACKER + 2
    }
}
