namespace CommsModel
{
    /// <summary>
    /// represents the result of a comms task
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
}
