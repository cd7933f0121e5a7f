/*
 * Groups a virtual Blackfin, a list of them, flash entries and a list of ushort IDs as one
 * property bag.
 */
using System.Collections.Generic;
using DorlaTia.BlackfinCore;

namespace PeopleCounterModel
{
    public class FlashEntriesUpdate
    {
        internal VirtualBlackfin VBF { get; set; }
        internal List<VirtualBlackfin> VBFS { get; set; }
        internal List<BlackfinFlashEntry> Entries { get; set; }
        internal List<ushort> UEntries { get; set; }
    }
}
