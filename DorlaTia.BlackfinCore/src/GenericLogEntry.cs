/*
 * Base log entry type; its only field is a timestamp.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    public class GenericLogEntry
    {
        public DateTime Timestamp { get; set; }
    }
}
