using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CommsModel
{
    /// <summary>
    /// interface for sending comms commands to a list of ICommsObjects
    /// </summary>
    internal interface ICommsTaskQueue
    {
        /// <summary>
        /// the count of tasks
        /// </summary>
        uint Count { get; }

        /// <summary>
        /// adds a task to the queue
        /// </summary>
        /// <param name="task">the task to add to the queue</param>
        void AddTask(ICommsTask task);

        /// <summary>
        /// executes the comms commands across all targeted comms objects
        /// </summary>
        /// <param name="commsObjects">the comms objects to send the commands to</param>
        /// <param name="handler">the handler to execute after the commands have finished</param>
        /// <param name="cancelToken">cancelation object that can be used to cancel the comms operation</param>
        void ExecuteQueue(IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>> handler, CommsTaskQueueCancellationToken cancelToken);

        /// <summary>
        /// the async op to use while executing the tasks
        /// </summary>
        AsyncOperation AsyncOp { set; }
    }
}
