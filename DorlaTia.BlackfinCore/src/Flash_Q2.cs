/*
 * Defines a ushort enumeration whose members form one block starting at 0x2800, with each code
 * being that base plus a fixed offset. Because every member is written relative to FKS_Q2, moving
 * the whole block takes a change to the base alone.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    public enum Flash_Q2 
        : ushort
    {
        /// <summary>
        /// Base of the block; all other members add an offset to it.
        /// </summary>
        FKS_Q2 = 0x2800,
        /// <summary>
        /// Offset 0 gives FKE_Q2_QAW the same value as FKS_Q2 (0x2800), so the two names are equal
        /// as values and Enum.ToString may return either one.
        /// </summary>
        FKE_Q2_QAW = FKS_Q2 + 0,
        FKE_Q2_QAW2 = FKS_Q2 + 1,
        FKE_Q2_COW_L = FKS_Q2 + 2,
        FKE_Q2_COW_R = FKS_Q2 + 3,
        FKE_Q2_D2A = FKS_Q2 + 4,
        FKE_Q2_ROY = FKS_Q2 + 5,
        FKE_Q2_PAYPOINTS = FKS_Q2 + 6,
        FKE_Q2_CODE_TYPE = FKS_Q2 + 7,
        FKE_Q2_PRIORS = FKS_Q2 + 8,
        FKE_Q2_HEURISTIC_COEFFS = FKS_Q2 + 9,
        FKE_Q2_ZOMBIE_MATCH_DISTANCE = FKS_Q2 + 10,
        FKE_Q2_ZOMBIE_MAX_LIFETIME = FKS_Q2 + 11,
        FKE_Q2_ARRIVAL_TIME_TO_JOIN = FKS_Q2 + 12,
        FKE_Q2_HEURISTIC_ASSOCIATION_TIME = FKS_Q2 + 13,
        FKE_Q2_HEURISTIC_BACK_TOL = FKS_Q2 + 14,
        FKE_Q2_HEURISTIC_QUEUE_DELTA = FKS_Q2 + 15,
        FKE_Q2_ADJUST_INLINE_QUEUELINES = FKS_Q2 + 16,
        FKE_Q2_ADD_PERIODIC_HEURISTICS = FKS_Q2 + 17,
        FKE_Q2_STREAM_OUTPUT = FKS_Q2 + 18,
        FKE_Q2_QUEUE_VEL_MAX = FKS_Q2 + 19,
        FKE_Q2_QUEUE_VEL_MIN = FKS_Q2 + 20,
        FKE_Q2_USE_SCO_EPOS = FKS_Q2 + 21,
        FKE_Q2_ARRIVE_ON_DEATH_TIME = FKS_Q2 + 22,
        FKE_Q2_MIN_LIFE_TO_ZOMBIFY = FKS_Q2 + 23,
        FKE_Q2_MIN_TIME_BETWEEN_ARRIVALS = FKS_Q2 + 24,
        FKE_Q2_MIN_DIST_BETWEEN_ARRIVALS_SQ = FKS_Q2 + 25,
        FKE_Q2_MAX_DIST_FROM_QUEUE_SQ = FKS_Q2 + 26,
        FKE_Q2_EDGE_DIST_SQ = FKS_Q2 + 27,
        FKE_Q2_HEURISTIC_HIST_DISTANCE = FKS_Q2 + 28,
        FKE_Q2_HEURISTIC_HIST_TIME = FKS_Q2 + 29,
        FKE_Q2_ADV_MODE = FKS_Q2 + 30,
        FKE_Q2_ADV_PAYPOINTS = FKS_Q2 + 31,
        FKE_Q2_ADV_QUEUE_LINES = FKS_Q2 + 32,
        FKE_Q2_ADV_ZONES = FKS_Q2 + 33,
        FKE_Q2_HEURISTIC_FIRST_LINK_DIST = FKS_Q2 + 34,
        FKE_Q2_PATH_SIMILARITY_THRESH = FKS_Q2 + 35,
        FKE_Q2_COMMS_LEVEL = FKS_Q2 + 36,
        FKE_Q2_HEURISTIC_Q_HEAD_ATTACH = FKS_Q2 + 37,
        FKE_Q2_HMM_INIT = FKS_Q2 + 38,
        FKE_Q2_HMM_OBS = FKS_Q2 + 39,
        FKE_Q2_HMM_TRANS = FKS_Q2 + 40,
        FKE_Q2_PATHMAP_FILTER = FKS_Q2 + 41,
        FKE_Q2_LOITERING_MAX_MATCH_DIST = FKS_Q2 + 42,
        FKE_Q2_LOITERING_ZOMBIE_CLOSE_DIST = FKS_Q2 + 43,
        FKE_Q2_LOITERING_ZOMBIE_CLOSE_TIME = FKS_Q2 + 44,
        FKE_Q2_LOITERING_SU_DISTANCE = FKS_Q2 + 45,
        /// <summary>
        /// The last offset, 46, gives 0x2800 + 46 = 0x282E. Offsets run from 0 to 46 with no gaps,
        /// so a code added after this one would take offset 47.
        /// </summary>
        FKE_Q2_ASSOC_WITH_CLOSEDQ_Q = FKS_Q2 + 46
    };
}
