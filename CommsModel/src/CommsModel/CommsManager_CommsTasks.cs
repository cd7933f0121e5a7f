using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CommsModel
{
    // This is the partial CommsManager class specifically for the asynchronous comms task execution API of the
    // system. A CommsTask is a short-lived task that typicaly just asks one unit to do something, executing a
    // small action vs. a larger set of related actions at once.
    // A CommsTaskQueue is used to effiently execute many CommsTasks at once and is the basic unit of execute
    // for this system.
    
    // ***** IMPORTANT TRICKS THAT ARE USED BY THIS 'CONCURRENT' CODE! *****
    // In general, most of the code is writting without consideration for multi-threading, however most of the 
    // time the consumer of this code calls these APIs from UI threads and because generic thead synchronization 
    // to the bits that read/modify/write settings in the system was found to be brittle I wrote the worker code
    // to ensure ALL actions happen on the UI thread (one at a time) so that we don't have to block when taking
    // a single STATE lock  (no deadlock thus possible). The 'AsyncOp' object is used to stay in the UI thread while
    // executing these tasks.
    // As a further improvement,it make sense to have seperate threads for managing the UI comms state and the
    // low-level comms state, so that a blocking comms operation does not prevent the UI thread from executing
    // other code.

    internal sealed partial class CommsManager
    {
        // Wraps a handler without payloads and passes the work on to ExecuteCommsTaskQueueWithPayload.
        internal CommsTaskQueueCancellationToken ExecuteCommsTaskQueue(ICommsTaskQueue taskQueue, IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>> handler)
        {
            // Checked here as well, because the wrapper below would only throw when the queue
            // finishes.
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>>
                wrapHandlerForOldestApi = delegate(CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> errors,
                Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>> payloads)
                {
                    // Payloads are dropped for callers that only want the result and the errors.
                    handler(commsResult, errors);
                };

            return ExecuteCommsTaskQueueWithPayload(taskQueue, commsObjects, wrapHandlerForOldestApi);
        }

        // Worker method to handle the synchronous part of executing a comms queue. It setups the async operation and
        // starts the queue executing.
        internal CommsTaskQueueCancellationToken ExecuteCommsTaskQueueWithPayload(ICommsTaskQueue taskQueue, IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>> handler)
        {
            if (taskQueue == null)
            {
                throw new ArgumentNullException("taskQueue");
            }
            if (commsObjects == null)
            {
                throw new ArgumentNullException("commsObjects");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            // Count() on a lazy sequence enumerates it; the same sequence is enumerated again by
            // ExecuteQueue.
            if (commsObjects.Count() == 0)
            {
                throw new ArgumentException("No comms objects were provided", "commsObjects");
            }
            if (taskQueue.Count == 0)
            {
                throw new ArgumentException("No tasks were provided", "taskQueue");
            }

            // Add a new async operation to ensure we execute on the right context
            var asyncOp = AsyncOperationManager.CreateOperation(new object());

            // Embed the async operation in the taskQueue
            taskQueue.AsyncOp = asyncOp;

            // Create the cancellation token that will be passed to the executor
            CommsTaskQueueCancellationToken cancelToken = new CommsTaskQueueCancellationToken();

            // Wrap up the details and store as an entry which we track while it is executing
            var newQueueEntry = new TaskQueueEntry()
            {
                TaskQueue = taskQueue,
                CancelToken = cancelToken,
                FinalHandler = handler
            };

            // This bit of anonymous-function code is how we inject the queue removal code to be executed before the
            // real final callback that is passed in as a parameter
            Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>>
                finalHandlerWrapper = null;
            // Declared first and assigned here, so the delegate can refer to its own variable.
            finalHandlerWrapper = delegate(CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> errors,
                Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>> payloads)
                {
                    lock (m_taskQueuesLock)
                    {
                        // The entry is removed before the caller's handler runs, so
                        // CancelAllTaskQueues never cancels a queue that has already completed.
                        m_taskQueues.Remove(newQueueEntry);
                    }
                    newQueueEntry.FinalHandler(commsResult, errors, payloads);
                };

            // Add the entry before we start executing, as the callbacks may be called before this thread continues.
            lock (m_taskQueuesLock)
            {
                m_taskQueues.Add(newQueueEntry);
            }

            // The final handler will execute in the correct async context.
            taskQueue.ExecuteQueue(commsObjects, finalHandlerWrapper, cancelToken);

            // The caller uses this token to cancel only this queue.
            return cancelToken;
        }

        private sealed class TaskQueueEntry
        {
            internal ICommsTaskQueue TaskQueue { get; set; }
            internal CommsTaskQueueCancellationToken CancelToken { get; set; }
            internal Action<CommsTaskResult, Dictionary<CommsObjectState, List<string>>, Dictionary<CommsObjectState, Dictionary<ICommsTask, ICommsTaskResultPayload>>> FinalHandler { get; set; }
        };

        private readonly List<TaskQueueEntry> m_taskQueues;
        private readonly Object m_taskQueuesLock = new Object();

        internal void CancelAllTaskQueues(string reason)
        {
            lock (m_taskQueuesLock)
            {
                // The lock stops a completing queue from removing its entry while this loop walks
                // the list; a Cancel call that finishes a queue synchronously on this thread would
                // change the list during enumeration.
                foreach (var item in m_taskQueues)
                {
                    item.CancelToken.Cancel(reason);
                }
            }
        }
    }
}
