namespace CommsModel
{
    /// <summary>
    /// represents the result of a comms task; the runners read InfoString as the error text on FAIL.
    /// </summary>
    internal interface ICommsTaskResultPayload
    {
        /// <summary>
        /// status flag
        /// </summary>
        bool Error { get; }

        /// <summary>
        /// status flag
        /// </summary>
        bool Cancelled { get; }

        /// <summary>
        /// additional information about the status of the last comms command
        /// </summary>
        string InfoString { get; }
    }

    internal class StandardCommsTaskResultPayload : ICommsTaskResultPayload
    {
        public bool Error
        {
            get;
            internal set;
        }

        public bool Cancelled
        {
            get;
            internal set;
        }

        public string InfoString
        {
            get;
            internal set;
        }

        /// <summary>
        /// By default a payload reports success: no error, not cancelled, and empty info text.
        /// </summary>
        internal StandardCommsTaskResultPayload()
        {
            Error = false;
            Cancelled = false;
            InfoString = string.Empty;
        }
    }
}
