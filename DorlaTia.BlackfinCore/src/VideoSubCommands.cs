/*
 * Groups byte codes by their high nibble: 0x00 to 0x05 for directory, session and status, 0x10 for
 * frames, 0x20 and 0x21 for schedule, and 0x30 for capacity.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum VideoSubCommands 
        : byte
    {
        BF_PKT_VIDEO_REQUEST_DIR = 0x00,
        BF_PKT_VIDEO_DIR = 0x01,
        BF_PKT_VIDEO_DELETE_SESSION = 0x02,
        BF_PKT_VIDEO_SESSION_DELETED = 0x03,
        BF_PKT_VIDEO_STATUS = 0x04,
        BF_PKT_VIDEO_DIR_FORMAT = 0x05,
        BF_PKT_VIDEO_REQUEST_FRAMES = 0x10,
        /// <summary>
        /// Shares 0x10 with BF_PKT_VIDEO_REQUEST_FRAMES, so the two are equal once converted, and
        /// Enum.ToString may report either name.
        /// </summary>
        BF_PKT_VIDEO_FRAME = 0x10,
        BF_PKT_VIDEO_REQUEST_SCHEDULE = 0x20,
        BF_PKT_VIDEO_SCHEDULE = 0x21,
        BF_PKT_VIDEO_CAPACITY = 0x30,
    }
}
