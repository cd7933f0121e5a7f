/*
 * Timestamped log entry holding a size, a type id and a list of raw bytes.
 */
using System.Collections.Generic;

namespace DorlaTia.BlackfinCore
{
    public class FaultyEntry: GenericLogEntry
    {
        public int Size { get; set; }
        public int TypeId { get; set; }
        public List<byte> Bytes { get; set; }

        public FaultyEntry()
        {
        }
    }
}
