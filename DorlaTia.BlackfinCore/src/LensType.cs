/*
 * Lists five byte-sized lens codes numbered 1 to 5; the value 0 has no member.
 */
namespace DorlaTia.BlackfinCore
{
    public enum LensType 
        : byte
    {
        TRK_LENS_60 = 1,
        TRK_LENS_40 = 2,
        TRK_LENS_20 = 3,
        TRK_LENS_90 = 4,
        TRK_LENS_50 = 5,
    };
}
