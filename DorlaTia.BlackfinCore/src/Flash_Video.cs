/*
 * Lists ushort codes in the block that starts at 0x3000, each written as FKS_VIDEO plus an offset.
 */
namespace DorlaTia.BlackfinCore
{
    public enum Flash_Video 
        : ushort
    {
        FKS_VIDEO = 0x3000,
        FKE_VIDEO_QUALITY = FKS_VIDEO + 0,
        FKE_VIDEO_OUTPUTSIZE = FKS_VIDEO + 1,
        FKE_VIDEO_CROPWINDOW = FKS_VIDEO + 2,
        FKE_VIDEO_CAPTURE_MASK = FKS_VIDEO + 3,
        FKE_VIDEO_BLANKING = FKS_VIDEO + 4,
        /// <summary>
        /// Offsets 5 to 7 are not assigned, so the values jump from 0x3004 to 0x3008.
        /// </summary>
        FKE_VIDEO_MASTERID = FKS_VIDEO + 8,
        FKE_VIDEO_TESTMODE = FKS_VIDEO + 9,
        FKE_VIDEO_CALIBRATION = FKS_VIDEO + 10,
        FKE_VIDEO_FPS = FKS_VIDEO + 11,
        FKE_VIDEO_DVR_FPS = FKS_VIDEO + 12,
        /// <summary>
        /// 0x3000 + 13 = 0x300D is the highest value here.
        /// </summary>
        FKE_VIDEO_V4L_CAPTUREMODE = FKS_VIDEO + 13,
    };
}
