/*
 * Result types of the log parser: a list of parsed entries, the entry that carries a MAC address
 * hash, and the pair of parsed entries and leftover bytes that Parse returns.
 */
using System.Collections.Generic;

namespace DorlaTia.BlackfinCore
{
    public class LogEntryList : List<GenericLogEntry>
    {
    }
    public class MacAddressLogEntry : GenericLogEntry
    {
        public MacAddressLogEntry()
        {
        }

        public List<byte> MacAddressHash { get; set; }
    }

    public class ParseResults
    {
        public LogEntryList Entries { get; set; }
        public List<byte> Unused { get; set; }
    }
}
