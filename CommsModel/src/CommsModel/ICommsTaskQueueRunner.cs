using System;
using System.Collections.Generic;

namespace CommsModel
{
    /// <summary>
    /// interface for sending comms commands to a list of ICommsObjects
    /// </summary>
    internal interface ICommsTaskQueueRunner
    {
        /// <summary>
        /// executes the comms commands across all targeted comms objects
        /// </summary>
        /// <param name="handler">the handler to execute after the commands have finished</param>
        /// <param name="cancelToken">cancelation object that can be used to cancel the comms operation</param>
        void ExecuteTasks(Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<ICommsTask, ICommsTaskResultPayload>> handler, CommsTaskQueueCancellationToken cancelToken);
    }
}
