/*
 * Lists four ushort codes, 0x2000 plus offsets 0 to 3; FKE_SNAKY_TILLS equals the base.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    public enum Flash_Snaky 
        : ushort
    {
        FKS_SNAKY = 0x2000,
        FKE_SNAKY_TILLS = FKS_SNAKY + 0,
        FKE_SNAKY_EXCLUSIONS = FKS_SNAKY + 1,
        FKE_SNAKY_QUEUE_POINTS = FKS_SNAKY + 2,
        FKE_SNAKY_PARAMS = FKS_SNAKY + 3,
    };
}
