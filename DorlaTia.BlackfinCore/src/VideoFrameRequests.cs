/*
 * Uses one bit per member so values can be combined in a single byte. For example, VF_COUNTS |
 * VF_IMAGE = 0x05.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum VideoFrameRequests : byte
    {
        VF_COUNTS = 0x01,
        VF_TARGETS = 0x02,
        VF_IMAGE = 0x04,
        VF_EXTENDED = 0x08,
    };
}
