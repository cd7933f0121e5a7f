namespace CommsModel
{
    /// <summary>
    /// The result of one task; the runners read InfoString as the error text on FAIL.
    /// </summary>
    internal interface ICommsTaskResultPayload
    {
        bool Error { get; }
        bool Cancelled { get; }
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
