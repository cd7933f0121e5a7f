using System;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// Contains the data and what type of data it is so we know how to process it
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Total time as reported by the processor elapsed since device startup
        /// </summary>
        public UInt32 TimeStamp { get; set; }
        /// <summary>
        /// Type of event that has been logged
        /// </summary>        
        public UInt32 Type { get; set; }
        
        /// <summary>
        /// Total number of bytes contained in the log entry, includes packet type and time stamp bytes
        /// </summary>
        public UInt32 Size { get; set; }

        /// <summary>
        /// the data of the message
        /// </summary>
        internal byte[] Data { get; set; }
        /// <summary>
        /// Used for grid display
        /// </summary>
        public string StringMessage { get; set; }
    }

}
