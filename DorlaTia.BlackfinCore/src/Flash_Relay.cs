/*
 * Lists ushort codes based at 0x2C00. Offsets 0 to 7 hold two matching groups of four, one for
 * RELAY1 and one for RELAY2, and offsets 16 to 29 hold single RELAY, CANIO and FET entries.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    public enum Flash_Relay 
        : ushort
    {
        FKS_RELAY = 0x2c00,
        FKE_RELAY1_POLARITY = FKS_RELAY + 0,
        FKE_RELAY1_COUNTLINE_PW = FKS_RELAY + 1,
        FKE_RELAY1_HEARTBT_PERIOD = FKS_RELAY + 2,
        FKE_RELAY1_HEARTBT_PW = FKS_RELAY + 3,
        FKE_RELAY2_POLARITY = FKS_RELAY + 4,
        FKE_RELAY2_COUNTLINE_PW = FKS_RELAY + 5,
        FKE_RELAY2_HEARTBT_PERIOD = FKS_RELAY + 6,
        FKE_RELAY2_HEARTBT_PW = FKS_RELAY + 7,
        /// <summary>
        /// Offsets 8 to 15 are not assigned, so the values jump from 0x2C07 to 0x2C10.
        /// </summary>
        FKE_RELAY_RELAY0 = FKS_RELAY + 16,
        FKE_RELAY_RELAY1 = FKS_RELAY + 17,
        FKE_CANIO_RELAY0 = FKS_RELAY + 18,
        FKE_CANIO_RELAY1 = FKS_RELAY + 19,
        FKE_CANIO_RELAY2 = FKS_RELAY + 20,
        FKE_CANIO_RELAY3 = FKS_RELAY + 21,
        FKE_CANIO_RELAY4 = FKS_RELAY + 22,
        FKE_CANIO_RELAY5 = FKS_RELAY + 23,
        FKE_CANIO_RELAY6 = FKS_RELAY + 24,
        FKE_CANIO_RELAY7 = FKS_RELAY + 25,
        FKE_CANIO_RELAY8 = FKS_RELAY + 26,
        FKE_CANIO_RELAY9 = FKS_RELAY + 27,
        FKE_RELAY_FET0 = FKS_RELAY + 28,
        /// <summary>
        /// 0x2C00 + 29 = 0x2C1D is the highest value in this block.
        /// </summary>
        FKE_RELAY_FET1 = FKS_RELAY + 29
    };
}
