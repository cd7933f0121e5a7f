/*
 * Timestamped log entry whose payload is a list of raw bytes.
 */
using System.Collections.Generic;

namespace DorlaTia.BlackfinCore
{
    public class ExternalBluetoothEntry: GenericLogEntry
    {
        public List<byte> Data { get; set; }
    }
}
