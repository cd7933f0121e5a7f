using System;

namespace CommsModel
{
    /// <summary>
    /// an interface that represents a task to perform on a device (represented by ICommsObjectState objects)
    /// </summary>
    internal interface ICommsTask
    {
        /// <summary>
        /// executes the task
        /// </summary>
        /// <param name="commsObject">the comms object to use for the task</param>
        /// <param name="handler">the handler to execute when the task is complete</param>
        /// <param name="cancelToken">the cancel token for the task</param>
        void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken);

        /// <summary>
        /// the timeout used to complete the task
        /// </summary>
        int TimeOut { get; set; }
    }
}
